using System;
using System.Collections.Generic;

namespace ChefWars
{
    /// <summary>
    /// The progress of one quiz question in the "quizzes" save. Each field has the name and type
    /// of a QuizQuestion field, because SaveManager copies them across by name.
    /// </summary>
    [Serializable]
    public struct QuizQuestionSave
    {
        public string id;
        public int fameRewardDeductions;
        public uint hintsPurchased;
        public List<string> answerHistory;
    }
}
