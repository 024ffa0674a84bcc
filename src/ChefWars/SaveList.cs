namespace ChefWars
{
    /// <summary>
    /// Save ids; SaveManager lower-cases the name, so PLAYER is kept in "player.mck".
    /// </summary>
    public enum SaveList
    {
        PLAYER,
        QUIZZES
    }
}
