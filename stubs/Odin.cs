// A plain stand-in for Odin Inspector's serialized base classes, not the real thing: the engine
// stand-in keeps every field in memory, so there is nothing more for them to serialize.
namespace Sirenix.OdinInspector
{
    public class SerializedMonoBehaviour : UnityEngine.MonoBehaviour
    {
    }

    public class SerializedScriptableObject : UnityEngine.ScriptableObject
    {
    }
}

namespace Sirenix.Serialization
{
    /// <summary>
    /// Here so that the namespace exists for the game's using lines.
    /// </summary>
    [System.AttributeUsage(System.AttributeTargets.Field)]
    public sealed class OdinSerializeAttribute : System.Attribute
    {
    }
}
