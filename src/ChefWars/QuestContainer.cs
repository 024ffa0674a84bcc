using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using TMPro;
using Wellador;

namespace ChefWars
{
    /// <summary>
    /// One slot of the quests scene: the quest's title, its progress against the target and the
    /// fame and gems it rewards. A press hands the quest back to the scene, which claims it when
    /// finished or offers to abandon it.
    /// </summary>
    public class QuestContainer : MonoBehaviour
    {
        public TMP_Text titleLabel;
        public TMP_Text progressLabel;
        public Image progressBar;
        public TMP_Text fameRewardLabel;
        public TMP_Text gemRewardLabel;
        public GameObject finishedMark;
        public Button button;

        /// <summary>
        /// Shows quest (its title already localized) with ongoingQuest's progress. The scene calls
        /// this again on the same slot after each claim or abandon, so the press handler is
        /// replaced, not added.
        /// </summary>
        public void Setup(Quest quest, OngoingQuest ongoingQuest, UnityAction<Quest> onClicked)
        {
            MiscUtils.AssertIfNullFields(this, "titleLabel", "progressLabel", "progressBar", "fameRewardLabel", "gemRewardLabel", "finishedMark", "button");

            // Progress keeps counting past the target, so the shown count stops at the target.
            int progress = System.Math.Min(ongoingQuest.progress, quest.questQuantity);
            titleLabel.SetText(quest.title);
            progressLabel.SetText(progress.ToString() + " / " + quest.questQuantity.ToString());
            progressBar.fillAmount = quest.questQuantity > 0 ? (float)progress / quest.questQuantity : 1f;
            fameRewardLabel.SetText(quest.rewardFameQuantity.ToString());
            gemRewardLabel.SetText(quest.rewardGemQuantity.ToString());
            // The same test the scene uses to claim.
            finishedMark.SetActive(ongoingQuest.progress >= quest.questQuantity);

            button.onClick.RemoveAllListeners();
            button.onClick.AddListener(() => onClicked(quest));
        }
    }
}
