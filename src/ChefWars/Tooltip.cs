/*
 * Fades a tooltip's background Image and child label in and out. Show fades both to full alpha and
 * starts a countdown, which Update decreases by frame time and ends by calling Hide once it drops
 * below zero. Hide stops the countdown and fades both out. Start caches the components and hides
 * at once, and Show or Hide called before that do nothing.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Wellador;
using RSG;
namespace ChefWars {
    public class Tooltip : MonoBehaviour {

        private TMP_Text _tooltipLabel;

        private Image _bgImage;

        private bool _isTimerRunning = false;

        private float _currentTime;

        public void SetText(string str) {
            _tooltipLabel.text = str;
        }

        public void Show(float secondsBeforeHiding, float showDuration = 0.25f) {
            if (_bgImage == null || _tooltipLabel == null) {
                return;
            }

            _bgImage.CrossFadeAlpha(1f, showDuration, false);
            _tooltipLabel.CrossFadeAlpha(1f, showDuration, false);

            _isTimerRunning = true;
            _currentTime = secondsBeforeHiding;
        }

        public void Hide(float hideDuration = 0.25f) {
            if (_bgImage == null || _tooltipLabel == null) {
                return;
            }

            _isTimerRunning = false;

            _bgImage.CrossFadeAlpha(0f, hideDuration, false);
            _tooltipLabel.CrossFadeAlpha(0f, hideDuration, false);
        }

        // Use this for initialization
        void Start() {
            _tooltipLabel = GetComponentInChildren<TMP_Text>();
            _bgImage = GetComponent<Image>();

            Hide(0f);
        }

        // Update is called once per frame
        void Update() {
            if (_isTimerRunning) {
                _currentTime -= Time.deltaTime;

                // With Show(2f), the tooltip starts fading out after about two seconds and is gone
                // 0.25 seconds later.
                if (_currentTime < 0f) {
                    Hide();
                }
            }
        }
    }
}
