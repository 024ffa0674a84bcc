// Stand-in for the namespace UnityEngine.Rendering: the game imports it but calls none of its members,
// so the namespace only has to exist.
namespace UnityEngine.Rendering
{
    internal static class NamespaceAnchor
    {
    }
}
