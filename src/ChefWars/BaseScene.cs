/*
 * Runs the player's home base screen. Start chains asset and record loads through promises, lays
 * out furniture, collectible sprites and chef characters, and then hands control to tutorials,
 * daily login, quests and notices. The loads run in a fixed order: the theme background and
 * furniture sprites, up to sixteen random recipe, ingredient and trinket sprites each, any missing
 * record tables, chef skeletons, postcard art and music. Only after all of them does Start call
 * SetupScene and then HandleAfterSetup. Postcards from travelling chefs are gathered into
 * _arrivedPostcards, and OpenMailScene plays them one after another through _postcardQueue while
 * watching for level-ups. Delayed actions use _promiseTimer, which only advances when Update ticks
 * it every frame.
 */
namespace ChefWars
{
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using Wellador;
using TMPro;
using RSG;
using Spine.Unity;
using UnityEngine.UI;
using GameAnalyticsSDK;

public class BaseScene : SceneComponent
{

    /// <summary>
    /// Per-theme object containers. SetupScene switches off every entry whose name differs from the
    /// active theme's container name.
    /// </summary>
    public GameObject[] objectContainerList;
    public GameObject dropUpContainer;
    public SpriteRenderer backgroundRenderer;
    public TMP_Text chefCountLabel;
    public TMP_Text recipeCountLabel;
    public TMP_Text ingredientCountLabel;
    public TMP_Text progressCountLabel;
    public TMP_Text trinketsCountLabel;
    public MailboxIcon mailboxIcon;
    public GameObject tutorialArrow;
    public HelpOverlayButton helpOverlayButton;
    public GameObject questsIndicator;

    /// <summary>
    /// The active theme's container, found by name in SetupScene. Object lookups, character spots
    /// and departure_area are all searched under it.
    /// </summary>
    private GameObject _objectsContainer;

    /// <summary>
    /// Chef skeletons fetched near the end of Start's chain. GetSkeletonDataFor searches this array
    /// by asset name.
    /// </summary>
    private SkeletonDataAsset[] _skeletonDataArray;
    /// <summary>
    /// Furniture sprites named collectible_&lt;theme&gt;_&lt;object&gt;, matched by
    /// GetBaseObjectSpriteFor.
    /// </summary>
    private Sprite[] _baseObjectSprites;
    /// <summary>
    /// Postcard art keyed by sprite name. It is set only when postcards were waiting at load time,
    /// and OpenMailScene, the only reader, returns early when there are none.
    /// </summary>
    private Dictionary<string, Sprite> _postcardSprites;
    /// <summary>
    /// SetupScene consumes these three lists from the front, removing each sprite it assigns. After
    /// setup they hold only the sprites that found no slot.
    /// </summary>
    private List<Sprite> _recipeSprites;
    private List<Sprite> _ingredientSprites;
    private List<Sprite> _trinketSprites;

    private bool _isDropUpContainerShown;

    /// <summary>
    /// Postcards waiting to be shown from the mailbox. Start and HandleArrivingPostcards fill it,
    /// and ToCallOnMailSequenceEnded sets it to null.
    /// </summary>
    private List<PlayerPostcard> _arrivedPostcards;
    /// <summary>
    /// Set by OnLeveledUp while that handler is attached in OpenMailScene. It decides whether the
    /// mail sequence ends with the rewards scene or a video ad prompt.
    /// </summary>
    private bool _onLeveledUpDuringSequence;
    /// <summary>
    /// Drives every delayed call in this class. It only advances when Update ticks it.
    /// </summary>
    private PromiseTimer _promiseTimer;
    /// <summary>
    /// Chef shown leaving at departure_area. Null means no chef is departing, and the luggage is
    /// then hidden.
    /// </summary>
    private string _departingChef;
    private List<CharacterPosition> _characterPositions;

    /// <summary>
    /// One entry per arrived postcard, in _arrivedPostcards order. _currentPostcardSequenceIndex
    /// points at the one being shown.
    /// </summary>
    private List<PostcardQueue> _postcardQueue;
    private int _currentPostcardSequenceIndex;

    /// <summary>
    /// Static, so the value survives reloads of this scene. The daily login and quests scene are
    /// shown only on the first setup after the START tutorial, not on every return to the base.
    /// </summary>
    public static bool _hasBeenSetup = false;

    /// <summary>
    /// Final ordered list of chef spots built by SetupScene. It is null until setup has run.
    /// </summary>
    public List<CharacterPosition> characterPositions
    {
        get
        {
            return _characterPositions;
        }
    }

    public override void ReceiveSceneParameters(SceneParameters sceneParameters)
    {
        // Read when the scene is opened, before Start runs its load chain. SetupScene and the
        // skeleton fetch treat a null value as no departing chef.
        _departingChef = GetSceneParameter<string>("departingChef", sceneParameters, true);
    }

    /// <summary>
    /// Does all loading as one promise chain, so nothing on screen is laid out until every step has
    /// resolved.
    /// </summary>
    private void Start()
    {
        // Inspector fields that must be assigned. AssertIfNullFields checks them by name, so
        // renaming one of these fields means updating its string here too.
        string[] fieldsToCheck = new string[]
        {
            "objectContainerList",
            "backgroundRenderer",
            "dropUpContainer",
            "chefCountLabel",
            "recipeCountLabel",
            "ingredientCountLabel",
            "mailboxIcon",
            "tutorialArrow",
            "helpOverlayButton",
            "trinketsCountLabel"
        };
        MiscUtils.AssertIfNullFields(this, fieldsToCheck);

        // The drop-up panel starts hidden, which matches _isDropUpContainerShown starting false.
        dropUpContainer.SetActive(false);

        _promiseTimer = new PromiseTimer();

        var player = Game.GetComponent<Player>();

        _arrivedPostcards = new List<PlayerPostcard>();

        // Postcards left unopened in earlier sessions are queued again, alongside any that arrive
        // during this load.
        var unopenedPostcards = player.GetUnopenedPostcards();
        if (unopenedPostcards.Length > 0)
        {
            foreach (var postcard in unopenedPostcards)
            {
                _arrivedPostcards.Add(postcard);
            }
        }

        // "floor" always counts as available but has no collectible sprite, so it is left out of
        // the asset ids below. The Contains check keeps each furniture name only once, and only
        // furniture of the current theme is taken.
        var availableObjects = new List<string>(new string[]{"floor"});
        foreach (var furniture in player.purchasedFurnitures)
        {
            if (furniture.theme == player.currentActiveTheme && !availableObjects.Contains(furniture.name))
            {
                availableObjects.Add(furniture.name);
            }
        }

        var objectAssetIds = new List<string> ();
        for (var i = 0; i < availableObjects.Count; i++)
        {
            var availableObject = availableObjects[i];
            if (availableObject == "floor")
            {
                continue;
            }

            // Example: theme garden with furniture table gives collectible_garden_table, the same
            // pattern GetBaseObjectSpriteFor matches later.
            objectAssetIds.Add("collectible_" + player.currentActiveTheme + "_" + availableObject);
        }

        // Filled in a later step of the chain and read in the final step, so it is declared
        // outside the lambdas.
        string[] availableChefs = null;

        var localizationManager = Game.GetComponent<LocalizationManager>();
        var assetManager = Game.GetComponent<AssetBundleManager> ();
        // Each Then step starts only after the previous fetch resolves, and a rejection anywhere
        // skips straight to the Catch at the end. The order matters because later steps read
        // fields and locals set by earlier ones.
        assetManager.FetchAsset<Sprite>("base_" + player.currentActiveTheme + "_bundle", "collectible_" + player.currentActiveTheme + "_bg", false, true).Then((bgSprite) =>
            {
                DebugOverlay.Log("BaseScene: Finished fetching the theme assets.", true, 2);
                backgroundRenderer.sprite = bgSprite;
                return assetManager.FetchAssets<Sprite>("base_" + player.currentActiveTheme + "_bundle", objectAssetIds.ToArray(), false, true);
            }).Then((baseObjectSprites) =>
            {              
              DebugOverlay.Log("BaseScene: Finished fetching the base related bundles.", true, 2);
                _baseObjectSprites = baseObjectSprites;

                var recipeIds = new List<string>();
                var unlockedRecipeIds = player.unlockedRecipes.ToArray();

                if (unlockedRecipeIds.Length > 0)
                {
                    // The shuffle runs on a clone, so a random subset is picked without passing
                    // player.unlockedRecipes itself to ShuffleArray.
                    string[] cloneArray = (string[])unlockedRecipeIds.Clone();
                    MiscUtils.ShuffleArray(cloneArray);

                    foreach (var cloneId in cloneArray)
                    {
                        // Avoid loading too many assets
                        if (recipeIds.Count > 15)
                        {
                          // The check runs before adding, so at most 16 ids are kept: the
                          // seventeenth pass sees Count 16 and stops.
                          break;
                        }

                        recipeIds.Add(cloneId);
                    }
                }
             
                return assetManager.FetchAssets<Sprite>(new string[]{BundleType.RECIPES_BUNDLE}, recipeIds.ToArray(), false, true);
            }).Then((recipeSprites) =>
            {
                DebugOverlay.Log("BaseScene: Finished fetching the recipe assets.", true, 2);
                // A null result becomes an empty list, so the Count checks in SetupScene never
                // meet a null list.
                if(recipeSprites != null)
                {
                  DebugOverlay.Log("BaseScene: Has recipe sprites, saving to _ingredientSprites", true, 2);
                  _recipeSprites = new List<Sprite>(recipeSprites);
                }
                else
                {
                  DebugOverlay.Log("BaseScene: Has no recipe sprites, Creating a new list for _ingredientSprites", true, 2);
                  _recipeSprites = new List<Sprite>();                
                }

                // Ingredients use the same random pick of at most 16 ids as recipes, from a
                // shuffled clone.
                var ingredientIds = new List<string>();
                var unlockedIngredientIds = player.unlockedIngredients.ToArray();
                if (unlockedIngredientIds.Length > 0)
                {
                    string[] cloneArray = (string[])unlockedIngredientIds.Clone();
                    MiscUtils.ShuffleArray(cloneArray);

                    foreach (var cloneId in cloneArray)
                    {
                        // Avoid loading too many assets
                        if (ingredientIds.Count > 15)
                        {
                          break;
                        }

                        ingredientIds.Add(cloneId);
                    }
                }

                return assetManager.FetchAssets<Sprite>(new string[]{"ingredients_bundle"}, ingredientIds.ToArray(), false, true);
            }).Then((ingredientSprites) =>
            {                
                DebugOverlay.Log("BaseScene: Finished fetching the ingredient assets..", true, 2);
                
              if(ingredientSprites != null)
              {
                DebugOverlay.Log("BaseScene: Has ingredient sprites, saving to _ingredientSprites", true, 2);
                _ingredientSprites = new List<Sprite>(ingredientSprites);
              }
              else
              {
                DebugOverlay.Log("BaseScene: Has no ingredient sprites, Creating a new list for _ingredientSprites", true, 2);
                _ingredientSprites = new List<Sprite>();                
              }

              DebugOverlay.Log("BaseScene: Saved ingredient sprites.", true, 2);

              // Holds trinket image names rather than trinket ids, because the image name is what
              // is fetched from the trinkets bundle.
              var trinketsToShow = new List<string>();

              if(player.unlockedTrinkets != null && player.unlockedTrinkets.Count > 0)
              {
                  var unlockedTrinkets = player.unlockedTrinkets.ToArray();
                  string[] cloneArray = (string[])unlockedTrinkets.Clone();

                  if(cloneArray == null)
                  {
                      DebugOverlay.LogError("BaseScene: Could not clone unlockedTrinkets");
                  }

                  MiscUtils.ShuffleArray(cloneArray);
                  DebugOverlay.Log("BaseScene: Finished shuffling unlockedTrinkets array clone.", true, 2);

                  foreach (var cloneId in cloneArray)
                  {                  
                    // Avoid loading too many assets
                    if (trinketsToShow.Count > 15)
                    {
                      break;
                    }

                    DebugOverlay.Log("BaseScene: Getting the trinketRecord for " + cloneId, true, 2);

                    // Unknown trinket ids are logged and skipped, so fewer than 16 images may be
                    // requested.
                    Game.instance.trinketRecords.GetRecordById(cloneId).Match
                    (
                        (Trinket trinket) => {
                            DebugOverlay.Log("BaseScene: Adding to trinketsToShow " + trinket.image, true, 2);
                            trinketsToShow.Add(trinket.image);
                        },
                        () => {
                            DebugOverlay.LogError("Cannot get trinket for " + cloneId);
                        }
                    );                    
                  }

                  return assetManager.FetchAssets<Sprite>(BundleType.TRINKETS_BUNDLE, trinketsToShow.ToArray(), false, true);
              }
              else
              {
                DebugOverlay.Log("BaseScene: No trinket assets to load.", true, 2);
                // An already resolved promise carrying null keeps the chain's shape when there are
                // no trinkets. The next step turns the null into an empty list.
                Promise<Sprite[]> promise = new Promise<Sprite[]>();
                promise.Resolve(null);
                return promise;
              }                
            }).Then((trinketSprites) => {

              DebugOverlay.Log("BaseScene: Finished fetching the trinket assets.", true, 2);
              if(trinketSprites != null)
              {
                DebugOverlay.Log("BaseScene: Has trinket sprites, saving to _trinketSprites", true, 2);
                _trinketSprites = new List<Sprite>(trinketSprites);
              }
              else
              {
                DebugOverlay.Log("BaseScene: Has no trinket sprites, Creating a new _trinketSprites", true, 2);
                _trinketSprites = new List<Sprite>();                
              }

              DebugOverlay.Log("BaseScene: Loading the ingredient record.", true, 2);
              // Each record table is loaded only if it is missing on Game.instance, otherwise a
              // resolved promise keeps the chain going. UpdateCountLabels, HandleArrivingPostcards
              // and OpenMailScene read these tables.
              if(Game.instance.ingredientJsonRecords == null)
              {
                return Game.instance.LoadIngredientRecord();
              }
              else
              {
                Promise promise = new Promise();
                promise.Resolve();
                return promise;
              }
            }).Then(() => {              

              DebugOverlay.Log("BaseScene: Finished loading the ingredient records.", true, 2);
              if(Game.instance.recipeJsonRecords == null)
              {
                  return Game.instance.LoadRecipeRecord();
              }
              else
              {
                Promise promise = new Promise();
                promise.Resolve();
                return promise;
              }              
            }).Then(() => { 

              DebugOverlay.Log("BaseScene: Finished loading the recipe records.", true, 2);
              if(Game.instance.postcardJsonRecords == null)
              {
                DebugOverlay.Log("BaseScene: Attempting to load the postcard records.", true, 2);
                return Game.instance.LoadPostcardRecord();
              }
              else
              {
                Promise promise = new Promise();
                promise.Resolve();
                return promise;
              }
            }).Then(() => { 
                DebugOverlay.Log("BaseScene: Finished loading the postcard records.", true, 2);

                // Postcards are gathered before ClearArrivedChefs runs. Otherwise a chef that has
                // arrived would be removed before its due postcard was picked up.
                HandleArrivingPostcards();
                ClearArrivedChefs();

                availableChefs = player.GetAvailableChefs();
                // The shuffled chef order decides which chef SetupScene tries to place first.
                MiscUtils.ShuffleArray(availableChefs);

                // The skeleton ids to fetch: one per available chef, plus the departing chef if
                // there is one.
                var skeletonDataIds = new List<string>();
                for (var i = 0; i < availableChefs.Length; i++)
                {
                  skeletonDataIds.Add(SkinManager.GetSkeletonDataIdForChef(availableChefs[i]));
                }

                // The departing chef's skeleton is requested too, so SetupScene can place that
                // chef at the departure area.
                if (_departingChef != null)
                {
                    skeletonDataIds.Add(SkinManager.GetSkeletonDataIdForChef(_departingChef));
                }
             
                var bundles = new List<string>();
                // One bundle per unlocked chef, and empty ids are skipped. Example: chef baker
                // with skin gold gives chef_spine_baker_gold_bundle, and with the default skin
                // chef_spine_baker_bundle.
                foreach (string chefId in player.unlockedChefs)
                {
                    if (chefId == string.Empty)
                    {
                        continue;
                    }

                    string bundle = "chef_spine_" + chefId;
                    string equippedSkin = SkinManager.GetEquippedSkinForChef(chefId);
                    if (equippedSkin != "default")
                    {
                        bundle += "_" + equippedSkin;
                    }

                    bundle += "_bundle";
                    bundles.Add(bundle);
                }
                return assetManager.FetchAssets<Spine.Unity.SkeletonDataAsset> (bundles.ToArray(), skeletonDataIds.ToArray(), false, true);
            }).Then((tSkeletonDataArray) =>
                {
                    DebugOverlay.Log("BaseScene: Finished loading chef skeleton data assets..", true, 2);
                    _skeletonDataArray = tSkeletonDataArray;

                    // Postcard art is fetched only when postcards are waiting. The france_paris
                    // image and both borders are always added, because OpenMailScene uses them as
                    // the fallback picture and the frames.
                    if (_arrivedPostcards != null && _arrivedPostcards.Count > 0)
                    {
                        var postcardIds = new List<string>();
                        postcardIds.Add("france_paris");
                        postcardIds.Add("border_normal");
                        postcardIds.Add("border_gold");

                        foreach (PlayerPostcard postcard in _arrivedPostcards)
                        {
                            postcardIds.Add(postcard.id);
                        }

                        return assetManager.FetchAssets<Sprite>(BundleType.POSTCARDS_BUNDLE, postcardIds.ToArray(), true, false);
                    }
                    else
                    {
                        Promise<Sprite[]> promise = new Promise<Sprite[]>();
                        promise.Resolve(null);
                      return promise;
                    }
                }).Then((sprites) =>
                {
                  DebugOverlay.Log("BaseScene: Finished loading the postcard sprite assets.", true, 2);
                    if (sprites != null)
                    {
                        // Keyed by sprite name so OpenMailScene can look art up by postcard id.
                        _postcardSprites = MiscUtils.CreateSpriteDictionary (sprites);
                    }

                    var bgmManager = Game.GetComponent<BGMManager>();
                    return bgmManager.LoadAudioClips();
                }).Then(() => {    

                    DebugOverlay.Log("BaseScene: Finished loading the audio clips.", true, 2);

                    var bgmManager = Game.GetComponent<BGMManager>();
                    // Music is started only if nothing is playing, so a track already running
                    // carries on.
                    if (bgmManager.currentlyPlaying == null)
                    {
                        bgmManager.PlayNextBgm();
                    }
                
                    UpdateCountLabels();

                    // availableChefs was filled in an earlier step of this chain.
                    if (availableChefs != null && availableObjects != null)
                    {
                        SetupScene(availableChefs, availableObjects.ToArray());
                    }
                    // Hints are generated only after the scene is laid out.
                    var baseHintManager = this.gameObject.GetComponent<BaseHintManager>();
                    baseHintManager.GenerateHint();
                    HandleAfterSetup();
                }).Catch(exception => {
                    DebugOverlay.LogError("Cannot load. " + exception);
                    Game.instance.loadingOverlay.Hide();
                });
    }

    private void Update()
    {
        // Ticking the timer here is what makes every WaitFor in this class resolve.
        if (_promiseTimer != null)
            _promiseTimer.Update(Time.deltaTime);

        if (Input.GetKeyUp(KeyCode.Escape))
        {
            // Only quit when no other scene is shown on top
            if (SceneManager.GetTopmostScene(true) == "BaseScene")
            {
                System.Diagnostics.Process.GetCurrentProcess().Kill();
            }
        }
    }

    /// <summary>
    /// Runs once the base is laid out and decides which flow follows: the START tutorial, the
    /// one-time FAME3 arrow, and on first setup the daily login and quests chain.
    /// </summary>
    private void HandleAfterSetup()
    {
        DebugOverlay.Log("BaseScene: Handling aftre setup.", true, 1);

        // The arrow is hidden first and shown again only in the single FAME3 case below.
        tutorialArrow.SetActive(false);

        TutorialManager tutorialManager = Game.GetComponent<TutorialManager>();
        // Until the START tutorial is finished it replaces the rest of this flow, and when it ends
        // the quiz list opens.
        if (!tutorialManager.HasFinishedTutorial(TutorialId.START))
        {
            tutorialManager.StartTutorial(TutorialId.START, () =>
                {
                    SceneSwitcher.SwitchToQuizListScene();
                });
        }
        else
        {
            // The arrow shows once: FAME3_END is marked right away, so it will not come back on
            // the next visit.
            if (tutorialManager.HasFinishedTutorial(TutorialId.FAME3) && !tutorialManager.HasFinishedTutorial(TutorialId.FAME3_END))
            {
                tutorialArrow.SetActive(true);
                tutorialManager.MarkAsFinished(TutorialId.FAME3_END);
            }

            UpdateQuestsIndicator();
            // Runs once per process, see _hasBeenSetup. With a daily login, the quests scene and
            // the flag wait until the login closes; otherwise they happen now. Closing the quests
            // scene starts the store and rating notice chain.
            if (!_hasBeenSetup)
            {
          				if (DailyLoginManager.CanShowDailyLogin())
          				{
          				  DebugOverlay.Log("BaseScene: Showing Daily Login.", true, 1);
                    DailyLoginManager.ShowDailyLogin(() =>
                        {
                      DebugOverlay.Log("BaseScene: Showing Quests Scene.", true, 1);
                            SceneSwitcher.SwitchToQuestsScene(HandleShowingStoreNotice);
                            _hasBeenSetup = true;
                        });
          				}
          				else
          				{
                  DebugOverlay.Log("BaseScene: Showing Quests Scene.", true, 1);
                    SceneSwitcher.SwitchToQuestsScene(HandleShowingStoreNotice);
                    _hasBeenSetup = true;
          				}
            }
        }
    }

    /// <summary>
    /// First link of the notice chain after the quests scene closes. Whether or not the store
    /// notice shows, the flow moves on to the rating notice.
    /// </summary>
    private void HandleShowingStoreNotice()
    {
        Player player = Game.GetComponent<Player>();
        TutorialManager tutorialManager = Game.GetComponent<TutorialManager>();

        int minLevel = Game.instance.globalConfig.noticeStoreMinLevel;
        int freq = Game.instance.globalConfig.noticeStoreFrequency;

        // Both confirm and the no-notice path continue with HandleShowingRatingNotice. With a null
        // cancel label only the header, message and confirm texts are localized.
        HandleNoticeLogic(
            ref player.noticeStoreLastLevel, minLevel, freq,
            "UI_NOTICE_STORE_HEADER", "UI_NOTICE_STORE_MESSAGE", "UI_OK", HandleShowingRatingNotice,
            null, HandleShowingRatingNotice,
            "Images/egg_icon");
    }

    /// <summary>
    /// Last link of the notice chain. Each path, whether sure, later or no notice, ends by
    /// refreshing the quests indicator.
    /// </summary>
    private void HandleShowingRatingNotice()
    {
        Player player = Game.GetComponent<Player>();
        TutorialManager tutorialManager = Game.GetComponent<TutorialManager>();

        HandleNoticeLogic(
            ref player.noticeRatingLastLevel, Game.instance.globalConfig.noticeRatingMinLevel, Game.instance.globalConfig.noticeRatingFrequency,
            "UI_NOTICE_RATING_HEADER", "UI_NOTICE_RATING_MESSAGE", "UI_SURE", () =>
            {
                string link = "http://www.studio.example/";
                // The store page opened is MarketLinks.ANDROID, because the value assigned just
                // above is overwritten.
                link = MarketLinks.ANDROID;
                Application.OpenURL(link);

                UpdateQuestsIndicator();
            }, "UI_LATER", UpdateQuestsIndicator,
            "Images/ui_map_icon_base2");
    }

    /// <summary>
    /// Shows a notice at most once per threshold, with thresholds at minLevel, minLevel+frequency
    /// and so on below 100. Example: minLevel 5, frequency 5, lastLevel 7, fame 11. i=5 is reached
    /// but not above 7, while i=10 is both, so the notice shows and lastLevel becomes 11. If no
    /// notice shows, toCallOnCancelled runs so the chain continues.
    /// </summary>
    private void HandleNoticeLogic(ref int lastLevel, int minLevel, int frequency, string headerStr, string messageStr, string confirmStr, UnityAction toCallOnConfirmed, string cancelStr, UnityAction toCallOnCancelled, string spriteId)
    {
        // The cancel button text is only requested when a cancel label is given.
        string[] localizationIds = cancelStr != null ? new string[] { headerStr, messageStr, confirmStr, cancelStr } : new string[] { headerStr, messageStr, confirmStr };

        Player player = Game.GetComponent<Player>();

        // A fame level no higher than the stored one never shows a notice.
        if (player.currentFameLevel > lastLevel)
        {
            for (int i = minLevel; i < 100; i += frequency)
            {
                if (player.currentFameLevel >= i)
                {
                    // lastLevel 0 means the notice has never been shown, so any threshold already
                    // reached qualifies.
                    if (lastLevel == 0 || i > lastLevel)
                    {
                        Sprite sprite = Resources.Load<Sprite>(spriteId);

                        // lastLevel is a ref to a Player field, so this writes the player's value
                        // directly. It is written before the notice appears, so closing the notice
                        // either way still counts as shown.
                        lastLevel = (int)player.currentFameLevel;
                        NotificationScene.LocalizeThenCreateAndShow
                        (
                            localizationIds, null,
                            () =>
                            {
                                // Close the notification scene
                                SceneManager.UnloadScene("NotificationScene");
                                // Saving happens only on confirm. The cancel path keeps the new
                                // lastLevel in memory without a save here.
                                Player.Save(player);
                                toCallOnConfirmed();
                            },
                            () =>
                            {
                                // Close the notification scene
                                SceneManager.UnloadScene("NotificationScene");
                                if (toCallOnCancelled != null)
                                {
                                    toCallOnCancelled();
                                }
                            },
                            sprite,
                            null, false, false, true
                        );

                        // Returns so that at most one notice is raised per call and the fallback
                        // call below does not also run.
                        return;
                    }
                }
            }
        }

        // No threshold was newly reached, so the flow goes straight to the follow-up step.
        toCallOnCancelled();
    }

    private void UpdateQuestsIndicator()
    {
        var player = Game.GetComponent<Player>();

        // Hidden first, so it clears when no quest is complete any more.
        questsIndicator.SetActive(false);

        if (player != null && player.ongoingQuests != null)
        {
            foreach (var ongoingQuest in player.ongoingQuests)
            {
                // Quests with a target of 0 never light the indicator.
                if (ongoingQuest.target > 0 && ongoingQuest.progress >= ongoingQuest.target)
                {
                    questsIndicator.SetActive(true);
                    break;
                }
            }
        }
    }

    private void UpdateCountLabels()
    {
        var player = Game.GetComponent<Player>();

        // Each label reads unlocked / total, such as 12 / 40. The ingredient and recipe tables
        // must already be loaded, which Start's chain makes sure of before calling this.
        chefCountLabel.text = player.unlockedChefs.Count.ToString() + " / " + Game.instance.chefRecords.GetRecordsCount();
        ingredientCountLabel.text = player.unlockedIngredients.Count.ToString() + " / " + Game.instance.ingredientJsonRecords.GetRecordsCount();
        recipeCountLabel.text = player.unlockedRecipes.Count.ToString() + " / " + Game.instance.recipeJsonRecords.GetRecordsCount();

        float progressPercentage = ProgressScene.ComputeProgressPercentage();
        // F2 gives two decimals, so 37.5 becomes 37.50%.
        progressCountLabel.text = progressPercentage.ToString ("F2") + "%";

        trinketsCountLabel.text = player.unlockedTrinkets.Count.ToString() + " / " + Game.instance.trinketRecords.GetRecordsCount();
    }

    /// <summary>
    /// Lays out the base after all loads: picks the theme container, shows owned furniture, fills
    /// object positions with collectible sprites, places chefs, and sets up the mailbox and
    /// departure area.
    /// </summary>
    private void SetupScene(string[] availableChefs, string[] availableObjectIds)
    {
        DebugOverlay.Log("BaseScene: Setting up the scene.", true, 1);
        // A FrontCanvas still in the scene is destroyed before the base is shown.
        GameObject frontCanvas = GameObject.Find("FrontCanvas");
        if (frontCanvas != null)
        {
            GameObject.Destroy(frontCanvas);
        }

        var player = Game.GetComponent<Player>();
        DebugOverlay.Log("BaseScene: Hiding Loading Overlay.", true, 1);
        // The overlay is hidden here after a successful load; the Catch in Start hides it on
        // failure.
        Game.instance.loadingOverlay.Hide();

        var mainObjectPositions = new List<ObjectPosition>();
        var characterPositionTier1 = new List<CharacterPosition>();

        // Shuffling the object ids changes the order in which their object positions are collected
        // below.
        MiscUtils.ShuffleArray(availableObjectIds);

        // The container name is the theme id after CapitalizeFirstLetters followed by
        // ObjectsContainer. Containers with any other name are switched off.
        var objectContainerId = MiscUtils.CapitalizeFirstLetters(player.currentActiveTheme) + "ObjectsContainer";
        _objectsContainer = GameObject.Find(objectContainerId);
        foreach (var objectContainer in objectContainerList)
        {
            if (objectContainer.name != objectContainerId)
            {
                objectContainer.SetActive(false);
            }
        }

        var ownedObjectIds = new List<string>(availableObjectIds);

        var baseObjects = _objectsContainer.gameObject.GetComponentsInChildren<BaseObject>();
        MiscUtils.ShuffleArray(baseObjects);

        var characterPositionTier2 = new List<CharacterPosition>();

        // Chef spots are ranked in three tiers. Priority spots on owned objects come first, then
        // other spots on owned objects in reverse of the order met, since each is inserted at the
        // front, then spots on objects the player does not own.
        foreach (var baseObject in baseObjects)
        {

            foreach (var characterPosition in baseObject.characterPositions)
            {
                if (ownedObjectIds.Contains(baseObject.name))
                {
                    if (characterPosition.isPlacementPriority)
                    {
                        characterPositionTier2.Add(characterPosition);
                    }
                    else 
                    {
                        characterPositionTier1.Insert(0, characterPosition);
                    }
                }
                else
                {
                    characterPositionTier1.Add(characterPosition);
                }
            }
        }

        // Puts the priority tier in front of the rest to give the final order that chefs fill from
        // the start.
        characterPositionTier1 = new List<CharacterPosition>(characterPositionTier2.ToArray().Concat(characterPositionTier1));

        foreach (var availableObjectId in availableObjectIds)
        {
            // Objects are found by child name directly under the container. A missing child is
            // logged and skipped.
            Transform tFound = _objectsContainer.transform.Find(availableObjectId);
            if (tFound == null)
            {
                Wellador.Debug.LogWarning("Could not get the object " + availableObjectId);
                continue;
            }

            var baseObject = tFound.GetComponent<BaseObject>();
            // No sprite was requested for "floor", so GetBaseObjectSpriteFor finds none and passes
            // null.
            baseObject.Setup(GetBaseObjectSpriteFor(availableObjectId));
            baseObject.gameObject.SetActive(true);

            foreach (var objectPosition in baseObject.objectPositions)
            {
                if (baseObject == null)
                {
                    continue;
                }

                // Priority positions go to the front so they receive sprites first.
                if (objectPosition.isPlacementPriority)
                {
                    mainObjectPositions.Insert(0, objectPosition);
                }
                else
                {
                    mainObjectPositions.Add(objectPosition);
                }

            }                        
        }

        // Each position takes the first remaining sprite of its type. A position whose type has
        // run out stays empty, and the loop stops once all three lists are empty.
        foreach (var objectPosition in mainObjectPositions)
        {
            var objectPositionType = objectPosition.objectPositionType;
            // Mixed slots pick one of their two types with equal odds. Random.Range with int
            // bounds excludes 2, so it returns 0 or 1.
            if (objectPositionType == ObjectPositionType.RECIPE_OR_INGREDIENT)
            {
                if (UnityEngine.Random.Range(0, 2) == 0)
                {
                    objectPositionType = ObjectPositionType.RECIPE;
                }
                else
                {
                    objectPositionType = ObjectPositionType.INGREDIENT;
                }
            }
            else if (objectPositionType == ObjectPositionType.RECIPE_AND_TRINKET)
            {
                if (UnityEngine.Random.Range(0, 2) == 0)
                {
                    objectPositionType = ObjectPositionType.RECIPE;
                }
                else
                {
                    objectPositionType = ObjectPositionType.TRINKET;
                }
            }

            if (_recipeSprites.Count > 0 && objectPositionType == ObjectPositionType.RECIPE)
            {
                // Taking from the front and then removing keeps any sprite from being used twice.
                Sprite sprite = _recipeSprites[0];
                objectPosition.AssignSprite(sprite);
                _recipeSprites.Remove(sprite);

                if (_recipeSprites.Count <= 0 && _ingredientSprites.Count <= 0 && _trinketSprites.Count <= 0)
                {
                    // Filling stops once every sprite list has run out.
                    break;
                }
            }
            else if (_ingredientSprites.Count > 0 && objectPositionType == ObjectPositionType.INGREDIENT)
            {
                Sprite sprite = _ingredientSprites[0];
                objectPosition.AssignSprite(sprite);
                _ingredientSprites.Remove(sprite);

                if (_recipeSprites.Count <= 0 && _ingredientSprites.Count <= 0 && _trinketSprites.Count <= 0)
                {
                    break;
                }                
            }
            else if (_trinketSprites.Count > 0 && objectPositionType == ObjectPositionType.TRINKET)
            {
                Sprite sprite = _trinketSprites[0];
                objectPosition.AssignSprite(sprite);
                _trinketSprites.Remove(sprite);

                if (_recipeSprites.Count <= 0 && _ingredientSprites.Count <= 0 && _trinketSprites.Count <= 0)
                {
                    break;
                }
            }
        }

        // Chefs are placed in list order, and chefIndex advances only on a successful assign. A
        // spot that refuses the current chef is skipped and the same chef tries the next spot.
        // Example: chefs A and B, spots s1 refusing A, s2 and s3, so A goes to s2 and B to s3.
        int chefIndex = 0;
        foreach (var characterPosition in characterPositionTier1)
        {
            if (chefIndex >= availableChefs.Length)
            {
                break;
            }

            var chefId = availableChefs[chefIndex];

            if (characterPosition.CanAssignChef(chefId))
            {
                characterPosition.AssignChef(chefId, GetSkeletonDataFor(chefId), this);
                chefIndex++;
            }
        }

        // Kept for the click toggles and the characterPositions property.
        _characterPositions = characterPositionTier1;

        // Clicks are enabled half a second later, through the timer that Update ticks.
        _promiseTimer.WaitFor(0.5f).Then(() => 
                                         {
                                            EnableCharacterClicking();
                                         });

        // Change mailbox if there are arrived postcards
        if (_arrivedPostcards.Count > 0)
        {
            mailboxIcon.SetToFull();

            SfxManager sfxManager = Game.GetComponent<SfxManager>();
            AudioSource audioSource = Game.GetComponent<AudioSource>();

            // The medal sound plays once when the mailbox turns full.
            audioSource.PlayOneShot(sfxManager.GetPreloadedSfx(SfxList.MEDAL));
        }

        // departure_area is expected under the active container, while its luggage fader may be
        // absent.
        var departurePosition = _objectsContainer.transform.Find("departure_area");
        var luggageFader = departurePosition.GetComponentInChildren<SpriteRendererFader>();

        if (_departingChef != null)
        {
            var characterPosition = departurePosition.GetComponentInChildren<CharacterPosition>();
            // The departing chef goes to the departure spot with an extra false argument, unlike
            // the chefs placed above.
            characterPosition.AssignChef(_departingChef, GetSkeletonDataFor(_departingChef), this, false);

            // After three seconds the chef, and the luggage if there is any, fade from 1 to 0 over
            // 0.75 seconds.
            _promiseTimer.WaitFor(3.0f).Then(() => 
                                             {
                                                var skeletonAnimationFader = departurePosition.GetComponentInChildren<SkeletonAnimationFader>();
                                                skeletonAnimationFader.FadeTo(1.0f, 0.0f, 0.75f);

                                                if (luggageFader != null)
                                                {
                                                    luggageFader.FadeTo(1.0f, 0.0f, 0.75f);
                                                }
                                             });
        }
        else
        {
            if (luggageFader != null)
            {
                // Without a departing chef the luggage is hidden.
                luggageFader.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Both click toggles walk _characterPositions, which stays null until SetupScene sets it.
    /// </summary>
    private void EnableCharacterClicking()
    {
        foreach (CharacterPosition cp in _characterPositions)
        {
            cp.enableClicking();
        }
    }

    private void DisableCharacterClicking()
    {
        foreach (CharacterPosition cp in _characterPositions)
        {
            cp.disableClicking();
        }
    }

    /// <summary>
    /// Drops travelling chefs whose arrival time has run out, saving only when at least one was
    /// removed.
    /// </summary>
    private void ClearArrivedChefs()
    {
        var player = Game.GetComponent<Player>();

        var arrivedTravelingChefs = new List<TravelingChef>();
        
        // Arrived chefs are collected first and removed afterwards, so player.travelingChefs is
        // not changed while it is being enumerated.
        foreach (TravelingChef travelingChef in player.travelingChefs)
        {
            if (travelingChef.GetArrivalRemainingTime() <= 0)
            {
                arrivedTravelingChefs.Add(travelingChef);
            }
        }

        if (arrivedTravelingChefs.Count > 0)
        {
            foreach (TravelingChef arrivedTraveling in arrivedTravelingChefs)
            {
                player.travelingChefs.Remove(arrivedTraveling);
            }

            Player.Save(player);
        }
    }

    /// <summary>
    /// Turns due postcards from travelling chefs into arrived postcards, then records every waiting
    /// postcard on the player and saves.
    /// </summary>
    private void HandleArrivingPostcards()
    {
        var player = Game.GetComponent<Player>();

        foreach (TravelingChef travelingChef in player.travelingChefs)
        {
            // isPostcardReceived keeps a chef's postcard from arriving a second time on later
            // loads.
            if (travelingChef.isPostcardReceived)
            {
                continue;
            }

            if (travelingChef.GetPostcardRemainingTime() <= 0)
            {
                var postcard = travelingChef.GetPlayerPostcard(Game.instance.postcardJsonRecords);

                // Skips a postcard that _arrivedPostcards already contains.
                if (!_arrivedPostcards.Contains(postcard))
                {
                    _arrivedPostcards.Add(postcard);
                }

                travelingChef.isPostcardReceived = true;
            }
        }

        if (_arrivedPostcards != null && _arrivedPostcards.Count > 0)
        {
            // New postcards are added to the player, while ones it already has are marked unopened
            // again.
            foreach (var postcard in _arrivedPostcards)
            {
                PlayerPostcard existingPostcard = player.GetPostcard(postcard.id, postcard.sender);
                if (existingPostcard == null)
                {
                    player.AddPostcard(postcard);
                }
                else
                {
                    existingPostcard.isOpened = false;
                }

                DebugOverlay.Log("Postcard " + postcard.id + " has arrived.", true, 1);
            }

            Player.Save(player);
        }
    }

    /// <summary>
    /// Linear search by asset name. It returns null when the chef's skeleton was not fetched.
    /// </summary>
    private SkeletonDataAsset GetSkeletonDataFor (string chefId)
    {
        string skeletonDataId = SkinManager.GetSkeletonDataIdForChef(chefId);
        foreach (var skeletonData in _skeletonDataArray)
        {
            if (skeletonData.name == skeletonDataId)
            {
                return skeletonData;
            }
        }
        return null;
    }

    /// <summary>
    /// Uses the same name pattern as the asset ids built in Start. It returns null when no fetched
    /// sprite matches.
    /// </summary>
    private Sprite GetBaseObjectSpriteFor (string objectId)
    {
        var player = Game.GetComponent<Player>();

        foreach (var sprite in _baseObjectSprites)
        {
            if (sprite.name == "collectible_" + player.currentActiveTheme + "_" + objectId)
            {
                return sprite;
            }
        }
        return null;
    }

    public void OpenInventionScene()
    {
        tutorialArrow.SetActive(false);
        // The scene's close callback refreshes the quests indicator and the count labels.
        SceneSwitcher.SwitchToInventionScene(Game.instance.recipeJsonRecords, null, () =>
        {
            UpdateQuestsIndicator();
            UpdateCountLabels();
        });
    }

    public void OpenTrinketsScene()
    {
        SceneSwitcher.SwitchToTrinketsScene();
    }

    public void OpenProgressScene()
    {
        SceneSwitcher.SwitchToProgressScene();
    }

    public void GoToMainScene()
    {
        SceneSwitcher.SwitchToMainScene();
    }

    public void OpenIngredientsScene()
    {
        SceneSwitcher.SwitchToIngredientsScene(Game.instance.ingredientJsonRecords);
    }

    public void OpenRecipesScene()
    {
        SceneSwitcher.SwitchToRecipesScene(false, null, null);
    }

    public void OpenPackingScene()
    {
        // Clicks stay off while packing and come back one second after the packing scene's
        // callback runs.
        DisableCharacterClicking();

        SceneSwitcher.SwitchToPackingScene(() =>
        {

            _promiseTimer.WaitFor(1.0f).Then(() =>
            {
                EnableCharacterClicking();
            });

        });
    }

    public void SwitchToQuizListScene()
    {
        SceneSwitcher.SwitchToQuizListScene();
    }

    public void OpenQuestsScene()
    {
        SceneSwitcher.SwitchToQuestsScene(UpdateQuestsIndicator);
    }

    public void OpenAlbumScene()
    {
        SceneSwitcher.SwitchToAlbumScene(null);
    }

    public void OpenMailScene()
    {
        // With nothing waiting the mailbox does nothing, including after a finished sequence has
        // set the list to null.
        if (_arrivedPostcards == null || _arrivedPostcards.Count == 0)
        {
            return;
        }

        DisableCharacterClicking();

        var player = Game.GetComponent<Player>();

        // The handler is attached only while fame rewards are added and the first postcard is
        // shown. Any level-up raised in that window sets _onLeveledUpDuringSequence.
        player.onLeveledUp += OnLeveledUp;
        _onLeveledUpDuringSequence = false;

        _postcardQueue = new List<PostcardQueue>();

        int index = 0;
        foreach (var postcard in _arrivedPostcards)
        {
            Chef chef = null;
            Game.instance.chefRecords.GetRecordById(postcard.sender).MatchSome((tChef) => {
                chef = tChef;
            });

            Sprite sprite = null;
            // Postcards without their own art use the france_paris image, and aspiration postcards
            // get the gold border instead of the normal one.
            if (_postcardSprites.ContainsKey(postcard.id))
            {
                sprite = _postcardSprites[postcard.id];
            }
            else
            {
                sprite = _postcardSprites["france_paris"];
            }

            Sprite borderSprite = _postcardSprites["border_normal"];
            if (postcard.isAspiration)
            {
                borderSprite = _postcardSprites["border_gold"];
            }

            // Fame stays 0 when the postcard record is missing. The reward is added to the
            // player's total now, before any postcard is on screen.
            int fameRewardCount = 0;
            Game.instance.postcardJsonRecords.GetRecordById(postcard.id).Match(
                (Postcard tPostcard) => {
                    fameRewardCount = tPostcard.fame;
                },
                () => {
                    Wellador.Debug.LogError("Cannot get the id for postcard " + postcard.id);
                }
            );
            
            player.currentFameCount += (uint)fameRewardCount;

            // A progression event is sent for every postcard, and a fame resource event only when
            // the postcard gave fame.
            GameAnalytics.NewProgressionEvent(GAProgressionStatus.Complete, "Postcard", chef.id, postcard.id);

            if (fameRewardCount > 0)
            {
                GameAnalytics.NewResourceEvent(GAResourceFlowType.Source, "Fame", fameRewardCount, "Postcard", postcard.id);
            }

            UnityAction toCallOnSequenceEnded = null;
            // Only the last entry carries the end callback; with three postcards that is index 2.
            if (index >= _arrivedPostcards.Count - 1)
            {
                toCallOnSequenceEnded = ToCallOnMailSequenceEnded;
            }

            _postcardQueue.Add(new PostcardQueue(postcard, sprite, borderSprite, chef.id, fameRewardCount, true, toCallOnSequenceEnded, true));
            
            // Marks both the queued postcard and the player's stored copy as opened.
            postcard.isOpened = true;
            PlayerPostcard existingPostcard = player.GetPostcard(postcard.id, postcard.sender);
            if (existingPostcard != null)
            {
                existingPostcard.isOpened = true;
            }
            index++;
        }

        // Shows the first postcard. Its close callback, GoToNextPostcardSequence, shows each next
        // one in turn.
        _currentPostcardSequenceIndex = 0;
        var postcardQueue = _postcardQueue[_currentPostcardSequenceIndex];

        SceneSwitcher.ShowPostcardScene(postcardQueue.postcard, postcardQueue.sprite, postcardQueue.borderSprite, postcardQueue.chefId, postcardQueue.gainedFame, postcardQueue.playConfetti, GoToNextPostcardSequence, postcardQueue.isCalledFromMailbox);
        player.onLeveledUp -= OnLeveledUp;

        // Saved once for all postcards after fame and opened flags changed, and the mailbox goes
        // back to empty.
        Player.Save(player, true);
        mailboxIcon.SetToEmpty();
    }

    private void GoToNextPostcardSequence ()
    {
        // Runs after each postcard closes. Past the last one it ends the sequence.
        _currentPostcardSequenceIndex++;

        if (_currentPostcardSequenceIndex < _postcardQueue.Count)
        {
            var postcardQueue = _postcardQueue[_currentPostcardSequenceIndex];
            SceneSwitcher.ShowPostcardScene(postcardQueue.postcard, postcardQueue.sprite, postcardQueue.borderSprite, postcardQueue.chefId, postcardQueue.gainedFame, postcardQueue.playConfetti, GoToNextPostcardSequence, postcardQueue.isCalledFromMailbox);
        }
        else
        {
            ToCallOnMailSequenceEnded();
        }
    }

    private void OnLeveledUp (uint amount)
    {
      _onLeveledUpDuringSequence = true;
    }

    private void ToCallOnMailSequenceEnded()
    {
        var questManager = Game.GetComponent<QuestManager>();
        // Quests get the postcards before the list is cleared. The null then makes OpenMailScene
        // return early until Start fills the list again.
        questManager.HandleTravelQuest(_arrivedPostcards.ToArray());
        _arrivedPostcards = null;

        // A level-up during the sequence shows the rewards scene and resets the flag; otherwise a
        // video ad prompt is raised.
        if (_onLeveledUpDuringSequence)
        {
          RewardsScene.CreateAndShow(null);
          _onLeveledUpDuringSequence = false;
        }
        else
        {
          var adsManager = Game.GetComponent<AdsManager>();
          adsManager.PromptVideoAd(false);
        }

        UpdateQuestsIndicator();

        // Character clicks return one second after the sequence ends.
        _promiseTimer.WaitFor(1.0f).Then(() =>
        {
          EnableCharacterClicking();
        });
    }

    public void OpenDropUpContainer()
    {
        // Counts are refreshed each time the panel opens, so they reflect changes made in other
        // scenes.
        UpdateCountLabels();
        dropUpContainer.SetActive(true);
        _isDropUpContainerShown = true;
    }

    public void CloseDropupContainer()
    {
        dropUpContainer.SetActive(false);
        _isDropUpContainerShown = false;
    }

    /// <summary>
    /// Toggles the panel using _isDropUpContainerShown, which both open and close keep in step with
    /// its active state.
    /// </summary>
    public void OnDropUpContainerClicked()
    {
        if (_isDropUpContainerShown)
        {
            CloseDropupContainer();
        }
        else
        {
            OpenDropUpContainer();
        }
    }

}
}
