// Stand-in for the Unity fork of Newtonsoft.Json's AotHelper: keeps generic types alive for AOT builds; nothing to keep on .NET.
namespace Newtonsoft.Json.Utilities
{
    public static class AotHelper
    {
        public static void EnsureList<T>()
        {
        }

        public static void EnsureDictionary<TKey, TValue>()
        {
        }
    }
}
