/*
 * Records chefs sent travelling and scores postcards against a chef id and a list of recipe ids.
 * The first GeneratePostcards overload reads all postcard records and the requested recipe records
 * from the game's JSON stores, then hands them to the second overload. That overload gives each
 * postcard a success percentage from chef, recipe type, recipe id and recipe geography matches and
 * caps it at 100. It keeps the cards above zero plus every "general" region card, and sorts them
 * best first. The scoring is written to both the debug overlay and the Unity log.
 */
#pragma warning disable 652
#pragma warning disable 162

using UnityEngine;
using System.Collections.Generic;

namespace ChefWars
{
	using SafetyNet;
	using System;
	using Wellador;
	using UnityEngine.UI;

	public class TravelManager : MonoBehaviour
	{
		#region Methods

		/// <summary>
		/// The chef is appended to player.travelingChefs and the player is saved right away.
		/// </summary>
		public static void StartTravel(TravelingChef travelingChef)
		{
			var player = Game.GetComponent<Player>();
			player.travelingChefs.Add(travelingChef);

			Player.Save(player);
		}

		#region GeneratePostcards

		/// <summary>
		/// If the postcard lookup fails, no postcard is generated; if the recipe lookup fails, only
		/// chef and general postcards can be. Either failure is logged.
		/// </summary>
		public static GeneratedPostcard[] GeneratePostcards(string chefId, string[] recipeIds)
		{
			// Get Postcards

			var postcardRecords = new Postcard[0];
			var postcardRecordsOption = Game.instance.postcardJsonRecords.GetAllRecords();

			// postcardRecords starts as an empty array and is replaced only inside the first
			// callback.
			postcardRecordsOption.Match(records => 
			{
				postcardRecords = records.ToArray();

			}, () =>
			{
				Debug.Log("Could not get all records for postcardJsonRecords.");
			});

			// Get Recipes

			var recipeRecords = default(Recipe[]);

			// With no recipe ids the lookup is skipped and recipeRecords stays null, which the
			// scoring overload treats as having no recipes to score.
			if (recipeIds != null && recipeIds.Length > 0)
			{
				var recipeOption = Game.instance.recipeJsonRecords.GetRecordsByIds(recipeIds);
				recipeOption.Match(records =>
				{
					recipeRecords = records.ToArray();

				}, () => 
				{
					Debug.Log("Cannot get records by ids.");
				});
			}
			
			var receivedPostcards = Game.GetComponent<Player>().receivedPostcards.ToArray();
			return GeneratePostcards(chefId, recipeIds, receivedPostcards, postcardRecords, recipeRecords);
		}

		/// <summary>
		/// Scoring example: a card whose chef matches with chefChance 30, and whose recipeType
		/// yields the type of both packed recipes with recipeTypeChance 40, totals 30 + 40 + 40 =
		/// 110, which is cut to 100. Each match adds its chance on its own, so a recipe id repeated
		/// in recipeIds counts twice.
		/// </summary>
		public static GeneratedPostcard[] GeneratePostcards(string chefId, string[] recipeIds, PlayerPostcard[] receivedPostcards, Postcard[] postcardRecords, Recipe[] recipeRecords)
		{
			var str = string.Empty;

			#region Recipe Caching

			// Cache Recipes so that we don't loop a lot
			var recipesDict = new Dictionary<string, Recipe>();

			// recipesDict maps each id to its record for the per-recipe lookups below;
			// Dictionary.Add throws if two records share an id.
			if (recipeRecords != null && recipeRecords.Length > 0)
			{
				foreach (var recipeRecord in recipeRecords)
				{
					recipesDict.Add(recipeRecord.id, recipeRecord);
				}

				// Here str only collects the ids for the log line.
				foreach (var recipeId in recipeIds)
				{
					str = str + recipeId + ",";
				}
			}

			#endregion

			DebugOverlay.Log("Chef: " + chefId + "; Recipes: " + str);

			// Postcards that have a chance to be generated

			var generatedPostcards = new List<GeneratedPostcard>();

			// Store the generated postcard ids and their values, since we need to prevent duplicates
			var postcardIdsWithValueDict = new Dictionary<string, int>();

			foreach (var postcardRecord in postcardRecords)
			{

				#region Current Postcard

				// Value: Failure/Success percentage based on means in Postcards
				var successChance = 0;

				// Logging

				str = postcardRecord.id + " = (";

				#endregion

				#region chefChance

				// The chef bonus needs a non-empty chef equal to chefId and a positive chefChance,
				// and it is added at most once per card.
				if (postcardRecord.chef != null && postcardRecord.chef != string.Empty && postcardRecord.chef == chefId && postcardRecord.chefChance > 0)
				{
					var calculatedSubChance = postcardRecord.chefChance;
					Debug.Log("Added points from chefChance: " + calculatedSubChance);

					str = str + postcardRecord.chef + ",";

					successChance += calculatedSubChance;
				}

				#endregion

				if (recipeRecords != null && recipeRecords.Length > 0)
				{
					foreach (var recipeId in recipeIds)
					{
						// Each id in recipeIds is expected to have a fetched record; otherwise the
						// indexer throws KeyNotFoundException.
						var recipe = recipesDict[recipeId];

						#region recipeTypeChance
	
						if (postcardRecord.recipeType != string.Empty)
						{
							var types = MiscUtils.ConvertStringToStringArray(postcardRecord.recipeType);
							// Every returned entry equal to the recipe's type adds
							// recipeTypeChance, so an entry listed twice adds it twice; the recipe
							// id and geography checks below work the same way.
							foreach (var type in types)
							{
								if (recipe.type == type && postcardRecord.recipeTypeChance > 0) // Make sure it's not 0 %
								{
									// Calculate subvalues only if we're going to add to the main value
									var calculatedSubChance = postcardRecord.recipeTypeChance;
									Debug.Log("Added points from recipeTypeChance: " + calculatedSubChance + ". Thanks to " + recipe.id);
									
									str = str + recipe.type + ",";
									
									// Add
									successChance += calculatedSubChance;
								}
							}
						}

						#endregion

						#region recipeChance

						if (postcardRecord.recipe != string.Empty)
						{
							var ids = MiscUtils.ConvertStringToStringArray(postcardRecord.recipe);
							foreach (var id in ids)
							{
								if (recipe.id == id && postcardRecord.recipeChance > 0)
								{
									var calculatedSubChance = postcardRecord.recipeChance;
									Debug.Log("Added points from recipe hit: " + calculatedSubChance + ". Thanks to " + recipe.id);

									str = str + recipe.id + ",";

									successChance += calculatedSubChance;
								}
							}
						}

						#endregion

						#region recipeGeoChance

						if (postcardRecord.recipeGeo != string.Empty)
						{
							var ids = MiscUtils.ConvertStringToStringArray(postcardRecord.recipeGeo);
							foreach (var id in ids)
							{
								if (recipe.geography == id && postcardRecord.recipeGeoChance > 0)
								{
									var calculatedSubChance = postcardRecord.recipeGeoChance;
									Debug.Log("Added points from recipe geo hit: " + calculatedSubChance + ". Thanks to " + recipe.id);

									successChance += calculatedSubChance;

									str = str + recipe.geography + ", ";
								}
							}
						}

						#endregion
						
					}
				} 

				// Each chance only grows from 0 by positive amounts, so this cap keeps it within 0
				// to 100 after any number of matches.
				if (successChance > 100) {
					successChance = 100;
				}

				#region Add To Postcards

				str = str + ") " + successChance;

				// A card with no match is dropped unless its region is "general", in which case it
				// is kept with a chance of 0.
				if (successChance > 0)
				{
					DebugOverlay.Log(str, false);
					Debug.Log(str);

					generatedPostcards.Add(new GeneratedPostcard(postcardRecord, successChance));
				}
				else 
				{
					// General ones are always shown
					if (postcardRecord.region == "general")
					{
						generatedPostcards.Add(new GeneratedPostcard(postcardRecord, successChance));
					}
				}

				#endregion

			}

			// Sort by value
			generatedPostcards.Sort((GeneratedPostcard postcard1, GeneratedPostcard postcard2) => 
			{
				// Higher chance comes first. List.Sort is not stable, so cards with equal chances
				// have no guaranteed order.
				if(postcard1.successChance > postcard2.successChance)
				{
					return -1;
				}

				if(postcard1.successChance < postcard2.successChance)
				{
					return 1;
				}

				return 0;
			});

			// Logs the sorted ids, joined by ">", to the debug overlay.
			var sortedPostcardIds = string.Empty;
			if (generatedPostcards != null && generatedPostcards.Count > 0) {
				foreach (var postcard in generatedPostcards) {
					sortedPostcardIds = sortedPostcardIds + postcard.postcard.id + ">";
				}
			}
			DebugOverlay.Log("Sorted: " + sortedPostcardIds);
            
			return generatedPostcards.ToArray();
		#endregion
		}

		#endregion
	};
}
