using System;
using System.Collections.Generic;

namespace ChefWars
{
    /// <summary>
    /// What is written to the "player" save. SaveManager copies each field by name to and from
    /// the public field or property of Player with exactly the same type, so a field here that
    /// Player lacks makes the whole save fail. The counters go through Player's properties.
    /// </summary>
    [Serializable]
    public struct PlayerSave
    {
        public bool initialQuestSetup;
        public int noticeStoreLastLevel;
        public int noticeRatingLastLevel;
        public uint test;
        public List<string> unlockedRecipes;
        public List<string> unlockedIngredients;
        public List<string> unlockedChefs;

        public List<string> finishedQuizSets;
        public List<string> purchasedQuizSets;
        public List<string> finishedTutorials;
        public List<OngoingQuest> ongoingQuests;

        public List<PurchasedSkin> purchasedChefSkins;
        public string currentActiveTheme;
        public List<TravelingChef> travelingChefs;

        public List<Furniture> purchasedFurnitures;
        public List<BaseTheme> purchasedThemes;

        public List<PlayerPostcard> receivedPostcards;

        public Dictionary<string, string> equippedChefSkins;
        public Dictionary<string, List<FinishedQuizQuestion>> finishedQuizQuestionMap;
        public List<FinishedQuizQuestion> finishedQuizQuestions;
        public List<DateTime> loginDates;
        public List<string> loginDateStrings;

        public GameOptions gameOptions;
        public List<string> unlockedTrinkets;

        // The fame count comes before the level: loading sets the count through its setter,
        // which may raise the level, and the saved level is then written over it.
        public uint currentFameCount;
        public uint currentFameLevel;
        public uint currentGemCount;
    }
}
