/*
 * Describes one fame level and maps fame values to level records held in a JsonRecord store.
 * GetFameLevel looks a level up directly by its number. GetFameLevelWithAmount works out the level
 * from a point total by comparing it against each level's minimum. GetIngredientsUnlockedArray
 * gathers the level's filled ingredient slots. Lookups that miss are logged and yield null rather
 * than throwing.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Wellador;
using Debug = Wellador.Debug;

namespace ChefWars
{
    [Serializable]
    public class FameLevel
    {
        public string id;
        public string fameColor;
        public string fameGem;
        public int famePointsMin;
        public string chefUnlocked;
        public string ingredientUnlocked1;
        public string ingredientUnlocked2;
        public string ingredientUnlocked3;
        public string ingredientUnlocked4;
        public string ingredientUnlocked5;

        public static FameLevel GetFameLevel(JsonRecord<FameLevel> fameLevelRecords, uint currentFameLevel)
        {
            FameLevel fameLevel = null;

            // Level records are keyed by the level number as a string, so level 4 is looked up as
            // "4"; a missing record logs an error and returns null.
            string recordId = currentFameLevel.ToString();
            fameLevelRecords.GetRecordById(recordId)
                .Match((FameLevel tFameLevel) =>
                {
                    fameLevel = tFameLevel;
                },
                () =>
                {
                    Debug.LogError("Could not get record from " + recordId);
                });


            return fameLevel;
        }

        public string[] GetIngredientsUnlockedArray()
        {
            var unlockedIngredients = new List<string>();

            // Null and empty slots are skipped, so a level that unlocks only ingredients 1 and 3
            // returns a two-element array in slot order.
            if (ingredientUnlocked1 != null && ingredientUnlocked1 != string.Empty)
                unlockedIngredients.Add(ingredientUnlocked1);

            if (ingredientUnlocked2 != null && ingredientUnlocked2 != string.Empty)
                unlockedIngredients.Add(ingredientUnlocked2);

            if (ingredientUnlocked3 != null && ingredientUnlocked3 != string.Empty)
                unlockedIngredients.Add(ingredientUnlocked3);

            if (ingredientUnlocked4 != null && ingredientUnlocked4 != string.Empty)
                unlockedIngredients.Add(ingredientUnlocked4);

            if (ingredientUnlocked5 != null && ingredientUnlocked5 != string.Empty)
                unlockedIngredients.Add(ingredientUnlocked5);

            return unlockedIngredients.ToArray();
        }

        public static FameLevel GetFameLevelWithAmount(JsonRecord<FameLevel> fameLevelRecords, uint currentFameAmount)
        {
            FameLevel currentFameLevel = null;

            string[] recordKeys = fameLevelRecords.GetLoadedRecordKeys();
	        // The search walks the keys in the order the store returns them and stops at the first
	        // level whose minimum exceeds the amount.
	        foreach (string recordId in recordKeys)
	        {
                fameLevelRecords.GetRecordById(recordId)
                    .Match((FameLevel fameLevel) =>
                    {
                        if(currentFameAmount < fameLevel.famePointsMin)
                        {
                            // Record ids must parse as integers, because the level just below is
                            // found by subtracting one from the id. With minimums 0, 100 and 250
                            // for levels 1 to 3, an amount of 150 first exceeds nothing until
                            // level 3, so level 2 is returned.
                            int previousId = int.Parse(fameLevel.id) - 1;
                            fameLevelRecords.GetRecordById(previousId.ToString())
                                .Match((FameLevel previousFameLevel) =>
                                {
                                    currentFameLevel = previousFameLevel;
                                },
                                () =>
                                {
                                    Debug.LogError("Error in getting record for " + previousId);
                                });
                        }
                    },
                    () =>
                    {
                        Debug.LogError("Could not get record from " + recordId);
                    });

                // A lookup of the previous level that fails leaves the result null, so the loop
                // goes on to the next key.
                if(currentFameLevel != null)
                {
                    break;
                }
            }

            var count = recordKeys != null ? recordKeys.Length : 0;
            // No level's minimum exceeded the amount, so the amount may belong to the last level.
            // In the example above, 300 falls through to level 3 here.
            if(currentFameLevel == null && count > 0)
            {
                string lastRecordId = recordKeys[count - 1];
                fameLevelRecords.GetRecordById(lastRecordId)
                    .Match((FameLevel fameLevel) =>
                    {
                        // The last level is used only if the amount reaches its minimum; otherwise
                        // null is returned.
                        if (currentFameAmount >= fameLevel.famePointsMin)
                        {
                            currentFameLevel = fameLevel;
                        }
                    },
                    () => 
                    {
                        Debug.LogError("Could not get record for " + lastRecordId);
                    });
            }

            return currentFameLevel;
        }
    }
}
