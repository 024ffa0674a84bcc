/*
 * Drives the chef album screen. Once the unlocked chefs' neutral pose sprites and the needed
 * postcard sprites are fetched from two asset bundles in sequence, it shows one unlocked chef's
 * name, title, biography, arrival countdown and the postcards that chef sent, split into three
 * gold slots and a row of normal thumbnails. Swipes and the previous/next buttons cycle through
 * the unlocked chefs, wrapping at both ends. While PostcardScene is topmost, they instead cycle
 * the opened postcard among all received postcards of its type. Both sprite dictionaries must be
 * filled before any update method runs, since those methods index them directly.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Rendering;
using TMPro;
using Wellador;
using RSG;
using Debug = Wellador.Debug;

namespace ChefWars
{
    public class AlbumScene : SceneComponent 
    {
        /////////////////////////////////////////////////////////////////////
        // Public editor references:
        /////////////////////////////////////////////////////////////////////

        public RectTransform detailsContainer;
        public TMP_Text chefNameLabel;
        public TMP_Text chefTitleLabel;
        public TMP_Text chefDescriptionLabel;
        public TMP_Text arrivalLabel;
        public Image chefPoseImage;

        /// <summary>
        /// Gold (aspiration) postcards go in the first container, all others in the second.
        /// </summary>
        public Transform goldPostcardsContainer;
        public Transform postcardsContainer;

        // Object to be used within the above containers
        public PostcardThumbnail postcardThumbnailPrefab;

        /// <summary>
        /// Position in player.unlockedChefs of the chef on screen; becomes -1 when _chefToShow is
        /// not unlocked, in which case nothing is drawn.
        /// </summary>
        private int _chefIndex = 0;
        /// <summary>
        /// Neutral pose sprites of the unlocked chefs, built from the first fetch;
        /// UpdateDetailsSection indexes it by pose id.
        /// </summary>
        private Dictionary<string, Sprite> _posesSprites;
        /// <summary>
        /// Postcard art plus the fixed blank, border and fallback sprites, looked up by id when
        /// thumbnails are set up and postcards are switched.
        /// </summary>
        private Dictionary<string, Sprite> _postcardSpriteDict;

        /// <summary>
        /// Type and index of the open postcard, used by SwitchShownPostcard. A thumbnail sets both
        /// when it opens its postcard; the index counts among all received postcards of that type.
        /// </summary>
        private PostcardType _shownPostcardType;
        private int _shownPostcardIndex;

        public override void ReceiveSceneParameters(SceneParameters sceneParameters)
        {
            // Kept for Start, which resolves the chef only after both bundles are loaded; if it
            // stays null, the first unlocked chef is shown.
            _chefToShow = GetSceneParameter<string>("chefToShow", sceneParameters, true);
        }

        private string _chefToShow = null;
        void Start () 
        {
            // Check that the editor references are set
            string[] notNullFields = {
                "detailsContainer",
                "chefNameLabel", 
                "chefTitleLabel",
                "chefDescriptionLabel",
                "arrivalLabel",
                "chefPoseImage",
                "goldPostcardsContainer",
                "postcardsContainer"
            };

            // Asserts on the listed inspector fields only; postcardThumbnailPrefab is not among
            // them.
            MiscUtils.AssertIfNullFields(this, notNullFields);

            // Register swipe callback
            ScreenSwipeDetector detector = gameObject.GetComponent<ScreenSwipeDetector>();
            // Swipes go through the same previous/next handlers as the buttons.
            detector.onSwipedHorizontally += OnSwipedHorizontally;

            Player player = Game.GetComponent<Player>();

            // Preload the poses and postcard sprites
            string[] poseIds = new string[player.unlockedChefs.Count];
            // poseIds follows the order of player.unlockedChefs, one neutral pose id per chef.
            int i = 0;
            foreach(string unlockedChefId in player.unlockedChefs)
            {
               poseIds[i] = SkinManager.GetPoseIdForChef(unlockedChefId, "neutral");
               i++;
            }

            // Fixed ids used later: france_paris is the fallback art in GetPostcardSprite, blank
            // fills empty gold slots, and the two borders frame normal and gold postcards.
            List<string> postcardIds = new List<string>();
            postcardIds.Add("france_paris");
            postcardIds.Add("blank");
            postcardIds.Add("border_normal");
            postcardIds.Add("border_gold");

            // Every received postcard is requested, whatever its sender, so paging to any chef
            // needs no further loading.
            foreach(PlayerPostcard postcard in player.receivedPostcards)
            {
                postcardIds.Add(postcard.id);
            }

            AssetBundleManager assetManager = Game.GetComponent<AssetBundleManager>();            
            // The pose bundle is fetched first, and the postcard bundle only after it resolves, so
            // both dictionaries exist before any section is drawn. A failure in either step skips
            // to Catch, which only logs and hides the overlay.
            assetManager
            .FetchAssets<Sprite>("chef_poses_bundle", poseIds, cacheAssets: false)
            .Then((Sprite[] sprites) => 
            {
                _posesSprites = MiscUtils.CreateSpriteDictionary(sprites);
                return assetManager.FetchAssets<Sprite>("postcards_bundle", postcardIds.ToArray());
            }).Then((Sprite[] sprites) => 
            {
                _postcardSpriteDict = MiscUtils.CreateSpriteDictionary(sprites);

                if(_chefToShow != null)
                {
                    // GetIndexByChefId returns -1 when the requested chef is not unlocked.
                    _chefIndex = GetIndexByChefId(_chefToShow);
                }

                Debug.Log("Chef index is " + _chefIndex);
                // Rejects that -1 and an empty unlocked list, leaving the sections undrawn instead
                // of indexing out of range.
                if(_chefIndex >= 0 && _chefIndex < player.unlockedChefs.Count)
                {
                    string chefId = player.unlockedChefs[_chefIndex];
                    UpdateDetailsSection(chefId);
                    UpdatePostcardsSection(chefId);
                }

                // The loading overlay is hidden on both the success path and the Catch path.
                Game.instance.loadingOverlay.Hide();

                // The first-time album tutorial starts only after the content is drawn, and only
                // until TutorialManager reports it finished.
                HandleTutorials();

            }).Catch((Exception exception) => 
            {
                Debug.LogError(exception.ToString());
                Game.instance.loadingOverlay.Hide();
            });
        }

        private void HandleTutorials()
        {
            TutorialManager tutorialManager = Game.GetComponent<TutorialManager>();
            if(!tutorialManager.HasFinishedTutorial(TutorialId.ALBUM_FIRST_TIME))
            {
                tutorialManager.StartTutorial(TutorialId.ALBUM_FIRST_TIME);
            }
        }

        private void OnSwipedHorizontally(int direction)
        {
            Debug.Log("SWIPED " + direction);
            // A positive direction goes to the previous chef or postcard and a negative one to the
            // next; zero changes nothing but still plays the whoosh below.
            if(direction > 0)
            {
                Debug.Log("PREVIOUS");
                OnPreviousButtonClicked();
            }
            else if(direction < 0)
            {
                Debug.Log("NEXT");
                OnNextButtonClicked();
            }

            // The whoosh plays on every swipe, including when the shown postcard did not change.
            AudioSource audio = gameObject.GetComponent<AudioSource>();
            SfxManager sfxManager = Game.GetComponent<SfxManager>();
            audio.PlayOneShot(sfxManager.GetPreloadedSfx(SfxList.WHOOSH));
        }

        public void OnPreviousButtonClicked()
        {
            Player player = Game.GetComponent<Player>();

            // While PostcardScene is on top, the arrows page through postcards rather than chefs.
            if(SceneManager.GetTopmostScene() != "PostcardScene")
            {
                // Wraps around: with 3 unlocked chefs, going back from index 0 gives index 2.
                _chefIndex--;
                if(_chefIndex < 0)
                {
                    _chefIndex = player.unlockedChefs.Count - 1;
                }

                string chefId = player.unlockedChefs[_chefIndex];
                UpdateDetailsSection(chefId);
                UpdatePostcardsSection(chefId);
            }
            else
            {
                // SwitchShownPostcard wraps an index that falls out of range.
                SwitchShownPostcard(_shownPostcardIndex - 1);
            }
        }

        public void OnNextButtonClicked()
        {
            Player player = Game.GetComponent<Player>();

            if(SceneManager.GetTopmostScene() != "PostcardScene")
            {
                // Wraps forward: with 3 unlocked chefs, index 2 plus one becomes 0.
                _chefIndex++;
                if(_chefIndex > player.unlockedChefs.Count - 1)
                {
                    _chefIndex = 0;
                }

                string chefId = player.unlockedChefs[_chefIndex];
                UpdateDetailsSection(chefId);
                UpdatePostcardsSection(chefId);
            }
            else
            {
                Debug.LogError("That");
                SwitchShownPostcard(_shownPostcardIndex + 1);
            }
        }

        /// <summary>
        /// Pages the open postcard among every received postcard of _shownPostcardType, from any
        /// sender, not only the chef on screen. The index wraps: with 4 gold postcards, 4 becomes 0
        /// and -1 becomes 3. The new postcard is shown by unloading PostcardScene and opening it
        /// again with the postcard's sprite, the matching border and its sender as chef id.
        /// </summary>
        private void SwitchShownPostcard(int postcardIndex)
        {
            Player player = Game.GetComponent<Player>();

            // The split keeps the order of player.receivedPostcards, which is the same order the
            // thumbnail click handler uses to compute _shownPostcardIndex.
            List<PlayerPostcard> aspirationPostcards = new List<PlayerPostcard>();
            List<PlayerPostcard> nonAspirationPostcards = new List<PlayerPostcard>();
            foreach(PlayerPostcard postcard in player.receivedPostcards)
            {
                if(postcard.isAspiration)
                {
                    aspirationPostcards.Add(postcard);
                }
                else
                {
                    nonAspirationPostcards.Add(postcard);
                }
            }

            PlayerPostcard nextPostcard = null;
            if(_shownPostcardType == PostcardType.GOLD)
            {
                if(postcardIndex >= aspirationPostcards.Count)
                {
                    postcardIndex = 0;
                }
                else if(postcardIndex < 0)
                {
                    postcardIndex = aspirationPostcards.Count - 1;
                }

                nextPostcard = aspirationPostcards[postcardIndex];
            }
            else
            {
                if(postcardIndex >= nonAspirationPostcards.Count)
                {
                    postcardIndex = 0;
                }
                else if(postcardIndex < 0)
                {
                    postcardIndex = nonAspirationPostcards.Count - 1;
                }

                nextPostcard = nonAspirationPostcards[postcardIndex];
            }

            // Landing on the current index after wrapping, for example when only one postcard of
            // that type exists, leaves the open scene untouched.
            if(postcardIndex == _shownPostcardIndex)
            {
                DebugOverlay.Log("The same. Returning.");
                return;
            }

            Sprite postcardSprite = GetPostcardSprite(nextPostcard);
            // The border follows the postcard's gold flag, as in the thumbnail setup.
            Sprite borderSprite = _postcardSpriteDict["border_normal"];
            if(nextPostcard.isAspiration)
            {
                borderSprite = _postcardSpriteDict["border_gold"];
            }

            string chefId = nextPostcard.sender;

            // Stored before the reload, so the next arrow press steps from this postcard.
            _shownPostcardIndex = postcardIndex;
            SceneManager.UnloadScene("PostcardScene");
            
            SceneSwitcher.ShowPostcardScene(nextPostcard, postcardSprite, borderSprite, chefId, 0, false);
        }

        /// <summary>
        /// Linear search that returns the position of the first matching id in
        /// player.unlockedChefs, or -1 when none matches.
        /// </summary>
        private int GetIndexByChefId(string chefId)
        {
            Player player = Game.GetComponent<Player>();

            int index = 0;
            foreach(string unlockedChefId in player.unlockedChefs)
            {
                if(unlockedChefId == chefId)
                {
                    return index;
                }

                index++;
            }

            return -1;
        }

        /// <summary>
        /// Redraws the postcard area for one chef. Normal thumbnails are reused by the names
        /// Postcard0, Postcard1 and so on. All of them are hidden first, then the needed ones are
        /// shown again in receive order, and missing ones are instantiated. The gold area always
        /// holds three slots, GoldPostcard0 to GoldPostcard2, each reset to a blank gold-bordered
        /// card, so unfilled slots look empty.
        /// </summary>
        private void UpdatePostcardsSection(string chefId)
        {
            Player player = Game.GetComponent<Player>();

            // Reset all postcards
            int resetCount = 0;
            // The loop stops at the first missing name, so it relies on the names being contiguous
            // from 0.
            while(true)
            {
                Transform oldChild = postcardsContainer.Find("Postcard" + resetCount);
                if(oldChild == null)
                {
                    break;
                }

                oldChild.gameObject.SetActive(false);
                resetCount++;
            }

            // Reset gold postcards
            for(int i = 0; i < 3; i++)
            {
                PostcardThumbnail thumbnail = null;

                Transform oldChild = goldPostcardsContainer.Find("GoldPostcard" + i);
                if(oldChild == null)
                {
                    // A slot is created the first time it is needed and found by name on later
                    // redraws.
                    thumbnail = GameObject.Instantiate(postcardThumbnailPrefab);
                    thumbnail.name = "GoldPostcard" + i;
                    thumbnail.transform.SetParent(goldPostcardsContainer);
                    thumbnail.transform.localScale = new Vector3(1, 1, 1);
                }
                else
                {
                    thumbnail = oldChild.GetComponent<PostcardThumbnail>();
                }

                Sprite emptySprite = _postcardSpriteDict["blank"];
                Sprite borderSprite = _postcardSpriteDict["border_gold"];
                // Clears any handler left by the chef shown before, so an empty slot does nothing
                // when tapped.
                thumbnail.SetOnClickListener(null);
                thumbnail.SetupSprites(PostcardType.GOLD, emptySprite, borderSprite);
            }

            // Separate counters pick the next free slot in each container; only the sender filter
            // below decides which postcards count.
            int normalIndex = 0;
            int goldIndex = 0;
            foreach(PlayerPostcard postcard in player.receivedPostcards)
            {
                if(postcard.sender != chefId)
                {
                    continue;
                }

                PostcardThumbnail thumbnail = null;

                Transform oldChild = null;
                if(postcard.isAspiration)
                {
                    oldChild = goldPostcardsContainer.Find("GoldPostcard" + goldIndex);
                }
                else
                {
                    oldChild = postcardsContainer.Find("Postcard" + normalIndex);
                }

                // Reused thumbnails are reactivated because the reset above hid every normal one.
                if(oldChild != null)
                {
                    thumbnail = oldChild.gameObject.GetComponent<PostcardThumbnail>();
                    thumbnail.gameObject.SetActive(true);
                }

                // Reached only when no slot with the expected name exists; new thumbnails are
                // named after the normal counter.
                if(thumbnail == null)
                {
                    thumbnail = GameObject.Instantiate(postcardThumbnailPrefab);
                    thumbnail.name = "Postcard" + normalIndex;
                }

                // Determine the postcard and border
                bool isSpecial = postcard.isAspiration;
                Sprite postcardSprite = GetPostcardSprite(postcard);
                Sprite borderSprite = _postcardSpriteDict["border_normal"];

                PostcardType postcardType = PostcardType.NORMAL;

                if(isSpecial)
                {
                    postcardType = PostcardType.GOLD;
                    borderSprite = _postcardSpriteDict["border_gold"];  
                }

                thumbnail.SetupSprites(postcardType, postcardSprite, borderSprite);   
                thumbnail.SetOnClickListener(() => 
                {                    
                    AudioSource audio = gameObject.GetComponent<AudioSource>();
                    SfxManager sfxManager = Game.GetComponent<SfxManager>();
                    audio.PlayOneShot(sfxManager.GetPreloadedSfx(SfxList.BUTTON_CHOOSE));

                    _shownPostcardType = postcardType;
                    // Position among all received postcards with the same gold flag, matching the
                    // lists SwitchShownPostcard builds. Example: for received postcards normal A,
                    // gold B, normal C, clicking C gives index 1.
                    _shownPostcardIndex = player.receivedPostcards.FindAll(received => received.isAspiration == postcard.isAspiration).IndexOf(postcard);

                    SceneSwitcher.ShowPostcardScene(postcard, postcardSprite, borderSprite, chefId, 0, false);
                });

                // Gold slots already sit in their container, so only normal thumbnails are
                // reparented, with their scale reset to 1 after SetParent.
                if(isSpecial)
                {
                    goldIndex++;    
                }
                else 
                {
                    thumbnail.transform.SetParent(postcardsContainer);
                    thumbnail.transform.localScale = new Vector3(1, 1, 1);
                    normalIndex++;
                }
            }
        }
        
        /// <summary>
        /// Fills the chef panel with the pose image, then the record's name, title and biography,
        /// plus an arrival line for a traveling chef. If no record is found, only an error is
        /// logged. The layout rebuild at the end runs in either case, so container sizes follow the
        /// new text at once.
        /// </summary>
        private void UpdateDetailsSection(string chefId)
        {
            Sprite neutralPose = _posesSprites[SkinManager.GetPoseIdForChef(chefId, "neutral")];
            if(neutralPose != null)
            {
                chefPoseImage.sprite = neutralPose;

                // Populate chef details
                Game.instance.chefRecords.GetRecordById(chefId).Match(
                (Chef chef) => 
                {
                    // Set arrival time
                    Player player = Game.GetComponent<Player>();
                    // Hidden by default; shown only for the first traveling entry of this chef
                    // whose remaining time is not negative.
                    arrivalLabel.gameObject.SetActive(false);
                    foreach(TravelingChef traveling in player.travelingChefs)
                    {
                        int remainingSeconds = traveling.GetArrivalRemainingTime();
                        if(remainingSeconds >= 0 && traveling.chefId == chef.id)
                        {
                            arrivalLabel.gameObject.SetActive(true);
                            Game.GetComponent<LocalizationManager>()
                            .GetLocalizedText("UI_ARRIVES_IN", Game.GetComponent<AssetBundleManager>()).Then((string text) => 
                            {
                                // The prefix arrives asynchronously, and the countdown is
                                // formatted once when it resolves; this class does not refresh it
                                // afterwards.
                                arrivalLabel.text = text + " " + traveling.GetArrivalRemainingTimeFormatted();
                            }).Catch((Exception exception) => 
                            {
                                Debug.LogError("Could not get the localized text for UI_ARRIVES_IN. " + exception);
                            });

                            // Stops at the first match, so a chef listed twice in travelingChefs
                            // gets one label.
                            break;
                        }
                    }

                    chefNameLabel.text = chef.name;
                    chefTitleLabel.text = chef.title;
                    chefDescriptionLabel.text = chef.biography;
                }, 
                () => 
                {
                    Debug.LogError("Could not get the record for " + chefId);
                });
            }

            LayoutRebuilder.ForceRebuildLayoutImmediate(detailsContainer);
        }

        /// <summary>
        /// Unknown ids fall back to the france_paris sprite, which Start adds to the fetch list.
        /// </summary>
        private Sprite GetPostcardSprite(PlayerPostcard postcard)
        {
            Sprite postcardSprite = null;

            if(_postcardSpriteDict.ContainsKey(postcard.id))
            {
                postcardSprite = _postcardSpriteDict[postcard.id];
            }
            else
            {
                postcardSprite = _postcardSpriteDict["france_paris"];
            }

            return postcardSprite;
        }
    }
}
