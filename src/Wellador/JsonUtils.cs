/*
 * Converts SimpleJSON nodes into typed objects through Unity's JsonUtility and rewrites string
 * fields in place with localized text. A field holding a lookup key is replaced by the first
 * non-empty translation among the given languages, tried in order. The generic methods work with
 * reflection on public fields and box the value so structs can be changed too.
 */
using System;
using SimpleJSON;

namespace Wellador
{
    public class JsonUtils
    {
        public JsonUtils()
        {
            
        }
        
        /// <summary>
        /// Adds the id to the node before serializing, so the parsed tree the caller holds gains an
        /// id key as well. JsonUtility maps JSON keys to serializable fields by name.
        /// </summary>
        public static T DeserializeJson<T>(SimpleJSON.JSONNode node, string id = null)
        {
            if (id != null)
            {
                node["id"] = id;
            }
            var json = node.ToString();
            return UnityEngine.JsonUtility.FromJson<T>(json);
        }
        
        public static T ReplaceWithLocalizedStrings<T>(T toReplace, string[] fieldIds, SimpleJSON.JSONNode localizedStrings, string language)
        {
            string[] languages = new string[]{language};
            return ReplaceWithLocalizedStrings<T>(toReplace, fieldIds, localizedStrings, languages);
        }

        /// <summary>
        /// Fields that couldn't be replaced keep their value, since a failed replacement hands back
        /// the current object unchanged.
        /// </summary>
        public static T ReplaceWithLocalizedStrings<T>(T toReplace, string[] fieldIds, SimpleJSON.JSONNode localizedStrings, string[] languages)
        {
            // Fields are replaced one after another on the same value, so every replacement builds
            // on the previous result.
            foreach (var fieldId in fieldIds)
            {
                var replaced = ReplaceWithLocalizedString<T>(toReplace, fieldId, localizedStrings, languages);
                if(replaced != null)
                {
                    toReplace = replaced;
                }
            }
            
            return toReplace;
        }

        private static T ReplaceWithLocalizedString<T>(T toReplace, string fieldId, SimpleJSON.JSONNode localizedStrings, string language)
        {
            string[] languages = new string[]{language};
            return ReplaceWithLocalizedString<T>(toReplace, fieldId, localizedStrings, languages);
        }
        
        /// <summary>
        /// Returns toReplace unchanged on every failure so the caller keeps its prior value, for a
        /// struct T too.
        /// </summary>
        private static T ReplaceWithLocalizedString<T>(T toReplace, string fieldId, SimpleJSON.JSONNode localizedStrings, string[] languages)
        {
            var type = typeof(T);
            
            // Returns default(T) for a null object, which the caller treats as "no replacement"
            // and skips.
            if (toReplace == null)
            {
                return default(T);
            }

            // GetField with no binding flags finds only public fields.
            var fieldInfo = type.GetField(fieldId);
            if (fieldInfo == null)
            {
                Debug.LogError("Could not GetField field id: "+fieldId);
                return toReplace;
            }
            
            var fieldValue = fieldInfo.GetValue(toReplace);            
            if (fieldValue == null)
            {
                return toReplace;
            }
            
            // A non-string field yields null here and is left unchanged below.
            var fieldValueString = fieldValue as string;
            if (fieldValueString == string.Empty)
            {
                //It's probably fine to exist as a field with no value.
                Debug.LogWarning("String value for "+fieldId+" is empty");
                return toReplace;
            }
            
            if (fieldValueString == null)
            {
                Debug.LogWarning("Could not get string value for "+fieldId);
                return toReplace;
            }
            
            var json = localizedStrings[fieldValueString];
            if (json == null)
            {
                Debug.LogWarning("Could not get the node for fieldId: "+fieldId+" with key: "+fieldValueString);
                return toReplace;
            }

            string newValue = null;
            // Languages are tried in order as fallbacks. Example: with ["fr","en"], an empty fr
            // entry falls through to en.
            foreach (var language in languages)
            {
                var translation = json[language];
                if (translation != null && translation != string.Empty)
                {
                    newValue = translation;
                    break;
                }
            }

            // No usable translation sets the field to the empty string instead of keeping the key.
            if (newValue == null)
            {
                newValue = string.Empty;
                Debug.LogWarning("Could not get the string of "+fieldValueString+" for given languages.");
            }
            
            // Boxing once lets SetValue change a struct; unboxing copies the changed value back,
            // whereas setting on toReplace directly would change only a temporary copy.
            object boxed = toReplace;
            fieldInfo.SetValue(boxed, newValue);
            toReplace = (T) boxed;
            
            return toReplace;
        }
    }
}
