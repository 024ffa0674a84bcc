using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace Wellador
{
    /// <summary>
    /// Marks a field that AssertIfNullFields passes over even when it is asked to check it, for
    /// fields that are filled at runtime rather than in the inspector.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class DontAssertOnFieldsNullAttribute : Attribute
    {
    }

    public static class MiscUtils
    {
        /// <summary>
        /// Runtime check of inspector references: logs an error for each named field of target that
        /// is unset (null or a destroyed object) or missing. Only reports, never throws, so the
        /// caller goes on either way.
        /// </summary>
        public static void AssertIfNullFields(object target, params string[] fieldNames)
        {
            if (target == null || fieldNames == null)
            {
                return;
            }

            var typeName = target.GetType().Name;
            foreach (var fieldName in fieldNames)
            {
                try
                {
                    var fieldInfo = GetField(target.GetType(), fieldName);
                    if (fieldInfo == null)
                    {
                        Debug.LogError(typeName + ": field " + fieldName + " to check does not exist!");
                        continue;
                    }

                    if (fieldInfo.IsDefined(typeof(DontAssertOnFieldsNullAttribute), true))
                    {
                        continue;
                    }

                    var value = fieldInfo.GetValue(target);
                    var unityObject = value as UnityEngine.Object;
                    if (value == null || (!ReferenceEquals(unityObject, null) && unityObject == null))
                    {
                        Debug.LogError(typeName + ": " + fieldName + " is null!");
                    }
                }
                catch (Exception exception)
                {
                    Debug.LogError(typeName + ": could not check " + fieldName + ". " + exception);
                }
            }
        }

        /// <summary>
        /// Finds an instance field of any visibility, looking in the base classes too.
        /// </summary>
        static FieldInfo GetField(Type type, string fieldName)
        {
            var flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (var currentType = type; currentType != null; currentType = currentType.BaseType)
            {
                var fieldInfo = currentType.GetField(fieldName, flags);
                if (fieldInfo != null)
                {
                    return fieldInfo;
                }
            }
            return null;
        }

        /// <summary>
        /// Shuffles the array in place (Fisher-Yates); every order is equally likely.
        /// </summary>
        public static void ShuffleArray<T>(T[] array)
        {
            if (array == null)
            {
                return;
            }

            for (int i = array.Length - 1; i > 0; i--)
            {
                int j = UnityEngine.Random.Range(0, i + 1);
                T temp = array[i];
                array[i] = array[j];
                array[j] = temp;
            }
        }

        /// <summary>
        /// Keys each sprite by its name; null entries are skipped and a repeated name keeps the
        /// last sprite.
        /// </summary>
        public static Dictionary<string, Sprite> CreateSpriteDictionary(Sprite[] sprites)
        {
            var spriteDictionary = new Dictionary<string, Sprite>();
            if (sprites == null)
            {
                return spriteDictionary;
            }

            foreach (var sprite in sprites)
            {
                if (sprite != null)
                {
                    spriteDictionary[sprite.name] = sprite;
                }
            }
            return spriteDictionary;
        }

        /// <summary>
        /// Upper-cases the first letter of every word, e.g. "fried rice" gives "Fried Rice"; the
        /// other letters are kept as they are.
        /// </summary>
        public static string CapitalizeFirstLetters(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return text;
            }

            var characters = text.ToCharArray();
            var isWordStart = true;
            for (int i = 0; i < characters.Length; i++)
            {
                if (char.IsWhiteSpace(characters[i]))
                {
                    isWordStart = true;
                }
                else if (isWordStart)
                {
                    characters[i] = char.ToUpper(characters[i]);
                    isWordStart = false;
                }
            }
            return new string(characters);
        }

        /// <summary>
        /// Splits a comma-separated list, trimming each item, e.g. "pastry, dessert" gives
        /// {"pastry", "dessert"}; empty items are dropped.
        /// </summary>
        public static string[] ConvertStringToStringArray(string commaSeparated)
        {
            var items = new List<string>();
            if (commaSeparated == null)
            {
                return items.ToArray();
            }

            foreach (var item in commaSeparated.Split(','))
            {
                var trimmed = item.Trim();
                if (trimmed != string.Empty)
                {
                    items.Add(trimmed);
                }
            }
            return items.ToArray();
        }

        /// <summary>
        /// All values of the enum T, in declaration order.
        /// </summary>
        public static T[] ConvertEnumToArray<T>()
        {
            return (T[])Enum.GetValues(typeof(T));
        }

        /// <summary>
        /// The value of enum T with exactly that name; throws ArgumentException when there is none.
        /// </summary>
        public static T GetEnumByString<T>(string enumName)
        {
            return (T)Enum.Parse(typeof(T), enumName);
        }
    }
}
