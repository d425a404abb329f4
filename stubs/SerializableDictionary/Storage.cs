// Stand-in for the SerializableDictionary package's namespace: Storage<T> wraps a value (e.g. an array) that cannot be a dictionary value directly.
using System;

namespace SerializableDictionary
{
    [Serializable]
    public class Storage<T>
    {
        public T data;
    }
}
