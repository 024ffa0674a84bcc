/*
 * Turns string ids into text in the current language and keeps the table of supported languages.
 * Setup parses a language JSON whose keys are language ids, fills three parallel arrays (id,
 * display string, font) from it and creates the record store; the other lookups depend on it
 * having run. Text lookups load records from the localized_strings asset in pre_setup_bundle
 * through the record store. They read the field named after currentLanguage from each
 * LocalizedStrings record by reflection, then replace the %s1 to %s3 placeholders with
 * LocalizationVariables values. Results come back through RSG promises, which reject with the load
 * error.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using SimpleJSON;
using RSG;

namespace Wellador
{
	public class LocalizationManager : MonoBehaviour
	{
		public string fontToUse;
		/// <summary>
		/// Must match a LocalizedStrings field name exactly, since lookups read the field of that
		/// name by reflection; ChangeCurrentLanguage keeps fontToUse in step with it.
		/// </summary>
		public string currentLanguage = "enUS";
		public JsonRecord<LocalizedStrings> jsonRecords;
		/// <summary>
		/// Filled by SetupLanguageIdsAndStrings; the three arrays share indices, so index i of each
		/// describes the same language.
		/// </summary>
		private string[] _languageIds;
		private string[] _languageStrings;
		private string[] _languageFonts;
		private JSONNode _languageJsonNode;

		public string[] languageIds
		{
			get { return _languageIds; }
		}

		public string[] languageStrings
		{
			get { return _languageStrings; }
		}

		public string[] languageFonts
		{
			get { return _languageFonts; }
		}

		/// <summary>
		/// Returns a rejected promise at once when Setup has not run. Otherwise it loads the record
		/// for id, picks the string for currentLanguage and, if variables are given, fills its
		/// placeholders before resolving.
		/// </summary>
		public Promise<string> GetLocalizedText(string id, AssetBundleManager assetManager, LocalizationVariables variables=null)
		{
			Promise<string> promise = new Promise<string>();

			if(jsonRecords==null)
			{
				string error = "JsonRecord is not yet setup.";
				DebugOverlay.LogError(error);
				promise.Reject(new System.NullReferenceException(error));
				return promise;
			}

			jsonRecords.LoadRecordFromFile(id, "pre_setup_bundle", "localized_strings", assetManager, true).Then(() =>
			{
				LocalizedStrings record = null;

				jsonRecords.GetRecordById(id).MatchSome(
					tRecord => record = tRecord);
				string localizedString = record.GetStringByLanguageId(currentLanguage);

				if(variables != null)
				{
					localizedString = SubstituteVariables(localizedString, variables);
				}

				promise.Resolve(localizedString);

			}).Catch(exception => 
			{
				Debug.LogError("Error for id: " + id + ". " + exception);
				promise.Reject(exception);
			});

			return promise;
		}

		/// <summary>
		/// Loads all ids in one call, then resolves with strings in the same order as ids.
		/// variables is matched to ids by position: a shorter array or a null entry leaves that
		/// string as it is. For example, three ids with a variables array of length 1 substitute
		/// only into the first string.
		/// </summary>
		public Promise<string[]> GetLocalizedTexts(string[] ids, AssetBundleManager assetManager, LocalizationVariables[] variables=null)
		{
			Promise<string[]> promise = new Promise<string[]>();

			jsonRecords.LoadRecordsFromFile(ids, "pre_setup_bundle", "localized_strings", assetManager, true).Then(() =>
			{
				List<string> localizedStrs = new List<string>();
				int index = 0;

				foreach(string id in ids)
				{
					LocalizedStrings record = null;

					jsonRecords.GetRecordById(id).MatchSome(
						tRecord => record = tRecord);

					string localizedString = record.GetStringByLanguageId(currentLanguage);

					if(variables!=null && index < variables.Length)
					{
						LocalizationVariables variablesToSubstitute = variables[index];
						if(variablesToSubstitute != null)
						{
							localizedString = SubstituteVariables(localizedString, variablesToSubstitute);
						}
					}

					localizedStrs.Add(localizedString);
					index++;
				}

				promise.Resolve(localizedStrs.ToArray());
			}).Catch(exception => 
			{
				Debug.LogError(exception.ToString());
				promise.Reject(exception);
			});

			return promise;

		}

		/// <summary>
		/// Static, so it uses languageToUse rather than currentLanguage. It fetches and parses the
		/// whole localized_strings asset once, then passes each object, fieldIds and the list
		/// {languageToUse, "enUS"} to JsonUtils.ReplaceWithLocalizedStrings. Elements of
		/// dataObjects are replaced in place, and the same array is the resolved value.
		/// </summary>
		public static Promise<T[]> LocalizeDataObjects<T>(T[] dataObjects, string[] fieldIds, AssetBundleManager assetManager, string languageToUse)
		{
			Promise<T[]> promise = new Promise<T[]>();

			assetManager.FetchAsset<TextAsset>("pre_setup_bundle", "localized_strings", false, true)
				.Then((textAsset)=>
				{
					Debug.Log("Fetched localized strings");
					JSONNode jsonNode = JSON.Parse(textAsset.text);
					for(int i = 0; i < dataObjects.Length; i++)
					{
						string[] languageIdsInOrder = {languageToUse, "enUS"};
						dataObjects[i] = JsonUtils.ReplaceWithLocalizedStrings<T>(dataObjects[i], fieldIds, jsonNode, languageIdsInOrder);
					}
					promise.Resolve(dataObjects);

				}).Catch(exception => 
				{
					Debug.LogError("There was an error localizing the quiz: " + exception);
					promise.Reject(exception);
				});

			return promise;
		}

		/// <summary>
		/// Resolves with no value once LocalizeDataObjects finishes on an array built from all of
		/// jsonRecord's records in currentLanguage. It rejects when GetAllRecords yields nothing or
		/// when localizing fails.
		/// </summary>
		public Promise LocalizeRecords<T>(JsonRecord<T> jsonRecord, string[] fieldIds, AssetBundleManager assetManager)
		{
			Promise promise = new Promise();

			jsonRecord.GetAllRecords().Match(
				records =>
				{
					LocalizeDataObjects<T>(records.ToArray(), fieldIds, assetManager, currentLanguage).Then(localized =>
					{
						promise.Resolve();
					}).Catch(exception =>
					{
						promise.Reject(exception);
					});
				}, ()=>
				{
					promise.Reject(new System.Exception("Error in localizing."));
				});

			return promise;
		}

		/// <summary>
		/// Maps a language id to its display string through the shared index. For example, if zhCN
		/// sits at index 1 of _languageIds, it returns _languageStrings[1]; an unknown id gives
		/// null.
		/// </summary>
		public string GetLanguageString(string id)
		{
			int count = 0;
			foreach(string languageId in _languageIds)
			{
				if(languageId == id)
				{
					return _languageStrings[count];
				}

				count++;
			}

			return null;
		}

		/// <summary>
		/// Reads the font entry straight from the parsed language JSON, not from _languageFonts.
		/// </summary>
		public string GetFontIdForLanguage(string languageId)
		{
			return _languageJsonNode[languageId]["font"];
		}

		public TMP_FontAsset GetFontById(string fontId)
		{
			TMP_FontAsset font = Resources.Load("Fonts/" + fontId, typeof(TMP_FontAsset)) as TMP_FontAsset;

			if(font == null)
			{
				Debug.LogError("Could not find font " + fontId);
				return null;
			}

			return font;
		}

		public string GetLanguageId(string str)
		{
			int count = 0;
			foreach(string lang in _languageStrings)
			{
				if(lang == str)
				{
					return _languageIds[count];
				}

				count++;
			}

			return null;
		}

		/// <summary>
		/// Must run before any lookup, because it supplies the language JSON, the parallel arrays
		/// and a new, empty record store in place of any earlier one.
		/// </summary>
		public void Setup(TextAsset textAsset)
		{
			_languageJsonNode = JSON.Parse(textAsset.text);
			SetupLanguageIdsAndStrings();
			jsonRecords = new JsonRecord<LocalizedStrings>();
        }

		public void ChangeCurrentLanguage(string language)
		{
			currentLanguage = language;
			SetupFontToUse(currentLanguage);
		}

		public void SetupFontToUse(string currentLanguage)
		{
			fontToUse = _languageJsonNode[currentLanguage]["font"];
		}

		public string SubstituteVariables(string str, LocalizationVariables variables)
		{
			if(variables == null)
			{
				return str;
			}

			string variable1 = variables.GetVariableByNumber(1);
			if(variable1!=null)
			{
				str = str.Replace("%s1", variable1);
			}

			string variable2 = variables.GetVariableByNumber(2);
			if(variable2 != null)
			{
				str = str.Replace("%s2", variable2);
			}

			string variable3 = variables.GetVariableByNumber(3);
			if(variable3 != null)
			{
				str = str.Replace("%s3", variable3);
			}

			return str;
		}

		private void SetupLanguageIdsAndStrings()
		{
			int size = _languageJsonNode.Count;
			_languageIds = new string[size];
			_languageStrings = new string[size];
			_languageFonts = new string[size];

			int count = 0;

			string languageId;

			// Each key is one language id, and count gives its slot in all three arrays. An empty
			// id, display string or font leaves that slot null but does not shift the languages
			// after it.
			foreach(JSONNode languageJson in _languageJsonNode.Keys)
			{
				languageId = (string)languageJson;

				JSONNode nodeInfo = _languageJsonNode[languageId];

				if(languageId != null && languageId != string.Empty)
				{
					_languageIds[count] = languageId;
				}

				var languageString = nodeInfo["displayString"];
				if(languageString!=null && languageString != string.Empty)
				{
					_languageStrings[count] = languageString;
				}

				var font = nodeInfo["font"];
				if(font!=null && font != string.Empty)
				{
					_languageFonts[count] = font;
				}

            	count++;
			}
		}

	}

	public class LocalizedStrings 
	{
		public string id;
		public string enUS;
		public string zhCN;
		public string zhTW;

		/// <summary>
		/// Reads the public field whose name equals languageId, case-sensitively, so "zhTW" returns
		/// zhTW; languageId must name one of these fields.
		/// </summary>
		public string GetStringByLanguageId(string languageId)
		{
			System.Type type = typeof(LocalizedStrings);
			var field = type.GetField(languageId);
			var val = field.GetValue(this);
			return val as string;
		}
	}

	public class LocalizationVariables
	{
		public string[] variables;

		public LocalizationVariables(string variable1=null, string variable2=null, string variable3=null)
		{
			List<string> variables = new List<string>();

			// A null before a set variable is kept, so each variable stays in its own slot.
			if(variable1!=null || variable2!=null || variable3!=null)
			{
				variables.Add(variable1);
			}

			if(variable2!=null || variable3!=null)
			{
				variables.Add(variable2);
			}

			if(variable3!=null)
			{
				variables.Add(variable3);
			}

			this.variables = variables.ToArray();
		}

		/// <summary>
		/// number is 1-based. Built from (null, "b", null), the array is [null, "b"], so 1 gives
		/// null, 2 gives "b", and 3 exceeds the length and gives null.
		/// </summary>
		public string GetVariableByNumber(int number)
		{
			if(number > variables.Length)
			{
				return null;
			}

			return variables[number-1];
		}
	}
}
