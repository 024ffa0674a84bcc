namespace ChefWars
{
    /// <summary>
    /// Medal for a finished quiz set; the lower-cased name gives the sprite, e.g. "medal_gold".
    /// </summary>
    public enum MedalType
    {
        NONE,
        BRONZE,
        SILVER,
        GOLD
    }
}
