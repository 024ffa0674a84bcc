using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace ChefWars
{
    /// <summary>
    /// A row of buttons, one per category, each labelled and named with its text; a press calls
    /// back with that text (the scenes search for it).
    /// </summary>
    public class CategoryFilter : MonoBehaviour
    {
        public Button categoryButtonPrefab;

        private UnityAction<string> _onCategoryClicked;

        private List<Button> _categoryButtons = new List<Button>();

        /// <summary>
        /// Replaces the buttons of an earlier Setup. With sortAlphabetically the buttons are in
        /// text order, otherwise in the given order.
        /// </summary>
        public void Setup(string[] categories, UnityAction<string> onCategoryClicked, bool sortAlphabetically = false)
        {
            _onCategoryClicked = onCategoryClicked;

            List<string> categoryList = new List<string>(categories);
            if (sortAlphabetically)
            {
                categoryList.Sort(System.StringComparer.CurrentCulture);
            }

            for (int i = 0; i < categoryList.Count; i++)
            {
                if (i >= _categoryButtons.Count)
                {
                    Button newButton = Instantiate(categoryButtonPrefab);
                    newButton.transform.SetParent(transform);
                    newButton.transform.localScale = new Vector3(1f, 1f, 1f);
                    _categoryButtons.Add(newButton);
                }

                string category = categoryList[i];
                Button categoryButton = _categoryButtons[i];
                categoryButton.name = category;
                categoryButton.GetComponentInChildren<TMP_Text>().text = category;
                categoryButton.onClick.RemoveAllListeners();
                categoryButton.onClick.AddListener(() => OnCategoryClicked(category));
                categoryButton.gameObject.SetActive(true);
            }

            for (int i = categoryList.Count; i < _categoryButtons.Count; i++)
            {
                _categoryButtons[i].gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// The category buttons' press handler.
        /// </summary>
        public void OnCategoryClicked(string category)
        {
            if (_onCategoryClicked != null)
            {
                _onCategoryClicked(category);
            }
        }
    }
}
