/*
 * Static getters return fixed store-page strings for Android and iOS.
 */
namespace ChefWars
{
public class MarketLinks
{
  public static string ANDROID { get { return "market://details?id=com.vellefen.chefwarsjourneys"; } }
  public static string IOS { get { return "https://itunes.apple.com/us/app/chef-wars-journeys/id1378542276?ls=1&mt=8"; } }
}
}
