/*
 * Runs one quiz set of ten questions. It builds the question ids from the set number, resolves the
 * local save against the cloud save, loads the questions and opens the first one the player has
 * not finished. Answer buttons, the typed answer field, hint buttons, next/previous buttons and
 * horizontal swipes all find the current question through _currentQuizIndex in
 * _quizzes.quizQuestions. Graded answers and hint purchases change that question, save quizzes and
 * player, and redraw through UpdateDisplayedQuiz. A correct answer marks the question finished,
 * awards fame, and then either moves to the next question after a timed pause or, once all ten are
 * done, ends the set with a completion notice. ReceiveSceneParameters must run before Start, which
 * reads the quiz set's fields without a null check.
 */
using UnityEngine;
using System.Collections.Generic;
using Wellador;
using UnityEngine.UI;
using UnityEngine.Events;
using RSG;
using System;
using TMPro;

using GameAnalyticsSDK;

using Debug = Wellador.Debug;

namespace ChefWars
{
    public class QuizScene : SceneComponent
    {
        /// <summary>
        /// Chooses the answer field, the photo bundle and the layout. In the photo step of
        /// UpdateDisplayedQuiz, any type other than DISH or INGREDIENT is handled as trivia.
        /// </summary>
        private QuizType _currentQuizType = QuizType.TRIVIA;

        /// <summary>
        /// Set number that starts every question id; Start adds "_01" to "_10", so "001" gives
        /// "001_01" through "001_10".
        /// </summary>
        private string _currentQuizNumberId = "001";
        /// <summary>
        /// The ten ids built in Start, indexed by _currentQuizIndex; each handler finds its
        /// question as _quizzes.quizQuestions[_currentQuizIds[_currentQuizIndex]].
        /// </summary>
        private string[] _currentQuizIds;
        /// <summary>
        /// Holds the loaded questions keyed by id and writes them out through SaveQuizzes; it is
        /// only filled after LoadQuizzes resolves inside Start.
        /// </summary>
        private Quizzes _quizzes;

        private SimpleJSON.JSONNode _localizedStrings;

        /// <summary>
        /// Position in _currentQuizIds; the next and previous handlers clamp it to 0..Length-1.
        /// </summary>
        private int _currentQuizIndex;
        private QuizSet _currentQuizSet;

        /// <summary>
        /// Advanced by frame time in Update; the delayed steps after a correct answer only fire
        /// because Update ticks it.
        /// </summary>
        private PromiseTimer _promiseTimer;

        /// <summary>
        /// True during the one-second pause after a correct answer that doesn't finish the set; the
        /// navigation, hint panel and scene-leaving handlers return early while it is set.
        /// </summary>
        private bool _onPlayingCorrectAnimation;
        /// <summary>
        /// Y of the answer field saved on select and written back by ResetInputFieldPosition on
        /// deselect and submit.
        /// </summary>
        private float _originalInputFieldY;

        /// <summary>
        /// Scene references; Start passes the names in its list to MiscUtils.AssertIfNullFields, so
        /// that list must follow any rename of these fields.
        /// </summary>
        public GameObject finalAnswerContainer;
        public GameObject quizContainerCanvas;
        public TMP_Text questionLabel;
        public TMP_Text answerLabel1;
        public TMP_Text answerLabel2;
        public TMP_Text answerLabel3;
        public TMP_Text answerLabel4;
        public Button answerButton1;
        public Button answerButton2;
        public Button answerButton3;
        public Button answerButton4;
        public TMP_Text quizNumberIndicatorLabel;
        public TMP_Text openHintsLabel;
        public TMP_Text messageLabel;
        public TMP_Text finalAnswerLabel;
        public TMP_InputField answerInputField;
        public Image photoContainer;
        public Tooltip tooltip;
        public ImageWithTooltip ingrIcon1;
        public ImageWithTooltip ingrIcon2;
        public ImageWithTooltip ingrIcon3;
        public ImageWithTooltip ingrIcon4;
        public ImageWithTooltip ingrIcon5;
        public Button previousButton;
        public Button nextButton;
        public Button hintButton1;
        public Button hintButton2;
        public Button hintButton3;
        public GameObject triviaSection;
        public GameObject answerInputSection;
        public GameObject messageSection;
        public GameObject answerButtonsSection;
        public GameObject hintContainer;
        public GameObject ingredientListSection;
        public GameObject correctAnimation;
        public GameObject tutorialArrow;

        /// <summary>
        /// Static, so the count survives reloading this scene; it grows by one per correct answer
        /// and goes back to zero only when HandleSolvedQuizzesAdShowing prompts a video ad.
        /// </summary>
        public static int solvedQuizzesCount = 0; 

        /// <summary>
        /// Reads the set, the quiz type and the set number from the scene parameters under
        /// "quizSet", "quizType" and "quizNumberId"; Start builds its ids and reward lists from
        /// these values.
        /// </summary>
        public override void ReceiveSceneParameters(SceneParameters sceneParameters)
        {
            _currentQuizSet = GetSceneParameter<QuizSet>("quizSet", sceneParameters);
            _currentQuizType = GetSceneParameter<QuizType>("quizType", sceneParameters);
            _currentQuizNumberId = GetSceneParameter<string>("quizNumberId", sceneParameters);
        }

        private void Start()
        {
            // These strings name the public fields above and must match them exactly.
            var assertFieldsArray = new string[] {"finalAnswerLabel", "ingredientListSection", "messageLabel", "answerInputField", "photoContainer", "ingrIcon1", "ingrIcon2", "ingrIcon3", "ingrIcon4", "ingrIcon5", "openHintsLabel", "hintContainer", "questionLabel", "answerLabel1", "answerLabel2", "answerLabel3", "answerLabel4", "answerButton1", "answerButton2", "answerButton3", "answerButton4", "previousButton", "nextButton", "hintButton1", "hintButton2", "hintButton3", "messageSection", "answerButtonsSection", "quizNumberIndicatorLabel", "answerInputSection", "triviaSection", "tooltip", "correctAnimation", "quizContainerCanvas", "finalAnswerContainer", "tutorialArrow"};
            MiscUtils.AssertIfNullFields(this, assertFieldsArray);

            Debug.Log("QuizScene start");
            _onPlayingCorrectAnimation = false;
            // Created here so that Update and the waits after a correct answer have a timer to
            // use.
            _promiseTimer = new PromiseTimer();

            ScreenSwipeDetector screenSwipeDetector = gameObject.GetComponent<ScreenSwipeDetector>();
            // Swipes reuse the next and previous handlers; OnDestroy removes this subscription and
            // the level-up one below.
            screenSwipeDetector.onSwipedHorizontally += OnSwipedHorizontally;

            Player player = Game.GetComponent<Player>();
            // Any level-up while this scene is alive opens the rewards scene.
            player.onLeveledUp += ShowRewardsScene;

            AssetBundleManager assetManager = Game.GetComponent<AssetBundleManager>();
            LocalizationManager localizationManager = Game.GetComponent<LocalizationManager>();


            Debug.Log("### " + player.currentGemCount);

            // Hides the optional sections until the first question is shown; UpdateDisplayedQuiz
            // turns on the ones that the quiz type and the question's state need.
            triviaSection.SetActive(false);
            hintContainer.SetActive(false);
            answerInputSection.SetActive(false);
            ingredientListSection.SetActive(false);
            questionLabel.transform.parent.gameObject.SetActive(false);
            finalAnswerLabel.transform.parent.gameObject.SetActive(false);

            // Input field events go to the handlers below; OnDestroy removes only the submit
            // listeners.
            answerInputField.onSubmit.AddListener(a =>
            {
                OnSubmitInputField();
            });
            answerInputField.onSelect.AddListener(a =>
            {
                OnSelectInputField();
            });
            answerInputField.onDeselect.AddListener(a =>
            {
                OnDeselectInputField();
            });
            answerInputField.onValueChanged.AddListener(a =>
            {
                OnValueChangedInputField();
            });

            _quizzes = new Quizzes();

            // Builds ten ids by padding the position to two digits: with set "004", i = 0 gives
            // "004_01" and i = 9 gives "004_10".
            var quizQuestionIds = new string[10];
            for (int i = 0; i < 10; i++)
            {
                quizQuestionIds[i] = _currentQuizNumberId + "_" + (i + 1).ToString("D2");
            }
            _currentQuizIds = quizQuestionIds;

            // Collects the set's unlockable ingredient ids and skips null and empty slots, so only
            // real ids are fetched as sprites after loading.
            List<string> ingredientRewardIds = new List<string>();
            Action<string> addToRewards = (ingredientUnlocked) =>
            {
                if (ingredientUnlocked != null && ingredientUnlocked != string.Empty)
                {
                    ingredientRewardIds.Add(ingredientUnlocked);
                }
            };
            addToRewards.Invoke(_currentQuizSet.ingredientUnlocked1);
            addToRewards.Invoke(_currentQuizSet.ingredientUnlocked2);
            addToRewards.Invoke(_currentQuizSet.ingredientUnlocked3);
            addToRewards.Invoke(_currentQuizSet.ingredientUnlocked4);
            addToRewards.Invoke(_currentQuizSet.ingredientUnlocked5);

            // Runs once the save to use is known. It loads the questions, shows the first
            // unfinished one, starts fetching the reward sprites and hides the loading overlay.
            UnityAction<SaveFile<List<QuizQuestionSave>>> ContinueAfterCloudSave = (SaveFile<List<QuizQuestionSave>> cloudSave) =>
            {
                _quizzes.LoadQuizzes(quizQuestionIds, assetManager, _currentQuizType, localizationManager.currentLanguage, cloudSave)
                    .Then(() =>
                    {
                        // Starts from the current index (zero on first load) and moves to the
                        // first question the player has not finished; if every question is
                        // finished, the starting index stays.
                        var currentQuizId = _currentQuizIds[_currentQuizIndex];
                        {
                            var i = 0;
                            foreach (var quizId in _currentQuizIds)
                            {
                                if (!player.HasFinishedQuizQuestion(quizId))
                                {
                                    currentQuizId = _currentQuizIds[i];
                                    _currentQuizIndex = i;
                                    break;
                                }
                                i++;
                            }
                        }

                        UpdateVisibleNavButtons();
                        // The question is looked up by the id chosen above, so the display and
                        // _currentQuizIndex agree.
                        UpdateDisplayedQuiz(_quizzes.quizQuestions[currentQuizId], Game.GetComponent<Player>());

                        // Fetches the sprites for the set's reward ingredients; the next step
                        // receives the result but does not use it.
                        var assetBundles = new string[] { "ingredients_bundle" };
                        return assetManager.FetchAssets<Sprite>(assetBundles, ingredientRewardIds.ToArray(), true);
                    })
                    .Then((fetchedAssets) =>
                    {
                        
                    // Starts fetching the chef portrait without using the value the call returns.
                    if (_currentQuizSet.chefUnlocked != null && _currentQuizSet.chefUnlocked != string.Empty)
                    {
                        assetManager.FetchAsset<Sprite>("chef_icons_bundle", "chef_" + _currentQuizSet.chefUnlocked + "_portrait", true);
                    }

                        TutorialManager tutorialManager = Game.GetComponent<TutorialManager>();
                        // The first successful quiz load marks QUIZ_FIRST_TIME_END as finished.
                        if (!tutorialManager.HasFinishedTutorial(TutorialId.QUIZ_FIRST_TIME_END))
                        {
                            tutorialManager.MarkAsFinished(TutorialId.QUIZ_FIRST_TIME_END);
                        }

                        // If loading throws, the Catch logs it and hides the overlay.
                        Game.instance.loadingOverlay.Hide();

                        HandleTutorials();
                    })
                    .Catch(exception =>
                    {
                        Debug.LogError("Three was an error: " + exception);
                        Game.instance.loadingOverlay.Hide();
                    });
            };

            // The save id is the lowercased enum name, so the local file and the cloud entry share
            // one key.
            string saveId = SaveList.QUIZZES.ToString().ToLower();
            // The local file is read first and kept, so the cloud callback can weigh it against
            // the cloud copy.
            SaveFile<List<QuizQuestionSave>> fileSave = SaveManager.LoadFromFile<List<QuizQuestionSave>>(saveId);
            CloudSaveManagerAndroid.LoadGameData<List<QuizQuestionSave>>(saveId, (cloudSave) =>
            {
                DebugOverlay.Log("QuizScene: Saving game data " + saveId, true, 3);

                // ResolveBetweenFileOrCloud decides which save goes to LoadQuizzes; questions only
                // start loading after this callback runs.
                SaveFile<List<QuizQuestionSave>> savedObject = SaveManager.ResolveBetweenFileOrCloud(saveId, fileSave, cloudSave);
                ContinueAfterCloudSave(savedObject);
            });
              
        }

        private void Update()
        {
            // Ticks the PromiseTimer so that the WaitFor delays set after a correct answer
            // complete.
            _promiseTimer.Update(Time.deltaTime);

            // Escape goes to the quiz list only while this scene is topmost, so a scene layered on
            // top, such as a notification, does not trigger it.
            if (Input.GetKeyUp(KeyCode.Escape) && SceneManager.GetTopmostScene(true) == "QuizScene")
            {
                SwitchToQuizListScene();
            }
        }

        /// <summary>
        /// Redraws the given question. With isReset true it also resets the layout, hides the
        /// overlays, loads the photo and refreshes the hint count and page indicator; the answer
        /// and hint handlers pass false so only the parts that depend on state change. The rest
        /// chooses between a solved view (final answer and fame) and an open view (typed answer
        /// field, or four choice buttons for trivia or after three hints). It then puts the last
        /// entered answer back into the field and redraws the hint labels.
        /// </summary>
        public void UpdateDisplayedQuiz(QuizQuestion quiz, Player player, bool isReset = true)
        {
            AssetBundleManager assetManager = Game.GetComponent<AssetBundleManager>();
            LocalizationManager localizationManager = Game.GetComponent<LocalizationManager>();

            if (isReset)
            {
                // The message position depends on the quiz type, the hints bought and the solved
                // state, so it is set before any section is shown.
                UpdateMessageLabelPosition(quiz);

                correctAnimation.gameObject.SetActive(false);
                tooltip.Hide();

                messageSection.SetActive(false);
                hintContainer.SetActive(false);
                finalAnswerLabel.transform.parent.gameObject.SetActive(false);
                questionLabel.gameObject.SetActive(true);

                Action<Image, string, AssetBundleManager> FetchAndDisplayImage = (image, assetName, tAssetManager) =>
                {
                    if (assetName != null && assetName != string.Empty)
                    {
                        var assetBundles = new string[] { "ingredients_bundle" };
                        tAssetManager.FetchAsset<Sprite>(assetBundles, assetName, false, true)
                            .Done(asset => {
                                image.sprite = asset;
                            });
                        image.gameObject.SetActive(true);
                    }
                    else
                    {
                        image.sprite = null;
                        image.gameObject.SetActive(false);
                    }
                };

                // Photo/image replace
                if (_currentQuizType == QuizType.DISH)
                {
                    // The photo bundle depends on the quiz type; each fetch sets
                    // photoContainer.sprite when its promise completes.
                    assetManager.FetchAsset<Sprite>("dishes_bundle", quiz.dishImage, false, true)
                        .Done(asset => {
                            photoContainer.sprite = asset;
                        });
                }
                else if (_currentQuizType == QuizType.INGREDIENT)
                {
                    var assetBundles = new string[] { "ingredients_bundle" };
                    assetManager.FetchAsset<Sprite>(assetBundles, quiz.ingr, true, true)
                        .Done(asset => {
                            photoContainer.sprite = asset;
                        });
                }
                else
                {
                    // Trivia questions always show their question text and the trivia section in
                    // the reset step.
                    var assetBundles = new string[] { "quiz_trivia_bundle" };
                    var assetName = quiz.triviaImage;

                    assetManager.FetchAsset<Sprite>(assetBundles, assetName, false, true)
                        .Done(asset => {
                            photoContainer.sprite = asset;
                        });

                    questionLabel.transform.parent.gameObject.SetActive(true);
                    questionLabel.SetText(quiz.triviaQuestion);

                    triviaSection.SetActive(true);
                }

                UpdateHintsCount();

                // The page indicator counts from one: index 0 of ten ids shows "1 / 10".
                quizNumberIndicatorLabel.SetText((_currentQuizIndex + 1).ToString() + " / " + _currentQuizIds.Length.ToString());
            }

            // A solved question shows its final answer and the fame it earned instead of any
            // input.
            if (player.HasFinishedQuizQuestion(quiz.id))
            {
                answerInputSection.SetActive(false);
                answerButtonsSection.SetActive(false);

                var answer = string.Empty;
                switch(_currentQuizType)
                {
                    case QuizType.TRIVIA: answer = quiz.triviaAnswer; break;
                    case QuizType.DISH: answer = quiz.dishAnswer; break;
                    case QuizType.INGREDIENT: answer = quiz.ingrAnswer; break;
                }

                // Only the first comma-separated form of the stored answer is shown: "basil,sweet
                // basil" shows the capitalised result of "basil".
                answer = MiscUtils.CapitalizeFirstLetters(answer.Split(',')[0]);


                localizationManager.GetLocalizedText("UI_QUIZ_ANSWER_PREFIX", assetManager)
                    .Then(answerLabel =>
                    {
                        finalAnswerLabel.SetText("<color=#008912FF>" + answerLabel + "<color=\"black\"> " + answer);
                        finalAnswerLabel.transform.parent.gameObject.SetActive(true);
                    });

                // Fame is recomputed as scoreMax plus the accumulated deductions, raised to
                // scoreMin if lower, which is the same rule HandleQuizAnswering used when awarding
                // it. With scoreMax 100 and deductions of -20 the result is 80, which is labelled
                // UI_CORRECT.
                long fameReward = Game.instance.globalConfig.scoreMax + quiz.fameRewardDeductions;
                if (fameReward < Game.instance.globalConfig.scoreMin) fameReward = Game.instance.globalConfig.scoreMin;

                var localizationLabel = "UI_CORRECT";
                // Only a full reward of 100 or more gets the UI_PERFECT label.
                if (fameReward >= 100) localizationLabel = "UI_PERFECT";

                messageSection.SetActive(true);
                messageLabel.GetComponent<LocalizableText>()
                    .Setup("<color=#008912FF> %s1 <sprite=1>" + fameReward.ToString(), localizationLabel, localizationManager, assetManager);
            }
            else
            {
                // Unsolved questions start with the typed-answer layout.
                answerInputSection.SetActive(true);
                triviaSection.SetActive(false);

                // Trivia questions, and any question with all three hints bought, switch to the
                // four choice buttons instead of typed input.
                if (_currentQuizType == QuizType.TRIVIA || quiz.hintsPurchased >= 3)
                {
                    questionLabel.SetText(quiz.triviaQuestion);
                    answerInputSection.SetActive(false);
                    answerButtonsSection.SetActive(true);
                    triviaSection.SetActive(true);
                }
                else if (_currentQuizType == QuizType.INGREDIENT)
                {
                    // Ingredient questions in typed mode hide the question text panel.
                    questionLabel.transform.parent.gameObject.SetActive(false);
                }

                var possibleAnswers = (string[])null;
                // Choices are generated once and stored on the question, so their order stays the
                // same across redraws and OnAnswerButtonClicked indexes the same array that the
                // buttons show.
                if (quiz.randomizedChoices == null) quiz.randomizedChoices = QuizQuestion.GetRandomizedChoices(quiz);

                possibleAnswers = quiz.randomizedChoices;

                // Choice i goes to button i+1; buttons 1 to 4 cover indices 0 to 3.
                for (int i = 0; i < possibleAnswers.Length; i++)
                {
                    var possibleAnswer = possibleAnswers[i];
                    Button answerButton = null;

                    switch (i)
                    {
                        case 0: answerLabel1.SetText(possibleAnswer); answerButton = answerButton1; break;
                        case 1: answerLabel2.SetText(possibleAnswer); answerButton = answerButton2; break;
                        case 2: answerLabel3.SetText(possibleAnswer); answerButton = answerButton3; break;
                        case 3: answerLabel4.SetText(possibleAnswer); answerButton = answerButton4; break;
                    }

                    // A choice that is already in answerHistory stays disabled, so the same pick
                    // can't be made twice from the buttons.
                    if (quiz.answerHistory.Contains(possibleAnswer))
                    {
                        answerButton.interactable = false;
                    }
                    else
                    {
                        answerButton.interactable = true;
                    }
                }
            }

            // The field shows the latest entry in answerHistory, or stays empty when there is
            // none.
            if (quiz.answerHistory.Count > 0)
            {
                answerInputField.text = quiz.answerHistory[quiz.answerHistory.Count - 1];
            }
            else
            {
                answerInputField.text = String.Empty;
            }

            UpdateShownHints();
        }

        /// <summary>
        /// Shows how many of the three hints are bought, for example "(2/3)" after two purchases,
        /// after the localized UI_QUIZ_SCENE_HINT text.
        /// </summary>
        private void UpdateHintsCount()
        {
            var currentQuizQuestion = _quizzes.quizQuestions[_currentQuizIds[_currentQuizIndex]];
            var localizationManager = Game.GetComponent<LocalizationManager>();
            var assetManager = Game.GetComponent<AssetBundleManager>();

            LocalizableText localizedOpenHintsLabel = openHintsLabel.GetComponentInChildren<LocalizableText>();
            localizedOpenHintsLabel.Setup("%s1 (" + currentQuizQuestion.hintsPurchased.ToString() + "/3)", "UI_QUIZ_SCENE_HINT", localizationManager, assetManager);
        }

        /// <summary>
        /// Hides previous on the first question and next on the last one (index 9 for ten ids);
        /// both show otherwise.
        /// </summary>
        private void UpdateVisibleNavButtons()
        {
            if(_currentQuizIndex <= 0)
            {
                previousButton.gameObject.SetActive(false);
            }
            else
            {
                previousButton.gameObject.SetActive(true);
            }

            if (_currentQuizIndex >= _currentQuizIds.Length - 1)
            {
                nextButton.gameObject.SetActive(false);
            }
            else
            {
                nextButton.gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// Labels the three hint buttons from hintsPurchased. Bought hints show their text, the
        /// next one shows a purchase label and any later ones show a locked label. Outlines are
        /// cleared first, then only the latest bought hint gets one.
        /// </summary>
        private void UpdateShownHints()
        {
            var currentQuizQuestion = _quizzes.quizQuestions[_currentQuizIds[_currentQuizIndex]];
            var hintButton1Label = hintButton1.GetComponentInChildren<TMP_Text>();
            var hintButton2Label = hintButton2.GetComponentInChildren<TMP_Text>();
            var hintButton3Label = hintButton3.GetComponentInChildren<TMP_Text>();

            var assetManager = Game.GetComponent<AssetBundleManager>();
            var localizationManager = Game.GetComponent<LocalizationManager>();

            hintButton1.GetComponent<Outline>().enabled = false;
            hintButton2.GetComponent<Outline>().enabled = false;
            hintButton3.GetComponent<Outline>().enabled = false;

            // Any value outside 1 to 3, including 0, goes to default, where only hint 1 is offered
            // for purchase.
            switch (currentQuizQuestion.hintsPurchased)
            {
                case 1:
                    hintButton1.GetComponent<Outline>().enabled = true;
                    hintButton1Label.SetText(currentQuizQuestion.hint1);
                    hintButton2Label.GetComponent<LocalizableText>()
                        .Setup("%s1 2 <sprite=0>", "UI_PURCHASE_HINT", localizationManager, assetManager);
                    hintButton3Label.GetComponent<LocalizableText>()
                        .Setup("%s1 3", "UI_LOCKED_HINT", localizationManager, assetManager);
                    break;
                case 2:
                    hintButton2.GetComponent<Outline>().enabled = true;
                    hintButton1Label.SetText(currentQuizQuestion.hint1);
                    hintButton2Label.SetText(currentQuizQuestion.hint2);

                    // On non-trivia questions the third hint also turns on the choice buttons once
                    // bought, and its label carries a second localized key.
                    if(_currentQuizType == QuizType.TRIVIA)
                    {
                       hintButton3Label.GetComponent<LocalizableText>()
                        .Setup("%s1 3 <sprite=0>", "UI_PURCHASE_HINT", localizationManager, assetManager);
                    }
                    else
                    {
                        var localizationAppends = new string[] { "UI_PURCHASE_HINT", "UI_PURCHASE_HINT_MULT" };
                    hintButton3Label.GetComponent<LocalizableText>()
                        .Setup("%s1 3 + \n%s2<sprite=0>", localizationAppends, localizationManager, assetManager);
                    }

                    
                    break;
                case 3:
                    hintButton3.GetComponent<Outline>().enabled = true;
                    hintButton1Label.SetText(currentQuizQuestion.hint1);
                    hintButton2Label.SetText(currentQuizQuestion.hint2);
                    hintButton3Label.SetText(currentQuizQuestion.hint3);
                    break;
                default:
                    hintButton1Label.GetComponent<LocalizableText>()
                        .Setup("%s1 1 <sprite=0>", "UI_PURCHASE_HINT", localizationManager, assetManager);
                    hintButton2Label.GetComponent<LocalizableText>()
                        .Setup("%s1 2", "UI_LOCKED_HINT", localizationManager, assetManager);
                    hintButton3Label.GetComponent<LocalizableText>()
                        .Setup("%s1 3", "UI_LOCKED_HINT", localizationManager, assetManager);
                    break;
            }
        }

        /// <summary>
        /// Saves the field's current y for ResetInputFieldPosition and logs the keyboard geometry;
        /// the position written back is unchanged.
        /// </summary>
        private void OnSelectInputField()
        {
            Vector3 v = answerInputField.transform.localPosition;
            _originalInputFieldY = v.y;

            DebugOverlay.Log("OnSelect ############### " + TouchScreenKeyboard.visible + ": " + TouchScreenKeyboard.area.x + ", " + TouchScreenKeyboard.area.y + ", " + 
                TouchScreenKeyboard.area.width + ", " + TouchScreenKeyboard.area.height, true, 1);

            answerInputField.transform.localPosition = v;
        }

        private void OnDeselectInputField()
        {
            ResetInputFieldPosition();
        }

        /// <summary>
        /// Only logs the new text and the keyboard state.
        /// </summary>
        private void OnValueChangedInputField()
        {
            DebugOverlay.Log("Value changed now: " + answerInputField.text, true, 1);

            DebugOverlay.Log("OnValueCHanged ############### " + TouchScreenKeyboard.visible + ": " + TouchScreenKeyboard.area.x + ", " + TouchScreenKeyboard.area.y + ", " +
                TouchScreenKeyboard.area.width + ", " + TouchScreenKeyboard.area.height, true, 1);
        }

        /// <summary>
        /// Only logs the amount; nothing in this class subscribes it.
        /// </summary>
        public void OnGemCountChanged(uint amount)
        {
            Debug.Log("Gem count has changed to " + amount);
        }

        /// <summary>
        /// The hint buttons pass zero-based indices 0 to 2, which OnHintButtonClicked compares with
        /// hintsPurchased.
        /// </summary>
        public void OnHintButton1Clicked()
        {
            OnHintButtonClicked(0);
        }

        public void OnHintButton2Clicked()
        {
            OnHintButtonClicked(1);
        }

        public void OnHintButton3Clicked()
        {
            OnHintButtonClicked(2);
        }

        /// <summary>
        /// Checks a hint tap and asks the player to confirm the purchase. Only the next unbought
        /// hint goes ahead: with one hint bought, only index 1 passes. Taps on bought or later
        /// hints, and any tap after three purchases, return silently. When the balance is short, a
        /// notice opens instead, and its confirm action goes to the item store.
        /// </summary>
        private void OnHintButtonClicked(uint buttonIndex)
        {
            QuizQuestion currentQuiz = _quizzes.quizQuestions[_currentQuizIds[_currentQuizIndex]];
            var player = Game.GetComponent<Player>();

            Debug.Log("Button index" + buttonIndex + " has been clicked!");
            Debug.Log("hints purchased " + currentQuiz.hintsPurchased);

            var localizationLabels = (string[])null;

            if (currentQuiz.hintsPurchased >= 3)
            {
                return;
            }

            if (buttonIndex != currentQuiz.hintsPurchased)
            {
                return;
            }

            // The balance must cover the cost, which OnContinuedHintPurchase subtracts.
            if (player.currentGemCount < Game.instance.globalConfig.gemCostHint)
            {
                localizationLabels = new string[] { "UI_NOTIF_NOT_ENOUGH_GEMS_HEADER", "UI_NOTIF_NOT_ENOUGH_GEMS_MESSAGE", "UI_OK", "UI_CANCEL" };
                // The confirm callback unloads the notification before it switches to the item
                // store.
                NotificationScene.LocalizeThenCreateAndShow(localizationLabels, null, () =>
                {
                    SceneManager.UnloadScene("NotificationScene");
                    SceneSwitcher.SwitchToItemStoreScene();
                }, null, null, null, false, false, true);
                return;
            }

            // The cost is read once and passed to the confirm callback, so the amount shown and
            // the amount given to OnContinuedHintPurchase are the same.
            var gemCost = Game.instance.globalConfig.gemCostHint;

            // Variables pair with the labels by position: only the message, at index 1, gets the
            // cost.
            var localizationLabelVariables = new LocalizationVariables[] { null, new LocalizationVariables(gemCost.ToString()), null, null };
            localizationLabels = new string[] { "UI_PURCHASE_HINT_HEADER", "UI_PURCHASE_HINT_MESSAGE", "UI_YES", "UI_NO" };

            NotificationScene.LocalizeThenCreateAndShow(localizationLabels, localizationLabelVariables, () =>
            {
                OnContinuedHintPurchase(player, currentQuiz, gemCost);
            } ,null, null, null, false, false, true);
        }

        /// <summary>
        /// Applies a confirmed purchase. It adds one to hintsPurchased, saves quizzes and player,
        /// and redraws the hint labels. At the third hint it also redraws the question without
        /// reset, which switches it to the choice buttons. It then logs a gem sink event, closes
        /// the confirmation and shows a success notice.
        /// </summary>
        private void OnContinuedHintPurchase(Player player, QuizQuestion currentQuiz, uint gemCost)
        {
            // Gems are subtracted only when the balance covers the cost at confirm time.
            if (player.currentGemCount >= gemCost)
            {
                player.currentGemCount -= gemCost;
            }

            var sfxManager = Game.GetComponent<SfxManager>();
            var audioSource = Game.GetComponent<AudioSource>();

            audioSource.PlayOneShot(sfxManager.GetPreloadedSfx(SfxList.TREASURE_MEDIUM));

            currentQuiz.hintsPurchased = currentQuiz.hintsPurchased + 1;

            // Both saves follow the change, so the bought hint and the new gem balance are both
            // written.
            _quizzes.SaveQuizzes();
            player = Player.Save(player);

            UpdateHintsCount();
            UpdateShownHints();

            if (currentQuiz.hintsPurchased >= 3)
            {
                // Reaching three hints switches the question to multiple choice; isReset false
                // leaves the photo and overlays as they are.
                UpdateDisplayedQuiz(currentQuiz, player, false);
                UpdateMessageLabelPosition(currentQuiz);
            }

            GameAnalytics.NewResourceEvent(GAResourceFlowType.Sink, "Gems", gemCost, "Hint", currentQuiz.id);

            // The confirmation is unloaded before the success notice is created.
            SceneManager.UnloadScene("NotificationScene");
            var localizationLabels = new string[] { "UI_SUCCESS", "UI_PURCHASE_HINT_SUCCESS", "UI_OK" };
            NotificationScene.LocalizeThenCreateAndShow(localizationLabels, null, null,
                null, null, null, true, false, true);
        }

        /// <summary>
        /// Opens or closes the hint panel and redraws the hint labels when it opens. It is blocked
        /// during the pause after an answer; any other tap also hides the tutorial arrow.
        /// </summary>
        public void OnHintContainerClicked()
        {
            if (_onPlayingCorrectAnimation) return;

            tutorialArrow.SetActive(false);

            if (hintContainer.activeSelf)
            {
                hintContainer.SetActive(false);
            }
            else
            {
                hintContainer.SetActive(true);
                UpdateShownHints();
            }
        }

        /// <summary>
        /// Moves forward one question, clamped to the last index, and redraws with a full reset.
        /// The timer after a correct answer also calls it, which is why that path clears
        /// _onPlayingCorrectAnimation first.
        /// </summary>
        public void OnNextQuizButtonClicked()
        {
            if (_onPlayingCorrectAnimation) return;
            _currentQuizIndex += 1;
            if (_currentQuizIndex >= _currentQuizIds.Length) _currentQuizIndex = _currentQuizIds.Length - 1;

            var sfxManager = Game.GetComponent<SfxManager>();
            var audioSource = Game.GetComponent<AudioSource>();
     
            audioSource.PlayOneShot(sfxManager.GetPreloadedSfx(SfxList.WHOOSH));

            hintContainer.SetActive(false);
            UpdateVisibleNavButtons();
            UpdateDisplayedQuiz(_quizzes.quizQuestions[_currentQuizIds[_currentQuizIndex]], Game.GetComponent<Player>());
        }

        /// <summary>
        /// Same as the next handler but clamped at index 0.
        /// </summary>
        public void OnPreviousQuizButtonClicked()
        {
            if (_onPlayingCorrectAnimation) return;
            _currentQuizIndex -= 1;
            if (_currentQuizIndex < 0) _currentQuizIndex = 0;

            var sfxManager = Game.GetComponent<SfxManager>();
            var audioSource = Game.GetComponent<AudioSource>();

            audioSource.PlayOneShot(sfxManager.GetPreloadedSfx(SfxList.WHOOSH));

            hintContainer.SetActive(false);
            UpdateVisibleNavButtons();
            UpdateDisplayedQuiz(_quizzes.quizQuestions[_currentQuizIds[_currentQuizIndex]], Game.GetComponent<Player>());
        }

        public void OnAnswerButton1Clicked()
        {
            OnAnswerButtonClicked(0);
        }

        public void OnAnswerButton2Clicked()
        {
            OnAnswerButtonClicked(1);
        }

        public void OnAnswerButton3Clicked()
        {
            OnAnswerButtonClicked(2);
        }

        public void OnAnswerButton4Clicked()
        {
            OnAnswerButtonClicked(3);
        }

        /// <summary>
        /// Picks the expected answer for a choice tap. It is normally triviaAnswer; after three
        /// hints on a question with an ingredient or dish answer, it is the capitalised first
        /// comma-separated form of that answer. The tapped text is passed without lowercasing.
        /// </summary>
        private void OnAnswerButtonClicked(int answerIndex)
        {
            var currentQuiz = _quizzes.quizQuestions[_currentQuizIds[_currentQuizIndex]];
            var answer = (string)null;

            if(currentQuiz.hintsPurchased >= 3)
            {
                // If either the ingredient or the dish answer is set, the ingredient answer is
                // used when present; if both are empty, the trivia answer is used.
                if (currentQuiz.ingrAnswer != string.Empty || currentQuiz.dishAnswer != string.Empty)
                {
                    if(currentQuiz.ingrAnswer != null && currentQuiz.ingrAnswer != string.Empty)
                    {
                        answer = MiscUtils.CapitalizeFirstLetters(currentQuiz.ingrAnswer.Split(',')[0]);
                    }
                    else
                    {
                        answer = MiscUtils.CapitalizeFirstLetters(currentQuiz.dishAnswer.Split(',')[0]);
                    }
                }
                else
                { 
                    answer = currentQuiz.triviaAnswer;
                }
            }
            else
            {
                answer = currentQuiz.triviaAnswer;
            }

            // randomizedChoices is the array UpdateDisplayedQuiz put on the buttons, so
            // answerIndex maps to the text the player saw.
            HandleQuizAnswering(currentQuiz.randomizedChoices[answerIndex], answer, false);
        }

        /// <summary>
        /// Handles a typed answer. Cancelled edits are ignored and the field is moved back. The
        /// text is then checked against ingrAnswer for INGREDIENT quizzes or dishAnswer otherwise,
        /// and lowercased before matching.
        /// </summary>
        private void OnSubmitInputField()
        {
            if (answerInputField.wasCanceled) return;
            ResetInputFieldPosition();

            var currentQuiz = _quizzes.quizQuestions[_currentQuizIds[_currentQuizIndex]];
            var answer = string.Empty;

            if (_currentQuizType == QuizType.INGREDIENT)
            {
                answer = currentQuiz.ingrAnswer;
            }
            else
            {
                answer = currentQuiz.dishAnswer;
            }

            // Reads the text component that is displayed rather than answerInputField.text.
            var currentAnswer = answerInputField.textComponent.text;

            // Empty input, or input whose first character has code 8203, counts as blank and is
            // not submitted, so it adds no history entry and no deduction.
            if (currentAnswer == string.Empty || string.IsNullOrEmpty(currentAnswer) || currentAnswer.Length <= 0 || currentAnswer[0] == 8203)
            {
                Debug.Log("Input is blank.");
                return;
            }

            HandleQuizAnswering(currentAnswer, answer, true);
        }

        /// <summary>
        /// A positive direction goes back and a negative one goes forward; zero does nothing.
        /// </summary>
        private void OnSwipedHorizontally(int direction)
        {
            if (direction > 0)
            {
                OnPreviousQuizButtonClicked();
            }
            else if (direction < 0)
            {
                OnNextQuizButtonClicked();
            }
        }

        public void OnQuizListSceneButtonClicked()
        {
            if (_onPlayingCorrectAnimation) return;
            SwitchToQuizListScene();
        }

        /// <summary>
        /// Destroys the MainQuizCanvas object if one exists, saves quizzes with the default
        /// argument, and goes to the base scene without unloading the quiz bundles.
        /// </summary>
        public void OnBaseSceneButtonClicked()
        {
            if (_onPlayingCorrectAnimation) return;

            GameObject mainCanvasReference = GameObject.Find("MainQuizCanvas");
            if (mainCanvasReference != null) Destroy(mainCanvasReference);

            _quizzes.SaveQuizzes();
            SceneSwitcher.SwitchToBaseScene();
        }

        private void ResetInputFieldPosition()
        {
            Vector3 v = answerInputField.transform.localPosition;
            v.y = _originalInputFieldY;
            answerInputField.transform.localPosition = v;
        }

        /// <summary>
        /// Grades one answer and applies the result. A repeated wrong answer only shows an
        /// already-entered message and returns with no deduction or save. Otherwise the answer is
        /// added to answerHistory and QuizQuestion.GetAnswerMatchColor grades it. Green awards fame
        /// and finishes the question, yellow adds guessAlmost to the deductions, and anything else
        /// adds triviaIncorrect or guessIncorrect. Each graded path then moves the message, saves
        /// player and quizzes, and redraws without reset.
        /// </summary>
        private void HandleQuizAnswering(string currentAnswer, string correctAnswer, bool sanitizeAnswer)
        {
            currentAnswer = currentAnswer.Trim();

            Debug.Log("[" + currentAnswer  + "] ?= [" + correctAnswer + "]");

            var sfxManager = Game.GetComponent<SfxManager>();
            var audioSource = Game.GetComponent<AudioSource>();
            var localizationManager = Game.GetComponent<LocalizationManager>();
            var assetManager = Game.GetComponent<AssetBundleManager>();

            var currentQuiz = _quizzes.quizQuestions[_currentQuizIds[_currentQuizIndex]];

            var correctAnimationAnimator = correctAnimation.GetComponent<Animator>();
            var correctAnimationText = correctAnimation.transform.GetComponentInChildren<TMP_Text>();

            // If currentAnswer is different from correctAnswer and was already inputted
            if (currentAnswer.ToLower() != correctAnswer.ToLower() && currentQuiz.answerHistory.Contains(currentAnswer))
            {
                // This path needs a wrong answer already in history; because the check against the
                // correct answer ignores case, a correct answer typed again is still graded.
                correctAnimation.gameObject.SetActive(true);
                correctAnimationAnimator.Rebind();
                correctAnimationAnimator.SetTrigger("EnterTrigger");

                var localizationLabels = new string[] { "UI_ALREADY_ENTERED", "UI_TRY_AGAIN" };
                messageLabel.GetComponent<LocalizableText>()
                    .Setup("<color=#FF9900FF>%s1 <color=\"black\">%s2", localizationLabels, localizationManager, assetManager);

                messageSection.SetActive(true);

                Debug.LogWarning("currentAnswer " + currentAnswer + " is in history");
                correctAnimationText.GetComponent<LocalizableText>().Setup("%s1", "UI_ALREADY_ENTERED", localizationManager, assetManager);
                correctAnimationText.color = new Color32(255, 153, 0, 255);

                return;
            }

            // History keeps the trimmed text before lowercasing; UpdateDisplayedQuiz uses it to
            // disable guessed buttons and refill the field.
            currentQuiz.answerHistory.Add(currentAnswer);

            // Typed answers are lowercased; choice texts are passed as shown.
            if (sanitizeAnswer) currentAnswer = currentAnswer.ToLower();
            var player = Game.GetComponent<Player>();

            correctAnimation.gameObject.SetActive(true);
            correctAnimationAnimator.Rebind();
            correctAnimationAnimator.SetTrigger("EnterTrigger");

            AnswerMatchColors answerMatchColor = QuizQuestion.GetAnswerMatchColor(currentAnswer, correctAnswer);

            // The grade is stored on the question itself.
            currentQuiz.correctAnswerColor = answerMatchColor;
            if (answerMatchColor == AnswerMatchColors.GREEN)
            {
                Debug.Log("### Correct!");
                correctAnimationText.color = new Color32(0, 137, 18, 255);

                // Example: scoreMax 100 with deductions of -40 gives 60; if scoreMin were 70, the
                // clamp would raise it to 70. A reward of 100 or more gets the heavy sound and
                // UI_PERFECT.
                long fameReward = Game.instance.globalConfig.scoreMax + currentQuiz.fameRewardDeductions;
                if (fameReward < Game.instance.globalConfig.scoreMin) fameReward = Game.instance.globalConfig.scoreMin;

                var localizationLabel = (string)null;

                if (fameReward >= 100)
                {
                    audioSource.PlayOneShot(sfxManager.GetPreloadedSfx(SfxList.TREASURE_HEAVY));
                    localizationLabel = "UI_PERFECT";
                }
                else
                {
                    audioSource.PlayOneShot(sfxManager.GetPreloadedSfx(SfxList.TREASURE_MEDIUM));
                    localizationLabel = "UI_CORRECT";
                }

                correctAnimation.GetComponentInChildren<LocalizableText>().Setup("%s1", localizationLabel, localizationManager, assetManager);

                var finishedQuiz = new FinishedQuizQuestion();
                finishedQuiz.quizQuestionId = currentQuiz.id;
                finishedQuiz.fameRewardsEarned = (uint)fameReward;

                // The question is recorded before the loop below, so the loop counts it as
                // finished.
                player.AddFinishedQuizQuestion(finishedQuiz);

                // Ends true only if all ten ids are finished, this one included.
                bool finishedAllQuiz = true;
                foreach (var quizId in _currentQuizIds)
                {
                    if (!player.HasFinishedQuizQuestion(quizId))
                    {
                        finishedAllQuiz = false;
                        break;
                    }
                }

                answerButtonsSection.SetActive(false);
                messageSection.SetActive(true);
                messageLabel.GetComponent<LocalizableText>()
                    .Setup("%s1 <sprite=0> " + fameReward.ToString(), localizationLabel, localizationManager, assetManager);

                // Fame is added to the player and written by the Player.Save that follows the
                // three branches.
                player.currentFameCount += (uint)fameReward;
                // Analytics source events are sent only for a positive reward.
                if (fameReward > 0)
                {
                    GameAnalytics.NewResourceEvent(GAResourceFlowType.Source, "Fame", fameReward, "Quiz", currentQuiz.id);
                }

                Debug.LogWarning("Increased fame by " + fameReward + ". Current fame is now: " + Game.GetComponent<Player>().currentFameCount);
                _quizzes.SaveQuizzes();

                // This count feeds the ad check that runs after the advance delay.
                solvedQuizzesCount++;
                var questManager = Game.GetComponent<QuestManager>();
                questManager.HandleQuizQuestionQuest(currentQuiz);

                var tutorialManager = Game.GetComponent<TutorialManager>();

                // Finishing the set records it and, after 0.5 s of timer time, starts the
                // completion flow; the flag is not set here, so navigation stays open during that
                // wait.
                if (finishedAllQuiz)
                {
                    GameAnalytics.NewProgressionEvent(GAProgressionStatus.Complete, "Quiz", _currentQuizSet.id);

                    player.AddFinishedQuizSets(_currentQuizSet.id);
                    // fameReward is the reward of this last question, and OnFinishedQuizSet picks
                    // the medal from it.
                    _promiseTimer.WaitFor(0.5f).Then(() => OnFinishedQuizSet(player, (uint)fameReward));
                }
                else
                {
                    GameAnalytics.NewProgressionEvent(GAProgressionStatus.Complete, "Question", _currentQuizSet.id, currentQuiz.id);
                    // Locks navigation for one second while the animation plays, then clears the
                    // flag before advancing, because OnNextQuizButtonClicked returns while the
                    // flag is set.
                    _onPlayingCorrectAnimation = true;
                    _promiseTimer.WaitFor(1.0f).Then(() =>
                    {
                        _onPlayingCorrectAnimation = false;
                        OnNextQuizButtonClicked();

                        HandleSolvedQuizzesAdShowing();
                    });
                }
            }
            else if (answerMatchColor == AnswerMatchColors.YELLOW)
            {
                audioSource.PlayOneShot(sfxManager.GetPreloadedSfx(SfxList.FAILURE_SHORT));
                Debug.Log("### Try Again!");
                correctAnimationText.GetComponent<LocalizableText>().Setup("%s1", "UI_ALMOST_THERE", localizationManager, assetManager);

                correctAnimationText.color = new Color32(248, 138, 0, 255);

                // A near miss changes the future reward by adding guessAlmost to the question's
                // deductions.
                currentQuiz.fameRewardDeductions += Game.instance.globalConfig.guessAlmost;

                messageSection.SetActive(true);
                var localizationLabels = new string[] { "UI_ALMOST_THERE", "UI_TRY_AGAIN" };
                messageLabel.GetComponent<LocalizableText>()
                    .Setup("<color=#F88A00FF>%s1 <color=\"black\">%s2", localizationLabels, localizationManager, assetManager);
            }
            else
            {
                audioSource.PlayOneShot(sfxManager.GetPreloadedSfx(SfxList.FAILURE_SHORT));
                Debug.Log("### Incorrect!");
                correctAnimationText.GetComponent<LocalizableText>().Setup("%s1", "UI_INCORRECT", localizationManager, assetManager);
                correctAnimationText.color = new Color32(255, 0, 0, 255);

                var localizationLabels = new string[] { "UI_INCORRECT", "UI_TRY_AGAIN" };
                messageLabel.GetComponent<LocalizableText>()
                    .Setup("<color=#FF0000FF>%s1 <color=\"black\">%s2", localizationLabels, localizationManager, assetManager);

                // Choice-button mode (trivia, or three hints bought) adds triviaIncorrect; typed
                // guesses add guessIncorrect.
                if (_currentQuizType == QuizType.TRIVIA || currentQuiz.hintsPurchased >= 3)
                {
                    currentQuiz.fameRewardDeductions += Game.instance.globalConfig.triviaIncorrect;
                }
                else
                {
                    currentQuiz.fameRewardDeductions += Game.instance.globalConfig.guessIncorrect;
                }

                messageSection.SetActive(true);

                var tutorialManager = Game.GetComponent<TutorialManager>();
                // The first wrong answer starts the QUESTION_WRONG tutorial and shows its arrow;
                // HandleTutorials follows up on a later load.
                if (!tutorialManager.HasFinishedTutorial(TutorialId.QUESTION_WRONG))
                {
                    tutorialManager.StartTutorial(TutorialId.QUESTION_WRONG);
                    tutorialArrow.SetActive(true);
                }
            }

            UpdateMessageLabelPosition(currentQuiz);

            Debug.Log("FameRewardDeductions: " + currentQuiz.fameRewardDeductions);

            player = Player.Save(player);
            _quizzes.SaveQuizzes();

            // Redraws without reset, so a finished question switches to its solved view while the
            // photo and page indicator stay.
            UpdateDisplayedQuiz(currentQuiz, Game.GetComponent<Player>(), false);
        }

        /// <summary>
        /// Prompts a video ad once at least five questions are solved and the FAME3 tutorial is
        /// finished. The counter is reset only when CanShowVideoAd allows the prompt, so later
        /// solves try again.
        /// </summary>
        private void HandleSolvedQuizzesAdShowing()
        {
            var tutorialManager = Game.GetComponent<TutorialManager>();
            if (solvedQuizzesCount >= 5 && tutorialManager.HasFinishedTutorial(TutorialId.FAME3))
            {
                DebugOverlay.Log("Attempting to show ads.", true, 1);

                AdsManager adsManager = Game.GetComponent<AdsManager>();
                if (adsManager.CanShowVideoAd(false))
                {

                    Game.GetComponent<AdsManager>().PromptVideoAd(false);
                    solvedQuizzesCount = 0;
                }
            }
        }

        /// <summary>
        /// Runs after each successful load. The arrow shows only on a load after QUESTION_WRONG is
        /// finished and before QUESTION_WRONG_END is; marking QUESTION_WRONG_END keeps it hidden
        /// after that.
        /// </summary>
        private void HandleTutorials()
        {
            tutorialArrow.SetActive(false);
            var tutorialManager = Game.GetComponent<TutorialManager>();

            if (tutorialManager.HasFinishedTutorial(TutorialId.QUESTION_WRONG) && !tutorialManager.HasFinishedTutorial(TutorialId.QUESTION_WRONG_END))
            {
                tutorialArrow.SetActive(true);
                tutorialManager.MarkAsFinished(TutorialId.QUESTION_WRONG_END);
            }
        }

        /// <summary>
        /// Plays the cheer, picks a medal from the last question's reward, and shows a completion
        /// notice whose OK returns to the quiz list. With a medal, its sprite ("medal_" plus the
        /// lowercased enum name) is fetched first; if that fetch fails, only an error is logged and
        /// no notice appears. The quest update runs straight away, without waiting for the notice.
        /// </summary>
        private void OnFinishedQuizSet(Player player, uint fameReward)
        {
            var assetManager = Game.GetComponent<AssetBundleManager>();
            var sfxManager = Game.GetComponent<SfxManager>();
            var audioSource = Game.GetComponent<AudioSource>();

            audioSource.PlayOneShot(sfxManager.GetPreloadedSfx(SfxList.CHEER));

            Action<Sprite, MedalType> ContinueToQuizCompleteScene = (sprite, tMedalEarned) =>
            {
                var localizationLabels = (string[])null;

                if (tMedalEarned != MedalType.NONE)
                {
                    localizationLabels = new string[] { "UI_CONGRATULATIONS", "UI_QUIZ_COMPLETED_MESSAGE_MEDAL", "UI_OK" };
                }
                else
                {
                    localizationLabels = new string[] { "UI_CONGRATULATIONS", "UI_QUIZ_COMPLETED_MESSAGE_NORMAL", "UI_OK" };
                }

                NotificationScene.LocalizeThenCreateAndShow(localizationLabels, null, () =>
                {
                    SwitchToQuizListScene();
                }, null, sprite);
            };

            
            MedalType medalEarned = _currentQuizSet.GetMedalType(fameReward);
            if (medalEarned != MedalType.NONE)
            {
                string medalSpriteName = "medal_" + medalEarned.ToString().ToLower();

                assetManager.FetchAsset<Sprite>("common_bundle", medalSpriteName, false, true).Then((tSprite) =>
                {
                    ContinueToQuizCompleteScene(tSprite, medalEarned);
                }).Catch(exception =>
                {
                    Debug.LogError("Could not get the medal sprite: " + exception);
                });
            }
            else
            {
                ContinueToQuizCompleteScene(null, MedalType.NONE);
            }

            var questManager = Game.GetComponent<QuestManager>();
            questManager.HandleQuizSetQuest(_currentQuizSet);
        }

        /// <summary>
        /// The level passed in is not used; HandleTutorialAfterReward reads the player's level when
        /// the rewards scene calls it.
        /// </summary>
        private void ShowRewardsScene(uint currentLevel)
        {
            RewardsScene.CreateAndShow(HandleTutorialAfterReward);
        }

        /// <summary>
        /// Starts the tutorial for the new fame level: levels 2, 3, 5 and 9 have one and other
        /// levels have none. Level 3 also gives the tutorial a callback that switches to the base
        /// scene.
        /// </summary>
        private void HandleTutorialAfterReward()
        {
            var player = Game.GetComponent<Player>();
            uint newLevel = player.currentFameLevel;

            var tutorialManager = Game.GetComponent<TutorialManager>();
            string tutorialId = null;
            UnityAction tutorialLogic = null;

            switch(newLevel)
            {
                case 2:
                    tutorialId = TutorialId.FAME2;
                    break;
                case 3:
                    tutorialId = TutorialId.FAME3;
                    tutorialLogic = () =>
                    {
                        SceneSwitcher.SwitchToBaseScene();
                    };
                    break;
                case 5:
                    tutorialId = TutorialId.FAME5;
                    break;
                case 9:
                    tutorialId = TutorialId.FAME9;
                    break;
            }

            if(tutorialId != null)
                tutorialManager.StartTutorial(tutorialId, tutorialLogic);
        }

        /// <summary>
        /// Saves with the true argument and unloads the quiz scene and chef icon bundles before
        /// leaving; SwitchToQuizListScene does the same steps for the list scene.
        /// </summary>
        private void SwitchToBaseScene()
        {
            _quizzes.SaveQuizzes(true);

            var assetManager = Game.GetComponent<AssetBundleManager>();
            assetManager.UnloadAssetBundle("quiz_scene_bundle", true);
            assetManager.UnloadAssetBundle("chef_icons_bundle", true);

            SceneSwitcher.SwitchToBaseScene();
        }


        private void SwitchToQuizListScene()
        {
            _quizzes.SaveQuizzes(true);

            var assetManager = Game.GetComponent<AssetBundleManager>();
            assetManager.UnloadAssetBundle("quiz_scene_bundle", true);
            assetManager.UnloadAssetBundle("chef_icons_bundle", true);

            SceneSwitcher.SwitchToQuizListScene();
        }

        /// <summary>
        /// Hides the hint panel without checking the animation flag.
        /// </summary>
        public void CloseHintContainer()
        {
            hintContainer.SetActive(false);
        }

        /// <summary>
        /// Chooses between two vertical layouts. Choice-button mode (trivia, or three hints on an
        /// unsolved question) puts the message at -200 and the final answer at -175; every other
        /// case uses -90 and -55.
        /// </summary>
        private void UpdateMessageLabelPosition(QuizQuestion quizQuestion)
        {
            var player = Game.GetComponent<Player>();

            if (_currentQuizType == QuizType.TRIVIA || (quizQuestion.hintsPurchased >= 3 && !player.HasFinishedQuizQuestion(quizQuestion.id)))
            {
                messageLabel.transform.localPosition = new Vector3(messageLabel.transform.localPosition.x, -200.0f, messageLabel.transform.localPosition.z);
                finalAnswerContainer.transform.localPosition = new Vector3(finalAnswerContainer.transform.localPosition.x, -175.0f, finalAnswerContainer.transform.localPosition.z);
            }
            else
            {
                messageLabel.transform.localPosition = new Vector3(messageLabel.transform.localPosition.x, -90.0f, messageLabel.transform.localPosition.z);
                finalAnswerContainer.transform.localPosition = new Vector3(finalAnswerContainer.transform.localPosition.x, -55.0f, finalAnswerContainer.transform.localPosition.z);
            }
        }

        /// <summary>
        /// Unhooks the swipe and level-up handlers so they aren't called after destruction; the
        /// null check covers Game.GetComponent returning no Player.
        /// </summary>
        private void OnDestroy()
        {
            base.OnDestroy();

            ScreenSwipeDetector screenSwipeDetector = gameObject.GetComponent<ScreenSwipeDetector>();
            screenSwipeDetector.onSwipedHorizontally -= OnSwipedHorizontally;

            answerInputField.onSubmit.RemoveAllListeners();

            Player player = Game.GetComponent<Player>();
            if (player != null)
            {
                player.onLeveledUp -= ShowRewardsScene;
            }
        }
    }
}
