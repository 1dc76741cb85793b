using System;
using System.Collections.Generic;

namespace Race_Hub_Scripts.SimSportsDevices.XML
{
    /// <summary>
    /// A key and value pair the engine's serializer can store (KeyValuePair is not serialized).
    /// A class, so entries can be changed in place while iterating a list.
    /// </summary>
    [Serializable]
    public class SerializableKeyValuePair<T, K>
    {
        public T Key;
        public K Val;

        public SerializableKeyValuePair()
        {
        }

        public SerializableKeyValuePair(T key, K val)
        {
            Key = key;
            Val = val;
        }

        public SerializableKeyValuePair(KeyValuePair<T, K> pair) : this(pair.Key, pair.Value)
        {
        }
    }
}
