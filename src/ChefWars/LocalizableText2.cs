/*
 * Fills a TMP_Text with the string for localizedStringId and the font of the current language.
 * UpdateText returns early when the language matches the one from its last run. Otherwise it
 * records the new language, requests the string asynchronously and sets the font. Start runs it
 * once, and calling it again after a language change refreshes the text.
 */
using UnityEngine;
using TMPro;
using System;
using Wellador;
using RSG;

namespace ChefWars {
    [RequireComponent(typeof(TMP_Text))]
    public class LocalizableText2 : MonoBehaviour {
        public string localizedStringId;

        private string _currentLanguage;

        public void UpdateText() {
            LocalizationManager localization = Game.GetComponent<LocalizationManager>();

            // _currentLanguage is null only before the first run, so the first call always
            // proceeds.
            if (_currentLanguage != null && localization.currentLanguage == _currentLanguage) //Means this text already got the latest translation.
            {
                return;
            }
            _currentLanguage = localization.currentLanguage;

            // With no id the text is left as it is, but the font is still applied below.
            if (localizedStringId != null && localizedStringId != string.Empty) {
                TMP_Text textLabel = this.gameObject.GetComponent<TMP_Text>();

                AssetBundleManager assetBundleManager = Game.GetComponent<AssetBundleManager>();

                localization.GetLocalizedText(localizedStringId, assetBundleManager, null)
                    .Then(delegate (string str) {
                        textLabel.text = str;
                    })
                    .Catch(delegate (Exception exception) {
                        Wellador.Debug.LogError(exception);
                    });
            }

            SetupFont(localization);
        }

        void Start() {
            string[] requiredFields = {
                "localizedStringId"
            };
            MiscUtils.AssertIfNullFields(this, requiredFields);

            UpdateText();
        }


        private void SetupFont(LocalizationManager localizationManager) {
            string fontName = localizationManager.fontToUse;

            TextMeshProUGUI textLabel = this.gameObject.GetComponent<TextMeshProUGUI>();
            TMP_FontAsset f = localizationManager.GetFontById(fontName);
            if (f != null) {
                textLabel.font = f;
            }
        }
    }
}
