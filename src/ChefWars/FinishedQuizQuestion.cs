using System;

namespace ChefWars
{
    /// <summary>
    /// A question answered correctly, with the fame it gave; kept in the player's save.
    /// </summary>
    [Serializable]
    public class FinishedQuizQuestion
    {
        public string quizQuestionId;
        public uint fameRewardsEarned;
    }
}
