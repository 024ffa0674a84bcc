/*
 * Renders one dropdown entry and reports clicks on it. Setup stores the index and data, shows the
 * string in the font of its language, and adds a Button listener that passes both back to the
 * given callback. LocalizableDropdownData just pairs a string with a language id.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Wellador;

namespace ChefWars
{
    public class LocalizableDropdownItem : MonoBehaviour
    {
        private int _index;
        private LocalizableDropdownData _data;

        public int index { get { return _index; } }

        /// <summary>
        /// Read live from the first TMP_Text found on this object or its children, which is the
        /// same label Setup writes.
        /// </summary>
        public string text { get { return GetComponentInChildren<TMP_Text>().text; } }

        public void Setup(int index, LocalizableDropdownData data, UnityEngine.Events.UnityAction<int, LocalizableDropdownData> toCallOnClicked)
        {
            _index = index;
            _data = data;

            LocalizationManager localizationManager = Game.GetComponent<LocalizationManager>();

            string fontId = localizationManager.GetFontIdForLanguage(data.languageId);

            TMP_Text mainLabel = GetComponentInChildren<TMP_Text>();
            mainLabel.font = localizationManager.GetFontById(fontId);
            mainLabel.text = data.str;

            Button button = GetComponent<Button>();
            button.onClick.AddListener(delegate ()
            {
                toCallOnClicked(_index, _data);
            });
        }
    }

    public class LocalizableDropdownData
    {
        public string str;
        public string languageId;

        public LocalizableDropdownData(string str, string languageId)
        {
            this.str = str;
            this.languageId = languageId;
        }
    }
}
