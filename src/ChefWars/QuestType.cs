namespace ChefWars
{
    /// <summary>
    /// Quest kinds. Quest data names them in any case, e.g. "invent_general"; QuestManager
    /// upper-cases the string before parsing it.
    /// </summary>
    public enum QuestType
    {
        INVENT_GENERAL,
        INVENT_TYPE,
        INVENT_GEO,
        TRAVEL_GENERAL,
        TRAVEL_CHEF,
        TRAVEL_LOCATION,
        QUIZ_QUESTION,
        QUIZ_QUIZ,
        STORE_FURNITURE,
        STORE_SKIN
    }
}
