/*
 * Collects warnings, messages, errors and exceptions from anywhere in the program into one
 * thread-safe queue for later reading. Each public method formats its input and passes it to
 * AddErrorInfo, which wraps it in an ErrorInfoContainer tagged with an ErrorInfoType. When
 * DebugManager.IsEditor is false, text gets a local-time prefix and exceptions are wrapped in
 * ExceptionWithTimeStamp. In the editor the input goes in without a timestamp, and some methods
 * append a stack trace. Two helpers turn enum collections into one " | "-separated warning line.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using QuavaVex.Services;
using Assets.Race_Hub_Scripts.SimSportsDevices.DataObjects.StatusHolders;
using UnityEngine;

namespace QuavaVex.Services
{
    public static class ErrorInformer
    {
        /// <summary>
        /// Shared by every caller, and nothing in this class dequeues it. Once it holds more than
        /// 100 items, new reports are dropped, so a reader must drain it for reporting to continue.
        /// </summary>
        public static readonly ConcurrentQueue<ErrorInfoContainer> ErrorInfoContainers = new();

        /// <summary>
        /// Queued with type Warning. Outside the editor the text is prefixed by GetTimeStamp.
        /// </summary>
        public static void AddErrorMessage(string message)
        {
            if (DebugManager.IsEditor)
            {
                AddErrorInfo(message, ErrorInfoType.Warning);
            }
            else
            {
                AddErrorInfo(GetTimeStamp() + message, ErrorInfoType.Warning);
            }
        }

        /// <summary>
        /// In the editor the current stack trace is appended after a newline. Outside it only the
        /// timestamp prefix is added, so those messages carry no trace.
        /// </summary>
        public static void AddMessage(string message)
        {
            if (DebugManager.IsEditor)
            {
                AddErrorInfo(message + " \n" + Environment.StackTrace, ErrorInfoType.Message);
            }
            else
            {
                AddErrorInfo(GetTimeStamp() + message, ErrorInfoType.Message);
            }
        }

        /// <summary>
        /// Outside the editor the exception is wrapped so its text carries the time it was
        /// reported. In the editor the original exception object is queued.
        /// </summary>
        public static void AddException(Exception ex)
        {
            if (DebugManager.IsEditor)
            {
                AddErrorInfo(ex, ErrorInfoType.Exception);
            }
            else
            {
                AddErrorInfo(new ExceptionWithTimeStamp(ex), ErrorInfoType.Exception);
            }
        }

        /// <summary>
        /// A null or empty stackTrace is replaced by the trace at this call, which includes this
        /// class's own frames. Unlike AddMessage, the trace is added in both editor and non-editor
        /// runs.
        /// </summary>
        public static void AddMessageWithTrace(string message, string stackTrace = null)
        {
            if (string.IsNullOrEmpty(stackTrace))
            {
                stackTrace = Environment.StackTrace;
            }

            if (DebugManager.IsEditor)
            {
                AddErrorInfo(message + " \n" + stackTrace, ErrorInfoType.Message);
            }
            else
            {
                AddErrorInfo(GetTimeStamp() + message + " \n" + stackTrace, ErrorInfoType.Message);
            }
        }

        /// <summary>
        /// Works like AddMessageWithTrace but queues the text with type Error.
        /// </summary>
        public static void AddErrorWithTrace(string message, string stackTrace = null)
        {
            if (string.IsNullOrEmpty(stackTrace))
            {
                stackTrace = Environment.StackTrace;
            }

            if (DebugManager.IsEditor)
            {
                AddErrorInfo(message + " \n" + stackTrace, ErrorInfoType.Error);
            }
            else
            {
                AddErrorInfo(GetTimeStamp() + message + " \n" + stackTrace, ErrorInfoType.Error);
            }
        }

        /// <summary>
        /// Appends the prefix and then the keys whose StatusHolderBool.Status is true, leaving out
        /// keys listed in keysToIgnore. The result is queued as a single warning.
        /// </summary>
        public static void LogStatusHolderBoolDictState<T>(IDictionary<T, StatusHolderBool> dict, string prefix, params T[] keysToIgnore) where T : Enum
        {
            var errorBuilder = new StringBuilder();
            errorBuilder.Append(prefix);

            var array = dict.Where(x => x.Value.Status).ToArray();
            for (var i = 0; i < array.Length; i++)
            {
                var keyValuePair = array[i];
                if (!keysToIgnore.Contains(keyValuePair.Key))
                {
                    errorBuilder.Append(keyValuePair.Key + "");
                    if (i < array.Length - 1)
                    {
                        errorBuilder.Append(" | ");
                    }
                }
            }

            AddErrorMessage(errorBuilder.ToString());
        }

        /// <summary>
        /// Entries are written in list order, with " | " after each entry that is not equal to the
        /// list's last element. An empty list yields the prefix alone.
        /// </summary>
        public static void LogEnumListAsErrorMessage<T>(List<T> list, string prefix) where T : Enum
        {
            var stringBuilder = new StringBuilder();
            stringBuilder.Append(prefix);

            foreach (var entry in list)
            {
                stringBuilder.Append(entry + "");
                var b = list.Last();
                if (!b.Equals(entry))
                {
                    stringBuilder.Append(" | ");
                }
            }

            AddErrorMessage(stringBuilder.ToString());
        }

        /// <summary>
        /// Reports are dropped without notice while more than 100 are queued. With exactly 100
        /// queued one more is accepted, and the next report is lost.
        /// </summary>
        private static void AddErrorInfo(object info, ErrorInfoType type)
        {
            if (ErrorInfoContainers.Count > 100)
            {
                return;
            }

            ErrorInfoContainers.Enqueue(new ErrorInfoContainer
            {
                Info = info,
                Type = type
            });
        }

        /// <summary>
        /// Local time to the millisecond, with a trailing space so the message text follows it
        /// directly.
        /// </summary>
        private static string GetTimeStamp()
        {
            return $"[{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff}] ";
        }
    }

    /// <summary>
    /// Message combines the stored timestamp with the wrapped exception's ToString, which includes
    /// its type, message and stack trace.
    /// </summary>
    public class ExceptionWithTimeStamp : Exception
    {
        private readonly Exception _e;
        private readonly DateTime _timeStamp;

        public override string Message => $"{GetTimeStamp()} {_e}";

        public ExceptionWithTimeStamp(Exception e)
        {
            _e = e;
            // Captured once at construction, so the stamp records when the exception was reported,
            // not when it is read.
            _timeStamp = DateTime.Now;
        }

        private string GetTimeStamp()
        {
            return $"[{_timeStamp:yyyy-MM-dd HH:mm:ss.fff}]";
        }

        public override string ToString()
        {
            return Message;
        }
    }

    /// <summary>
    /// One queued report. Info holds a string for text reports and an Exception for AddException.
    /// </summary>
    public class ErrorInfoContainer
    {
        public ErrorInfoType Type;
        public object Info;
    }
}
