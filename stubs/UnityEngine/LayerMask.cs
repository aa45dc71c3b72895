// Stands in for Unity's engine types UnityEngine.LayerMask and UnityEngine.ScriptableObject.
namespace UnityEngine
{
    public struct LayerMask
    {
        public int value { get; set; }

        public static implicit operator int(LayerMask mask) { return mask.value; }
        public static implicit operator LayerMask(int intVal) { return new LayerMask { value = intVal }; }
    }

    public class ScriptableObject : Object
    {
    }
}
