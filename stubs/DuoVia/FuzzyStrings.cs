// Stands in for the DuoVia.FuzzyStrings library's string.DiceCoefficient extension: the bigram
// Dice coefficient used to grade typed quiz answers.
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace DuoVia.FuzzyStrings
{
    public static class DiceCoefficientExtensions
    {
        /// <summary>
        /// 2 * shared bigrams / (bigrams of input + bigrams of comparedTo), from 0 (nothing shared)
        /// to 1 (same). Both strings are compared by their letters and digits only, lower-cased and
        /// with accents removed, so "soupe a loignon" matches "soupeàl'oignon" fully. A bigram
        /// shared twice counts twice only if both strings have it twice.
        /// </summary>
        public static double DiceCoefficient(this string input, string comparedTo)
        {
            string a = Simplify(input);
            string b = Simplify(comparedTo);
            List<string> bigramsA = ToBigrams(a);
            List<string> bigramsB = ToBigrams(b);
            if (bigramsA.Count == 0 || bigramsB.Count == 0)
            {
                // Too short to have bigrams: only the same (non-empty) text counts as a match.
                return a.Length > 0 && a == b ? 1.0 : 0.0;
            }

            Dictionary<string, int> remaining = new Dictionary<string, int>();
            foreach (string bigram in bigramsB)
            {
                int count;
                remaining.TryGetValue(bigram, out count);
                remaining[bigram] = count + 1;
            }

            int shared = 0;
            foreach (string bigram in bigramsA)
            {
                int count;
                if (remaining.TryGetValue(bigram, out count) && count > 0)
                {
                    remaining[bigram] = count - 1;
                    shared++;
                }
            }

            return (2.0 * shared) / (bigramsA.Count + bigramsB.Count);
        }

        private static string Simplify(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return string.Empty;
            }
            StringBuilder builder = new StringBuilder();
            foreach (char c in text.Normalize(NormalizationForm.FormD))
            {
                if (CharUnicodeInfo.GetUnicodeCategory(c) == UnicodeCategory.NonSpacingMark)
                {
                    continue;
                }
                if (char.IsLetterOrDigit(c))
                {
                    builder.Append(char.ToLowerInvariant(c));
                }
            }
            return builder.ToString();
        }

        private static List<string> ToBigrams(string text)
        {
            List<string> bigrams = new List<string>();
            for (int i = 0; i + 1 < text.Length; i++)
            {
                bigrams.Add(text.Substring(i, 2));
            }
            return bigrams;
        }
    }
}
