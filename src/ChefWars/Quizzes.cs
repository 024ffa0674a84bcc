using UnityEngine;
using System;
using Wellador;
using System.Linq;
using System.Collections.Generic;
using RSG;
using Debug = Wellador.Debug;

namespace ChefWars {
	/// <summary>
	/// Holds quiz questions keyed by id, merged from saved progress and bundled records, plus the
	/// record store they are looked up in.
	/// </summary>
	public class Quizzes {
		private Dictionary<string, QuizQuestion> _quizQuestions;
		private JsonRecord<QuizQuestion> _jsonRecord;

		public Quizzes() {
			_jsonRecord = new JsonRecord<QuizQuestion>();
			_quizQuestions = new Dictionary<string, QuizQuestion>();
		}

		public Dictionary<string, QuizQuestion> quizQuestions {
			get {
				return _quizQuestions;
			}
		}

		public JsonRecord<QuizQuestion> jsonRecord {
			get {
				return _jsonRecord;
			}
		}

		/// <summary>
		/// Loads saved progress first, then bundled records, so saved questions win when an id
		/// appears in both; translation and image fetching only run once both loads finish.
		/// </summary>
		public Promise LoadQuizzes(string[] quizQuestionIds, AssetBundleManager assetManager, QuizType quizType, string languageToUse, SaveFile<List<QuizQuestionSave>> cloudSave) {
			Promise returnValue = new Promise();

			Promise.Sequence(
				() => LoadQuizzesFromSave(cloudSave, assetManager),
				() => LoadQuizzesFromRecords(quizQuestionIds, assetManager)
			)
			.Then(() => LocalizeQuizQuestions(quizQuestionIds, assetManager, languageToUse))
			.Then(quizQuestions => SetupQuizAssets(quizQuestionIds, quizType, assetManager))
			.Then(() => {
				returnValue.Resolve();
			})
			.Catch((exception) => {
				Debug.LogError("There was an error loading the quizzes: " + exception);
				returnValue.Reject(exception);
			});
			
			return returnValue;
		}

		///<summary>
		///This will convert the Dictionary Quiz Questions into a List of QuizQuestionSave and save it locally with an optional call to save into the cloud.
		///</summary>
		///// @param saveToCloud a flag for whether or not to call the cloud along with the local save.
		public void SaveQuizzes(bool saveToCloud = false) {
			List<QuizQuestionSave> tSaveRecords = new List<QuizQuestionSave>();
			// The save name is the enum name in lower case, so it must match the name used by the
			// loader in LoadQuizzesFromSave.
			string tTypeName = SaveList.QUIZZES.ToString().ToLower();

			foreach (var quizQuestion in _quizQuestions.Values){
				//Convert the Quiz List into an array of quizQuestionSaves, convert with mapping rules.
				var tSave = SaveManager.CreateSaveObject<QuizQuestion, QuizQuestionSave>(tTypeName, quizQuestion);
				tSaveRecords.Add(tSave);
			}

			var tSaveFile = SaveManager.GenerateSaveFile<List<QuizQuestionSave>>(tSaveRecords);

			//Save all the quizzzes to the local client.
			SaveManager.SaveToFile<List<QuizQuestionSave>>(tTypeName, tSaveFile);

			//Save the list of quizQuestionSaves into the cloud if that was requested.
			if(saveToCloud){ CloudSaveManagerAndroid.SaveGameData(tTypeName, tSaveFile); }
		}

		///<summary>
		///This will localize the answer and hint text for all Quiz Questions
		///</summary>
		public Promise<QuizQuestion[]> LocalizeQuizQuestions(string[] quizQuestionIds, AssetBundleManager assetManager, string languageToUse) {
			// Ids that resolve to nothing leave a null entry in this array, which is passed on to
			// translation as it is.
			var tQuizQuestions = FetchQuizQuestionsByIds(quizQuestionIds, assetManager);

			//We only want to localize these hints across all quizzes
			string[] tQuizFieldsToLocalize = {"hint1","hint2", "hint3", "quizNumber", "ingrAnswer", "dishAnswer", "triviaQuestion", "triviaAnswer", "triviaChoice2", "triviaChoice3", "triviaChoice4"};
			return LocalizationManager.LocalizeDataObjects(tQuizQuestions, tQuizFieldsToLocalize, assetManager, languageToUse);
		}

		///<summary>
		///This will create a list of asset names to fetch and fetch them. This should be called after fetching remote data
		///</summary>
		///////@param assetManager The asset manager that this class uses to do asset interaction.
		public IPromise SetupQuizAssets(string[] quizQuestionIds, QuizType currentQuizType, AssetBundleManager assetManager) {
			Promise returnValue = new Promise();
			// Each quiz type adds one or two sprite fetches; the returned promise resolves only
			// after all of them finish.
			var tSetPromises = new List<IPromise<Sprite[]>>();

			List<string> tPhotoNames = new List<string>();
			List<string> tIngredientNames = new List<string>();
			
			var tQuizQuestions = FetchQuizQuestionsByIds(quizQuestionIds, assetManager);

			foreach (QuizQuestion quizQuestion in tQuizQuestions) {
				// Only one list is filled, chosen by quiz type; TRIVIA and any other type fall
				// through to the trivia image.
				if(currentQuizType == QuizType.INGREDIENT) {
					//For ingredient names, it's simply the ingredients
					tIngredientNames.Add(quizQuestion.ingr);		
				}
				else if(currentQuizType == QuizType.DISH) {
					//For photo names, it's the dish name.
					tPhotoNames.Add(quizQuestion.dishImage);
				}
				else {
					tPhotoNames.Add(quizQuestion.triviaImage);
				}
			}

			//If this quiz was a ingredient quiz, get all the ingredients.
			if(currentQuizType == QuizType.INGREDIENT) {
				var tQuizIngredientsPromise = assetManager.FetchAssets<Sprite>(new string[]{"ingredients_bundle"}, tIngredientNames.ToArray(), true, true);
				tSetPromises.Add(tQuizIngredientsPromise);
			}
			//If the answer was a dish quiz, it will need the photos because we need those images as the answer.
			else if(currentQuizType == QuizType.DISH) {
				var tQuizPhotosPromise =assetManager.FetchAssets<Sprite>("dishes_bundle", tPhotoNames.ToArray(), true, true);
				// The ingredient list is always empty for a dish quiz, so this fetch asks for no
				// names.
				var tQuizIngredientsPromise = assetManager.FetchAssets<Sprite>(new string[]{"ingredients_bundle"}, tIngredientNames.ToArray(), true, true);
				tSetPromises.Add(tQuizPhotosPromise);
				tSetPromises.Add(tQuizIngredientsPromise);
			}
			else {
				var tQuizPhotosPromise =assetManager.FetchAssets<Sprite>("quiz_trivia_bundle", tPhotoNames.ToArray(), true, true);
				tSetPromises.Add(tQuizPhotosPromise);
			}
			
			// The sprites are not kept here; the fetch only makes sure they are loaded before the
			// quiz starts.
			Promise<Sprite[]>.All(tSetPromises.ToArray())
			.Then(spriteSets => {
				returnValue.Resolve();
			})
			.Catch(exception => {
				Debug.LogError("There was an erorr loading the photo sprites.");
				returnValue.Reject(exception);
			});
			
			return returnValue;
		}

		/// <summary>
		/// Returns one entry per id, in the same order, so callers can match results to their
		/// inputs by index; an id found in neither place gives null.
		/// </summary>
		private QuizQuestion[] FetchQuizQuestionsByIds(string[] quizQuestionIds, AssetBundleManager assetManager) {
			Func<string, QuizQuestion> tGetQuizQuestionFromRecords = id => {
				//Before doing a database lookup, check the dictionary first.
				QuizQuestion tOut = null;
				if(_quizQuestions.ContainsKey(id)) {
					tOut = _quizQuestions[id];
				}
				return tOut;
			};

			Func<string, QuizQuestion> tGetQuizQuestionFromDatabase = id => {
				QuizQuestion tResultQuestion = null;
				_jsonRecord.GetRecordById(id).Match(
					(tRecord) => {
						tResultQuestion = tRecord;
					}, () => {
						Debug.LogWarning("Could not fetch the quiz question for " + id + " are you sure it is in the record?");
					}
				);
				
				return tResultQuestion;
			};

			List<QuizQuestion> tQuizzesToReturn = new List<QuizQuestion>();

			// The in-memory dictionary is checked before the record store, so a question already
			// loaded from a save keeps its copied progress fields.
			foreach(string id in quizQuestionIds) {
				//Try to fecth the quiz question from the records, if not then try from the database
				QuizQuestion tQuizQuestion = tGetQuizQuestionFromRecords(id);
				if(tQuizQuestion == null) {
					tQuizQuestion = tGetQuizQuestionFromDatabase(id);
				}
				tQuizzesToReturn.Add(tQuizQuestion);
			}

			return tQuizzesToReturn.ToArray();
		}

		/// <summary>
		/// If the record file load fails, or an id is in neither the save nor the records, the
		/// returned promise is rejected.
		/// </summary>
		private Promise LoadQuizzesFromRecords(string[] quizQuestionIds, AssetBundleManager assetManager) {
			Promise returnPromise = new Promise();
			_jsonRecord.LoadRecordsFromFile(quizQuestionIds, "quiz_scene_bundle", "quiz_questions", assetManager, cacheAssets: true).Then(() => {
				QuizQuestion[] tLoadedQuizQuestions = FetchQuizQuestionsByIds(quizQuestionIds, assetManager);
				
				// Questions that already came from the save are skipped, so the progress copied
				// onto them is not overwritten.
				foreach(var q in tLoadedQuizQuestions) {
					//If it already has that quizId, ignore it
					if(_quizQuestions.ContainsKey(q.id)) {
						continue;
					}

					_quizQuestions.Add(q.id, q);
				}

				returnPromise.Resolve();
			}).Catch(exception => {
				returnPromise.Reject(exception);
			});
			
			return returnPromise;
		}

		///<summary>
		///Converts the quiz stat save data and presumes that the record has already been loaded.
		///</summary>
		private Promise LoadQuizzesFromSave( SaveFile<List<QuizQuestionSave>> cloudSave, AssetBundleManager assetManager) {
			Promise returnPromise = new Promise();
			string[] tFieldsToCopy = { "id", "fameRewardDeductions", "hintsPurchased", "answerHistory" };
			// This name comes from the class name ("quizzes"), while SaveQuizzes uses the enum
			// name; the two must stay the same for saves to load back.
			string tRecordType =  GetType().Name.ToLower();
			var tFileSave = SaveManager.LoadFromFile<List<QuizQuestionSave>>(tRecordType);
			var tResolvedSaveFile = SaveManager.ResolveBetweenFileOrCloud(tRecordType, tFileSave, cloudSave);
			
			// A save with no date, no data or an empty list counts as no save, and the load
			// finishes at once with nothing added.
			if(tResolvedSaveFile.dateSaved == null || tResolvedSaveFile.data == null || tResolvedSaveFile.data.Count <= 0) {
				Debug.Log("SaveFile.data is either null or empty!");
				returnPromise.Resolve();
			}
			else {
				List<QuizQuestionSave> tQuizQuestionSaves = tResolvedSaveFile.data;

				//Collect the ids from the save to load the additional records.
				List<string> savedIds = new List<string>();
				for(int i = 0; i < tQuizQuestionSaves.Count; i++) {
					QuizQuestionSave quizQuestionSave = tQuizQuestionSaves[i];
					savedIds.Add(quizQuestionSave.id);
				}

				_jsonRecord.LoadRecordsFromFile(savedIds.ToArray(), "quiz_scene_bundle", "quiz_questions", assetManager, cacheAssets: true).Then(() => {
					QuizQuestion[] tFetchedQuizQuestions = FetchQuizQuestionsByIds(savedIds.ToArray(), assetManager);

					//Copy them over the QuizQuestions records
					for(int i = 0; i < tQuizQuestionSaves.Count; i++) {
						QuizQuestionSave tQuizQuestionSave = tQuizQuestionSaves[i];
						// Relies on FetchQuizQuestionsByIds giving results in the same order as
						// savedIds, so save i lines up with question i.
						QuizQuestion tQuizQuestion = tFetchedQuizQuestions[i];

						//Inject the data from the local save into the record inside the application.
						var maybeCopiedQuestion = SaveManager.CopyFields(tQuizQuestionSave, tQuizQuestion, tFieldsToCopy);
						maybeCopiedQuestion.Match(
							tCopiedQuestion => { 
								// Add throws if an id appears twice in the save, because the
								// dictionary refuses duplicate keys.
								_quizQuestions.Add(tCopiedQuestion.id, tCopiedQuestion);
							},
							() => {
								Debug.LogError("Error copying fields.");
							}
						);
					}
					
					returnPromise.Resolve();
				}).Catch(exception => {
					returnPromise.Reject(exception);
				});
			}
			
			return returnPromise;
		}
	}
}
