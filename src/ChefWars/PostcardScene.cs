/*
 * Shows a received postcard with its name, country, fame reward and chef pose. A postcard opened
 * from the mailbox can also start an aspiration conversation and unlock trinkets.
 * ReceiveSceneParameters stores the inputs that Start later reads, and it keeps the postcard in a
 * static field. Start fills the name and country at once from the postcard record, then loads the
 * pose sprite asynchronously. The fame label, hiding the loading overlay, the confetti and the
 * whole mailbox flow run only in that load's callback. OnDestroy runs the sequence-ended callback.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using Spine.Unity;
using TMPro;
using Wellador;
using Debug = Wellador.Debug;

namespace ChefWars
{
	public class PostcardScene : SceneComponent
	{
		public Image postcardBorderImage;
		public Image postcardImage;
		public Image chefImage;
		public TMP_Text postcardNameLabel;
		public TMP_Text countryLabel;
		public TMP_Text fameCountLabel;
		public SkeletonGraphic sparkleSpine1;
		public SkeletonGraphic sparkleSpine2;
		public SkeletonGraphic confetti;

		private Sprite _postcardSprite;
		private Sprite _borderSprite;
		/// <summary>
		/// Static, so every instance shares it and the nested delegates read it after Start has
		/// returned. A later scene receiving parameters overwrites it.
		/// </summary>
		private static PlayerPostcard _postcard;
		private string _chefId;
		private bool _playConfetti;
		private bool _isCalledFromMailbox;
		private UnityAction _toCallOnSequenceEnded;

		public override void ReceiveSceneParameters(SceneParameters sceneParameters)
		{
            this._postcardSprite = this.GetSceneParameter<Sprite>("sprite", sceneParameters, false);
            this._borderSprite = this.GetSceneParameter<Sprite>("borderSprite", sceneParameters, false);
			PostcardScene._postcard = this.GetSceneParameter<PlayerPostcard>("postcard", sceneParameters, false);
			this._chefId = this.GetSceneParameter<string>("chefId", sceneParameters, false);
			this._playConfetti = this.GetSceneParameter<bool>("playConfetti", sceneParameters, false);
			this._isCalledFromMailbox = this.GetSceneParameter<bool>("isCalledFromMailbox", sceneParameters, false);
			this._toCallOnSequenceEnded = this.GetSceneParameter<UnityAction>("toCallOnSequenceEnded", sceneParameters, true);
		}

		private void Start ()
		{
			// Runtime Checks
			MiscUtils.AssertIfNullFields(this, new string[] { "postcardBorderImage", "postcardImage", "postcardNameLabel", "countryLabel", "chefImage", "fameCountLabel", "sparkleSpine1", "sparkleSpine2", "confetti"});
		
			this.postcardImage.sprite = this._postcardSprite;
			this.postcardBorderImage.sprite = this._borderSprite;

			// Stays 0 when the postcard record is not found, which later keeps the fame label
			// hidden.
			int fameReward = 0;
            Game.instance.postcardJsonRecords.GetRecordById(PostcardScene._postcard.id).Match(
                (Postcard record) => {
                    this.postcardNameLabel.text = record.name;
                    this.countryLabel.text = record.country;
					fameReward = record.fame;
                },
                () => Debug.LogError("Cannot get the postcard " + PostcardScene._postcard.id)
            );

			// The sparkle animations are shown only for aspiration postcards and are explicitly
			// hidden otherwise.
			if (PostcardScene._postcard.isAspiration) {
				this.sparkleSpine1.gameObject.SetActive (true);
				this.sparkleSpine2.gameObject.SetActive (true);
			} else {
				this.sparkleSpine1.gameObject.SetActive (false);
				this.sparkleSpine2.gameObject.SetActive (false);
			}

			AssetBundleManager assetManager = Game.GetComponent<AssetBundleManager> ();
			assetManager
				.FetchAsset<Sprite>(BundleType.CHEF_POSES_BUNDLE, PostcardScene._postcard.poseId, false)
				.Then (
					delegate (Sprite sprite) {
						if (fameReward > 0) {
							// The label is TextMeshPro rich text: the reward number followed by a
							// resized inline sprite, for example "5 <size=32><sprite=1>".
							this.fameCountLabel.text = fameReward.ToString () + " <size=32><sprite=1>";
							this.fameCountLabel.gameObject.SetActive (true);
						} else {
							this.fameCountLabel.gameObject.SetActive (false);
						}

						this.chefImage.sprite = sprite;
						// The loading overlay stays up until the pose sprite has arrived, so the
						// card shows without its chef only when the pose cannot be loaded.
						Game.instance.loadingOverlay.Hide ();
						// Confetti and the treasure sound play only when the playConfetti
						// parameter was true.
						if (this._playConfetti) {
							this.confetti.gameObject.SetActive (true);
							this.confetti.AnimationState.SetAnimation (0, "confetti_pop", false);

							// Play sfx
							SfxManager sfxManager = Game.GetComponent<SfxManager> ();
							AudioSource audioSrc = Game.GetComponent<AudioSource> ();
							audioSrc.PlayOneShot (sfxManager.GetPreloadedSfx (SfxList.TREASURE_MEDIUM));
						}

						// The conversation and trinket flow runs only when the postcard was opened
						// from the mailbox.
						if (this._isCalledFromMailbox) {
							// The album record is looked up by chef id, and its aspiration
							// postcard ids and trinket ids drive everything below.
							Game.instance.albumRecords.GetRecordById (this._chefId).Match (
								delegate (Album record) {
									UnityAction<string> toCallAfterConvo = delegate (string id) {
										// Runs after the conversation, or directly with null.
										// Non-aspiration postcards stop here.
										if (!PostcardScene._postcard.isAspiration) return;

										// Get trinket
										Player player = Game.GetComponent<Player> ();
										PlayerPostcard[] playerPostcards = player.GetPostcardsByChef (this._chefId);
										// Counts this chef's aspiration postcards the player
										// holds. A count of 1 unlocks trinket1, 3 unlocks
										// trinket3, and 2 or any other count unlocks nothing.
										int aspCount = 0;
										foreach (PlayerPostcard playerPostcard in playerPostcards) {
											if (playerPostcard.isAspiration) {
												aspCount += 1;
											}
										}
										if (aspCount == 1) {
											// An already unlocked trinket returns early, so it is
											// neither added twice nor announced again.
											if (player.unlockedTrinkets.Contains (record.trinket1))
												return;
											// The trinket goes into the player's list before its
											// sprite and texts load, so a failed load still leaves
											// it unlocked.
											player.unlockedTrinkets.Add (record.trinket1);
											DebugOverlay.Log ("Triggering trinket 1", true, 1);

											Game.instance.trinketRecords.GetRecordById (record.trinket1).Match (
												delegate (Trinket trinket) {
													assetManager.FetchAsset<Sprite> (BundleType.TRINKETS_BUNDLE, trinket.image, false).Then (delegate (Sprite tSprite) {
														string[] texts = new string [] { "UI_TRINKET_UNLOCKED", "UI_OK" };
														LocalizationManager locaManager = Game.GetComponent<LocalizationManager>();
														// The first trinket's header and button texts are
														// localized before showing, and the description
														// comes from the trinket record.
														locaManager.GetLocalizedTexts (texts, assetManager).Then (
															delegate (string[] localizedTexts) {
																NotificationScene.CreateAndShow (
																	localizedTexts [0],
																	trinket.description, localizedTexts [1], null, null, null,
																	tSprite, null, false, true, false
																);
															}
														).Catch (
															delegate (System.Exception exception) {
																Debug.LogError ("Cannot get the localized texts for the trinket unlockk scene");
															}
														);
													}).Catch (delegate (System.Exception exception) {
														Debug.LogError (exception);
													});
												},
												delegate () {
													Debug.LogError ("Could not get trinket " + record.trinket1);
												}
											);
										} else if (aspCount == 3) {
											if (player.unlockedTrinkets.Contains (record.trinket3))
												return;
											player.unlockedTrinkets.Add (record.trinket3);
											DebugOverlay.Log ("Triggering trinket 3", true, 1);
											Game.instance.trinketRecords.GetRecordById (record.trinket3).Match (
												delegate (Trinket trinket) {
													assetManager.FetchAsset<Sprite> (BundleType.TRINKETS_BUNDLE, trinket.image, false).Then (delegate (Sprite tSprite) {
														// This branch shows fixed English texts instead of
														// localized keys.
														NotificationScene.CreateAndShow (
															"You unlocked a trinket!",
															trinket.description, "OK", null, null, null,
															tSprite, null, false, true, false
														);
													}).Catch (delegate (System.Exception exception) {
														Debug.LogError (exception);
													});
												},
												delegate () {
													Debug.LogError ("Could not get trinket " + record.trinket3);
												}
											);
										}
									};
									// Check if asp 1, 2 or 3, if it is we play conversation
									if (PostcardScene._postcard.id == record.aspPostcard1) {
										SceneSwitcher.SwitchToConversationScene (this._chefId, "aspFlavorTalk1", toCallAfterConvo);

									} else if (PostcardScene._postcard.id == record.aspPostcard2) {
										SceneSwitcher.SwitchToConversationScene (this._chefId, "aspFlavorTalk2", toCallAfterConvo);

									} else if (PostcardScene._postcard.id == record.aspPostcard3) {
										SceneSwitcher.SwitchToConversationScene (this._chefId, "aspFlavorTalk3", toCallAfterConvo);
									} else {
										// A postcard that matches no aspiration slot skips the
										// conversation and goes straight to the trinket check.
										toCallAfterConvo (null);
									}
								},
								delegate() {
									Debug.LogError ("Could not get record " + this._chefId);
								}
							);
						}
					}
				).Catch (delegate (System.Exception exception) {
					// When the pose fails to load, the overlay is still hidden, but the fame
					// label, confetti and mailbox flow do not run.
					Debug.LogError ("" + exception);
					Game.instance.loadingOverlay.Hide ();
				});
		}

        protected override void OnDestroy()
        {
            base.OnDestroy();

			// Runs the callback when the scene object is destroyed, if one was given.
			if (this._toCallOnSequenceEnded != null) {
				this._toCallOnSequenceEnded ();
			}
        }


    }
}
