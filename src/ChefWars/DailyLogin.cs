/*
 * Serializable record of one daily login reward, giving its reward type and quantity.
 */
using System;

namespace ChefWars
{
    [Serializable]
    public class DailyLogin
    {
        public string id;
        public string rewardType;
        public int rewardQuantity;
    }
}
