/*
 * Pairs a string id with a Sprite; the constructor sets both public fields.
 */
using UnityEngine;
using Wellador;
using RSG;
using Debug = Wellador.Debug;

namespace ChefWars
{
    public class PackedItem
    {
        public string id;
        public Sprite sprite;

        public PackedItem(string id, Sprite sprite)
        {
            this.id = id;
            this.sprite = sprite;
        }
    }
}
