// Stand-in for UnityEngine.UI.Image: keeps the sprite and settings set on it, draws nothing. Its sprite
// is serialized, so an image of the unwritten scene shows a blank one, as the scene set.
namespace UnityEngine.UI
{
    public class Image : MaskableGraphic
    {
        [SerializeField]
        private Sprite _sprite;
        private bool _preserveAspect;
        private float _fillAmount = 1f;

        public Sprite sprite
        {
            get { return _sprite; }
            set { _sprite = value; }
        }

        public bool preserveAspect
        {
            get { return _preserveAspect; }
            set { _preserveAspect = value; }
        }

        /// <summary>
        /// Clamped to 0..1 as in Unity.
        /// </summary>
        public float fillAmount
        {
            get { return _fillAmount; }
            set { _fillAmount = Mathf.Clamp01(value); }
        }
    }
}
