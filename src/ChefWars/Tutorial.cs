/*
 * Serializable data for one tutorial step, including dialogue, pose, image and integer pointer
 * coordinates.
 */
using UnityEngine;
using Wellador;

namespace ChefWars
{
	[System.Serializable]
	public class Tutorial
	{
		public string id;
		public string eventType;
		public string section;
		public string sylviePose;
		public string image;
		public string dialogue;
		public int pointerX;
		public int pointerY;
	}

}
