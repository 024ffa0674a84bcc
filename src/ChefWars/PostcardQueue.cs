/*
 * A plain data holder bundling one postcard with its display sprites, chef id, fame gained and
 * playback options for a sequence.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;

namespace ChefWars {
	class PostcardQueue{
		public PlayerPostcard postcard;
		public Sprite sprite;
		public Sprite borderSprite;
		public String chefId;
		public int gainedFame;
		public bool playConfetti;
		public UnityAction toCallOnSequenceEnded;
		public bool isCalledFromMailbox;

		/// <summary>
		/// Only the postcard, both sprites and the chef id are required; fame defaults to 0, both
		/// flags to false and the end callback to null.
		/// </summary>
		public PostcardQueue(PlayerPostcard postcard, Sprite sprite, Sprite borderSprite, String chefId, int gainedFame = 0, bool playConfetti = false, UnityAction toCallOnSequenceEnded = null, bool isCalledFromMailbox = false){
			this.postcard = postcard;
			this.sprite = sprite;
			this.borderSprite = borderSprite;
			this.chefId = chefId;
			this.gainedFame = gainedFame;
			this.playConfetti = playConfetti;
			this.toCallOnSequenceEnded = toCallOnSequenceEnded;
			this.isCalledFromMailbox = isCalledFromMailbox;
		}
	}
}
