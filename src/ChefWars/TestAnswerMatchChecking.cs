using NUnit.Framework;
using UnityEngine;
using UnityEngine.UI;
using Wellador;
using RSG;

namespace ChefWars
{
    /// <summary>
    /// Checks the green, yellow and red grades for typed quiz answers against the expected answer.
    /// </summary>
    public class TestAnswerMatchChecking : MonoBehaviour
    {
        [Test]
        public void TestDiceCoefficient()
        {
            // answer simillar
            string str1 = "cheswick";
            string str2 = "cheswick";
            Assert.That(QuizQuestion.GetAnswerMatchColor(str1, str2) == AnswerMatchColors.GREEN);

            // answer simillar, but not 100%
            str1 = "cheswik";
            str2 = "cheswick";
            // One missing letter still grades green.
            Assert.That(QuizQuestion.GetAnswerMatchColor(str1, str2) == AnswerMatchColors.GREEN);

            str1 = "heswik";
            str2 = "cheswick";
            // Missing both the first letter and a later one drops the grade to yellow.
            Assert.That(QuizQuestion.GetAnswerMatchColor(str1, str2) == AnswerMatchColors.YELLOW);

            // different
            str1 = "chester";
            str2 = "cheswick";
            Assert.That(QuizQuestion.GetAnswerMatchColor(str1, str2) == AnswerMatchColors.YELLOW);

            str1 = "chango";
            str2 = "cheswick";
            Assert.That(QuizQuestion.GetAnswerMatchColor(str1, str2) == AnswerMatchColors.RED);

            str1 = "carlo";
            str2 = "cheswick";
            Assert.That(QuizQuestion.GetAnswerMatchColor(str1, str2) == AnswerMatchColors.RED);

            // multiple
            str1 = "cheswik";
            // A comma-separated expected answer is matched against each option; a close match to
            // any one gives green.
            str2 = "cheswick, cheswick the hamster";
            Assert.That(QuizQuestion.GetAnswerMatchColor(str1, str2) == AnswerMatchColors.GREEN);

            str1 = "cheswick hamster";
            str2 = "cheswick, cheswick the hamster";
            // Missing words ("the") still give green when the rest matches.
            Assert.That(QuizQuestion.GetAnswerMatchColor(str1, str2) == AnswerMatchColors.GREEN);

            // character with diacritic
            str1 = "soupe a loignon";
            str2 = "onion soup, soupe à l'oignon";
            // Accents and apostrophes in the expected answer do not stop an unaccented typed
            // answer from matching green.
            Assert.That(QuizQuestion.GetAnswerMatchColor(str1, str2) == AnswerMatchColors.GREEN);
        }
    }
}
