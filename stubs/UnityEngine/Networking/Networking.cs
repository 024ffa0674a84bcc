// Stand-in for the namespace UnityEngine.Networking: the game imports it but calls none of its members,
// so the namespace only has to exist.
namespace UnityEngine.Networking
{
    internal static class NamespaceAnchor
    {
    }
}
