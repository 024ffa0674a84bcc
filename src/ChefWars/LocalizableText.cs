using UnityEngine;
using TMPro;
using System;
using Wellador;

namespace ChefWars {
    /// <summary>
    /// Fills its TMP_Text from a format whose %s1, %s2 and %s3 are replaced by the localized
    /// strings of the given ids, and sets the current language's font. The format may carry
    /// rich text, e.g. "%s1 (2/3)" or "<color=#FF0000FF>%s1 %s2".
    /// </summary>
    [RequireComponent(typeof(TMP_Text))]
    public class LocalizableText : MonoBehaviour {

        private int _setupCount;

        public void Setup(string format, string localizedStringId, LocalizationManager localizationManager, AssetBundleManager assetBundleManager) {
            Setup(format, new string[] { localizedStringId }, localizationManager, assetBundleManager);
        }

        /// <summary>
        /// At most three ids are used. The texts can arrive after Setup returns; only the latest
        /// Setup call sets the text, so an earlier lookup finishing late does not overwrite it.
        /// </summary>
        public void Setup(string format, string[] localizedStringIds, LocalizationManager localizationManager, AssetBundleManager assetBundleManager) {
            TMP_Text textLabel = this.gameObject.GetComponent<TMP_Text>();
            _setupCount++;
            int setupNumber = _setupCount;

            localizationManager.GetLocalizedTexts(localizedStringIds, assetBundleManager)
                .Then(delegate (string[] texts) {
                    if (setupNumber != _setupCount) {
                        return;
                    }

                    LocalizationVariables variables = new LocalizationVariables(
                        texts.Length > 0 ? texts[0] : null,
                        texts.Length > 1 ? texts[1] : null,
                        texts.Length > 2 ? texts[2] : null);
                    textLabel.text = localizationManager.SubstituteVariables(format, variables);
                })
                .Catch(delegate (Exception exception) {
                    Wellador.Debug.LogError(exception);
                });

            SetupFont(localizationManager);
        }

        private void SetupFont(LocalizationManager localizationManager) {
            TMP_Text textLabel = this.gameObject.GetComponent<TMP_Text>();
            TMP_FontAsset f = localizationManager.GetFontById(localizationManager.fontToUse);
            // Keeps the current font when no font matches the id.
            if (f != null) {
                textLabel.font = f;
            }
        }
    }
}
