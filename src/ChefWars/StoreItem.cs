/*
 * Plain data for one store entry; the dollar cost is held as a string and gem amounts as integers.
 */
using UnityEngine;

namespace ChefWars
{
    public class StoreItem
    {
        public string id;
        public string category;
        public string gsShortCode;
        public string name;
        public string image;
        public string description;
        public string usdCost;
        public int gemReceived;
        public int gemCost;

    }
}
