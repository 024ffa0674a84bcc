/*
 * Persists game state by copying the public fields of a struct type O out of a live object,
 * stamping the copy with a round-trip timestamp and binary-serializing it to
 * persistentDataPath/<saveId>.mck; on request it also hands the copy to the cloud save manager.
 * Loading reads the local file, asks the cloud for its copy, keeps the newer of the two by
 * dateSaved, and copies the struct's fields back into the caller's object. Save ids are lowercased
 * on every path, so ids that differ only by case share one file. A SaveFile whose dateSaved is
 * null marks a missing save throughout.
 */
using System.Collections.Generic;
using System.Runtime.Serialization.Formatters.Binary;
using System.Reflection;
using System;
using System.IO;
using System.Globalization;
using SafetyNet;
using UnityEngine;
using UnityEngine.Events;

namespace Wellador
{
	public class SaveManager 
	{
		/// <summary>
		/// dateSaved uses the invariant round-trip format, so ParseDateSaved reads it back the same
		/// way under any device culture and the file-versus-cloud comparison holds.
		/// </summary>
		public static SaveFile<O> GenerateSaveFile<O>(O objectSave) where O : new ()
		{
			// file which is going to be saved.
			SaveFile<O> saveFile = new SaveFile<O>();
			saveFile.dateSaved = DateTime.Now.ToString("o", CultureInfo.InvariantCulture);
			saveFile.data = objectSave;
			return saveFile;
		}

		/// <summary>
		/// The names to copy come from O's public fields, so O must be a struct, and T must expose
		/// a field or property of each name with the same type. Copying targets a fresh O: an O
		/// with fields coins and level takes instance.coins and instance.level.
		/// </summary>
		public static O CreateSaveObject<T, O>(string saveId, T instance) where O : new ()
		{
			saveId = saveId.ToLower();

			string[] fieldsToCopy = null;
			GetFieldsToCopy<O>().Match(
				fields => fieldsToCopy = fields,
				()=>
				{
					Debug.LogError("Could not get the fields to save for " + saveId);
				});

			Debug.Log("Fields to save is " + string.Join(", ", fieldsToCopy));

			O objectSave = default(O);

			CopyFields(instance, new O(), fieldsToCopy).Match(
				save => objectSave = save,
				()=>
				{
					Debug.LogError("Error in populating save data");
				});

			return objectSave;
		}

		/// <summary>
		///	Converts game data in a C# class (instance) into a struct (objectSave) 
		///	(or any class with public fields) and saves it to file.
		///	Will only save non-private fields.
		/// </summary>
		/// <param name="saveId">Save identifier.</param>
		/// <param name="instance">Instance.</param>
		/// <typeparam name="T">The 1st type parameter.</typeparam>
		/// <typeparam name="O">The 2nd type parameter.</typeparam>
		public static void SaveClassObjectToFile<T, O>(string saveId, T instance) where T : new () where O : new ()
		{
			saveId = saveId.ToLower();

			O objectSave = CreateSaveObject<T, O>(saveId, instance);

			SaveFile<O> saveFile = GenerateSaveFile(objectSave);

			SaveToFile(saveId, saveFile);

			Debug.Log("Saved successful: " + saveId);
		}

		/// <summary>
		/// Always writes the local file. The cloud copy is written too only when saveToCloud is
		/// true, and it comes from the same SaveFile, so both carry one timestamp.
		/// </summary>
		public static void SaveClassObject<T, O>(string saveId, T instance, bool saveToCloud=false) where T : new () where O : new ()
		{
			DebugOverlay.Log("SaveManager: Saving class object for " + saveId + "...");
			saveId = saveId.ToLower();

			O objectSave = CreateSaveObject<T, O>(saveId, instance);

			SaveFile<O> saveFile = GenerateSaveFile(objectSave);

			SaveToFile(saveId, saveFile);

			if(saveToCloud)
			{
				ChefWars.CloudSaveManagerAndroid.SaveGameData<O>(saveId, saveFile);
			}

            DebugOverlay.Log("SaveManager: Saving class object successful for " + saveId);
        }

		/// <summary>
		/// Writes only to the cloud; no local file is touched.
		/// </summary>
		public static void SaveClassObjectToCloud<T, O>(string saveId, T instance) where T : new () where O : new ()
		{
			saveId = saveId.ToLower();

			O objectSave = CreateSaveObject<T, O>(saveId, instance);

			SaveFile<O> saveFile = GenerateSaveFile(objectSave);

			ChefWars.CloudSaveManagerAndroid.SaveGameData<O>(saveId, saveFile);
		}

		/// <summary>
		/// The result arrives through toCallOnLoaded, which receives the filled instance, or
		/// default(T) when the chosen save cannot be copied into it.
		/// </summary>
		public static void LoadClassObject<T, O>(string saveId, T instance, UnityAction<T> toCallOnLoaded)
		{
            DebugOverlay.Log("SaveManager: Attempting to load ClassObject " + saveId);

            LoadSaveFromFileOrCloud<O>(saveId, (saveFile) =>
			{
                DebugOverlay.Log("SaveManager: Loaded saveFile of " + saveId 
                                         + ". Attempting to LoadClasSObject");
				LoadClassObjectFromSaveFile<T, O>(saveFile, saveId, instance).Match(
					classObject =>
					{
                        DebugOverlay.Log("SaveManager: Successfully loaded clas object for " + saveId);
                        toCallOnLoaded(classObject);
					},
					()=>
					{
						DebugOverlay.Log("Could not get class object for " + saveId);
						toCallOnLoaded(default(T));
					});
			});

		}

		/// <summary>
		/// The file is read at once, but toCallOnLoaded runs only inside the cloud load callback,
		/// so the caller hears back when the cloud manager answers.
		/// </summary>
		public static void LoadSaveFromFileOrCloud<O>(string saveId, UnityAction<SaveFile<O>> toCallOnLoaded)
		{
            DebugOverlay.Log("SaveManager: ###################### Loading Save From File or Cloud");
            saveId = saveId.ToLower();

			SaveFile<O> fileSave = LoadFromFile<O>(saveId);

			ChefWars.CloudSaveManagerAndroid.LoadGameData<O>(saveId, (cloudSave) =>
			{
				toCallOnLoaded(ResolveBetweenFileOrCloud(saveId, fileSave, cloudSave));
			});
		}

		/// <summary>
		/// Both arguments must be non-null. A side with a null dateSaved counts as absent. When
		/// both exist, the later timestamp wins and a tie goes to the file: a file at 10:00 against
		/// a cloud save at 09:59 picks the file. When both are absent it returns
		/// default(SaveFile&lt;O&gt;).
		/// </summary>
		public static SaveFile<O> ResolveBetweenFileOrCloud<O>(string saveId, SaveFile<O> fileSave, SaveFile<O> cloudSave)
		{
			SaveFile<O> toReturn = default(SaveFile<O>);

			if(fileSave.dateSaved != null && cloudSave.dateSaved == null)
			{
				toReturn = fileSave;
                DebugOverlay.Log("SaveManager: No cloud save for LoadClassObject of " + saveId 
                                         + " using save from file.");
			}
			else if(fileSave.dateSaved == null && cloudSave.dateSaved != null)
			{
				toReturn = cloudSave;
                DebugOverlay.Log("SaveManager: No file save for LoadClassObject of " + saveId 
                                         + " using save from cloud.");
			}
			else if(fileSave.dateSaved == null && cloudSave.dateSaved == null)
			{
				return default(SaveFile<O>);
			}
			else
			{
				DateTime saveDateFile = ParseDateSaved(fileSave.dateSaved);
				DateTime saveDateCloud = ParseDateSaved(cloudSave.dateSaved);
				if(saveDateFile == saveDateCloud || saveDateFile > saveDateCloud)
				{
					toReturn = fileSave;
                    DebugOverlay.Log("SaveManager: Loaded from file for LoadClassObject of "
                                            + saveId);
				}
				else
				{
					toReturn = cloudSave;
                    DebugOverlay.Log("SaveManager: Loaded from cloud for LoadClassObject of " 
                                            + saveId);
				}
			}

			return toReturn;
		}

		/// <summary>
		/// Reads a dateSaved in the culture-independent round-trip form, or else one written
		/// earlier in the device's own culture.
		/// </summary>
		static DateTime ParseDateSaved(string dateSaved)
		{
			DateTime date;
			// RoundtripKind keeps the Kind and offset written by the "o" format; DateTime.Parse in
			// the fallback uses the current culture and throws if the text fits neither form.
			if(DateTime.TryParseExact(dateSaved, "o", CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out date))
			{
				return date;
			}
			return DateTime.Parse(dateSaved);
		}

		/// <summary>
		/// Returns None when O is not a struct or a field cannot be copied; for a reference-type T,
		/// fields copied before a failure stay written into instance.
		/// </summary>
		private static Option<T> LoadClassObjectFromSaveFile<T, O>(SaveFile<O> saveFile, string saveId, T instance)
		{
			string[] fieldsToCopy = null;
			GetFieldsToCopy<O>().Match(
				fields => fieldsToCopy = fields,
				()=>
				{
					Debug.LogError("Could not get the fields to save for " + saveId);
				});

			if(fieldsToCopy == null)
			{
				return Option<T>.None();
			}

			CopyFields(saveFile.data, instance, fieldsToCopy).Match(
				tInstance => instance = tInstance,
				()=>
				{
					Debug.LogError("Error in copying fields to instance");
					instance = default(T);
				});

			// For a value-type T this never holds; it catches a reference-type instance set to
			// null by the failure branch above.
			if(instance==null)
			{
				return Option<T>.None();
			}

			Debug.Log("Load successful: " + saveId + " with fields " + string.Join(", ", fieldsToCopy));
			return Option<T>.Some(instance);
		}

		/// <summary>
		/// Works like LoadClassObjectFromSaveFile but reads only the local file and skips the
		/// cloud; a missing or unreadable file gives None.
		/// </summary>
		public static Option<T> LoadClassObjectFromFile<T, O>(string saveId, T instance)
		{
			saveId = saveId.ToLower();

			SaveFile<O> saveFile = LoadFromFile<O>(saveId);
			if(saveFile.dateSaved == null)
			{
				return Option<T>.None();
			}

			string[] fieldsToCopy = null;
			GetFieldsToCopy<O>().Match(
				fields => fieldsToCopy = fields,
				()=>
				{
					Debug.LogError("Could not get the fields to save for " + saveId);
				});

			if(fieldsToCopy == null)
			{
				return Option<T>.None();
			}

			CopyFields(saveFile.data, instance, fieldsToCopy).Match(
				tInstance => instance = tInstance,
				()=>
				{
					Debug.LogError("Error in copying fields to instance");
					instance = default(T);
				});

			if(instance==null)
			{
				return Option<T>.None();
			}

			Debug.Log("Load successful: " + saveId + " with fields " + string.Join(", ", fieldsToCopy));
			return Option<T>.Some(instance);
		}

		/// <summary>
		/// Lists every public field of T by name, static ones included, and leaves properties out.
		/// A type that is not a value type gets None.
		/// </summary>
		public static Option<string[]> GetFieldsToCopy<T>()
		{
			if(!typeof(T).IsValueType)
			{
				Debug.LogError("Type should be a struct!");
				return Option<string[]>.None();
			}
			List<string> fieldsToCopy = new List<string>(); 

			System.Reflection.FieldInfo[] fieldInfos = typeof(T).GetFields();
			foreach (var fieldInfo in fieldInfos)
			{
				fieldsToCopy.Add(fieldInfo.Name);
			}

			return Option<string[]>.Some(fieldsToCopy.ToArray());
		}

		/// <summary>
		///	Copy fields from one object to the other based only on fields specified by fieldsToCopy. 
		///	Uses reflection where the fields or properties are the same. 
		///	The only limitation is that the property and fields have to have exactly the same type.
		/// </summary>
		/// <returns>The copy fields.</returns>
		/// <param name="objectA">Object a.</param>
		/// <param name="objectB">Object b.</param>
		/// <param name="fieldsToCopy">Fields to copy.</param>
		/// <typeparam name="L">Type of objectA.</typeparam>
		/// <typeparam name="K">Type of objectB.</typeparam>
		public static Option<K> CopyFields<L, K>(L objectA, K objectB, string[] fieldsToCopy)
		{
			foreach (string fieldToCopy in fieldsToCopy)
			{
				// Get field value of objectA
				System.Type type = objectA.GetType();
				object fieldValue = null;

				if (type.GetField (fieldToCopy) != null) {
					FieldInfo fieldInfo = type.GetField (fieldToCopy);
					if (fieldInfo != null) {
						fieldValue = fieldInfo.GetValue (objectA);
					}
				} else {
					PropertyInfo propertyInfo = type.GetProperty (fieldToCopy);
					if (propertyInfo != null) {
						fieldValue = propertyInfo.GetValue (objectA, null);
					} else {
						Debug.LogWarning("Cannot get the field value for " + fieldToCopy);
						return Option<K>.None();
					}
				}

				// Copy field value of objectA to objectB
				System.Type typeB = objectB.GetType();
				if (typeB.GetField (fieldToCopy) != null) {
					FieldInfo fieldInfo = typeB.GetField(fieldToCopy);
					if (fieldInfo != null) {
						var boxed = (object)objectB;
						fieldInfo.SetValue(boxed, fieldValue);
						objectB = (K)boxed;
					}
				} else if (typeB.GetProperty(fieldToCopy) != null) {
					PropertyInfo propertyInfo = typeB.GetProperty(fieldToCopy);
					if (propertyInfo != null) {
						var boxed = (object)objectB;
						propertyInfo.SetValue(boxed, fieldValue, null);
						objectB = (K)boxed;
					}
				} else {
					Debug.LogWarning("Could not copy to " + fieldToCopy);
					return Option<K>.None();
				}
			}
			return Option<K>.Some(objectB);
		}

		/// <summary>
		/// Deletes only the local file; a delete error is logged, not thrown.
		/// </summary>
		public static void ClearSave(string saveId)
		{
			saveId = saveId.ToLower();

			string filePath = Application.persistentDataPath + "/" + saveId + ".mck";
			Debug.Log("Checking if filepath exists " + filePath);
			if (File.Exists(filePath)) {
				try {
					File.Delete(filePath);
					Debug.Log("Cleared save: " + saveId);
				} catch (Exception e) {
					Debug.LogError("Error " + e);
				}
			} else {
				Debug.LogWarning("Cannot delete save: " + saveId + " because it does not exist!");
			}
		}

		/// <summary>
		/// An existing local file alone answers true. The cloud is asked only when the file is
		/// missing and includeCloud is set, and any exception gives false.
		/// </summary>
		public static bool HasExistingSave<O>(string saveId, bool includeCloud=true)
		{
			saveId = saveId.ToLower();

			try {
				string filePath = Application.persistentDataPath + "/" + saveId + ".mck";
                DebugOverlay.Log("SaveManager: Checking if filepath exists " + filePath);
				if (File.Exists(filePath))
				{
                    DebugOverlay.Log("SaveManager: File save " + saveId + " exists.");
					return true;
				}
				else
				{
                    if(includeCloud)
                    {
                        DebugOverlay.Log("SaveManager: File save " + saveId + " does not exist. Checking cloud save.");
                        SaveFile<O> saveFile = ChefWars.CloudSaveManagerIOS.LoadGameData<SaveFile<O>>(saveId);
                        if(saveFile.dateSaved != null)
                        {
                            DebugOverlay.Log("SaveManager: Cloud save " + saveId + " exists");
                            return true;
                        }
                        else
                        {
                            DebugOverlay.Log("SaveManager: Cloud save " + saveId + " does not exist. Returning false.");
                            return false;
                        }
                    }
                    else
                    {
                        return false;
                    }
                }
			} 
			catch (Exception e) {
				Debug.LogError("Error " + e);
				return false;
			}

		}

		/// <summary>
		/// File.Create overwrites an existing save of the same id. Errors are logged and the method
		/// returns without throwing, while the finally block closes the stream on both paths.
		/// </summary>
		public static void SaveToFile<T>(string saveId, SaveFile<T> saveFile)
		{
			saveId = saveId.ToLower();

			Debug.Log("To save: " + saveId + "; " + saveFile.dateSaved + " at "
					  + Application.persistentDataPath);
			
			BinaryFormatter bFormatter = new BinaryFormatter();
			FileStream file = null;
			try {
				file = File.Create(Application.persistentDataPath + "/"  + saveId + ".mck");
				bFormatter.Serialize(file, saveFile);
			} catch (Exception e) {
				Debug.LogError("Error " + e);
				return;
			} finally {
				if (file != null) {
					file.Close();
				}
			}
			Debug.Log("Save success!");
		}

		/// <summary>
		/// A missing or unreadable file yields a newly constructed SaveFile, which callers detect
		/// by its null dateSaved.
		/// </summary>
		public static SaveFile<T> LoadFromFile<T>(string saveId)
		{
			saveId = saveId.ToLower();

			SaveFile<T> save = new SaveFile<T>();

			if (File.Exists(Application.persistentDataPath + "/"  + saveId + ".mck")) {
				FileStream file = null;
				try {
					BinaryFormatter bFormatter = new BinaryFormatter();
					file = File.Open(Application.persistentDataPath + "/" + saveId + ".mck",
						FileMode.Open);
					save = (SaveFile<T>) bFormatter.Deserialize(file);
					Debug.Log("Loaded: " + saveId + "; " + save.data);
				} catch (Exception e) {
					Debug.LogError("Error " + e);
				} finally {
					if (file != null) {
						file.Close();
					}
				}
			} else {
				Debug.Log("Save file " + saveId + " could not be found!");
			}

			return save;
		}

		/// <summary>
		/// A null object gives null rather than an empty array.
		/// </summary>
		static byte[] ObjectToByteArray(object obj)
		{
			if (obj == null) return null;
			BinaryFormatter bf = new BinaryFormatter();
			MemoryStream ms = new MemoryStream();
			bf.Serialize(ms, obj);
			return ms.ToArray();
		}

		/// <summary>
		/// The stream is rewound after writing, so deserialization starts at the first byte.
		/// </summary>
		static object ByteArrayToObject(byte[] arrBytes)
		{
			MemoryStream memStream = new MemoryStream ();
			BinaryFormatter binForm = new BinaryFormatter ();
			memStream.Write(arrBytes, 0, arrBytes.Length);
			memStream.Seek (0, SeekOrigin.Begin);
			return binForm.Deserialize (memStream);
		}
	}

}
