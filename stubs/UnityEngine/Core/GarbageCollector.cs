// Stand-in for Unity's UnityEngine.Scripting.GarbageCollector: incremental collection is left to .NET, so a slice does nothing.
namespace UnityEngine.Scripting
{
    public static class GarbageCollector
    {
        public static bool CollectIncremental(ulong nanoseconds = 0) => false;
    }
}
