// Stand-in for the Unity engine: only the members the plug-in uses.
namespace UnityEngine
{
#pragma warning disable CS0660, CS0661 // Equality stays by reference, so a dictionary still finds destroyed objects.
    public class Object
    {
        private bool destroyed;

        public static void Destroy(Object obj) => obj.destroyed = true;

        private static bool IsNull(Object obj) => obj is null || obj.destroyed;

        // Unity's null check: a destroyed object compares equal to null.
        public static bool operator ==(Object a, Object b) => (IsNull(a) && IsNull(b)) || ReferenceEquals(a, b);

        public static bool operator !=(Object a, Object b) => !(a == b);
    }

    public class MonoBehaviour : Object
    {
    }
}
