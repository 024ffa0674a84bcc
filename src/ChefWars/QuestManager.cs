/*
 * Advances the progress counters of the player's ongoing quests in response to invented recipes,
 * postcards, quiz questions, quiz sets and store items. Each handler asks GetQuestsOfType for the
 * matching quests on the Player component and increments them. It saves the player once at the
 * end, and only if some counter moved. The remaining members answer questions about quests:
 * whether an id is already ongoing, whether the player's fame fits a quest's range, and how a type
 * string maps to QuestType.
 */
using UnityEngine;
using System;

namespace ChefWars {
	public class QuestManager : MonoBehaviour {

		#region QuestAct

		/// <summary>
		/// Progress counts per recipe. Inventing three recipes adds 3 to each INVENT_GENERAL quest,
		/// while INVENT_TYPE and INVENT_GEO quests gain only for recipes whose type or geography
		/// equals their questConditional. Nothing here compares progress with a goal.
		/// </summary>
		public void HandleInventQuest(Recipe[] inventedRecipes) {
			var player = Game.GetComponent<Player>();
			var anyQuestProgressed = false;

			foreach (var recipe in inventedRecipes) {
				foreach (var ongoingQuest in GetQuestsOfType(QuestType.INVENT_GENERAL)) {
					if (ongoingQuest != null) {
						ongoingQuest.progress++;
						anyQuestProgressed = true;
					}
				}
				foreach (var ongoingQuest in GetQuestsOfType(QuestType.INVENT_TYPE)) {
					if (ongoingQuest != null && ongoingQuest.questConditional == recipe.type) {
						ongoingQuest.progress++;
						anyQuestProgressed = true;
					}
				}
				foreach (var ongoingQuest in GetQuestsOfType(QuestType.INVENT_GEO)) {
					if (ongoingQuest != null && ongoingQuest.questConditional == recipe.geography) {
						ongoingQuest.progress++;
						anyQuestProgressed = true;
					}
				}
			}

			if (anyQuestProgressed) {
                Player.Save(player);
			}
		}

		/// <summary>
		/// Same per-item scheme for postcards: TRAVEL_CHEF quests match the postcard's sender
		/// against questConditional, and TRAVEL_LOCATION quests match the postcard's id.
		/// </summary>
		public void HandleTravelQuest(PlayerPostcard[] postcards) {
			var anyQuestProgressed = false;
			foreach (var postcard in postcards) {
				foreach (var ongoingQuest in GetQuestsOfType(QuestType.TRAVEL_GENERAL)) {
					if (ongoingQuest != null) {
						ongoingQuest.progress++;
						anyQuestProgressed = true;
					}
				}
				foreach (var ongoingQuest in GetQuestsOfType(QuestType.TRAVEL_CHEF)) {
					if (ongoingQuest != null && ongoingQuest.questConditional == postcard.sender) {
						ongoingQuest.progress++;
						anyQuestProgressed = true;
					}
				}
				foreach (var ongoingQuest in GetQuestsOfType(QuestType.TRAVEL_LOCATION)) {
					if (ongoingQuest != null && ongoingQuest.questConditional == postcard.id) {
						ongoingQuest.progress++;
						anyQuestProgressed = true;
					}
				}
			}
			if (anyQuestProgressed) {
				var player = Game.GetComponent<Player>();
                Player.Save(player);
			}
		}

		/// <summary>
		/// Every QUIZ_QUESTION quest gains one per call.
		/// </summary>
		public void HandleQuizQuestionQuest(QuizQuestion quizQuestion) {
			var anyQuestProgressed = false;
			foreach (var ongoingQuest in GetQuestsOfType(QuestType.QUIZ_QUESTION)) {
				ongoingQuest.progress++;
				anyQuestProgressed = true;
			}
			if (anyQuestProgressed) {
				var player = Game.GetComponent<Player>();
                Player.Save(player);
			}
		}

		public void HandleQuizSetQuest(QuizSet quizSet) {
			var anyQuestProgressed = false;
			foreach (var ongoingQuest in GetQuestsOfType(QuestType.QUIZ_QUIZ)) {
				ongoingQuest.progress++;
				anyQuestProgressed = true;
			}
			if (anyQuestProgressed) {
				var player = Game.GetComponent<Player>();
                Player.Save(player);
			}
		}

		/// <summary>
		/// Only the exact categories "furniture" and "skins" count; any other category leaves
		/// quests untouched and skips the save.
		/// </summary>
		public void HandleStoreQuest(StoreItem storeItem) {
			var anyQuestProgressed = false;
			if (storeItem.category == "furniture") {
				foreach (var ongoingQuest in GetQuestsOfType(QuestType.STORE_FURNITURE)) {
					ongoingQuest.progress++;
					anyQuestProgressed = true;
				}
			}
			if (storeItem.category == "skins") {
				foreach (var ongoingQuest in GetQuestsOfType(QuestType.STORE_SKIN)) {
					ongoingQuest.progress++;
					anyQuestProgressed = true;
				}
			}
			if (anyQuestProgressed) {
				var player = Game.GetComponent<Player>();
                Player.Save(player);
			}
		}

		#endregion

		/// <summary>
		/// Builds a new array from player.ongoingQuests on each call, skipping null slots, and
		/// returns an empty array when no quest has the type.
		/// </summary>
		OngoingQuest[] GetQuestsOfType(QuestType questType) {
			var player = Game.GetComponent<Player>();
			var questsOfType = new System.Collections.Generic.List<OngoingQuest>();
			foreach (var ongoingQuest in player.ongoingQuests) {
				if (ongoingQuest != null && ongoingQuest.questType == questType) {
					questsOfType.Add(ongoingQuest);
				}
			}
			return questsOfType.ToArray();
		}

		public bool IsAlreadyOngoing(string questId) {
			var player = Game.GetComponent<Player>();
			foreach (var ongoingQuest in player.ongoingQuests)
			{
				if (ongoingQuest.id == questId)
				{
					return true;
				}
			}
			return false;
		}
		
		/// <summary>
		/// Upper-cases the input first, so "travel_chef" is looked up as "TRAVEL_CHEF".
		/// </summary>
		public static QuestType ConvertQuestTypeString(string questType) {
			return Wellador.MiscUtils.GetEnumByString<QuestType>(questType.ToUpper());
		}

		/// <summary>
		/// Both bounds are inclusive: with fameReqMin 2 and fameReqMax 5, fame levels 2 through 5
		/// pass. The int bounds are cast to uint so they can be compared with currentFameLevel.
		/// </summary>
		public bool IsWithinFameReq(OngoingQuest ongoingQuest) {
			var player = Game.GetComponent<Player>();
			return player.currentFameLevel >= (uint)ongoingQuest.fameReqMin && player.currentFameLevel <= (uint)ongoingQuest.fameReqMax;
		}

		public bool IsWithinFameReq(Quest quest) {
			var player = Game.GetComponent<Player>();
			return player.currentFameLevel >= (uint)quest.fameReqMin && player.currentFameLevel <= (uint)quest.fameReqMax;
		}
	};
};
