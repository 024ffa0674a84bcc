using UnityEngine;
using Wellador;

namespace ChefWars
{
    /// <summary>
    /// The base's help button: each press shows or hides the overlay that explains the base.
    /// While it is shown, taps on the chefs are ignored (see CharacterPosition).
    /// </summary>
    public class HelpOverlayButton : MonoBehaviour
    {
        public GameObject helpOverlay;

        private bool _isShown;

        public bool isShown
        {
            get { return _isShown; }
        }

        public void OnHelpButtonClicked()
        {
            _isShown = !_isShown;
            helpOverlay.SetActive(_isShown);
        }

        void Start()
        {
            MiscUtils.AssertIfNullFields(this, "helpOverlay");

            // The overlay starts hidden.
            helpOverlay.SetActive(false);
        }
    }
}
