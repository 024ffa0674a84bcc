/*
 * Loads quest definitions from a bundle, decides which quests the player has ongoing, and shows up
 * to three in named containers. New random quests are added on first setup or on a new day. Start
 * chains the record load, GetQuestIds (which may add quests and save the player), title
 * localization, UpdateQuestList, and finally records today's login and saves. Clicking a quest
 * either claims its reward once progress is reached or offers to abandon it. Both paths remove the
 * ongoing quest and rebuild the list. OnDestroy runs the closed callback.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using Spine.Unity;
using TMPro;
using Wellador;
using Debug = Wellador.Debug;

namespace ChefWars
{
	public class QuestsScene : SceneComponent
	{
		public Transform questContainers;
		public GameObject emptyLabel;
		public QuestContainer questContainerPrefab;

		private JsonRecord<Quest> _questRecords;
		/// <summary>
		/// The localized quests on screen. It stays null when there are none, and the click
		/// handlers remove from it before the list is rebuilt.
		/// </summary>
		private List<Quest> _questList;
		private UnityAction _toCallOnSceneClosed;

		public override void ReceiveSceneParameters (SceneParameters sceneParameters)
		{
			this._toCallOnSceneClosed = this.GetSceneParameter<UnityAction> (
				"toCallOnSceneClosed",
				sceneParameters,
				true
			);
		}

		private void Start ()
		{
			// Runtime Checks
			MiscUtils.AssertIfNullFields (this, new string[] { "questContainers", "questContainerPrefab", "emptyLabel" });

			AssetBundleManager assetManager = Game.GetComponent<AssetBundleManager> ();
			LocalizationManager localizationManager = Game.GetComponent<LocalizationManager> ();
			Player player = Game.GetComponent<Player>();
			this._questRecords = new JsonRecord<Quest> ();

			// Quest definitions come from the quests file in base_scene_bundle, and nothing below
			// runs until that load resolves.
			this._questRecords
				.LoadAllRecordsFromFile ("base_scene_bundle", "quests", assetManager, true)
				.Then<Quest[]> (delegate () {
					Quest[] quests = null;
					// Get all ongoing quest IDs
					List<string> idList = this.GetQuestIds ();
					// If the id lookup finds nothing, quests stays null and is still passed to
					// localization.
					if (idList.Count > 0) {
						this._questRecords.GetRecordsByIds (idList.ToArray ()).MatchSome (delegate (List<Quest> records) {
							quests = records.ToArray ();
						});
						this.emptyLabel.SetActive (false);
						string[] assetsToLocalize = new string[] { "title" };
						return LocalizationManager.LocalizeDataObjects<Quest> (
							quests, assetsToLocalize, assetManager, localizationManager.currentLanguage
						);
					} else {
						this.emptyLabel.SetActive (true);
					}
					// With no ids, an empty array is resolved so the next step skips the list but
					// still hides the overlay and records the login.
					RSG.Promise<Quest[]> promise = new RSG.Promise<Quest[]> ();
					promise.Resolve (new Quest[0]);
					return promise;
				}).Then (
					delegate (Quest[] localizedQuests)
					{
						if (localizedQuests.Length > 0) {
							this._questList = new List<Quest>(localizedQuests);
							this.UpdateQuestList(this._questList.ToArray());
						}

						Game.instance.loadingOverlay.Hide();
						// The login is recorded only after GetQuestIds has compared today with the
						// previous last login. Recording it earlier would make them equal and
						// block the daily quest.
						player.AddLoginDate(Game.GetCurrentDate());
						Player.Save (player);
					}
				).Catch (
					delegate (Exception exception) {
						Debug.LogError (exception);
						Game.instance.loadingOverlay.Hide();
					});
		}

		private void UpdateQuestList (Quest[] quests)
		{
			bool needsSave = false;
			// Get the unoccupied slots
			for (int i = 0; i < 3; i++) {
				string containerName = "QuestContainer" + i;

				Quest quest = null;
				if (i < quests.Length) {
					quest = quests [i];
				}
				QuestContainer container = null;
				Transform foundTransform = this.questContainers.Find (containerName);
				if (foundTransform != null) {
					container = foundTransform.GetComponent<QuestContainer> ();
					if (quest == null) {
						container.gameObject.SetActive (false);
						continue;
					} else {
						container.gameObject.SetActive (true);
					}
				} else {
					// Instantiate a quest prefab
					if (quest == null) {
						continue;
					}
					container = Instantiate (this.questContainerPrefab);
					container.name = containerName;
				}
				// Get ongoing quest
				OngoingQuest ongoingQuest = this.GetOngoingQuest (quest.id);
				// A target of 0 marks an ongoing quest not yet given its goal. It is filled from
				// questQuantity and saved once after the loop.
				if (ongoingQuest.target == 0) {
					needsSave = true;
					ongoingQuest.target = quest.questQuantity;
				}

				container.Setup (quest, ongoingQuest, this.OnQuestButtonClicked);
				// The parent is set after Setup, and the scale is reset to 1 so the new parent
				// does not leave the container scaled.
				container.transform.SetParent (this.questContainers);
				container.transform.localScale = new Vector3 (1, 1, 1);
			}
			if (needsSave) {
				Player.Save (Game.GetComponent<Player> ());
			}
		}

		private OngoingQuest GetOngoingQuest (string id)
		{
			Player player = Game.GetComponent<Player> ();
			foreach (OngoingQuest ongoingQuest in player.ongoingQuests) {
				if (ongoingQuest.id == id) {
					return ongoingQuest;
				}
			}
			return null;
		}

		private List<string> GetQuestIds ()
		{
			Player player = Game.GetComponent<Player> ();
			List<string> response = new List<string> ();
			// The ids already ongoing come first in the result.
			if (player.initialQuestSetup && player.ongoingQuests.Count > 0) {
				foreach (OngoingQuest ongoingQuest in player.ongoingQuests) {
					response.Add (ongoingQuest.id);
				}
			}
			if (player.initialQuestSetup) {
				// After setup, no quest is added when there is no login history or three are
				// already ongoing.
				if (player.loginDateStrings.Count <= 0 || response.Count >= 3) {
					return response;
				}
			}

			// Check if it's been a day since we last logged in
			DateTime lastLoggedDateTime = Game.GetCurrentDate ();
			if (player.loginDateStrings != null && player.loginDateStrings.Count > 0) {
				string lastLoggedDate = player.loginDateStrings [player.loginDateStrings.Count - 1];
				lastLoggedDateTime = DateTime.Parse (lastLoggedDate);
			}

			// For example, a last login on the previous day lets a quest be added, while one
			// earlier today returns the existing ids.
			if (player.initialQuestSetup) {
				// A new quest is added only when today's date is later than the last login's.
				if (Game.GetCurrentDate ().Date <= lastLoggedDateTime.Date) {
					return response;
				}
			}

			// First setup adds three quests and sets the flag. Later visits add one per new day,
			// even when that makes fewer than three ongoing.
			int count = 1;
			if (!player.initialQuestSetup) {
				count = 3;
				player.initialQuestSetup = true;
			}
			// Get new quests
			Quest[] quests = this.GetQuestsWithFameRange ();
			for (int i = 0; i < count; i++) {
				Quest quest = this.GetRandomQuest (quests);
				// Stops early when no eligible quest can be found.
				if (quest == null) break;
				response.Add (quest.id);
				player.ongoingQuests.Add (new OngoingQuest (quest));
			}
			Player.Save (player);
			return response;
		}

		private Quest GetRandomQuest (Quest[] quests)
		{
			Quest quest = null;
			QuestManager questManager = Game.GetComponent<QuestManager> ();
			// Tries up to 999 random picks, skipping quests already ongoing, and returns null when
			// none is found or the array is empty.
			for (int i = 999; i > 0 && quests.Length > 0; i--) {
				Quest randomQuest = quests [UnityEngine.Random.Range (0, quests.Length)];
				if (!questManager.IsAlreadyOngoing (randomQuest.id)) {
					quest = randomQuest;
					break;
				} 
			}
			return quest;
		}

		public Quest[] GetQuestsWithFameRange()
		{
			QuestManager questManager = Game.GetComponent<QuestManager> ();
			List<Quest> applicableQuests = new List<Quest> ();
			Quest[] records = null;
            SafetyNet.Option<List<Quest>> recordsOption = this._questRecords.GetAllRecords();
            recordsOption.Match(
                (List<Quest> tRecords) => {
					records = tRecords.ToArray();
                },
                () => Debug.LogError("Error courd not get records.")
            );

			// Keeps only the quests that QuestManager accepts for the player's current fame.
			foreach (Quest quest in records) {
				if (questManager.IsWithinFameReq (quest)) {
					applicableQuests.Add (quest);
				}
			}
			return applicableQuests.ToArray ();
		}

		private void OnQuestButtonClicked (Quest quest)
		{
			Debug.Log ("QUEST BUTTON CLICKED");
			Player player = Game.GetComponent<Player> ();

			OngoingQuest ongoingQuest = this.GetOngoingQuest (quest.id);
			// Progress at or above questQuantity means complete, and a click claims the reward.
			// Otherwise the click offers abandonment.
			if (ongoingQuest.progress >= quest.questQuantity) {
				bool hasLeveledUp = false;
				// A level-up is detected by comparing currentFameLevel before and after adding the
				// fame reward.
				uint previousFameLevel = player.currentFameLevel;
				player.currentFameCount += (uint)quest.rewardFameQuantity;
				if (previousFameLevel != player.currentFameLevel) {
					hasLeveledUp = true;
				}
				player.currentGemCount += (uint)quest.rewardGemQuantity;

				// Remove the ongoing quest
				player.ongoingQuests.Remove (ongoingQuest);
				Player.Save (player);
				this._questList.Remove (quest);

				// Play sfx
				SfxManager sfxManager = Game.GetComponent<SfxManager> ();
				AudioClip clip = sfxManager.GetPreloadedSfx (SfxList.CHEER);

                // Analytics resource events are sent only for rewards above zero, and a completion
                // progression event is always sent.
                if (quest.rewardGemQuantity > 0)
                {
                    GameAnalyticsSDK.GameAnalytics.NewResourceEvent(
    	                 GameAnalyticsSDK.GAResourceFlowType.Source,
    	                 "Gems",
    	                 quest.rewardGemQuantity,
    	                 "Quest",
    	                 quest.id
                    );
                }
                if (quest.rewardFameQuantity > 0)
                {
                    GameAnalyticsSDK.GameAnalytics.NewResourceEvent(
                         GameAnalyticsSDK.GAResourceFlowType.Source,
                         "Fame",
                         quest.rewardFameQuantity,
                         "Quest",
                         quest.id
                    );
                }
                GameAnalyticsSDK.GameAnalytics.NewProgressionEvent(
                     GameAnalyticsSDK.GAProgressionStatus.Complete,
                     "Quest",
                     quest.id
                );
                
                NotificationScene.LocalizeThenCreateAndShow (
					new string[] { "UI_CONGRATULATIONS", "UI_QUEST_REWARD_MESSAGE", "UI_OK" },
					new LocalizationVariables[] {
						null, new LocalizationVariables(quest.rewardFameQuantity.ToString(), quest.rewardGemQuantity.ToString()), null
					},
					delegate {
						SceneManager.UnloadScene("NotificationScene");
						if (hasLeveledUp) {
							RewardsScene.CreateAndShow(delegate {
								this.UpdateQuestList(this._questList.ToArray());
							});
						} else {
							this.UpdateQuestList(this._questList.ToArray());
						}
						Game.GetComponent<AdsManager>().PromptVideoAd(false);
					},
					null, null, clip, false, true, true
				);
			} else {
				// The abandon prompt's yes handler removes and saves the quest, then rebuilds the
				// list, while no does nothing.
				NotificationScene.LocalizeThenCreateAndShow (
					new string[] { "UI_QUEST_ABANDON_HEADER", "UI_QUEST_ABANDON_MESSAGE", "UI_YES", "UI_NO" },
					null,
					delegate() {
						// Remove the ongoing quest
						player.ongoingQuests.Remove (ongoingQuest);
						Player.Save (player);
						this._questList.Remove (quest);
						SceneManager.UnloadScene ("NotificationScene");
						this.UpdateQuestList (this._questList.ToArray());
					},
					null, null, null, false, false, true
				);
			}
		}

        protected override void OnDestroy()
        {
            base.OnDestroy();

			// Runs the callback when the scene object is destroyed, if one was given.
			if (this._toCallOnSceneClosed != null) {
				this._toCallOnSceneClosed ();
			}
        }


    }
}
