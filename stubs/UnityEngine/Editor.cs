// Engine stand-in: the editor's asset database is not here, so nothing is saved.
namespace UnityEditor {
    public static class EditorUtility {
        public static void SetDirty(UnityEngine.Object target) { }
    }
}

namespace UnityEngine.Serialization {
    [System.AttributeUsage(System.AttributeTargets.Field, AllowMultiple = true)]
    public class FormerlySerializedAs : System.Attribute {
        public FormerlySerializedAs(string oldName) { }
    }
}
