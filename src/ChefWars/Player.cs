/*
 * Holds one player's progress as a Unity component: fame, gems, unlocks, purchases, quiz progress,
 * postcards and traveling chefs, plus the data classes those lists use. Awake fills every null
 * collection so later code can loop without checks. Load restores the object through SaveManager
 * and then runs CorrectLoadedSave to move older save fields into their current form. Initialize
 * then calls CodeCorrectionsOnInit, which grants unlocks from the store, fame-level and album
 * tables on Game.instance. Setting currentFameCount drives level-ups through HandleLevelingUp, and
 * most mutators write the save at once through the static Save.
 */
using Wellador;
using SafetyNet;
using DuoVia.FuzzyStrings;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Purchasing;
using Debug = Wellador.Debug;

namespace ChefWars
{
    public class Player : MonoBehaviour
    {
        uint _currentFameCount;
        /// <summary>
        /// Starts at 1 so a fresh player is on the first fame level; the public setter never lets
        /// it drop below 1.
        /// </summary>
        uint _currentFameLevel = 1;
        uint _currentGemCount;

        public bool initialQuestSetup;
        public int noticeStoreLastLevel;
        public int noticeRatingLastLevel;
        public uint test = 55;
        public List<string> unlockedRecipes;
        public List<string> unlockedIngredients;
        public List<string> unlockedChefs;


        #region Player Progress

        public List<string> finishedQuizSets;
        public List<string> purchasedQuizSets;
		public List<string> finishedTutorials;
		#region Quest Types
		public List<OngoingQuest> ongoingQuests;
        #endregion

		#region Chef Travels
		public List<PurchasedSkin> purchasedChefSkins;
        public string currentActiveTheme = string.Empty;
		public List<TravelingChef> travelingChefs;
        #endregion

        #region Customization
		public List<Furniture> purchasedFurnitures;
		public List<BaseTheme> purchasedThemes;
        #endregion

        #region postcards
		public List<PlayerPostcard> receivedPostcards;
        #endregion

        /// <summary>
        /// Dictionary of strings to strings; HandleNullFields creates an empty one when none was
        /// loaded.
        /// </summary>
        public Dictionary<string, string> equippedChefSkins;
		/// <summary>
		/// Older save form of finished questions, grouped per key. CorrectLoadedSave flattens it
		/// into finishedQuizQuestions and then empties it, so new code should only write the flat
		/// list.
		/// </summary>
		public Dictionary<string, List<FinishedQuizQuestion>> finishedQuizQuestionMap;
		public List<FinishedQuizQuestion> finishedQuizQuestions;
		/// <summary>
		/// Older save form of login days. CorrectLoadedSave copies each entry into loginDateStrings
		/// and then empties this list; AddLoginDate writes only to loginDateStrings.
		/// </summary>
		public List<DateTime> loginDates = new List<DateTime>();
		public List<string> loginDateStrings = new List<string>();
        #endregion

        public GameOptions gameOptions;

        public uint currentFameLevel
        {
            get { return _currentFameLevel; }
            // Clamps to at least 1. An assignment of 0 stores 1.
            set
            {
                _currentFameLevel = value;
                if(_currentFameLevel < 1)
                    _currentFameLevel = 1;
            }
        }

        public uint currentFameCount
        {
            get { return _currentFameCount; }
            // HandleLevelingUp runs before the backing field changes, so it compares the old and
            // new totals. As a result, onLeveledUp handlers still read the old currentFameCount.
            // currentFameCountChanged fires after the store and receives the new total.
            set
            {
                HandleLevelingUp(_currentFameCount, value);
                _currentFameCount = value;
                if (currentFameCountChanged != null)
                    currentFameCountChanged(_currentFameCount);
            }
        }

        public delegate void ChangedHandler(uint amount);
        public event ChangedHandler currentFameCountChanged;
        public uint currentGemCount
        {
            get { return _currentGemCount; }
            // Raises currentGemCountChanged on every assignment, even when the value is unchanged.
            set
            {
                _currentGemCount = value;
                if (currentGemCountChanged != null)
                    currentGemCountChanged(_currentGemCount);
            }
        }
        public event ChangedHandler currentGemCountChanged;
        public event ChangedHandler onLeveledUp;
        public List<string> unlockedTrinkets;

        /// <summary>
        /// Returns the unlocked chefs that have no entry in travelingChefs, in unlock order. For
        /// example, unlocked [a, b, c] with b traveling returns [a, c]. Each chef is checked
        /// against the whole traveler list, so the cost grows with both counts.
        /// </summary>
        public string[] GetAvailableChefs()
        {
            List<string> availChefList = new List<string>();
            foreach(string chefId in unlockedChefs)
            {
                bool hasChefTraveled = false;
                foreach (var traveler in travelingChefs)
                {
                    if (traveler.chefId == chefId)
                    {
                        hasChefTraveled = true;
                        break;
                    }
                }

                if (!hasChefTraveled)
                    availChefList.Add(chefId);
            }

            return availChefList.ToArray();
        }

        #region Customizations

        /// <summary>
        /// Linear search by exact id; returns false for an empty list.
        /// </summary>
        public bool HasPurchasedFurniture(string storeId)
        {
            foreach (Furniture furniture in purchasedFurnitures)
                if (furniture.id == storeId) return true;

            return false;
        }

        /// <summary>
        /// Skips a question whose id is already recorded, so each quizQuestionId appears at most
        /// once when added through here.
        /// </summary>
        public void AddFinishedQuizQuestion(FinishedQuizQuestion finishedQuizQuestion)
        {
            var category = finishedQuizQuestion.quizQuestionId.Split('_')[0];
            if (!HasFinishedQuizQuestion(finishedQuizQuestion.quizQuestionId))
                finishedQuizQuestions.Add(finishedQuizQuestion);
        }

        /// <summary>
        /// Matches on the full question id with exact, case-sensitive string equality.
        /// </summary>
        public bool HasFinishedQuizQuestion(string quizQuestionId)
        {
            var category = quizQuestionId.Split('_')[0];
            foreach (FinishedQuizQuestion finishedQuizQues in finishedQuizQuestions)
                if (quizQuestionId == finishedQuizQues.quizQuestionId) return true;

            return false;
        }
        #endregion

        #region Quiz Sets
        /// <summary>
        /// Keeps the list free of duplicates, so repeated purchase calls for the same set add it
        /// once.
        /// </summary>
        public void AddPurchasedQuizSets(string quizSetId)
        {
            if (!purchasedQuizSets.Contains(quizSetId))
                purchasedQuizSets.Add(quizSetId);
        }

		public void AddFinishedQuizSets(string quizSetId)
        {
            if (!finishedQuizSets.Contains(quizSetId))
                finishedQuizSets.Add(quizSetId);
        }
        #endregion

        #region postcard
            /// <summary>
            /// A postcard is identified by its id and sender together. The same postcard id from
            /// two chefs counts as two different postcards. Returns null when there is no match.
            /// </summary>
            public PlayerPostcard GetPostcard(string postcardId, string sender)
        {
            foreach (PlayerPostcard postcardData in receivedPostcards)
                if (postcardData.id == postcardId && postcardData.sender == sender)
                    return postcardData;

            return null;
        }

        /// <summary>
        /// Filters on sender only. A chef with no postcards gives an empty array.
        /// </summary>
        public PlayerPostcard[] GetPostcardsByChef(string chefId)
        {
            var chefPostcards = new List<PlayerPostcard>();
            foreach (PlayerPostcard postcardData in receivedPostcards)
                if (postcardData.sender == chefId)
                    chefPostcards.Add(postcardData);

            return chefPostcards.ToArray();
        }

        /// <summary>
        /// Adding an existing id and sender pair returns without change or log. Only a new postcard
        /// is stored and logged.
        /// </summary>
        public void AddPostcard(PlayerPostcard playerPostcard)
        {
            if (GetPostcard(playerPostcard.id, playerPostcard.sender) != null) return;
            receivedPostcards.Add(playerPostcard);

            DebugOverlay.Log(playerPostcard.id + " postcard from " + playerPostcard.sender + " has arrived.");
        }

        /// <summary>
        /// Returns the postcards not yet opened, in the order they were received. If there are
        /// none, or receivedPostcards is null, the array is empty.
        /// </summary>
        public PlayerPostcard[] GetUnopenedPostcards()
        {
            List<PlayerPostcard> postcards = new List<PlayerPostcard>();
            if(receivedPostcards != null)
            {
                foreach (PlayerPostcard postcardData in receivedPostcards)
                    if (!postcardData.isOpened)
                        postcards.Add(postcardData);
            }
            
            if (postcards != null)
                return postcards.ToArray();
            
            return null;
        }
        #endregion

        #region Purchasable
            /// <summary>
            /// Compares the theme's fullId with the given id, not its id field.
            /// </summary>
            public bool HasPurchasedTheme(string themeId)
        {
            foreach (BaseTheme theme in purchasedThemes)
                if (theme.fullId == themeId) return true;

            return false;
        }
        #endregion

        #region Login Dates

        /// <summary>
        /// Treats dates as equal by calendar day, ignoring the time. For example, a login at 09:00
        /// and another at 21:00 on the same day keep only the first. The second logs a warning.
        /// Each stored string is parsed back with DateTime.Parse on every call, so the cost grows
        /// with the number of stored days.
        /// </summary>
        public void AddLoginDate(DateTime currentDate)
        {
            foreach (string date in loginDateStrings)
            {
                DateTime savedTime = DateTime.Parse(date);
                if (savedTime.Year == currentDate.Year && savedTime.Month == currentDate.Month && savedTime.Day == currentDate.Day)
                {
                    Debug.LogWarning("The date " + currentDate.ToString() + " already added to the loginDates!");
                    return;
                }
            }

            loginDateStrings.Add(currentDate.ToString());
        }

        #endregion

        #region Initializer functions

        /// <summary>
        /// Unity calls Awake before Initialize or Load can reach this component, so the
        /// null-filling here lets those methods assume every list exists.
        /// </summary>
        void Awake()
        {
            InitializeVariables();
        }

        void InitializeVariables()
        {
            DebugOverlay.Log("Player: Initializing variables.");
            HandleNullFields();
            DebugOverlay.Log("Player: Finished initializing variables.");
        }

        /// <summary>
        /// Needs Awake to have run first, because gameOptions is only guaranteed non-null after
        /// HandleNullFields. The store, fame-level and album tables on Game.instance must also be
        /// loaded.
        /// </summary>
        public void Initialize (JsonRecord<StoreItem> storeRecords)
        {
			DebugOverlay.Log ("Player: Initializing...");
            gameOptions.Initialize();
			CodeCorrectionsOnInit (storeRecords);
		}

        #endregion

        #region SaveLoad functions

        /// <summary>
        /// Saves under the name of SaveList.PLAYER through the PlayerSave form. It returns the same
        /// instance it was given, so calls can be chained.
        /// </summary>
        public static Player Save(Player instance, bool saveToCloud = false)
        {
			DebugOverlay.Log ("Player: Saving Player instance...");
			SaveManager.SaveClassObject<Player, PlayerSave> (SaveList.PLAYER.ToString(), instance, saveToCloud);
			return instance;
		}

        /// <summary>
        /// toCallOnDone runs on both paths, so a caller waiting on it always continues, even when
        /// loading fails. On success, CorrectLoadedSave runs first, so the callback sees migrated
        /// and null-filled data.
        /// </summary>
        public static void Load(Player instance, UnityAction toCallOnDone)
        {
            DebugOverlay.Log("Player: Loading Player instance...");
            SaveManager.LoadClassObject<Player, PlayerSave>(SaveList.PLAYER.ToString(), instance, delegate (Player tPlayer)
            {
                if (tPlayer == null)
                {
                    DebugOverlay.LogError("Error loading PlayerSave from file!");
                    toCallOnDone();
                    return;
                }

                tPlayer.CorrectLoadedSave();
                toCallOnDone();
            });
        }

        #endregion

        /// <summary>
        /// ZeroOutTimes is called on every traveler, and the result is saved once after the loop.
        /// </summary>
        public void CallTravelersHome()
        {
            foreach (TravelingChef traveler in travelingChefs)
            {
                traveler.ZeroOutTimes();
                DebugOverlay.Log("Called " + traveler.chefId + " home.");
            }

            Save(this);
        }

        #region SocialManager functions

		public void VerifyLoggedUser()
        {
            SocialManager.VerifyLoggedUser();
        }

        #endregion

        public void SavePlayerData()
        {
            DebugOverlay.Log("Player data saved.");

            Save(this);
        }

        /// <summary>
        /// Each call writes the save right away.
        /// </summary>
        public void IncreaseGems(int amount)
        {
            currentGemCount += (uint)amount;
            DebugOverlay.Log("currentGemCount is now " + currentGemCount.ToString());
            Save(this);
        }

		/// <summary>
		/// Goes through the currentFameCount property, so level-up handling and the change event
		/// run before the save.
		/// </summary>
		public void IncreaseFame(int amount)
        {
            currentFameCount += (uint)amount;
            DebugOverlay.Log("currentFameCount is now " + currentFameCount.ToString());
            Save(this);
        }

        /// <summary>
        /// Moves both the arrival and postcard deadlines 10 minutes earlier for every traveler. For
        /// example, an arrival due at 12:30 becomes 12:20. Then the method saves and logs the
        /// remaining times.
        /// </summary>
        public void ReduceTime()
        {
            foreach (TravelingChef traveler in travelingChefs)
            {
                traveler.timeToEndTravel = traveler.timeToEndTravel.AddMinutes(-10);
                traveler.timeToSendPostcard = traveler.timeToSendPostcard.AddMinutes(-10);
            }

            Save(this);
            LogTravelers();
        }

        public void TestCloudSaving()
        {
            CloudSaveManagerAndroid.TestCloudSave();
        }

        public void TestLoadPlayerFromCloud(UnityAction toCallOnDone)
        {
            // Loads into the Player found through Game.GetComponent, not necessarily this
            // instance.
            Load(Game.GetComponent<Player>(), toCallOnDone);
        }

        public void TestSavePlayerToCloud()
        {
            // Passes true for saveToCloud, unlike the other Save calls in this class.
            Save(Game.GetComponent<Player>(), true);
        }

        public void ClearCloudSaves()
        {
            // The cloud file names are the lower-case names of the PLAYER and QUIZZES save
            // entries.
            var saveFileNames = new string[] { SaveList.PLAYER.ToString().ToLower(), SaveList.QUIZZES.ToString().ToLower() };
            CloudSaveManagerAndroid.ClearCloudSaves(saveFileNames);
        }

        public void ClearAllSaves()
        {
            // Nothing is cleared until the player confirms. The delegate below is the only
            // callback given here, and it clears the cloud files and then the saves through
            // Game.instance.
            string[] localizedTextIds = new string[] {"UI_CLEAR_SAVES_HEADER", "UI_CLEAR_SAVES_MESSAGE", "UI_OK", "UI_CANCEL"};
            NotificationScene.LocalizeThenCreateAndShow(localizedTextIds, null, delegate
            {
                ClearCloudSaves();
                Game.instance.ClearSaves();
            }, null, null, null, false, false, true);
        }

        public void LogTravelers()
        {
            foreach (TravelingChef traveler in travelingChefs)
                DebugOverlay.Log("Chef " + traveler.chefId + " remaining time: " + traveler.GetArrivalRemainingTime() + "; Postcard remaining time " + traveler.GetPostcardRemainingTime() + ";");
        }

        /// <summary>
        /// Resets tutorials, unlocked chefs, unlocked ingredients and finished quiz sets, and sets
        /// the fame level to 1 through the field. Fame count, gems, purchases and postcards are
        /// left as they are. The result is saved.
        /// </summary>
        public void ClearTutorials()
        {
            finishedTutorials = new List<string>();
            _currentFameLevel = 1;
            unlockedChefs = new List<string>();
            unlockedIngredients = new List<string>();
            finishedQuizSets = new List<string>();
            Save(this);
        }

        /// <summary>
        /// Adds every ingredient id from the ingredient table that is not already unlocked. This
        /// method does not save.
        /// </summary>
        public void CheatAddAllIngredients()
        {
            JsonRecord<Ingredient> ingredientRecords = Game.instance.ingredientJsonRecords;
            Option<List<Ingredient>> ingredientRecordsOption = ingredientRecords.GetAllRecords();

            ingredientRecordsOption.Match(records =>
            {
                foreach (Ingredient ingredient in records)
                    if (!unlockedIngredients.Contains(ingredient.id))
                        unlockedIngredients.Add(ingredient.id);

                Debug.Log("Cheat: Added all ingredients.");
            }, () => Debug.LogError("Cannot get the records for ingredient records."));
        }

        /// <summary>
        /// Runs on each Initialize, so every step only adds what is missing and can run again
        /// without creating duplicates.
        /// </summary>
        void CodeCorrectionsOnInit(JsonRecord<StoreItem> storeRecords)
        {
            Option<List<StoreItem>> options = storeRecords.GetAllRecords();
            options.Match(storeItems => 
            {
                DebugOverlay.Log("Player: Purchasing store items with a gemCost of 0");
                foreach(StoreItem storeRecord in storeItems)
                {
                    // Only items with a gem cost of zero are granted. Categories other than
                    // "furniture" and "theme" are ignored.
                    if (storeRecord.gemCost != 0) continue;

                    if (storeRecord.category == "furniture" && !HasPurchasedFurniture(storeRecord.id))
                        purchasedFurnitures.Add(new Furniture(storeRecord.id));
                    else if (storeRecord.category == "theme" && !HasPurchasedTheme(storeRecord.id))
                        purchasedThemes.Add(new BaseTheme(storeRecord.id));
                }

                DebugOverlay.Log("Player: Finished purchasing store items with a gemCost of 0");

            }, () => DebugOverlay.Log("Player: Could not get all store records."));

            // Grants everything from each fame level at or below the current one. For example, at
            // level 3 the records "1", "2" and "3" are applied and "4" is skipped. Int32.Parse
            // throws if a record id is not numeric.
            Option<List<FameLevel>> flOption = Game.instance.fameLevelRecords.GetAllRecords();
            flOption.Match(fameLevelRecords =>
            {
                foreach(FameLevel fameLevelRecord in fameLevelRecords)
                {
                    if (Int32.Parse(fameLevelRecord.id) > currentFameLevel) continue;

                    var chefUnlocked = fameLevelRecord.chefUnlocked;
                    if (chefUnlocked != null && chefUnlocked != string.Empty && !unlockedChefs.Contains(chefUnlocked))
                        unlockedChefs.Add(chefUnlocked);

                    var ingredientUnlockedArray = fameLevelRecord.GetIngredientsUnlockedArray();
                    foreach(var ingredient in ingredientUnlockedArray)
                    {
                        if (!unlockedIngredients.Contains(ingredient))
                            unlockedIngredients.Add(ingredient);
                    }
                }
            }, () => Debug.LogError("Could not get the fameLevelRecords"));

            // Rebuilds unlockedChefs without null or empty ids. This runs after the fame-level
            // pass and before the trinket loop below, so that loop only sees real chef ids.
            var updatedUnlockedChefList = new List<string>();
            foreach (var chef in unlockedChefs)
            {
                if (chef != null && chef != string.Empty)
                    updatedUnlockedChefList.Add(chef);
            }

            unlockedChefs = updatedUnlockedChefList;

            // Unlocking trinkets according to the postcards the player
            // has already received
            foreach(string chefId in unlockedChefs)
            {
                int count = 0;

                var postcards = GetPostcardsByChef(chefId);
                if (postcards == null || postcards.Length <= 0 /* This is an empty array*/) continue;

                // Postcards are walked in received order, and each one's isAspiration flag is
                // rewritten from the chef's album. count holds how many aspiration postcards have
                // been seen so far. When it reaches 1, trinket1 is added; when it reaches 3,
                // trinket3 is added. For example, the postcards [x, asp1, asp2, asp3] reach 1 at
                // asp1 and 3 at asp3.
                Game.instance.albumRecords.GetRecordById(chefId).Match(album =>
                {
                    foreach (var postcard in postcards)
                    {
                        if (postcard.id == album.aspPostcard1 || postcard.id == album.aspPostcard2 || postcard.id == album.aspPostcard3)
                        {
                            count++;
                            postcard.isAspiration = true;
                        }
                        else
                            postcard.isAspiration = false;

                        if (!postcard.isAspiration) continue;

                        string trinketId = null; 
                        if (count == 1)
                        {
                            trinketId = album.trinket1;

                            if (!unlockedTrinkets.Contains(trinketId))
                                unlockedTrinkets.Add(trinketId);
                        }

                        if (count == 3)
                        {
                            trinketId = album.trinket3;

                            if (!unlockedTrinkets.Contains(trinketId))
                                unlockedTrinkets.Add(trinketId);
                        }
                    }
                }, () => DebugOverlay.Log("Could not get the album entry for " + chefId));
            }
        }

        /// <summary>
        /// Called only from Load's success path. HandleNullFields runs first so the migrations
        /// below can add to lists that exist.
        /// </summary>
        void CorrectLoadedSave()
        {
            HandleNullFields();

            // Flattens every grouped question with a non-null id into finishedQuizQuestions. The
            // map is then replaced with an empty one, so running this again adds nothing.
            if(finishedQuizQuestionMap != null)
            {
                foreach(var key in finishedQuizQuestionMap.Keys)
                {
                    List<FinishedQuizQuestion> questions = finishedQuizQuestionMap[key];
                    foreach (FinishedQuizQuestion question in questions)
                    {
                        if (question.quizQuestionId != null)
                            finishedQuizQuestions.Add(question);
                    }
                }

                finishedQuizQuestionMap = new Dictionary<string, List<FinishedQuizQuestion>>();
            }

            // Converts each older DateTime entry to its string form and then empties the list, so
            // the same dates are not copied twice.
            if(loginDates != null)
            {
                foreach (DateTime time in loginDates)
                    loginDateStrings.Add(time.ToString());

                loginDates = new List<DateTime>();
            }

            // Removes every empty id, and then Distinct keeps one copy of each remaining id. For
            // example, ["a", "", "a", "b"] becomes ["a", "b"].
            while (unlockedRecipes.Contains(string.Empty))
                unlockedRecipes.Remove(string.Empty);

            unlockedRecipes = unlockedRecipes.Distinct().ToList();
        }
        
        /// <summary>
        /// Replaces each null collection with an empty one and a null or empty theme with
        /// "default". Values already present are never changed, so this can be called any number of
        /// times.
        /// </summary>
        public void HandleNullFields()
        {
            if (currentActiveTheme == null || currentActiveTheme == string.Empty)
                currentActiveTheme = "default";

            if (finishedQuizSets == null)
                finishedQuizSets = new List<string>();

            if(finishedTutorials == null)
                finishedTutorials = new List<string>();

            if (purchasedQuizSets == null)
                purchasedQuizSets = new List<string>();

            if (purchasedChefSkins == null)
                purchasedChefSkins = new List<PurchasedSkin>();
            
            if (equippedChefSkins == null)
                equippedChefSkins = new Dictionary<string, string>();

            if (finishedQuizQuestionMap == null)
                finishedQuizQuestionMap = new Dictionary<string, List<FinishedQuizQuestion>>();

            if (finishedQuizQuestions == null)
                finishedQuizQuestions = new List<FinishedQuizQuestion>();

            if (travelingChefs == null)
                travelingChefs = new List<TravelingChef>();

            if (unlockedIngredients == null)
                unlockedIngredients = new List<string>();

            if (unlockedRecipes == null)
                unlockedRecipes = new List<string>();

            if (unlockedChefs == null)
                unlockedChefs = new List<string>();

            if (unlockedTrinkets == null)
                unlockedTrinkets = new List<string>();

            if (purchasedFurnitures == null)
                purchasedFurnitures = new List<Furniture>();

            if (purchasedThemes == null)
                purchasedThemes = new List<BaseTheme>();

            if (receivedPostcards == null)
				receivedPostcards = new List<PlayerPostcard>();

			if (loginDates == null)
				loginDates = new List<DateTime>();

			if (loginDateStrings == null)
				loginDateStrings = new List<string>();

			if (ongoingQuests == null)
				ongoingQuests = new List<OngoingQuest>();

            if (gameOptions == null)
                gameOptions = new GameOptions();
		}
        /// <summary>
        /// Fame amounts are mapped to level records through FameLevel.GetFameLevelWithAmount. If no
        /// level matches the new amount, nothing happens.
        /// </summary>
        void HandleLevelingUp(uint previousFamePoints, uint currentFamePoints)
        {
            JsonRecord<FameLevel> flRecords = Game.instance.fameLevelRecords;
            FameLevel prevFL = FameLevel.GetFameLevelWithAmount(flRecords, previousFamePoints);
            FameLevel currFL = FameLevel.GetFameLevelWithAmount(flRecords, currentFamePoints);
            if (currFL == null) return;

            int currFameLevel = Int32.Parse(currFL.id);
            // The level only ever rises here; a fame drop or an unchanged level leaves
            // _currentFameLevel as it is and fires no event. A previous amount below every level
            // counts as a rise to the new one.
            if (prevFL != null && currFameLevel <= Int32.Parse(prevFL.id)) return;
            
            // Writes the field directly, bypassing the property's clamp. A jump from level 2 to
            // level 4 raises onLeveledUp once, with 4, and sends one GameAnalytics progression
            // event with status Complete for "FameLevel" at the new level.
            _currentFameLevel = (uint)currFameLevel;
            if (onLeveledUp != null)
                onLeveledUp(_currentFameLevel);

            GameAnalyticsSDK.GameAnalytics.NewProgressionEvent(GameAnalyticsSDK.GAProgressionStatus.Complete, "FameLevel", _currentFameLevel.ToString());
        }
    }

    #region Postcards
    /// <summary>
    /// The player's own copy of a received postcard. It keeps the sender, the send time, the opened
    /// flag and the aspiration flag, which the Postcard table entry does not have.
    /// </summary>
    [Serializable]
    public class PlayerPostcard
    {
        public string id;
        public string sender;
        public string postcardImage;
        public string region;
        public string country;
        public string name;
        public int fame;
        public bool isOpened;
        public bool isAspiration;
        public DateTime dateSent;
        public string poseId;

        /// <summary>
        /// Used when the generating the new postcard, for when a message is received via travelling chef
        /// </summary>
        /// <param name="postcard"></param>
        /// <param name="sender"></param>
        public PlayerPostcard(Postcard postcard, string sender, DateTime dateSent)
        {
            // Only the id is copied from the given Postcard. The other display fields stay at
            // their defaults in this constructor.
            this.dateSent = dateSent;
            this.sender = sender;
            id = postcard.id;
            // The postcard is an aspiration when its id equals any of the three aspiration
            // postcard ids in the sender's album. A sender without an album entry gives false.
            Game.instance.albumRecords.GetRecordById(sender).Match(album =>
            {
                if (album.aspPostcard1 == id || album.aspPostcard2 == id || album.aspPostcard3 == id)
                {
                    isAspiration = true;
                }
                else
                {
                    isAspiration = false;
                }
            }, () =>
            {
                isAspiration = false;
            });
            // The pose is chosen at random, lower-cased, and passed to SkinManager along with the
            // sender to get the stored pose id.
            poseId = SkinManager.GetPoseIdForChef(sender, GetRandomPose().ToLower());
        }

        /// <summary>
        /// Returns the name of one ChefPose value, picked with UnityEngine.Random.
        /// </summary>
        public string GetRandomPose()
        {
            var poses = MiscUtils.ConvertEnumToArray<ChefPose>();
            var randomPoseIndex = (int)Math.Round(UnityEngine.Random.value * (poses.Length - 1));
            var randomPose = poses[randomPoseIndex];

            return randomPose.ToString();
        }
    }

    /// <summary>
    /// One postcard entry from the game data. The chance fields go with the chef, recipe, recipe
    /// type and region fields they follow.
    /// </summary>
    public class Postcard {
        public string id;
        public string postcardImage;
        public string region;
        public string country;
        public string name;
        public int fame;
        public string rare;
        public string chef;
        public int chefChance;
        public string recipeGeo;
        public int recipeGeoChance;
        public string recipeType;
        public int recipeTypeChance;
        public string recipe;
        public int recipeChance;
    }

    #endregion

    #region PurchasedSkin

    [Serializable]
	public class PurchasedSkin
	{
		public string chefId;
		public string skinId;

		public PurchasedSkin(string chefId, string skinId)
		{
			this.chefId = chefId;
			this.skinId = skinId;
		}
	}
	#endregion

    #region Quests

    /// <summary>
    /// One quest definition. questType is kept as a string and converted by GetQuestType through
    /// QuestManager.
    /// </summary>
    public class Quest
    {
        public string id;
        public string questType;
        public string title;
        public string iconType;
        public string icon;
        public int fameReqMin;
        public int fameReqMax;
        public string questConditional;
        public int questQuantity;
        public int rewardGemQuantity;
        public int rewardFameQuantity;
        public QuestType GetQuestType()
        {
            return QuestManager.ConvertQuestTypeString(questType);
        }
    }
    #endregion

    public class QuizQuestion
	{
		public string id;
        public string quizId;
        public uint quizNumber;
		public uint questionNumber;
		public string hint1;
        public string hint2;
        public string hint3;
        public string dishImage;
        public string dishAnswer;
        public string dishMCA1;
        public string dishMCA2;
        public string dishMCA3;
        public string ingr;
        public string ingrAnswer;
        public string ingrMCA1;
        public string ingrMCA2;
        public string ingrMCA3;
        public string triviaQuestion;
        public string triviaImage;
        public string triviaAnswer;
        public string triviaChoice2;
        public string triviaChoice3;
        public string triviaChoice4;
        public string[] randomizedChoices;
        public int fameRewardDeductions;
        public uint hintsPurchased;
        public List<string> answerHistory;
        public AnswerMatchColors correctAnswerColor;
        public Sprite photoSprite;
        public Sprite dishIngrSprite1;

		/// <summary>
		/// A non-null randomizedChoices is returned as it is. Otherwise the choices are built and
		/// shuffled, but the result is not stored here, so each call gives a new order unless the
		/// caller assigns it.
		/// </summary>
		public static string[] GetRandomizedChoices(QuizQuestion question)
		{
			if (question.randomizedChoices != null)
				return question.randomizedChoices;
            
			List<string> choices = null;

			// Trivia takes priority whenever triviaAnswer is non-empty. Its four choices are used
			// as written, with no record lookup.
			if (question.triviaAnswer != null && question.triviaAnswer != string.Empty)
				choices = new List<string> { question.triviaAnswer, question.triviaChoice2, question.triviaChoice3, question.triviaChoice4 };
			else if (question.ingrAnswer != null && question.ingrAnswer != string.Empty) 
			{
				var ingredientRecords = Game.instance.ingredientJsonRecords;
                // Only the first comma-separated entry of the answer is shown as a choice. For
                // example, "basil,sweet basil" offers just the first entry, passed through
                // CapitalizeFirstLetters.
                choices = new List<string>() { MiscUtils.CapitalizeFirstLetters(question.ingrAnswer.Split(',')[0]) };

				// Replica of the Dish section below
				ingredientRecords.GetRecordById(question.ingrMCA1).Match(ingredient =>
				{
					choices.Add(ingredient.name);
				}, () => choices.Add(MiscUtils.CapitalizeFirstLetters(question.ingrMCA1)));

				ingredientRecords.GetRecordById(question.ingrMCA2).Match(ingredient =>
				{
					choices.Add(ingredient.name);
				}, () => choices.Add(MiscUtils.CapitalizeFirstLetters(question.ingrMCA2)));

				ingredientRecords.GetRecordById(question.ingrMCA3).Match(ingredient =>
				{
					choices.Add(ingredient.name);
				}, () => choices.Add(MiscUtils.CapitalizeFirstLetters(question.ingrMCA3)));
			} 
			else 
			{
				var recipeRecords = Game.instance.recipeJsonRecords;
                // The dish branch is used when neither trivia nor ingredient answers are set. It
                // follows the same pattern with recipe names from the recipe table.
                choices = new List<string>() { MiscUtils.CapitalizeFirstLetters(question.dishAnswer.Split(',')[0]) };
				recipeRecords.GetRecordById(question.dishMCA1).Match(recipe =>
				{
					choices.Add(recipe.recipeName);
				}, () => choices.Add(MiscUtils.CapitalizeFirstLetters(question.dishMCA1)));

				recipeRecords.GetRecordById(question.dishMCA2).Match(recipe =>
				{
					choices.Add(recipe.recipeName);
				}, () => choices.Add(MiscUtils.CapitalizeFirstLetters(question.dishMCA2))); 

				recipeRecords.GetRecordById(question.dishMCA3).Match(recipe =>
				{
					choices.Add(recipe.recipeName);
				}, () => choices.Add(MiscUtils.CapitalizeFirstLetters(question.dishMCA3)));
			}

			var rnd = new System.Random();
			// Shuffles by ordering on a fresh random key for each choice, so the correct answer
			// can land in any position.
			return choices.OrderBy(r => rnd.Next()).ToArray();
		}

        /// <summary>
        /// Spaces are removed from the correct answer but not from the given answer, and comparison
        /// is case-sensitive. For example, a correct answer of "olive oil,evoo" gives ["oliveoil",
        /// "evoo"]. A given "evoo" returns GREEN at once, while "olive oil" is scored by Dice
        /// similarity because its space remains.
        /// </summary>
        public static AnswerMatchColors GetAnswerMatchColor(string givenAnswer, string correctAnswer)
        {
            // We want each of the substrings from the correct answers - which are sep by a comma
            string[] correctAnswerStrings = correctAnswer.Replace(" ", String.Empty).Split(',');
            double maxCoefficient = 0;
            int correctAnswerMaxIndex = -1;
            for (int i = 0; i < correctAnswerStrings.Length; i++)
            {
                string solution = correctAnswerStrings[i];
                if (givenAnswer == solution)
                {
                    return AnswerMatchColors.GREEN;
                }

                // The Dice coefficient comes from DuoVia.FuzzyStrings and runs from 0 to 1, with 1
                // meaning the strings are the same. Only the highest score across all accepted
                // answers decides the colour.
                var diceCoefficient = givenAnswer.DiceCoefficient(solution);
                Debug.Log("Coefficient for " + solution + " is " + diceCoefficient);
                if(diceCoefficient > maxCoefficient)
                {
                    maxCoefficient = diceCoefficient;
                    correctAnswerMaxIndex = i;
                }
            }

            Debug.Log("Current answer is " + givenAnswer);
            if(correctAnswerMaxIndex >= 0)
                Debug.Log("Answer with highest coefficient is " + correctAnswerStrings[correctAnswerMaxIndex] + " at index of " + correctAnswerMaxIndex + " at coefficient " + maxCoefficient);

            // A best score of at least 0.67 counts as correct, at least 0.4 gives YELLOW, and
            // anything lower, including no accepted answers at all, gives RED.
            if (maxCoefficient >= 0.67)
            {
                Debug.Log("Returning " + AnswerMatchColors.GREEN);
                return AnswerMatchColors.GREEN;
            }else if(maxCoefficient >= 0.4)
            {
                Debug.Log("Returning " + AnswerMatchColors.YELLOW);
                return AnswerMatchColors.YELLOW;
            }

            Debug.Log("Returning " + AnswerMatchColors.RED);
            return AnswerMatchColors.RED;
        }
    }

	public class QuizSet
	{
        // Fields from the Json file ---------------------------------
        public string id;
        public string quizId;
        public string quizName;
        public string quizType;
        public string category;
        public int pointsUnlock;
        public int gemUnlock;
        public string quizIconType;
        public string quizIcon;
        public uint pointsBronze;
        public uint pointsSilver;
        public uint pointsGold;
        public string ingredientUnlocked1;
        public string ingredientUnlocked2;
        public string ingredientUnlocked3;
        public string ingredientUnlocked4;
        public string ingredientUnlocked5;
        public string chefUnlocked;
        // -----------------------------------------------------------

        /// <summary>
        /// Gets the type of the medal for a particular fame amount.
        /// </summary>
        /// <returns>The medal type.</returns>
        /// <param name="fameAmount">Fame amount.</param>
        public MedalType GetMedalType(uint fameAmount)
		{
			// Thresholds are checked from gold down, so the highest medal reached wins. For
			// example, with bronze 100, silver 200 and gold 300, a fame of 250 gives SILVER and 50
			// gives NONE.
			MedalType medalType = MedalType.NONE;

			if (fameAmount >= pointsGold)
				medalType = MedalType.GOLD;
			else if (fameAmount >= pointsSilver)
				medalType = MedalType.SILVER;
			else if (fameAmount >= pointsBronze)
				medalType = MedalType.BRONZE;

			return medalType;
		}
	}
}
