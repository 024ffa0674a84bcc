// Stand-in for UnityEngine.UI.LayoutRebuilder: there is no layout to rebuild, nothing is drawn.
namespace UnityEngine.UI
{
    public class LayoutRebuilder
    {
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
        {
        }
    }
}
