using QuavaVex.Services;
using System.Collections.Generic;
using MEnv = System.Environment;

namespace Assets.Race_Hub_Scripts.Utils
{
    /// <summary>
    /// A queue with O(1) dictionary lookup for commands and sequential selection. 
    /// Or another way of storing commands with O(1) if they exist. Useful for things 
    /// like HID communication when you want to ensure that each command only exists once in the queue,
    /// without knowing which one is newest.
    /// This class has been designed with enums as keys in mind.
    /// </summary>
    /// <typeparam name="TK"></typeparam>
    public sealed class ConcurrentUniqueReplacementQueue<TK, T>
    {
        /// <summary>
        /// A linkedlist that contains all keys from the dictionary that are in the queue. Used 
        /// to allow FIFO replacement and cycling.
        /// </summary>
        /// <typeparam name="TK"></typeparam>
        private readonly LinkedList<TK> _list;
        /// <summary>
        /// A dict that holds jusct the commands in question.
        /// </summary>
        /// <typeparam name="TK"></typeparam>
        /// <typeparam name="T"></typeparam>
        private readonly Dictionary<TK, T> _dictionary;
        // Just an object to lock
        private readonly object _lockObj = new();
        /// <summary>
        /// The list and dictionary are kept the same size, so the list count is the number of
        /// pending commands.
        /// </summary>
        public int Count
        {
            get
            {
                lock (_lockObj)
                {
                    return _list.Count;
                };
            }
        }

        /// <summary>
        /// Creates a <see cref="ConcurrentUniqueReplacementQueue{TK, T}"/>.
        /// 
        /// This class has been designed with enums as keys in mind.
        /// </summary>
        public ConcurrentUniqueReplacementQueue()
        {
            _list = new LinkedList<TK>();
            if (typeof(System.Enum).IsAssignableFrom(typeof(TK)))
            {
                // Sizes the dictionary to the number of enum members, the most distinct keys it
                // can hold, so it never has to grow.
                _dictionary = new Dictionary<TK, T>(System.Enum.GetValues(typeof(TK)).Length);
            }
            else
            {
                _dictionary = new Dictionary<TK, T>();
            }
        }

        /// <summary>
        /// Creates a <see cref="ConcurrentUniqueReplacementQueue{TK, T}"/> with an 
        /// existing LinkedList to be used as the queue and an existing Dictionary.
        /// 
        /// This class has been designed with enums as keys in mind.
        /// </summary>
        public ConcurrentUniqueReplacementQueue(LinkedList<TK> list, Dictionary<TK, T> dictionary)
        {
            // Both collections are used as given, not copied; they must already hold the same
            // keys, because Enqueue compares their counts.
            _list = list;
            _dictionary = dictionary;
        }

        /// <summary>
        /// Will dequeue the first element in the queue or replace it if this element already exists.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public T Dequeue()
        {
            try
            {
                lock (_lockObj)
                {
                    if (_list.Count == 0)
                    {
                        ErrorInformer.AddErrorWithTrace("The queue is empty", MEnv.StackTrace);
                        return default;
                    }
                    TK val = _list.First.Value;
                    // The key leaves the dictionary and the list together so that their counts
                    // stay equal.
                    _dictionary.Remove(val, out T command);
                    _list.RemoveFirst();
                    return command;
                }
            }
            catch (System.DivideByZeroException e)
            {
                ErrorInformer.AddErrorMessage("DivideByZeroException when dequeuing");
                ErrorInformer.AddException(e);
                throw;
            }
        }

        /// <summary>
        /// Will enqueue a command to the last position of the queue or replace the value
        /// in a desginated position if the key has already been used once to enqueue a command.
        /// </summary>
        /// <param name="key"></param>
        /// <param name="element"></param>
        public void Enqueue(TK key, T element)
        {
            try
            {
                lock (_lockObj)
                {
                    // Overwriting an existing key keeps its place in the queue; only the command
                    // changes.
                    _dictionary[key] = element;
                    // The dictionary only grows when the key is new, and only then is the key
                    // appended, so each key appears in the list once.
                    if (_dictionary.Count > _list.Count)
                    {
                        _list.AddLast(key);
                    }
                }
            }
            catch (System.DivideByZeroException e)
            {
                ErrorInformer.AddErrorMessage($"DivideByZeroException when adding key: {key}");
                ErrorInformer.AddException(e);
                throw;
            }
        }

        /// <summary>
        /// Clears the entire <see cref="ConcurrentUniqueReplacementQueue{TK, T}"/> meaning all 
        /// keys and commands have been removed.
        /// </summary>
        public void Clear()
        {
            lock (_lockObj)
            {
                _dictionary.Clear();
                _list.Clear();
            }
        }

        /// <summary>
        /// Reads the dictionary under the lock, so it is safe alongside writers on other
        /// threads.
        /// </summary>
        public bool ContainsCommand(TK key)
        {
            lock (_lockObj)
            {
                return _dictionary.ContainsKey(key);
            }
        }

        public bool DequeueCommandIfExists(TK key, out T element)
        {
            lock (_lockObj)
            {
                if (!ContainsCommand(key))
                {
                    element = default;
                    return false;
                }
                _dictionary.Remove(key, out T command);
                // LinkedList.Remove searches linearly, so this is O(n) in the queue length, unlike
                // the O(1) head removal in Dequeue.
                _list.Remove(key);
                element = command;
                return true;
            }
        }
    }


}
