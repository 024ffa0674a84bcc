// Stand-in for TextMesh Pro's TMPro.TMP_InputField: keeps its text and fires its events; the
// start's "type" command types into it with StandInTypeAndSubmit. Nothing is drawn.
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_InputField : Selectable
    {
        public class SubmitEvent : UnityEvent<string>
        {
        }

        public class OnChangeEvent : UnityEvent<string>
        {
        }

        public class SelectionEvent : UnityEvent<string>
        {
        }

        private string _text = "";
        private TMP_Text _textComponent;
        private bool _wasCanceled;

        private SubmitEvent _onSubmit = new SubmitEvent();
        private SelectionEvent _onSelect = new SelectionEvent();
        private SelectionEvent _onDeselect = new SelectionEvent();
        private OnChangeEvent _onValueChanged = new OnChangeEvent();

        public SubmitEvent onSubmit
        {
            get { return _onSubmit; }
            set { _onSubmit = value; }
        }

        public SelectionEvent onSelect
        {
            get { return _onSelect; }
            set { _onSelect = value; }
        }

        public SelectionEvent onDeselect
        {
            get { return _onDeselect; }
            set { _onDeselect = value; }
        }

        public OnChangeEvent onValueChanged
        {
            get { return _onValueChanged; }
            set { _onValueChanged = value; }
        }

        /// <summary>
        /// True when the last edit ended with the keyboard cancelled; never here.
        /// </summary>
        public bool wasCanceled
        {
            get { return _wasCanceled; }
        }

        /// <summary>
        /// Setting a different text shows it on textComponent and fires onValueChanged, as in TMP.
        /// </summary>
        public string text
        {
            get { return _text; }
            set
            {
                string newText = value ?? "";
                if (newText == _text)
                {
                    return;
                }

                _text = newText;
                textComponent.text = _text;
                _onValueChanged.Invoke(_text);
            }
        }

        /// <summary>
        /// The label that shows the text. The scene would hold it as a child; a child "Text" is made
        /// when none was set.
        /// </summary>
        public TMP_Text textComponent
        {
            get
            {
                if (_textComponent == null)
                {
                    GameObject label = new GameObject("Text");
                    label.transform.SetParent(transform);
                    _textComponent = label.AddComponent<TextMeshProUGUI>();
                    _textComponent.text = _text;
                }
                return _textComponent;
            }
            set { _textComponent = value; }
        }

        /// <summary>
        /// What the player does on the device: selects the field, types the text and presses the
        /// keyboard's submit key. Fires onSelect, onValueChanged (if the text changed) and onSubmit.
        /// </summary>
        public void StandInTypeAndSubmit(string text)
        {
            _wasCanceled = false;
            _onSelect.Invoke(_text);
            this.text = text;
            _onSubmit.Invoke(_text);
        }
    }
}
