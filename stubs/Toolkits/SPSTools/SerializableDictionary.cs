// Stand-in for the SPSTools serializable dictionary: a plain Dictionary that the inspector (here the prefab data) fills.
using System;
using System.Collections.Generic;

namespace SPSTools
{
    [Serializable]
    public class SerializableDictionary<TKey, TValue> : Dictionary<TKey, TValue>
    {
    }
}
