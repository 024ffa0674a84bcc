/*
 * Shows ingredient hints in a thought bubble over a chef in the base scene. GenerateHint builds a
 * list of InventionHint entries from the recipes InventionManager selects out of a shuffled copy
 * of all recipes and the player's unlocked ingredients. Update then cycles each entry through a
 * wait phase and a 10 second display phase, using the shared index, timer and _isWaiting flag.
 * Clicking the bubble asks the player to pay one gem, then opens the invention scene with that
 * recipe's ingredient names preselected.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using ChefWars;
using Wellador;
using GameAnalyticsSDK;
using Debug = Wellador.Debug;

namespace ChefWars
{
public class BaseHintManager : MonoBehaviour {

  /// <summary>
  /// Stays null until GenerateHint runs, and is replaced on each call.
  /// </summary>
  private List<InventionHint> _inventionHints;

  /// <summary>
  /// Seconds. The first hint of a round always waits minWaitTime, and later hints wait a random
  /// time between the two bounds.
  /// </summary>
  private const int minWaitTime = 2;
  private const int maxWaitTime = 15;

  private int _currentHintIndex;
  private float _currentTimer;
  /// <summary>
  /// True while counting down to show a hint, false while a shown hint counts down to being hidden.
  /// </summary>
  private bool _isWaiting;

  public Image thoughtBubble;
  public Image ingredient1;
  public Image ingredient2;
  public Image ingredient3;

  /// <summary>
  /// The chef position the bubble tracks. While it is null, UpdateThoughtBubblePosition leaves the
  /// bubble where it is.
  /// </summary>
  private CharacterPosition _characterPositionToFollow = null;

  public BaseHintManager() { }

  public void GenerateHint()
  {
    Player player = Game.GetComponent<Player>();
    if (player.unlockedChefs.Count <= 0)
    {
      Debug.LogWarning("Cannot generate hint. No chefs");
      return;
    }

    Recipe[] recipes = null;
    Game.instance.recipeJsonRecords.GetAllRecords().MatchSome(records=>
      {
        // Array Clone makes a shallow copy, so the shuffle below reorders the copy and not the
        // records' own array.
        recipes = (Recipe[])records.ToArray().Clone();
    });

    MiscUtils.ShuffleArray(recipes);

    Recipe[] bestRecipes = InventionManager.GetRecipesWithSomeIngredients(recipes, player.unlockedIngredients, false, false, 3);
    if (bestRecipes.Length <= 0)
    {
      // No valid hints
      return;
    }

    _inventionHints = new List<InventionHint>();
    // Resetting to 0 gives the new round the short first wait.
    _currentHintIndex = 0;

    foreach (var recipe in bestRecipes)
    {
      _inventionHints.Add(new InventionHint(recipe));
    }

    StartWaitTimer();
  }

  void Start () {

    MiscUtils.AssertIfNullFields(this, new [] {
      "thoughtBubble",
      "ingredient1",
      "ingredient2",
      "ingredient3"
	  });

    HideHint();
	}
	
	// Update is called once per frame
	void Update () {
    // The return skips the decrement, so timers pause while another scene is on top.
    if (SceneManager.GetTopmostScene() != "BaseScene") return;
    // The timer stays 0 until GenerateHint starts one, so this short-circuit never reads the list
    // while it is still null.
    if (_currentTimer <= 0 || _inventionHints.Count <= 0)
        return;

    _currentTimer -= Time.deltaTime;
    if (_currentTimer <= 0)
    {
      if (_isWaiting)
      {
          InventionHint hint = null;
          // Skips hints whose recipe the player has already unlocked. If all the remaining hints
          // are unlocked, nothing is shown and no new timer starts, so Update idles until
          // GenerateHint runs again.
          while (true)
          {
            Player player = Game.GetComponent<Player>();
            hint = _inventionHints[_currentHintIndex];
            if (!player.unlockedRecipes.Contains(hint.recipe.id)) break;
            _currentHintIndex++;
            if (_currentHintIndex >= _inventionHints.Count)
            {
              hint = null;
              break;
            }
          }

          if (hint != null)
          {
            ShowHint(hint);
            StartHideTimer();
          }
      }
      else
      {
        // Advances past the shown hint. After the last one no timer is restarted, and the cycle
        // ends.
        HideHint();

        _currentHintIndex++;
        if (_currentHintIndex < _inventionHints.Count)
        {
          StartWaitTimer();
        }
      }
    }
    else
    {
      // The bubble follows the chef every frame while it is visible.
      if (!_isWaiting)
        UpdateThoughtBubblePosition();
    }
	}

  private void StartWaitTimer()
  {
    // For example, index 0 gives 2 s. Any later index gives 2 + value × 13, so a random value of
    // 0.5 gives 8.5 s.
    if (_currentHintIndex <= 0)
    {
      _currentTimer = minWaitTime;
    }
    else 
      _currentTimer = minWaitTime + Random.value * (maxWaitTime - minWaitTime);
    
    Debug.LogWarning("Wait timer is " + _currentTimer);
    _isWaiting = true;
  }

  private void StartHideTimer()
  {
    _currentTimer = 10;
    Debug.LogWarning("Hide timer is " + _currentTimer);
    _isWaiting = false;
  }

  private void ShowHint(InventionHint hint)
  {
    AssetBundleManager assetBundleManager = Game.GetComponent<AssetBundleManager>();
    List<string> ingredientIds = new List<string>();

    // Ids are added in order and nulls are dropped, so the list holds at most three entries.
    if (hint.ingredient1Id != null) ingredientIds.Add(hint.ingredient1Id);
    if (hint.ingredient2Id != null) ingredientIds.Add(hint.ingredient2Id);
    if (hint.ingredient3Id != null) ingredientIds.Add(hint.ingredient3Id);

    string[] bundleNames = new string[] { BundleType.INGREDIENTS_BUNDLE };
    assetBundleManager.FetchAssets<Sprite>(bundleNames, ingredientIds.ToArray(), true, true)
      .Then(sprites =>
        {
          // With fewer than three sprites the bubble stays hidden, although the hide timer still
          // runs.
          if (sprites.Length >= 3)
          {
            ingredient1.sprite = sprites[0];
            ingredient2.sprite = sprites[1];
            ingredient3.sprite = sprites[2];

            List<CharacterPosition> characterPositions = gameObject.GetComponent<BaseScene>().characterPositions;
            _characterPositionToFollow = null;
            // Makes up to 999 random picks for a position that has an assigned chef. An empty list
            // skips the loop.
            for (int i = 999; i > 0 && characterPositions.Count > 0; i--)
            {
              int randIndex = Random.Range(0, characterPositions.Count);
              CharacterPosition charPos = gameObject.GetComponent<BaseScene>().characterPositions[randIndex];
              if (charPos.assignedChef != null)
              {
                _characterPositionToFollow = charPos;
                break;
              }
            }

            if (_characterPositionToFollow == null)
            {
              Debug.LogWarning("Did not able to get a valid character position!");
              return;
            }

            thoughtBubble.gameObject.SetActive(true);
            UpdateThoughtBubblePosition();
          }
        })
      .Catch((System.Exception exception) =>
        {
            Debug.LogError(exception);
        });
  }

  private void HideHint()
  {
    thoughtBubble.gameObject.SetActive(false);
  }

  private void UpdateThoughtBubblePosition()
  {
    if (_characterPositionToFollow == null) return;

    // Viewport coordinates run from 0 to 1. Using them as both anchors pins the bubble to the
    // chef's screen point. The z value is dropped when the result converts to Vector2.
    var coords = Camera.main.WorldToViewportPoint(_characterPositionToFollow.transform.position);
    RectTransform bubbleRectTransform = thoughtBubble.GetComponent<RectTransform>();
    bubbleRectTransform.anchorMin = coords;
    bubbleRectTransform.anchorMax = coords;
  }

  public void OnThoughtBubbleClicked()
  {
    // The index is captured before it advances below, so the confirm callback buys the clicked
    // hint and not the next one.
    int hintIndex = _currentHintIndex;
    InventionHint hint = _inventionHints[hintIndex];
    Player player = Game.GetComponent<Player>();
    if (player.unlockedRecipes.Contains(hint.recipe.id))
    {
      NotificationScene.CreateAndShow("ALREADY HAVE HINT", "You have already invented this recipe.", "OK");
      return;
    }

    string[] ids = new string[] { "UI_REVEAL_HINT_HEADER", "UI_REVEAL_HINT_MESSAGE", "UI_YES", "UI_NO" };
    // The "1" is the gem price shown in the message. It matches the single gem
    // OnContinuePurchaseHint deducts.
    LocalizationVariables[] variables = new LocalizationVariables[] { null, new LocalizationVariables("1")};
    NotificationScene.LocalizeThenCreateAndShow(ids, variables,
      () =>
      {
        SceneManager.UnloadScene("NotificationScene");
        OnContinuePurchaseHint(hintIndex);
      });

    // The bubble hides and the next wait starts straight away, whether or not the player confirms.
    HideHint();

    _currentTimer = 0;
    _currentHintIndex++;
    if (_currentHintIndex < _inventionHints.Count)
    {
      StartWaitTimer();
    }
  }

  void OnContinuePurchaseHint(int hintIndex)
  {
    Player player = Game.GetComponent<Player>();
    // With no gems, the player is offered the item store instead.
    if (player.currentGemCount < 1)
    {
      string[] ids = new string[] { "UI_NOTIF_NOT_ENOUGH_GEMS_HEADER", "UI_NOTIF_NOT_ENOUGH_GEMS_MESSAGE", "UI_OK", "UI_CANCEL" };
      NotificationScene.LocalizeThenCreateAndShow(ids, null,
        () =>
        {
          SceneManager.UnloadScene("NotificationScene");
          SceneSwitcher.SwitchToItemStoreScene();
        }); 
      return;
    }

    // The gem is deducted and saved before the scene switch.
    player.currentGemCount -= 1;
    Player.Save(player);

    List<string> preselectedIngredients = new List<string>();
    InventionHint hint = _inventionHints[hintIndex];
    // Numbers 1 to 5 cover every ingredient slot, so the preselection holds all of the recipe's
    // ingredients and not only the three shown.
    preselectedIngredients = AddToPreselectedIngredients(preselectedIngredients, hint, 1);
    preselectedIngredients = AddToPreselectedIngredients(preselectedIngredients, hint, 2);
    preselectedIngredients = AddToPreselectedIngredients(preselectedIngredients, hint, 3);
    preselectedIngredients = AddToPreselectedIngredients(preselectedIngredients, hint, 4);
    preselectedIngredients = AddToPreselectedIngredients(preselectedIngredients, hint, 5);
    GameAnalytics.NewResourceEvent(GAResourceFlowType.Sink, "Gems", 1, "RecipeHint", "recipe_hint");

    SceneSwitcher.SwitchToInventionScene(Game.instance.recipeJsonRecords, preselectedIngredients);
  }

  /// <summary>
  /// Adds the ingredient's name to the list if the recipe has that slot and the record is found. It
  /// returns the same list it was given.
  /// </summary>
  List<string> AddToPreselectedIngredients(List<string> preselectedIngredients, InventionHint inventionHint, int ingredientIdNumber)
  {
    JsonRecord<Ingredient> ingredientRecords = Game.instance.ingredientJsonRecords;
    string ingredientId = inventionHint.recipe.GetIngredientIdByNumber(ingredientIdNumber);
    if (ingredientId != null)
    {
      ingredientRecords.GetRecordById(ingredientId).MatchSome(ingredient =>
        {
          preselectedIngredients.Add(ingredient.name);
      });
    }

    return preselectedIngredients;
  }
}

/// <summary>
/// A recipe paired with up to three distinct ingredient ids, chosen at random for display.
/// </summary>
class InventionHint
{
  public Recipe recipe;
  public string ingredient1Id;
  public string ingredient2Id;
  public string ingredient3Id;

  public InventionHint(Recipe recipe)
  {
    this.recipe = recipe;

    List<int> chosenNumbers = new List<int>();
    // Random.Range with int arguments excludes the maximum, so draws fall in 1 to 5. For example,
    // a recipe with only slots 1 and 2 yields two ids and leaves ingredient3Id null.
    for (int i = 999; i > 0; i--)
    {
      int randIngredientNum = Random.Range(1, 6);
      if (chosenNumbers.Contains(randIngredientNum)) continue;
      if (recipe.GetIngredientIdByNumber(randIngredientNum) == null) continue;
      chosenNumbers.Add(randIngredientNum);
      if (chosenNumbers.Count >= 3) break;
    }

    // Maps the order of choice to the fields: the first chosen slot goes to ingredient1Id.
    int number = 0;
    foreach (var chosenNumber in chosenNumbers)
    {
      switch (number)
      {
        case 0:
          this.ingredient1Id = recipe.GetIngredientIdByNumber(chosenNumber);
          break;
        case 1:
          this.ingredient2Id = recipe.GetIngredientIdByNumber(chosenNumber);
          break;
        case 2:
          this.ingredient3Id = recipe.GetIngredientIdByNumber(chosenNumber);
          break;
      }
      number++;
    }
  }
}
}
