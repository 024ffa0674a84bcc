namespace ChefWars
{
    /// <summary>
    /// The looping animations of the chef skeletons in the base; the lower-cased name is the
    /// animation's name in the skeleton data, e.g. IDLE plays "idle".
    /// </summary>
    public enum CharacterAnimation
    {
        IDLE,
        SIT,
        COOK,
        READ
    }
}
