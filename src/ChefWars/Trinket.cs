/*
 * Plain data for a trinket with separate locked and unlocked image names.
 */
using UnityEngine;

namespace ChefWars
{
    public class Trinket
    {
        public string id;
        public string image;
        public string imageLocked;
        public string description;
    }
}
