/*
 * Shows the player's collection counts against their totals and an overall completion percentage,
 * and marks five trinkets at 20 percent steps. The static helpers build the percentage from
 * unlocked chefs, recipes, ingredients, unique postcards and aspiration postcards. They measure
 * these against the record totals, allowing three aspiration postcards per chef. Start fills the
 * labels, scales the bar and then checks each threshold.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using RSG;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Spine.Unity;
using Wellador;

namespace ChefWars
{
	public class ProgressScene : MonoBehaviour
	{
		public TMP_Text chefsCountLabel;
		public TMP_Text ingredientsCountLabel;
		public TMP_Text recipesCountLabel;
        public TMP_Text postcardsCountLabel;
        public TMP_Text aspirationsCountLabel;
		public TMP_Text progressLabel;
		public Transform progressBar;
		public UnlockableTrinket unlockableTrinket1;
		public UnlockableTrinket unlockableTrinket2;
		public UnlockableTrinket unlockableTrinket3;
		public UnlockableTrinket unlockableTrinket4;
		public UnlockableTrinket unlockableTrinket5;

		private void Start ()
		{
			// Runtime Checks
			MiscUtils.AssertIfNullFields(this, new string[] { "chefsCountLabel", "ingredientsCountLabel", "recipesCountLabel", "postcardsCountLabel", "aspirationsCountLabel", "progressLabel", "progressBar", "unlockableTrinket1", "unlockableTrinket2", "unlockableTrinket3", "unlockableTrinket4", "unlockableTrinket5"});

			Player player = Game.GetComponent<Player> ();

			this.chefsCountLabel.text = player.unlockedChefs.Count.ToString() + " / " + Game.instance.chefRecords.GetRecordsCount ().ToString();
			this.recipesCountLabel.text = player.unlockedRecipes.Count.ToString() + " / " + Game.instance.recipeJsonRecords.GetRecordsCount ().ToString();
			this.ingredientsCountLabel.text = player.unlockedIngredients.Count.ToString () + " / " + Game.instance.ingredientJsonRecords.GetRecordsCount ().ToString();
			// Unique postcards are capped at the record total, so the label never reads above it.
			int uniquePostCount = ProgressScene.GetUniquePostcardCount();
			int uniquePostTotalCount = Game.instance.postcardJsonRecords.GetRecordsCount ();
			if (uniquePostCount > uniquePostTotalCount) {
				uniquePostCount = uniquePostTotalCount;
			}
			this.postcardsCountLabel.text = uniquePostCount + " / " + uniquePostTotalCount;
            // Every received aspiration postcard counts, duplicates included, and this count is
            // not capped against three per chef.
            this.aspirationsCountLabel.text = ProgressScene.GetAspirationalPostcardsCount() + " / " + (Game.instance.chefRecords.GetRecordsCount() * 3);

			float progress = ProgressScene.ComputeProgressPercentage ();
			this.progressLabel.text = progress.ToString ("F2") + "%";
			// The bar's x scale is the fraction, so 45 percent gives 0.45.
			this.progressBar.localScale = new Vector3 (progress / 100, 1, 1);
		
			// The five trinkets map to 100, 80, 60, 40 and 20 percent.
			this.HandleTrinketUnlocking (this.unlockableTrinket5, progress, 100);
			this.HandleTrinketUnlocking (this.unlockableTrinket4, progress, 80);
			this.HandleTrinketUnlocking (this.unlockableTrinket3, progress, 60);
			this.HandleTrinketUnlocking (this.unlockableTrinket2, progress, 40);
			this.HandleTrinketUnlocking (this.unlockableTrinket1, progress, 20);
			Game.instance.loadingOverlay.Hide ();
		}

		private void HandleTrinketUnlocking (UnlockableTrinket trinket, float currentPercentage, float checkPercentage)
		{
			// The id joins the threshold to a fixed prefix, so 40 gives general_collection40, and
			// that id must match the player's unlockedTrinkets entries.
			string id = "general_collection" + checkPercentage.ToString ();
			trinket.Setup (id);
			Player player = Game.GetComponent<Player> ();
			// Below the threshold the trinket is only set up. At or above it, an id already in
			// unlockedTrinkets opens it, otherwise it is marked unlocked. This method never adds
			// to the list.
			if (currentPercentage >= checkPercentage) {
				if (player.unlockedTrinkets.Contains (id)) {
					trinket.UnlockAndOpen ();
				} else {
					trinket.SetAsUnlocked ();
				}
			}

		}

        public static float ComputeProgressPercentage()
        {
            float progress = 0f;
            Player player = Game.GetComponent<Player>();

			int uniquePostcardCount = ProgressScene.GetUniquePostcardCount();
			int uniquePostcardTotalCount = Game.instance.postcardJsonRecords.GetRecordsCount ();
			if (uniquePostcardCount > uniquePostcardTotalCount) {
				uniquePostcardCount = uniquePostcardTotalCount;
			}

			// With 5 chefs, 20 recipes, 30 ingredients and 40 postcards, the maximum is
			// 5+20+30+40+15=110. Holding 2, 5, 10, 8 unique and 3 aspiration gives 28, which is
			// about 25.45 percent.
			float curProgress = player.unlockedChefs.Count + player.unlockedRecipes.Count + player.unlockedIngredients.Count + uniquePostcardCount + ProgressScene.GetAspirationalPostcardsCount();
			float maxProgress = Game.instance.chefRecords.GetRecordsCount () + Game.instance.recipeJsonRecords.GetRecordsCount () + Game.instance.ingredientJsonRecords.GetRecordsCount () + uniquePostcardTotalCount + (Game.instance.chefRecords.GetRecordsCount() * 3);
			progress = (curProgress / maxProgress) * 100f;
            return progress;
        }

        public static int GetAspirationalPostcardsCount()
        {
            Player player = Game.GetComponent<Player>();
            int count = 0;
            foreach (PlayerPostcard postcard in player.receivedPostcards)
            {
                if (postcard.isAspiration)
                {
                    count += 1;
                }
            }
            return count;
        }

		private static int GetUniquePostcardCount ()
		{
			Player player = Game.GetComponent<Player> ();
			// Deduplicates by postcard id, so receiving the same card twice counts once.
			List<string> cardIds = new List<string>();
			foreach (PlayerPostcard postcard in player.receivedPostcards) {
				if (!cardIds.Contains (postcard.id)) {
					cardIds.Add (postcard.id);
				}
			}
			return cardIds.Count;
		}

	}
}
