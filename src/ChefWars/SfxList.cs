/*
 * Static getters return the string keys used to look up preloaded sound effects.
 */
namespace ChefWars
{
  public class SfxList
  {
    public static string BUTTON_CLOSE { get { return "button_close"; } }
    public static string BUTTON_CHOOSE { get { return "button_choose"; } }
    public static string WHOOSH { get { return "whoosh"; } }
    public static string FAILURE_SHORT { get { return "failure_short"; } }
    public static string UPGRADE { get { return "upgrade"; } }
    public static string MEDAL { get { return "medal"; } }
    public static string TREASURE_LIGHT { get { return "treasure_light"; } }
    /// <summary>
    /// AdsManager passes this key to GetPreloadedSfx for the reward sound.
    /// </summary>
    public static string TREASURE_MEDIUM { get { return "treasure_medium"; } }
    public static string TREASURE_HEAVY { get { return "treasure_heavy"; } }
    public static string CHEER { get { return "cheer"; } }
    public static string WRONG { get { return "wrong"; } }
  }
}
