namespace ChefWars
{
    /// <summary>
    /// The item store's tabs. The tab buttons send the name in lower case ("gems", "rooms",
    /// "furniture", "skins"); ItemStoreScene upper-cases it before parsing. NONE is set while the
    /// store closes, so no late callback rebuilds a tab.
    /// </summary>
    public enum StoreCategory
    {
        GEMS,
        ROOMS,
        FURNITURE,
        SKINS,
        NONE
    }
}
