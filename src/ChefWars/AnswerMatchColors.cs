namespace ChefWars
{
    /// <summary>
    /// Grade of a quiz answer: GREEN is correct, YELLOW is close, RED is wrong.
    /// </summary>
    public enum AnswerMatchColors
    {
        GREEN,
        YELLOW,
        RED
    }
}
