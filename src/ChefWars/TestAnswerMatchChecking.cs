/*
 * NUnit test that pins the grades QuizQuestion.GetAnswerMatchColor gives a typed answer against
 * the correct one. An exact or one-letter-off answer is expected to be GREEN, a partly alike
 * answer YELLOW, and an unrelated word RED. A comma-separated correct answer accepts a match with
 * any alternative. Accents and apostrophes in the correct answer do not count against the player.
 */
using NUnit.Framework;
using UnityEngine;
using UnityEngine.UI;
using Wellador;
using RSG;

namespace ChefWars
{
    public class TestAnswerMatchChecking : MonoBehaviour
    {
        [Test]
        public void TestDiceCoefficient()
        {
            // answer simillar
            string givenAnswer = "cheswick";
            string correctAnswer = "cheswick";
            Assert.That(QuizQuestion.GetAnswerMatchColor(givenAnswer, correctAnswer) == AnswerMatchColors.GREEN);

            // answer simillar, but not 100%
            givenAnswer = "cheswik";
            correctAnswer = "cheswick";
            Assert.That(QuizQuestion.GetAnswerMatchColor(givenAnswer, correctAnswer) == AnswerMatchColors.GREEN);

            givenAnswer = "heswik";
            correctAnswer = "cheswick";
            // Two missing letters drop the grade to YELLOW, while the single missing letter above
            // still gives GREEN.
            Assert.That(QuizQuestion.GetAnswerMatchColor(givenAnswer, correctAnswer) == AnswerMatchColors.YELLOW);

            // different
            givenAnswer = "chester";
            correctAnswer = "cheswick";
            Assert.That(QuizQuestion.GetAnswerMatchColor(givenAnswer, correctAnswer) == AnswerMatchColors.YELLOW);

            givenAnswer = "chango";
            correctAnswer = "cheswick";
            // Sharing only the opening "ch" is not enough for YELLOW.
            Assert.That(QuizQuestion.GetAnswerMatchColor(givenAnswer, correctAnswer) == AnswerMatchColors.RED);

            givenAnswer = "carlo";
            correctAnswer = "cheswick";
            Assert.That(QuizQuestion.GetAnswerMatchColor(givenAnswer, correctAnswer) == AnswerMatchColors.RED);

            // multiple
            givenAnswer = "cheswik";
            correctAnswer = "cheswick, cheswick the hamster";
            Assert.That(QuizQuestion.GetAnswerMatchColor(givenAnswer, correctAnswer) == AnswerMatchColors.GREEN);

            givenAnswer = "cheswick hamster";
            correctAnswer = "cheswick, cheswick the hamster";
            // Matches the second alternative even though "the" is left out.
            Assert.That(QuizQuestion.GetAnswerMatchColor(givenAnswer, correctAnswer) == AnswerMatchColors.GREEN);

            // character with diacritic
            givenAnswer = "soupe a loignon";
            correctAnswer = "onion soup, soupe à l'oignon";
            Assert.That(QuizQuestion.GetAnswerMatchColor(givenAnswer, correctAnswer) == AnswerMatchColors.GREEN);
        }
    }
}
