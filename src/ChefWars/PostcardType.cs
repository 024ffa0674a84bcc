namespace ChefWars
{
    /// <summary>
    /// How the album shows a received postcard: NORMAL, or GOLD for a chef's aspiration postcard.
    /// </summary>
    public enum PostcardType
    {
        NORMAL,
        GOLD
    }
}
