/*
 * Builds predicates that accept a communication thread when its buffer bytes starting at index 1
 * equal the given bytes.
 */
using System;
using System.Linq;
using QuavaVex.Services;
using QuavaVex.Services.DAO.DataObjects;

namespace Race_Hub_Scripts.Utils
{
    public static class FuncUtil
    {
        public static Func<CommunicationThread, bool> CreateUsbValidationFunc(params byte[] dataToMatch)
        {
            bool result(CommunicationThread thread)
            {
                // A null pattern matches any thread.
                if (dataToMatch == null)
                {
                    return true;
                }
                // The slice starts at byte 1 and skips byte 0, taking as many bytes as the pattern
                // has; a null buffer gives null through ?. and fails the match.
                var compareData = thread.Buffer?[1..(dataToMatch.Length + 1)];

                if (compareData == null)
                {
                    return false;
                }

                try
                {
                    return compareData.SequenceEqual(dataToMatch);
                }
                catch (Exception e)
                {
                    ErrorInformer.AddException(e);
                    return false;
                }
            }

            return result;
        }

        public static Func<CommunicationThread, bool> CreateUsbValidationFunc(params Enum[] dataToMatch)
        {
            // Each enum value is converted with Convert.ToByte when the predicate is built, so an
            // underlying value above 255 throws OverflowException here rather than during
            // matching.
            return CreateUsbValidationFunc(dataToMatch.Select(Convert.ToByte).ToArray());
        }
    }
}
