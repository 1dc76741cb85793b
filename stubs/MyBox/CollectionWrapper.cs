// Stand-in for MyBox's CollectionWrapper (MyBox), written from the calls the project makes.
using System;

namespace MyBox
{
    /// <summary>Wraps an array so inspector attributes apply to the array as a whole.</summary>
    [Serializable]
    public class CollectionWrapper<T>
    {
        public T[] Value = new T[0];
    }
}
