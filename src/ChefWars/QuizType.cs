namespace ChefWars
{
    /// <summary>
    /// What a quiz set asks about: a trivia question, an ingredient photo or a dish photo.
    /// </summary>
    public enum QuizType
    {
        TRIVIA,
        INGREDIENT,
        DISH
    }
}
