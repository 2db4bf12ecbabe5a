// Engine stand-in: the UnityEngine.UI namespace, which src names but whose types it does not use.
namespace UnityEngine.UI
{
    internal static class Namespace
    {
    }
}
