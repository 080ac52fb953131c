using System.Runtime.CompilerServices;
#if DEBUG
#endif

namespace MEC
{
    public enum Segment { Invalid = -1, Update = 0, FixedUpdate = 1, LateUpdate = 2, SlowUpdate = 3 }
    public enum DebugInfoType { None = 0, SeperateCoroutines = 1, SeperateTags = 2 }
}
