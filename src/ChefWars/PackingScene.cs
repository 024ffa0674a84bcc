/*
 * Lets the player pick a chef and up to three recipes, then sends that chef travelling with a
 * postcard chosen by random rolls. The chef and recipes are picked in other scenes opened from the
 * button handlers, and their callbacks write _selectedChef and _selectedRecipes and then refresh
 * the matching icons. The Go handler turns the selections into ids and asks TravelManager for
 * candidate postcards. It rolls against each candidate in order, starts the travel and switches to
 * the base scene. CloseScene unloads the scene and then runs the callback stored by
 * ReceiveSceneParameters.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using Wellador;
using Debug = Wellador.Debug;

namespace ChefWars
{
	public class PackingScene : SceneComponent
	{
		public PackedItemButton	recipeButton1;
		public PackedItemButton	recipeButton2;
		public PackedItemButton	recipeButton3;
		public PackedItemButton	chefButton;

		/// <summary>
		/// Null before any choice and after Clear. The recipe scene callback replaces the whole
		/// array, and the array is handed back to that scene so it can show the current choice.
		/// </summary>
		private PackedItem[] _selectedRecipes;
		private PackedItem 	_selectedChef;
		private UnityAction _toCallOnSceneClosed;

		public override void ReceiveSceneParameters(SceneParameters sceneParameters)
		{
			// The callback is read under the key toCallOnSceneClosed and may be null, which
			// CloseScene checks before calling it.
			this._toCallOnSceneClosed = this.GetSceneParameter<UnityAction>(
				"toCallOnSceneClosed",
				sceneParameters,
				true
			);
		}

		private void Start()
		{
			// Runtime Checks
			MiscUtils.AssertIfNullFields(this, new string[] { "recipeButton1", "recipeButton2", "recipeButton3", "chefButton"});

			Game.instance.loadingOverlay.Hide();

			// Handle tutorials for this scene
			this.HandleTutorials();
		}

		private void HandleTutorials ()
		{
			TutorialManager tutorialManager = Game.GetComponent<TutorialManager>();

			// The first-time travel tutorial starts here only while it is still unfinished.
			if (!tutorialManager.HasFinishedTutorial (TutorialId.TRAVEL_FIRST_TIME)) {
				tutorialManager.StartTutorial (TutorialId.TRAVEL_FIRST_TIME, null);
			}
		}

		private void UpdateChefIcon()
		{
			// A null chef hides the icon, so the icon never goes on showing the chef that was
			// cleared.
			if (this._selectedChef == null) {
				this.chefButton.HideRecipeSprite ();
			} else {
				Debug.Log ("HERE");
				this.chefButton.Setup (this._selectedChef.sprite);
			}
		}

		private void UpdateRecipeIcons()
		{
			// There are always three slots, mapped to the three buttons by index. A slot past the
			// end of the array, or a null entry, hides its icon. With two recipes, for example,
			// recipeButton3 is hidden.
			for (int i = 0; i < 3; i++) {
				PackedItem data = null;
				if (_selectedRecipes != null && i < _selectedRecipes.Length) {
					data = _selectedRecipes [i];
				}
				PackedItemButton button = null;
				switch (i) {
					case 0:
						button = this.recipeButton1;
						break;
					case 1:
						button = this.recipeButton2;
						break;
					case 2:
						button = this.recipeButton3;
						break;
				}

				if (data == null) {
					button.HideRecipeSprite ();
				} else {
					button.Setup (data.sprite);
				}
			}
		}


		public void CloseScene()
		{
			// Close the scene.
			SceneManager.UnloadScene("PackingScene");

			// The callback runs after the unload call, and only when one was passed in.
			if (_toCallOnSceneClosed != null) {
				_toCallOnSceneClosed ();
			}
		}

		// EVENTS =============================================================================================
		public void OnRecipeButtonsClicked()
		{
			// The current selection is passed in so the recipe scene can start from it, and the
			// new array comes back through ToCallOnRecipeSceneClosed.
			SceneSwitcher.SwitchToRecipesScene(true, ToCallOnRecipeSceneClosed, this._selectedRecipes);
		}

		public void OnChefButtonClicked()
		{
			SceneSwitcher.SwitchToChefPackingScene(ToCallOnChosenChef, this._selectedChef);
		}

		public void OnClearButtonClicked ()
		{
			// Clear resets both selections and redraws all four icons from the empty state.
			this._selectedChef = null;
			this._selectedRecipes = null;

			this.UpdateChefIcon ();
			this.UpdateRecipeIcons ();
		}

		public void OnGoButtonClicked ()
		{
			// A chef is required and recipes are optional. Without a chef, only a notification is
			// shown and nothing travels.
			if (this._selectedChef == null) {
				NotificationScene.LocalizeThenCreateAndShow (
					new string[] {"UI_NO_CHEF_SELECTED_HEADER", "UI_NO_CHEF_SELECTED_MESSAGE", "UI_OK"},
					null, null, null, null, null, false, false, true
				);
				return;
			}

			// Stays null when no recipes are selected, so GeneratePostcards receives null instead
			// of an empty array.
			string[] recipes = null;
			if (this._selectedRecipes != null && this._selectedRecipes.Length > 0) {
				recipes = new string[this._selectedRecipes.Length];
				for (int i = 0; i < this._selectedRecipes.Length; i++) {
					recipes [i] = this._selectedRecipes [i].id;
				}
			}
			
			// Generate postcard from the chef choice
			Postcard selectedPostcard = null;
			// Candidates are tried in the order returned, and the first successful roll wins and
			// ends the loop.
			GeneratedPostcard[] postcards = TravelManager.GeneratePostcards (this._selectedChef.id, recipes);
			foreach (GeneratedPostcard generatedPostcard in postcards) {
				// Random.value lies in 0 to 1, so the roll lies in 0 to 100. Against a
				// successChance of 25, a roll of 20 succeeds and a roll of 70 moves on to the next
				// card.
				float roll = UnityEngine.Random.value * 100;
				// A card with zero or negative chance uses a flat 50 threshold instead, so a roll
				// of 30 wins it.
				if (generatedPostcard.successChance <= 0) {
					Debug.Log (generatedPostcard.postcard.id + ": Rolled " + roll);
					// If success chance is zero, the postcard is won on a flat 50% roll
					if (roll < 50) {
						DebugOverlay.Log (generatedPostcard.postcard.id + ": ROLL SUCCESS!", true, 1);
						Debug.Log ("Roll success!");
						selectedPostcard = generatedPostcard.postcard;
						break;
					}
					DebugOverlay.Log (generatedPostcard.postcard.id + ": ROLL FAILED!", true, 1);
					continue;
				} else {
					Debug.Log (generatedPostcard.postcard.id + ": Rolled " + roll + " against " + generatedPostcard.successChance);
					if (roll < generatedPostcard.successChance) {
						DebugOverlay.Log (generatedPostcard.postcard.id + ": ROLL SUCCESS!", true, 1);
						Debug.Log ("Roll success!");
						selectedPostcard = generatedPostcard.postcard;
						break;
					}
					DebugOverlay.Log (generatedPostcard.postcard.id + ": ROLL FAILED!", true, 1);
				}
			}
			// If every roll fails, the last generated card is used, so a postcard is always chosen
			// when GeneratePostcards returns at least one.
			if (selectedPostcard == null) {
				selectedPostcard = postcards [postcards.Length - 1].postcard;
			}
			DebugOverlay.Log ("Selected postcard: " + selectedPostcard.id, true, 1);

			// Travel for chef
			TravelingChef travelingChef = new TravelingChef (this._selectedChef.id, selectedPostcard);
			DebugOverlay.Log (
				"Chef " + travelingChef.chefId + " will travel for " + travelingChef.travelTime + 
				"minutes (" + (travelingChef.travelTime / 60f) + "hrs)" +
				"; Started on " + travelingChef.timeStartedTravel + " will end on " + travelingChef.timeToEndTravel +
				"Will send postcard on " + travelingChef.timeToSendPostcard,
				true, 1
			);
			// Travel is registered before the scene switch, and the base scene receives the chef
			// id of the travelling chef.
			TravelManager.StartTravel (travelingChef);

			// Go to base scene
			SceneSwitcher.SwitchToBaseScene (travelingChef.chefId, true);
		}
		// =================================================================================================
		private void ToCallOnChosenChef (PackedItem selectedChef)
		{
			Debug.Log ("To Call On CHosen CHef");
			// The chef chosen in the chef packing scene replaces the current one and the icon is
			// redrawn.
			this._selectedChef = selectedChef;
			this.UpdateChefIcon ();
		}
		private void ToCallOnRecipeSceneClosed (PackedItem[] selectedRecipes)
		{
			Debug.Log ("Selected recipes are now: " + selectedRecipes);
			// The returned array replaces the current selection wholesale, so no merging with the
			// old choice is needed.
			this._selectedRecipes = selectedRecipes;
			this.UpdateRecipeIcons ();

		}

	}
}
