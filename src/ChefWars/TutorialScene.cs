using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using TMPro;
using Wellador;
using Debug = Wellador.Debug;

namespace ChefWars
{
    /// <summary>
    /// Shows a tutorial section (tutorialId) or a chef's conversation (chefId and talkId) one page
    /// at a time: the speaker's pose, an optional picture, the line and the pointer. Each press of
    /// the screen goes to the next page; after the last one the scene closes and
    /// toCallOnSequenceEnded is called with the id that was shown. The pose and picture art comes
    /// from chef_poses_bundle, which SceneSwitcher loads for this scene.
    /// </summary>
    public class TutorialScene : SceneComponent
    {
        public Image chefImage;
        public Image tutorialImage;
        public TMP_Text dialogueLabel;
        // Placed at the page's pointerX, pointerY; hidden when both are 0.
        public GameObject pointer;

        string _tutorialId;
        string _chefId;
        string _talkId;
        UnityAction<string> _toCallOnSequenceEnded;

        TutorialPage[] _pages;
        Dictionary<string, Sprite> _sprites;
        int _currentPageIndex;
        bool _hasEnded;

        public override void ReceiveSceneParameters(SceneParameters sceneParameters)
        {
            // A tutorial sends tutorialId; a conversation sends chefId and talkId instead.
            _tutorialId = GetSceneParameter<string>("tutorialId", sceneParameters, true);
            _chefId = GetSceneParameter<string>("chefId", sceneParameters, true);
            _talkId = GetSceneParameter<string>("talkId", sceneParameters, true);
            _toCallOnSequenceEnded = GetSceneParameter<UnityAction<string>>("toCallOnSequenceEnded", sceneParameters, true);
        }

        bool IsConversation()
        {
            return _chefId != null && _talkId != null;
        }

        void Start()
        {
            MiscUtils.AssertIfNullFields(this, "chefImage", "tutorialImage", "dialogueLabel", "pointer");

            if (IsConversation())
            {
                _pages = Album.GenerateTutorialPages(_chefId, _talkId);
            }
            else
            {
                _pages = Game.GetComponent<TutorialManager>().GenerateTutorialPages(_tutorialId);
            }

            // Nothing to show still ends the sequence, so the caller goes on.
            if (_pages.Length <= 0)
            {
                Debug.LogError("TutorialScene: No pages for " + GetShownId());
                Game.instance.loadingOverlay.Hide();
                EndSequence();
                return;
            }

            List<string> spriteIds = new List<string>();
            foreach (TutorialPage page in _pages)
            {
                if (!string.IsNullOrEmpty(page.chefAnimState) && !spriteIds.Contains(page.chefAnimState))
                    spriteIds.Add(page.chefAnimState);
                if (!string.IsNullOrEmpty(page.image) && !spriteIds.Contains(page.image))
                    spriteIds.Add(page.image);
            }

            AssetBundleManager assetManager = Game.GetComponent<AssetBundleManager>();
            assetManager.FetchAssets<Sprite>(BundleType.CHEF_POSES_BUNDLE, spriteIds.ToArray(), false, false)
                .Then((Sprite[] sprites) =>
                {
                    _sprites = MiscUtils.CreateSpriteDictionary(sprites);
                    ShowPage(0);
                    Game.instance.loadingOverlay.Hide();
                })
                .Catch((Exception exception) =>
                {
                    // The lines still show, without their art.
                    Debug.LogError("TutorialScene: Could not fetch the art for " + GetShownId() + ": " + exception);
                    _sprites = new Dictionary<string, Sprite>();
                    ShowPage(0);
                    Game.instance.loadingOverlay.Hide();
                });
        }

        /// <summary>
        /// The screen's button: the next page, or the end after the last one. Presses before the
        /// pages are shown do nothing.
        /// </summary>
        public void OnNextButtonClicked()
        {
            if (_sprites == null || _hasEnded)
                return;

            if (_currentPageIndex + 1 < _pages.Length)
            {
                ShowPage(_currentPageIndex + 1);
            }
            else
            {
                EndSequence();
            }
        }

        void ShowPage(int pageIndex)
        {
            _currentPageIndex = pageIndex;
            TutorialPage page = _pages[pageIndex];

            chefImage.gameObject.SetActive(!string.IsNullOrEmpty(page.chefAnimState));
            if (!string.IsNullOrEmpty(page.chefAnimState))
                chefImage.sprite = GetSprite(page.chefAnimState);

            tutorialImage.gameObject.SetActive(!string.IsNullOrEmpty(page.image));
            if (!string.IsNullOrEmpty(page.image))
                tutorialImage.sprite = GetSprite(page.image);

            dialogueLabel.text = page.dialogue;

            bool hasPointer = page.pointerX != 0 || page.pointerY != 0;
            pointer.SetActive(hasPointer);
            if (hasPointer)
                pointer.transform.localPosition = new Vector3(page.pointerX, page.pointerY, 0);
        }

        Sprite GetSprite(string spriteId)
        {
            if (_sprites.ContainsKey(spriteId))
                return _sprites[spriteId];

            Debug.LogError("TutorialScene: No art " + spriteId + " in " + BundleType.CHEF_POSES_BUNDLE);
            return null;
        }

        string GetShownId()
        {
            if (IsConversation())
                return _talkId;

            return _tutorialId;
        }

        /// <summary>
        /// Closes the scene before the callback, so whatever the callback opens comes on top.
        /// </summary>
        void EndSequence()
        {
            _hasEnded = true;
            SceneManager.UnloadScene("TutorialScene");

            if (_toCallOnSequenceEnded != null)
                _toCallOnSequenceEnded(GetShownId());
        }
    }
}
