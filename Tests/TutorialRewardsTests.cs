/*
 * Tests the tutorial dialogue flow, a chef conversation, an interstitial ad, the mailbox postcard
 * sequence and a trinket unlock, each after a fresh TestWorld boot that leaves the first-run
 * notice underneath. OpenedTutorialScene waits until the tutorial scene has filled its dialogue
 * label, and Localized reads the English text for a key from the strings file in StreamingAssets,
 * so the label checks compare with that file rather than with copied text.
 */
using ChefWars;
using NUnit.Framework;
using UnityEngine;
using Wellador;

namespace Tests
{
	public class TutorialRewardsTests
	{
		static TutorialScene OpenedTutorialScene()
		{
			TestWorld.RunUntil(() => TestWorld.Find<TutorialScene>() != null && TestWorld.Find<TutorialScene>().dialogueLabel.text != "");
			return TestWorld.Find<TutorialScene>();
		}

		static string Localized(string id)
		{
			// The enUS entry of the key is converted implicitly to string; a missing key makes the
			// comparison fail.
			var strings = SimpleJSON.JSON.Parse(System.IO.File.ReadAllText(System.IO.Path.Combine(Application.streamingAssetsPath, "pre_setup_bundle", "localized_strings.json")));
			return strings[id]["enUS"];
		}

		[Test]
		public void ATwoPageTutorialEndsRecordsItselfAndCallsBack()
		{
			TestWorld.Boot();
			int ended = 0;
			// Counting the calls shows the callback fires once, and only after the last page.
			Game.GetComponent<TutorialManager>().StartTutorial(TutorialId.START, () => ended++);
			TutorialScene scene = OpenedTutorialScene();
			Assert.That(Game.instance.loadingOverlay.gameObject.activeSelf, Is.False, "the overlay is hidden");
			Assert.That(scene.dialogueLabel.text, Is.EqualTo(Localized("TUTORIAL_START_1")));
			Assert.That(scene.chefImage.sprite.name, Is.EqualTo("sylvie_neutral"));
			Assert.That(scene.tutorialImage.gameObject.activeSelf, Is.False);
			Assert.That(scene.pointer.activeSelf, Is.False);

			scene.OnNextButtonClicked();
			Assert.That(scene.dialogueLabel.text, Is.EqualTo(Localized("TUTORIAL_START_2")));
			Assert.That(scene.tutorialImage.sprite.name, Is.EqualTo("tutorial_quiz_list"));
			Assert.That(scene.pointer.activeSelf, Is.True);
			Assert.That(ended, Is.EqualTo(0));

			scene.OnNextButtonClicked();
			// After 0.2 seconds the tutorial scene is gone, the boot's notice is on top again, and
			// the finished id is already in the save.
			StandIn.RunSeconds(0.2f);
			Assert.That(TestWorld.Find<TutorialScene>(), Is.Null);
			Assert.That(SceneManager.GetTopmostScene(true), Is.EqualTo("NotificationScene"));
			Assert.That(ended, Is.EqualTo(1));
			Assert.That(SaveManager.LoadFromFile<PlayerSave>("player").data.finishedTutorials, Does.Contain(TutorialId.START), "saved");
		}

		[Test]
		public void AFinishedTutorialIsSkipped()
		{
			Player player = TestWorld.Boot();
			// A tutorial already finished opens no scene and never calls back, so after a second
			// the boot's notice is still on top.
			player.finishedTutorials.Add(TutorialId.FAME2);
			bool ended = false;
			Game.GetComponent<TutorialManager>().StartTutorial(TutorialId.FAME2, () => ended = true);
			StandIn.RunSeconds(1f);
			Assert.That(SceneManager.GetTopmostScene(true), Is.EqualTo("NotificationScene"));
			Assert.That(ended, Is.False);
		}

		[Test]
		public void AConversationShowsTheChefsFlavourTalk()
		{
			Player player = TestWorld.Boot();
			string endedWith = null;
			// A conversation uses the tutorial scene with mei's talk; closing it calls back with
			// the conversation id and adds nothing to finishedTutorials.
			SceneSwitcher.SwitchToConversationScene("mei", "aspFlavorTalk2", id => endedWith = id);
			TutorialScene scene = OpenedTutorialScene();
			Assert.That(scene.dialogueLabel.text, Is.EqualTo(Localized("ALBUM_MEI_TALK2")));
			Assert.That(scene.chefImage.sprite.name, Is.EqualTo("chef_mei_neutral"));

			scene.OnNextButtonClicked();
			StandIn.RunSeconds(0.2f);
			Assert.That(TestWorld.Find<TutorialScene>(), Is.Null);
			Assert.That(endedWith, Is.EqualTo("aspFlavorTalk2"));
			Assert.That(player.finishedTutorials, Is.Empty, "a conversation is no tutorial");
		}

		[Test]
		public void AnInterstitialLoadedAtBootIsShownWhenAskedFor()
		{
			TestWorld.Boot();
			string result = null;
			Game.GetComponent<AdsManager>().RequestThenShowInterstitial(() => result = "shown", () => result = "failed");
			// Six seconds of frames give the ad time to show; result records which callback ran.
			StandIn.RunSeconds(6f);
			Assert.That(result, Is.EqualTo("shown"));
		}

		[Test]
		public void TwoArrivedPostcardsAreShownInTurnAndTheirFameIsAddedOnce()
		{
			// Both trips are zeroed before the base loads, so both postcards have arrived and the
			// mailbox shows its full sprite.
			BaseScene baseScene = TestWorld.ToBase(returning =>
			{
				TestWorld.Returning(returning);
				foreach(string chef in new[] { "antoine", "mei" })
				{
					var trip = new TravelingChef(chef, new Postcard { id = "france_paris", fame = 5 });
					trip.ZeroOutTimes();
					returning.travelingChefs.Add(trip);
				}
			});
			Player player = Game.GetComponent<Player>();
			Assert.That(baseScene.mailboxIcon.GetComponent<UnityEngine.UI.Image>().sprite, Is.SameAs(baseScene.mailboxIcon.fullSprite));
			uint fame = player.currentFameCount;

			// Opening mail adds the fame of both cards at once, 5 + 5 = 10, and marks them opened.
			baseScene.OpenMailScene();
			Assert.That(player.currentFameCount, Is.EqualTo(fame + 10));
			Assert.That(player.GetUnopenedPostcards(), Is.Empty);
			foreach(string chef in new[] { "antoine", "mei" })
			{
				// Each postcard scene is read once its chef image is set, then unloaded so the
				// next one shows; antoine's comes before mei's.
				TestWorld.RunUntil(() => TestWorld.Find<PostcardScene>() != null && TestWorld.Find<PostcardScene>().chefImage.sprite.name.StartsWith("chef_"));
				PostcardScene postcard = TestWorld.Find<PostcardScene>();
				Assert.That(postcard.chefImage.sprite.name, Does.StartWith("chef_" + chef + "_"));
				Assert.That(postcard.fameCountLabel.text, Does.StartWith("5 "));
				SceneManager.UnloadScene("PostcardScene");
				StandIn.RunSeconds(0.2f);
			}
			// After the last card a notice follows, fame stays at +10 and the mailbox no longer
			// shows full.
			TestWorld.RunUntil(() => SceneManager.GetTopmostScene() == "NotificationScene", 3f);
			Assert.That(TestWorld.Find<PostcardScene>(), Is.Null, "the sequence ends with the video offer");
			Assert.That(player.currentFameCount, Is.EqualTo(fame + 10));
			Assert.That(baseScene.mailboxIcon.GetComponent<UnityEngine.UI.Image>().sprite, Is.Not.SameAs(baseScene.mailboxIcon.fullSprite));
		}

		[Test]
		public void TheTrinketAnAspirationPostcardCompletesUnlocksOnce()
		{
			Player player = TestWorld.Boot();
			SceneManager.UnloadScene("NotificationScene");
			TestWorld.LoadRecords();
			var lyon = new PlayerPostcard(new Postcard { id = "france_lyon", fame = 10 }, "antoine", Game.GetCurrentDate());
			player.AddPostcard(lyon);

			// Shown twice: each time antoine's first aspiration talk plays and antoine_whisk is
			// listed once, but only the first showing raises the unlock notice.
			for(int shown = 1; shown <= 2; shown++)
			{
				SceneSwitcher.ShowPostcardScene(lyon, new Sprite(), new Sprite(), "antoine", 10, false, null, true);
				TutorialScene talk = OpenedTutorialScene();
				Assert.That(talk.dialogueLabel.text, Is.EqualTo(Localized("ALBUM_ANTOINE_TALK1")), "antoine's first aspiration talk");
				talk.OnNextButtonClicked();
				StandIn.RunSeconds(0.5f);
				Assert.That(player.unlockedTrinkets, Is.EqualTo(new[] { "antoine_whisk" }));
				Assert.That(SceneManager.GetTopmostScene(), Is.EqualTo(shown == 1 ? "NotificationScene" : "PostcardScene"), "the unlock notice comes once");
				if(shown == 1)
				{
					Assert.That(TestWorld.Find<NotificationScene>().titleLabel.text, Is.EqualTo(Localized("UI_TRINKET_UNLOCKED")));
					SceneManager.UnloadScene("NotificationScene");
				}
				SceneManager.UnloadScene("PostcardScene");
				StandIn.RunSeconds(0.2f);
			}
		}
	}
}
