/*
 * Turns a loading screen on and off, optionally with its background image. Each Show call also
 * asks a LocalizableText2 component on the label to update its text, while SetText writes the
 * label's text directly.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Wellador;

namespace ChefWars
{
    public class LoadingOverlay : MonoBehaviour
    {
        public Image backgroundImage;
        public TMP_Text loadingLabel;
        

        public void Show(bool showWithBackground = true)
        {
            gameObject.SetActive(true);

            if (showWithBackground)
            {
                backgroundImage.gameObject.SetActive(true);
            }
            else
            {
                backgroundImage.gameObject.SetActive(false);
            }

            // The label must carry a LocalizableText2 component, or this call fails.
            loadingLabel.GetComponent<LocalizableText2>().UpdateText();
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }

        public void SetText(string str)
        {
            loadingLabel.text = str;
        }

        void Start()
        {
            // Passes the names of both inspector-assigned fields to a shared null-check helper.
            MiscUtils.AssertIfNullFields(this, "backgroundImage", "loadingLabel");
        }
    }
}
