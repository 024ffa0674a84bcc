/*
 * Serializable simulated cloud entry with a key, a type, and one value field for each kind. The
 * string value goes through a virtual property backed by a serialized private field.
 */
using System;
using UnityEngine;

namespace EPPZ.Cloud.Model.Simulation
{
	[Serializable]
	public class KeyValuePair
	{
		public string key = null;
		public EPPZ.Cloud.Model.KeyValuePair.Type type;

		/// <summary>
		/// Not serialized, so it is back to false after deserialization.
		/// </summary>
		[System.NonSerialized] public bool isChanged = false;

		[SerializeField]
		private string _stringValue = null;
		public virtual string stringValue
		{
			get { return _stringValue; }
			set { _stringValue = value; }
		}
		
		public float floatValue = 0.0f;
		public int intValue = 0;
		public bool boolValue = false;
		
		[HideInInspector] public bool foldedOut = true;
	}
}
