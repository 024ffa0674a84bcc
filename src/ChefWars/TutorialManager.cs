/*
 * Tracks which tutorials the player has finished, and loads, localizes and pages tutorial records.
 * Completion is stored in the finishedTutorials list of the Player component. StartTutorial skips
 * tutorials that are already finished. Otherwise it switches to the tutorial scene, and when the
 * scene reports back it records completion, saves the player and runs the caller's callback.
 * LoadTutorials must have finished before GenerateTutorialPages is called, because that method
 * reads the records field that LoadTutorials fills.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using RSG;
using Wellador;
using Debug = Wellador.Debug;

namespace ChefWars
{
    public class TutorialManager : MonoBehaviour
    {
        /// <summary>
        /// Null until LoadTutorials assigns it.
        /// </summary>
        JsonRecord<Tutorial> _tutorialRecords;


        // Use this for initialization
        void Start()
        {
        }

        public void StartTutorial(string tutorialId, UnityAction onTutorialEnded = null)
        {
            Player player = Game.GetComponent<Player>();
            if (player.finishedTutorials.Contains(tutorialId))
                return;

            SceneSwitcher.SwitchToTutorialScene(tutorialId,
                (string tTutorialId) =>
                {
                    // Completion is recorded before the caller's callback runs, so the callback
                    // already sees the tutorial as finished.
                    OnFinishedTutorialSequence(tTutorialId);
                    if (onTutorialEnded != null)
                        onTutorialEnded();
                });
        }

        /// <summary>
        /// Adds the id to the list without saving the player, unlike OnFinishedTutorialSequence.
        /// </summary>
        public void MarkAsFinished(string tutorialId)
        {
            if (HasFinishedTutorial(tutorialId))
                return;

            Player player = Game.GetComponent<Player>();
            player.finishedTutorials.Add(tutorialId);
        }

        public bool HasFinishedTutorials(string[] tutorialIds)
        {
            // Returns true for an empty array and stops at the first unfinished id.
            foreach (string tutorialId in tutorialIds)
            {
                if (!HasFinishedTutorial(tutorialId))
                    return false;
            }

            return true;
        }

        public bool HasFinishedTutorial(string tutorialId)
        {
            Player player = Game.GetComponent<Player>();

            if (player.finishedTutorials.Contains(tutorialId))
                return true;

            return false;
        }

        void OnFinishedTutorialSequence(string tutorialId)
        {
            Player player = Game.GetComponent<Player>();
            // The player is saved only when the id is newly added, so repeated completions cause
            // no extra saves.
            if (player.finishedTutorials.Contains(tutorialId) == false)
            {
                player.finishedTutorials.Add(tutorialId);
                Player.Save(player, false);
            }
        }

        public IPromise LoadTutorials()
        {
            // The returned promise resolves once the records have loaded and been localized; a
            // failure in either step is logged and rejects it.
            Promise promise = new Promise();
            AssetBundleManager assetManager = Game.GetComponent<AssetBundleManager>();
            LocalizationManager localizationManager = Game.GetComponent<LocalizationManager>();

            _tutorialRecords = new JsonRecord<Tutorial>();
            _tutorialRecords.LoadAllRecordsFromFile(BundleType.PRE_SETUP_BUNDLE, "tutorials", assetManager, true)
                .Then(() =>
                {
                    // Only the dialogue property of each record is localized.
                    string[] annotatedProperties = { "dialogue" };
                    return localizationManager.LocalizeRecords<Tutorial>(_tutorialRecords, annotatedProperties, assetManager);
                })
                .Then(() =>
                {
                    promise.Resolve();
                })
                .Catch((System.Exception exception) =>
                {
                    Debug.LogError(exception.ToString());
                    promise.Reject(exception);
                });

            return promise;
        }

        public TutorialPage[] GenerateTutorialPages(string sectionId)
        {
            List<Tutorial> records = new List<Tutorial>();

            _tutorialRecords.GetAllRecords()
                .Match((List<Tutorial> tRecords) =>
                {
                    records = tRecords;
                },
                () =>
                {
                    Debug.LogError("Cannot get records for " + sectionId);
                });

            List<TutorialPage> tempPages = new List<TutorialPage>();

            foreach (Tutorial tutorial in records)
            {
                // Only records with eventType "tutorial" in the requested section become pages,
                // and they keep the order in which the store returns them.
                if (tutorial.eventType != "tutorial")
                    continue;

                if (tutorial.section == sectionId)
                    tempPages.Add(new TutorialPage(tutorial));
            }

            return tempPages.ToArray();
        }
    }
}
