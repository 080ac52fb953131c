// Stand-in for the AotHelper of the Unity build of Json.NET: it only keeps generic types from AOT stripping, so under .NET every call is a no-op.
namespace Newtonsoft.Json.Utilities
{
    public static class AotHelper
    {
        public static void EnsureType<T>() where T : new() { }
        public static void EnsureList<T>() { }
        public static void EnsureDictionary<TKey, TValue>() { }
    }
}
