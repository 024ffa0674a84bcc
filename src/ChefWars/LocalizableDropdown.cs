/*
 * Shows a dropdown whose main label and every entry render a LocalizableDropdownData string in the
 * font of that entry's own language. AddItems clones itemTemplate into elementsContainer once per
 * data entry and gives each clone OnItemSelected as its click callback. Start hooks the main
 * label's Button to toggle the container. Choosing an entry copies its data onto the main label,
 * raises onValueChanged with the entry's index and closes the list. _isDropdownOpen tracks whether
 * the container is shown.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Wellador;

namespace ChefWars
{
    public class LocalizableDropdown : MonoBehaviour
    {
        public TMP_Text mainLabel;

        public Transform elementsContainer;

        public LocalizableDropdownItem itemTemplate;

        public List<LocalizableDropdownItem> items;

        public UnityEngine.Events.UnityAction<int, LocalizableDropdownData> onValueChanged;

        private bool _isDropdownOpen = false;

        public void SetMainData(LocalizableDropdownData data)
        {
            LocalizationManager localizationManager = Game.GetComponent<LocalizationManager>();

            // The font follows data.languageId rather than the game's current language, so each
            // string gets the font of its own language.
            string fontId = localizationManager.GetFontIdForLanguage(data.languageId);


            mainLabel.font = localizationManager.GetFontById(fontId);
            mainLabel.text = data.str;
        }

        public void AddItems(LocalizableDropdownData[] itemsData)
        {
            int index = 0;

            foreach (LocalizableDropdownData itemData in itemsData)
            {
                LocalizableDropdownItem item = Instantiate(itemTemplate);
                item.transform.parent = elementsContainer;
                item.transform.localScale = new Vector3(1, 1, 1);
                // index is the entry's position in itemsData, counted from 0, and it is the value
                // onValueChanged later reports.
                item.Setup(index, itemData, OnItemSelected);

                items.Add(item);
                index++;
            }

            itemTemplate.gameObject.SetActive(false);
        }

        void Start()
        {
            string[] requiredFields = {
                "mainLabel",
                "elementsContainer"
            };
            MiscUtils.AssertIfNullFields(this, requiredFields);

            // Requires a Button on the main label's GameObject; each click toggles the list open
            // or closed.
            mainLabel.gameObject.GetComponent<Button>().onClick.AddListener(OnMainButtonClicked);

            elementsContainer.gameObject.SetActive(false);
        }

        private void OnMainButtonClicked()
        {
            if (_isDropdownOpen)
            {
                CloseDropdown();
            }
            else
            {
                OpenDropdown();
            }
        }

        private void OnItemSelected(int index, LocalizableDropdownData selectedData)
        {
            SetMainData(selectedData);

            if (onValueChanged != null)
            {
                onValueChanged(index, selectedData);
            }


            CloseDropdown();
        }

        private void OpenDropdown()
        {
            elementsContainer.gameObject.SetActive(true);
            _isDropdownOpen = true;
        }

        private void CloseDropdown()
        {
            elementsContainer.gameObject.SetActive(false);
            _isDropdownOpen = false;
        }
    }
}
