using System;

namespace ChefWars
{
    /// <summary>
    /// Game-wide tuning values read from pre_setup_bundle/global_config. Field names match the
    /// keys of that JSON file.
    /// </summary>
    [Serializable]
    public class GlobalConfig
    {
        // Quiz fame: a question pays scoreMax plus its deductions, floored at scoreMin. The
        // deductions below are negative.
        public int scoreMax;
        public int scoreMin;
        public int guessAlmost;
        public int triviaIncorrect;
        public int guessIncorrect;
        public uint gemCostHint;

        // Fame for each newly invented recipe.
        public uint inventFame;

        // Average trip length in minutes for postcards worth 5, 10, 20 and 50 or more fame.
        public int gone5;
        public int gone10;
        public int gone20;
        public int gone50;

        // Gems paid by the store tutorial and by a watched rewarded video; minutes between ads.
        public int tutorialGems;
        public int adRewardGems;
        public int adGapMinutes;

        // The store and rating notices first show at the min level, then every frequency levels.
        public int noticeStoreMinLevel;
        public int noticeStoreFrequency;
        public int noticeRatingMinLevel;
        public int noticeRatingFrequency;
    }
}
