using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

namespace ChefWars
{
    /// <summary>
    /// A search box over a set of InventoryIconData. Typing searches once the player pauses (or at
    /// once on submit); the results go to the callback: null when the search text is empty (no
    /// filter), an empty array when nothing matches, otherwise the matching items in source order.
    /// An item matches when one of its search tags contains the text, ignoring case.
    /// </summary>
    public class SearchFilterField : MonoBehaviour
    {
        public TMP_InputField inputField;

        private const float typingPauseSeconds = 0.5f;

        private InventoryIconData[] _source;
        private UnityAction<InventoryIconData[]> _onFinishedSearching;

        private string _pendingSearchText;
        private float _secondsBeforeSearch;

        public void Setup(InventoryIconData[] source, UnityAction<InventoryIconData[]> onFinishedSearching)
        {
            _source = source;
            _onFinishedSearching = onFinishedSearching;
        }

        /// <summary>
        /// Puts the text in the box, as if typed, and searches after the given seconds (at once for
        /// zero or less).
        /// </summary>
        public void ManualSearch(string searchText, float secondsBeforeSearch)
        {
            inputField.text = searchText;
            ScheduleSearch(searchText, secondsBeforeSearch);
        }

        void Awake()
        {
            inputField.onValueChanged.AddListener(OnInputChanged);
            inputField.onSubmit.AddListener(OnInputSubmitted);
        }

        void Update()
        {
            if (_pendingSearchText == null)
            {
                return;
            }

            _secondsBeforeSearch -= Time.deltaTime;
            if (_secondsBeforeSearch <= 0f)
            {
                string searchText = _pendingSearchText;
                _pendingSearchText = null;
                Search(searchText);
            }
        }

        void OnInputChanged(string text)
        {
            ScheduleSearch(text, typingPauseSeconds);
        }

        void OnInputSubmitted(string text)
        {
            ScheduleSearch(text, 0f);
        }

        void ScheduleSearch(string searchText, float secondsBeforeSearch)
        {
            if (secondsBeforeSearch <= 0f)
            {
                _pendingSearchText = null;
                Search(searchText);
                return;
            }

            _pendingSearchText = searchText ?? string.Empty;
            _secondsBeforeSearch = secondsBeforeSearch;
        }

        void Search(string searchText)
        {
            if (_onFinishedSearching == null)
            {
                return;
            }

            string trimmedText = searchText == null ? string.Empty : searchText.Trim();
            if (trimmedText == string.Empty || _source == null)
            {
                _onFinishedSearching(null);
                return;
            }

            List<InventoryIconData> results = new List<InventoryIconData>();
            foreach (InventoryIconData iconData in _source)
            {
                if (iconData.searchTags == null)
                {
                    continue;
                }

                foreach (string searchTag in iconData.searchTags)
                {
                    if (searchTag != null && searchTag.IndexOf(trimmedText, StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        results.Add(iconData);
                        break;
                    }
                }
            }

            _onFinishedSearching(results.ToArray());
        }
    }
}
