namespace ChefWars
{
    /// <summary>
    /// The gem packs sold for real money: each name is the id of a "gems" store record upper-cased,
    /// e.g. "gems_small" gives GEMS_SMALL. IAPManager registers each as a product whose id is the
    /// record id. The rewarded-ad entry "watch_ad" is not sold, so it has no value here.
    /// </summary>
    public enum VirtualGood
    {
        GEMS_SMALL,
        GEMS_MEDIUM,
        GEMS_LARGE
    }
}
