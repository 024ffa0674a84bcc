/*
 * Shows a popup by pushing NotificationScene. CreateAndShow packs the title, message, button
 * labels and callbacks, icon, sound and effect flags into SceneParameters under fixed key names
 * and hands them to SceneManager. LocalizeThenCreateAndShow first turns string ids into localized
 * texts and then calls CreateAndShow. The scene instance reads the same keys back into its private
 * fields in ReceiveSceneParameters, and Start builds the UI from those fields, so the key names in
 * both methods must match and the parameters must arrive before Start runs. OnDestroy detaches the
 * button listeners that Start added.
 */
using Wellador;
using RSG;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Debug = Wellador.Debug;
using TMPro;

namespace ChefWars
{
    public class NotificationScene : SceneComponent
    {
        public TMP_Text titleLabel;
        public TMP_Text mainLabel;
        public Image iconImage;
        public Button button1;
        public Button button2;
        public GameObject sunburst;
        public GameObject confetti;

        // intialized by scene receving parameters
        private string _titleString;
        private string _mainString;
        private Sprite _iconSprite;
        private bool _enableSunburst;
        private bool _enableConfetti;
        private AudioClip _audioClipToPlay;

        private string _button1String;
        private string _button2String;

        private UnityAction _toCallOnButton1Clicked;
        private UnityAction _toCallOnButton2Clicked;

        /// <summary>
        /// The ids are positional: index 0 is the title, 1 the message, 2 the first button label
        /// and 3 the second, and each entry of variables fills in the id at the same index. For
        /// example, MainScene passes three ids, so texts has length 3, button2String stays null and
        /// the popup gets one button. At least two ids are needed, because texts[0] and texts[1]
        /// are read without a check. A localization failure is only logged, and no popup appears.
        /// </summary>
        public static void LocalizeThenCreateAndShow(string[] ids, LocalizationVariables[] variables = null,
                                                     UnityAction tToCallOnButton1Clicked = null, UnityAction tToCallOnButton2Clicked = null,
                                                     Sprite tIconSprite = null, AudioClip audioClipToPlay = null ,bool enableSunburst = false, bool enableConfetti = false,
                                                     bool isQueued = true)
        {
            AssetBundleManager assetManager = Game.GetComponent<AssetBundleManager>();
            LocalizationManager localizationManager = Game.GetComponent<LocalizationManager>();
            localizationManager.GetLocalizedTexts(ids, assetManager, variables).Then(delegate (string[] texts)
             {
                 // localized
                 string button1String = null;
                 if (texts.Length >= 3)
                 {
                     button1String = texts[2];
                 }

                 string button2String = null;
                 if (texts.Length >= 4)
                 {
                     button2String = texts[3];
                 }

                 CreateAndShow(texts[0], texts[1], button1String,
                               tToCallOnButton1Clicked, button2String, tToCallOnButton2Clicked,
                               tIconSprite, audioClipToPlay, enableSunburst, enableConfetti, isQueued);
             }).Catch(delegate (System.Exception exception) 
             {
                    Debug.LogError(exception);
             });
        }

        /// <summary>
        /// The property names of the anonymous object are the keys that ReceiveSceneParameters
        /// looks up, so renaming one here but not there leaves that field at its default. isQueued
        /// true sends the scene to SceneManager.QueueScene and false sends it to
        /// SceneManager.LoadScene; both use LoadSceneType.PUSH.
        /// </summary>
        public static void CreateAndShow(string tTitleString, string tMainString, string tButton1String,
                                         UnityAction tToCallOnButton1Clicked = null, string tButton2String = null, UnityAction tToCallOnButton2Clicked = null,
                                         Sprite tIconSprite = null, AudioClip audioClipToPlay = null, bool enableSunburst = false, bool enableConfetti = false, bool isQueued = true)
        {
            SceneParameters sceneParameters = new SceneParameters(new { 
                                                                    titleString = tTitleString, 
                                                                    mainString = tMainString,
                                                                    toCallOnButton1Clicked = tToCallOnButton1Clicked,
                                                                    button1String = tButton1String,
                                                                    toCallOnButton2Clicked = tToCallOnButton2Clicked,
                                                                    button2String = tButton2String,
                                                                    iconSprite = tIconSprite,
                                                                    audioClipToPlay = audioClipToPlay,
                                                                    enableSunburst = enableSunburst,
                                                                    enableConfetti = enableConfetti
                                                                  });
            
            if (isQueued)
            {
                SceneManager.QueueScene("NotificationScene", sceneParameters, null, Wellador.LoadSceneType.PUSH);
            }
            else
            {
                SceneManager.LoadScene("NotificationScene", sceneParameters, null, Wellador.LoadSceneType.PUSH);
            }
        }

        /// <summary>
        /// The keys read with the trailing true argument are the ones CreateAndShow lets callers
        /// leave out. The title, the message and the first button label are read without it.
        /// </summary>
        public override void ReceiveSceneParameters(SceneParameters sceneParameters)
        {
            _titleString = GetSceneParameter<string>("titleString", sceneParameters);
            _mainString = GetSceneParameter<string>("mainString", sceneParameters);
            _iconSprite = GetSceneParameter<Sprite>("iconSprite", sceneParameters, true);
            _audioClipToPlay = GetSceneParameter<AudioClip>("audioClipToPlay", sceneParameters, true);
            _button1String = GetSceneParameter<string>("button1String", sceneParameters);
            _button2String = GetSceneParameter<string>("button2String", sceneParameters, true);
            _enableSunburst = GetSceneParameter<bool>("enableSunburst", sceneParameters, true);
            _enableConfetti = GetSceneParameter<bool>("enableConfetti", sceneParameters, true);

            _toCallOnButton1Clicked = GetSceneParameter<UnityAction>("toCallOnButton1Clicked", sceneParameters, true);
            _toCallOnButton2Clicked = GetSceneParameter<UnityAction>("toCallOnButton2Clicked", sceneParameters, true);
        }

        void Start()
        {
            // These names are passed as strings to MiscUtils.AssertIfNullFields, so they must
            // match the public field names exactly.
            string[] fields = {"titleLabel", "mainLabel","iconImage", "button1", "button2", "sunburst", "confetti"};
            MiscUtils.AssertIfNullFields(this, fields);

            button1.GetComponentInChildren<TMP_Text>().text = _button1String;
            // A null second label is the only thing that hides the second button, and that is how
            // a one-button popup is made.
            if(_button2String!=null)
            {
                button2.GetComponentInChildren<TMP_Text>().text = _button2String;
            }
            else
            {
                button2.gameObject.SetActive(false);
            }
            
            // A supplied callback replaces the default close action instead of running beside it.
            // It must unload NotificationScene itself if the popup should go away, as the
            // callbacks in MainScene do.
            if(_toCallOnButton1Clicked != null)
            {
                button1.onClick.AddListener(_toCallOnButton1Clicked);
            }
            else
            {
                button1.onClick.AddListener(CloseNotificationScene);
            }

            if (_toCallOnButton2Clicked != null)
            {
                button2.onClick.AddListener(_toCallOnButton2Clicked);
            }
            else
            {
                button2.onClick.AddListener(CloseNotificationScene);
            }

            // Without an icon, the parent of iconImage is switched off, so the whole icon holder
            // disappears instead of showing an empty image.
            if (_iconSprite != null)
            {
                iconImage.sprite = _iconSprite;
                iconImage.preserveAspect = true;

                iconImage.GetComponent<Animator>().SetTrigger("EnterTrigger");
            }
            else
            {
                iconImage.transform.parent.gameObject.SetActive(false);
            }

            titleLabel.text = _titleString;
            mainLabel.text = _mainString;

            // The null checks let a layout without sunburst or confetti objects still accept these
            // flags.
            if(_enableSunburst && sunburst!=null)
            {
                sunburst.SetActive(true);
            }

            if(_enableConfetti && confetti!=null)
            {
                confetti.SetActive(true);
            }

            if(_audioClipToPlay!=null)
            {
                // The clip plays once on the AudioSource found through Game.GetComponent, not on
                // any source in this scene.
                AudioSource audioSource = Game.GetComponent<AudioSource>();
                audioSource.PlayOneShot(_audioClipToPlay);
            }
        }

        void CloseNotificationScene()
        {
            SceneManager.UnloadScene("NotificationScene");
        }

        /// <summary>
        /// Runs the SceneComponent cleanup first, then drops every listener on both buttons,
        /// including the caller's callbacks.
        /// </summary>
        void OnDestroy()
        {
            base.OnDestroy(); // from inherited class SceneComponent

            button1.onClick.RemoveAllListeners();
            button2.onClick.RemoveAllListeners();
        }
    }
}
