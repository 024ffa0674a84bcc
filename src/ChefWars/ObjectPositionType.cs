namespace ChefWars
{
    /// <summary>
    /// What an ObjectPosition in the base shows: a recipe, an ingredient or a trinket picture. The
    /// two mixed kinds pick one of their two kinds at random each time the base is set up.
    /// </summary>
    public enum ObjectPositionType
    {
        RECIPE_OR_INGREDIENT,
        RECIPE,
        INGREDIENT,
        RECIPE_AND_TRINKET,
        TRINKET
    }
}
