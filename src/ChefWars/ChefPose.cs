namespace ChefWars
{
    /// <summary>
    /// Poses drawn for every chef; the lower-cased name is the pose part of the sprite id, e.g.
    /// "chef_a_neutral" (see SkinManager.GetPoseIdForChef).
    /// </summary>
    public enum ChefPose
    {
        NEUTRAL,
        HAPPY
    }
}
