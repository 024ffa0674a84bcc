// Stand-in for UnityEngine.UI.Outline: an effect on a UI element; only its enabled state is kept.
namespace UnityEngine.UI
{
    public class Outline : MonoBehaviour
    {
    }
}
