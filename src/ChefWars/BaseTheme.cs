/*
 * Serializable theme that keeps its full id and takes the second underscore-separated part as its
 * short id.
 */
using System;

namespace ChefWars
{
    [Serializable]
    public class BaseTheme
    {
        public string fullId;
        public string id;

        public BaseTheme(string fullId)
        {
            this.fullId = fullId;

            string[] splitString = fullId.Split('_');
            // For "theme_garden" the id is "garden".
            id = splitString[1];
        }
    }
}
