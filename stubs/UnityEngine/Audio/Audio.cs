// Stand-in for the namespace UnityEngine.Audio: the game imports it but calls none of its members,
// so the namespace only has to exist.
namespace UnityEngine.Audio
{
    internal static class NamespaceAnchor
    {
    }
}
