namespace ChefWars
{
    /// <summary>
    /// Which quiz sets the quiz list shows: the ones not finished yet, or the finished ones.
    /// </summary>
    public enum QuizSetFilter
    {
        AVAILABLE,
        COMPLETED
    }
}
