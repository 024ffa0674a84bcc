// Stand-in for TextMesh Pro's TMPro.TMP_Dropdown: keeps its options and value and fires
// onValueChanged as TMP does. Nothing is drawn.
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_Dropdown : Selectable
    {
        public class OptionData
        {
            private string _text;

            public string text
            {
                get { return _text; }
                set { _text = value; }
            }
        }

        public class DropdownEvent : UnityEvent<int>
        {
        }

        private List<OptionData> _options = new List<OptionData>();
        private int _value;
        private DropdownEvent _onValueChanged = new DropdownEvent();

        public List<OptionData> options
        {
            get { return _options; }
            set { _options = value; }
        }

        public DropdownEvent onValueChanged
        {
            get { return _onValueChanged; }
            set { _onValueChanged = value; }
        }

        /// <summary>
        /// As in TMP: setting the same value or setting it with no options does nothing; otherwise
        /// the value is clamped to the options and onValueChanged fires.
        /// </summary>
        public int value
        {
            get { return _value; }
            set
            {
                if (value == _value || _options.Count == 0)
                {
                    return;
                }

                _value = value < 0 ? 0 : (value > _options.Count - 1 ? _options.Count - 1 : value);
                _onValueChanged.Invoke(_value);
            }
        }

        public void AddOptions(List<OptionData> options)
        {
            _options.AddRange(options);
        }

        /// <summary>
        /// Removes the options and sets the value back to 0 without firing onValueChanged, as in TMP.
        /// </summary>
        public void ClearOptions()
        {
            _options.Clear();
            _value = 0;
        }
    }
}
