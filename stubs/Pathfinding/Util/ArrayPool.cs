// Stand-in for A* Pathfinding Project's Pathfinding.Util.ArrayPool: arrays of at least the asked length, reused.
using System.Collections.Generic;

namespace Pathfinding.Util
{
    public static class ArrayPool<T>
    {
        static readonly List<T[]> pool = new List<T[]>();

        public static T[] Claim(int minimumLength)
        {
            var index = pool.FindIndex(a => a.Length >= minimumLength);
            if (index < 0)
                return new T[minimumLength];
            var array = pool[index];
            pool.RemoveAt(index);
            return array;
        }

        public static void Release(ref T[] array, bool allowNonPowerOfTwo = false)
        {
            if (array != null)
                pool.Add(array);
            array = null;
        }
    }
}
