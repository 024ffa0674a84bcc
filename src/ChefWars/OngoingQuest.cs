using System;

namespace ChefWars
{
    [Serializable]
    public class OngoingQuest
    {
        public string id;
        public QuestType questType;
        public int progress;
        public int target;
        public string questConditional;
        public int fameReqMin;
        public int fameReqMax;

        /// <summary>
        /// Takes the quest's values at creation. target comes from questQuantity, and progress is
        /// left at 0.
        /// </summary>
        public OngoingQuest(Quest quest)
        {
            id = quest.id;
            target = quest.questQuantity;
            questType = quest.GetQuestType();
            questConditional = quest.questConditional;
            fameReqMin = quest.fameReqMin;
            fameReqMax = quest.fameReqMax;
        }
    }
}
