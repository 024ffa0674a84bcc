using System;
using Wellador;

namespace ChefWars
{
    [Serializable]
    public class Furniture
    {
        public string id;
        public string name;
        public string theme;

        /// <summary>
        /// Expects at least three underscore-separated parts, so "a_b_c" gives theme "b" and name
        /// "c". Fewer parts throw.
        /// </summary>
        public Furniture(string id)
        {
            string[] splitString = id.Split('_');
            this.id = id;
            this.theme = splitString[1];
            this.name = splitString[2];
        }
    }
}
