// Stand-in for UnityEngine.UI.Graphic and MaskableGraphic, the base of every drawn UI element.
// Nothing is drawn: the colour set is kept and a cross-fade changes nothing.
namespace UnityEngine.UI
{
    public abstract class Graphic : MonoBehaviour
    {
        private Color _color = Color.white;

        public virtual Color color
        {
            get { return _color; }
            set { _color = value; }
        }

        /// <summary>
        /// Unity fades the drawn alpha towards the given value; nothing is drawn here.
        /// </summary>
        public void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale)
        {
        }
    }

    public abstract class MaskableGraphic : Graphic
    {
    }
}
