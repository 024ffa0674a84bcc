using System.Collections.Generic;
using System.Linq;
using ChefWars;
using NUnit.Framework;
using UnityEngine;
using Wellador;

namespace Tests
{
	public class TutorialRewardsTests
	{
		static List<T> Live<T>() where T : Component
		{
			return StandIn.AllObjects().Where(o => o.activeInHierarchy).SelectMany(o => o.GetComponents<Component>().OfType<T>()).ToList();
		}

		/// <summary>A first run up to the cloud notice: the records, tutorials and player are set up.</summary>
		static Player Boot()
		{
			TestWorld.Reset();
			TestWorld.BootUntil(() => SceneManager.GetTopmostScene() == "NotificationScene");
			return Game.GetComponent<Player>();
		}

		static TutorialScene OpenedTutorialScene()
		{
			TestWorld.RunUntil(() => Live<TutorialScene>().Count > 0 && Live<TutorialScene>()[0].dialogueLabel.text != "");
			return Live<TutorialScene>()[0];
		}

		static string Localized(string id)
		{
			var strings = SimpleJSON.JSON.Parse(System.IO.File.ReadAllText(System.IO.Path.Combine(Application.streamingAssetsPath, "pre_setup_bundle", "localized_strings.json")));
			return strings[id]["enUS"];
		}

		[Test]
		public void ATwoPageTutorialEndsRecordsItselfAndCallsBack()
		{
			Player player = Boot();
			int ended = 0;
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
			StandIn.RunSeconds(0.2f);
			Assert.That(Live<TutorialScene>(), Is.Empty);
			Assert.That(SceneManager.GetTopmostScene(true), Is.EqualTo("NotificationScene"));
			Assert.That(ended, Is.EqualTo(1));
			Assert.That(SaveManager.LoadFromFile<PlayerSave>("player").data.finishedTutorials, Does.Contain(TutorialId.START), "saved");
		}

		[Test]
		public void AFinishedTutorialIsSkipped()
		{
			Player player = Boot();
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
			Player player = Boot();
			string endedWith = null;
			SceneSwitcher.SwitchToConversationScene("mei", "aspFlavorTalk2", id => endedWith = id);
			TutorialScene scene = OpenedTutorialScene();
			Assert.That(scene.dialogueLabel.text, Is.EqualTo(Localized("ALBUM_MEI_TALK2")));
			Assert.That(scene.chefImage.sprite.name, Is.EqualTo("chef_mei_neutral"));

			scene.OnNextButtonClicked();
			StandIn.RunSeconds(0.2f);
			Assert.That(Live<TutorialScene>(), Is.Empty);
			Assert.That(endedWith, Is.EqualTo("aspFlavorTalk2"));
			Assert.That(player.finishedTutorials, Is.Empty, "a conversation is no tutorial");
		}

		[Test]
		public void ALevelUpAddsTheLevelsIngredientsAndChef()
		{
			Player player = Boot();
			SceneManager.UnloadScene("NotificationScene");
			// the bundles the base or the quiz list holds when a level-up comes
			var assetManager = Game.GetComponent<AssetBundleManager>();
			assetManager.LoadAssetBundle(BundleType.INGREDIENTS_BUNDLE);
			assetManager.LoadAssetBundle(BundleType.CHEF_ICONS_BUNDLE);
			bool closed = false;
			player.onLeveledUp += level => RewardsScene.CreateAndShow(() => closed = true);
			player.IncreaseFame(100);
			Assert.That(player.currentFameLevel, Is.EqualTo(2));
			Assert.That(player.unlockedIngredients, Is.SupersetOf(new[] { "rice", "egg", "soy_sauce" }));
			Assert.That(player.unlockedChefs, Does.Contain("mei"));

			TestWorld.RunUntil(() => Live<RewardsScene>().Count > 0 && Live<RewardsScene>()[0].chefIcon.sprite.name == "chef_mei_portrait");
			RewardsScene scene = Live<RewardsScene>()[0];
			Assert.That(scene.fameLevelLabel.text, Is.EqualTo("2"));
			Assert.That(new[] { scene.ingrIcon1, scene.ingrIcon2, scene.ingrIcon3 }.Select(icon => icon.sprite.name), Is.EqualTo(new[] { "rice", "egg", "soy_sauce" }));
			Assert.That(scene.ingrIcon4.gameObject.activeSelf, Is.False);

			scene.OnCloseButtonClicked();
			StandIn.RunSeconds(0.2f);
			Assert.That(Live<RewardsScene>(), Is.Empty);
			Assert.That(closed, Is.True);
		}

		[Test]
		public void TwoArrivedPostcardsAreShownInTurnAndTheirFameIsAddedOnce()
		{
			Player player = Boot();
			player.finishedTutorials.Add(TutorialId.START);
			player.AddLoginDate(Game.GetCurrentDate());
			foreach(string chef in new[] { "antoine", "mei" })
			{
				var trip = new TravelingChef(chef, new Postcard { id = "france_paris", fame = 5 });
				trip.ZeroOutTimes();
				player.travelingChefs.Add(trip);
			}
			Live<NotificationScene>()[0].button1.onClick.Invoke();
			TestWorld.RunUntil(() => Live<BaseScene>().Count > 0 && Live<BaseScene>()[0].characterPositions != null);
			BaseScene baseScene = Live<BaseScene>()[0];
			Assert.That(baseScene.mailboxIcon.GetComponent<UnityEngine.UI.Image>().sprite, Is.SameAs(baseScene.mailboxIcon.fullSprite));
			uint fame = player.currentFameCount;

			baseScene.OpenMailScene();
			Assert.That(player.currentFameCount, Is.EqualTo(fame + 10));
			Assert.That(player.GetUnopenedPostcards(), Is.Empty);
			foreach(string chef in new[] { "antoine", "mei" })
			{
				TestWorld.RunUntil(() => Live<PostcardScene>().Count > 0 && Live<PostcardScene>()[0].chefImage.sprite.name.StartsWith("chef_"));
				PostcardScene postcard = Live<PostcardScene>()[0];
				Assert.That(postcard.chefImage.sprite.name, Does.StartWith("chef_" + chef + "_"));
				Assert.That(postcard.fameCountLabel.text, Does.StartWith("5 "));
				SceneManager.UnloadScene("PostcardScene");
				StandIn.RunSeconds(0.2f);
			}
			TestWorld.RunUntil(() => SceneManager.GetTopmostScene() == "NotificationScene", 3f);
			Assert.That(Live<PostcardScene>(), Is.Empty, "the sequence ends with the video offer");
			Assert.That(player.currentFameCount, Is.EqualTo(fame + 10));
			Assert.That(baseScene.mailboxIcon.GetComponent<UnityEngine.UI.Image>().sprite, Is.Not.SameAs(baseScene.mailboxIcon.fullSprite));
		}

		[Test]
		public void TheTrinketAnAspirationPostcardCompletesUnlocksOnce()
		{
			Player player = Boot();
			SceneManager.UnloadScene("NotificationScene");
			bool loaded = false;
			Game.instance.LoadPostcardRecord().Then(() => loaded = true);
			TestWorld.RunUntil(() => loaded);
			var lyon = new PlayerPostcard(new Postcard { id = "france_lyon", fame = 10 }, "antoine", Game.GetCurrentDate());
			player.AddPostcard(lyon);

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
					Assert.That(Live<NotificationScene>()[0].titleLabel.text, Is.EqualTo(Localized("UI_TRINKET_UNLOCKED")));
					SceneManager.UnloadScene("NotificationScene");
				}
				SceneManager.UnloadScene("PostcardScene");
				StandIn.RunSeconds(0.2f);
			}
		}
	}
}
