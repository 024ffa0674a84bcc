/*
 * Drives the item store and the options screen through their scene objects after a fresh boot, and
 * checks gems, ownership, ads, language, sound and save-clearing against both the live Player and
 * the player save read back from disk. SetUp gives every test a first-run world, marks the
 * tutorials as done, drops the first notice and waits for a loaded video ad and the small gem
 * product. OpenStore, PressItem and OpenOptions are the shared steps: each switches scene or
 * clicks, then runs frames so the game reacts before the test asserts. Saved reads the file the
 * game wrote, so an assertion on it checks that a change was persisted and not only held in
 * memory.
 */
using System.IO;
using System.Linq;
using ChefWars;
using NUnit.Framework;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Wellador;

namespace Tests
{
	public class StoreOptionsTests
	{
		/// <summary>
		/// The booted game's Player component; tests change it directly to set up a case and read
		/// it back for gem counts and ownership.
		/// </summary>
		Player _player;

		/// <summary>Boots as the start does, closes the first-run notice and waits for the ads and the store.</summary>
		[SetUp]
		public void SetUp()
		{
			// TestWorld.Boot resets statics and the save folder and stops at the first-run notice;
			// the tutorial ids below are gathered by reflection from TutorialId's static
			// properties, so an id added there is marked finished too.
			_player = TestWorld.Boot();
			// A returning player: every tutorial done but the store's.
			_player.finishedTutorials.AddRange(typeof(TutorialId).GetProperties().Select(p => (string)p.GetValue(null)).Where(id => id != TutorialId.STORE_FIRST_TIME));
			// The boot stops with the first-run notice open; removing it means
			// TestWorld.PressNotice in a test only meets notices that the test itself causes.
			SceneManager.UnloadScene("NotificationScene");
			// The gem-pack and ad tests need both a loaded video and the store product; RunUntil
			// fails the setup after its default 20 seconds if either never arrives.
			TestWorld.RunUntil(() => Game.GetComponent<AdsManager>().HasLoadedVideo()
				&& Game.GetComponent<IAPManager>().GetProduct(VirtualGood.GEMS_SMALL) != null);
		}

		/// <summary>
		/// Switches to the store, then waits for a StoreItemButton with its item bound, because the
		/// buttons are filled only after the scene loads.
		/// </summary>
		static void OpenStore(string tab)
		{
			SceneSwitcher.SwitchToItemStoreScene();
			TestWorld.RunUntil(() => TestWorld.Find<StoreItemButton>() != null && TestWorld.Find<StoreItemButton>().storeItem != null);
			StandIn.Frame();
			// Any tutorial on top is clicked through page by page first, so the category click
			// below reaches the store and not the tutorial.
			while(SceneManager.GetTopmostScene() == "TutorialScene")
			{
				TestWorld.Find<TutorialScene>().OnNextButtonClicked();
				StandIn.Frame();
			}
			TestWorld.Find<ItemStoreScene>().OnCategoryButtonClicked(tab);
			StandIn.Frame();
		}

		static void PressItem(string id)
		{
			// Picks the first active button bound to that id; First throws when the open tab does
			// not show it, which fails the test. One frame lets the resulting notice or scene
			// begin.
			TestWorld.Live<StoreItemButton>().First(b => b.storeItem != null && b.storeItem.id == id).buyButton.onClick.Invoke();
			StandIn.Frame();
		}

		static PlayerSave Saved()
		{
			// Reads the player save back from the folder set by TestWorld.Reset, so each call sees
			// the file as last written, not the in-memory Player.
			return SaveManager.LoadFromFile<PlayerSave>("player").data;
		}

		[Test]
		public void TheFirstVisitGrantsTheTutorialGemsAndBuyingFurnitureTakesThemOnceAndSaves()
		{
			OpenStore("furniture");
			// The first visit leaves exactly globalConfig.tutorialGems, and the lamp below uses
			// all of them: after the confirmation the count is 0.
			Assert.That(_player.currentGemCount, Is.EqualTo(Game.instance.globalConfig.tutorialGems));

			PressItem("collectible_default_lamp");
			// Pressing the notice's first button confirms the purchase; its title is returned and
			// checked.
			Assert.That(TestWorld.PressNotice(), Is.EqualTo("Are You Sure?"));
			Assert.That(_player.currentGemCount, Is.EqualTo(0));
			Assert.That(Saved().purchasedFurnitures.Select(f => f.id), Does.Contain("collectible_default_lamp"));

			// With 100 gems on hand, a second press on the now owned lamp must open no notice,
			// charge nothing and leave one furniture entry for it.
			_player.currentGemCount = 100;
			PressItem("collectible_default_lamp");
			StandIn.RunSeconds(1f);
			Assert.That(SceneManager.GetTopmostScene(), Is.EqualTo("ItemStoreScene"), "owned furniture asks nothing");
			Assert.That(_player.currentGemCount, Is.EqualTo(100));
			Assert.That(_player.purchasedFurnitures.Count(f => f.id == "collectible_default_lamp"), Is.EqualTo(1));
		}

		[Test]
		public void AGemPackIsRefusedUnpaidAndGrantsNothing()
		{
			OpenStore("gems");
			uint gems = _player.currentGemCount;
			PressItem("gems_small");
			// The first notice is the purchase confirmation; the second reports the refused
			// payment, as the store controller's next-purchase flag is not set in this test.
			TestWorld.PressNotice();
			Assert.That(TestWorld.PressNotice(), Is.EqualTo("ERROR!"));
			Assert.That(_player.currentGemCount, Is.EqualTo(gems));
			Assert.That(_player.gameOptions.areAdsDisabled, Is.False);
		}

		[Test]
		public void APaidGemPackGrantsItsGemsAndTurnsAdsOff()
		{
			OpenStore("gems");
			uint gems = _player.currentGemCount;
			// Set before the press so that the store controller completes this purchase.
			StandInStoreController.StandInNextPurchaseSucceeds = true;
			PressItem("gems_small");
			TestWorld.PressNotice();
			// The payment completes over frames, so RunUntil waits up to 2 seconds for the small
			// pack's 100 gems.
			TestWorld.RunUntil(() => _player.currentGemCount == gems + 100, 2f);
			Assert.That(Saved().gameOptions.areAdsDisabled, Is.True);

			AdsManager adsManager = Game.GetComponent<AdsManager>();
			// With ads disabled by the purchase, both checks report false even when passed true.
			Assert.That(adsManager.CanShowVideoAd(true), Is.False);
			Assert.That(adsManager.CanShowInterstitial(true), Is.False);
		}

		[Test]
		public void AnAdWatchedInTheStoreGrantsTheAdRewardGems()
		{
			OpenStore("gems");
			uint gems = _player.currentGemCount;
			PressItem("watch_ad");
			Assert.That(TestWorld.PressNotice(), Is.EqualTo("Thank You!"));
			// The watch_ad item pays globalConfig.adRewardGems, cast to uint to match
			// currentGemCount, and the new count is saved at once.
			Assert.That(_player.currentGemCount, Is.EqualTo(gems + (uint)Game.instance.globalConfig.adRewardGems));
			Assert.That(Saved().currentGemCount, Is.EqualTo(_player.currentGemCount));
		}

		[Test]
		public void AVideoAdPromptPaysAndTheNextWaitsTheAdGap()
		{
			AdsManager adsManager = Game.GetComponent<AdsManager>();
			// Prompted from the base without opening the store, so no tutorial gems were granted
			// and the count after the ad equals the reward alone.
			adsManager.PromptVideoAd(false);
			Assert.That(TestWorld.PressNotice(), Is.EqualTo("Free Gems"));
			Assert.That(TestWorld.PressNotice(), Is.EqualTo("Thank You!"));
			Assert.That(_player.currentGemCount, Is.EqualTo((uint)Game.instance.globalConfig.adRewardGems));

			// The next prompt comes right after the video reloads and shows nothing: MainScene
			// stays on top, and CanShowVideoAd turns true only once adGapMinutes have passed,
			// first 10 seconds short, then 11 more.
			TestWorld.RunUntil(() => adsManager.HasLoadedVideo(), 10f);
			adsManager.PromptVideoAd(false);
			StandIn.Frame();
			Assert.That(SceneManager.GetTopmostScene(), Is.EqualTo("MainScene"));
			StandIn.RunSeconds(Game.instance.globalConfig.adGapMinutes * 60 - 10);
			Assert.That(adsManager.CanShowVideoAd(), Is.False);
			StandIn.RunSeconds(11);
			Assert.That(adsManager.CanShowVideoAd(), Is.True);
		}

		[Test]
		public void TooFewGemsAreRefusedAndLeadToTheGemsTab()
		{
			// The room costs more than the tutorial gems: the refusal notice appears, nothing is
			// charged or owned, and the store's note label mentions ads as a way to earn gems.
			OpenStore("rooms");
			PressItem("collectible_kindergarten_bg");
			Assert.That(TestWorld.PressNotice(), Is.EqualTo("Not Enough Gems"));
			Assert.That(_player.currentGemCount, Is.EqualTo(Game.instance.globalConfig.tutorialGems));
			Assert.That(_player.HasPurchasedTheme("collectible_kindergarten_bg"), Is.False);
			Assert.That(TestWorld.Find<ItemStoreScene>().noteLabel.text, Does.Contain("ads"));
		}

		[Test]
		public void EquippingAnOwnedThemeOrSkinCostsNothingAndRebuildsTheBase()
		{
			// Ownership is set up before the store opens, the theme added to the purchased list
			// and the skin bought through SkinManager, so each press below equips without
			// charging.
			_player.purchasedThemes.Add(new BaseTheme("collectible_forest_bg"));
			SkinManager.PurchaseSkin("antoine", "summer");
			OpenStore("rooms");
			PressItem("collectible_forest_bg");
			TestWorld.Find<ItemStoreScene>().OnCategoryButtonClicked("skins");
			PressItem("antoine_summer");
			Assert.That(_player.currentActiveTheme, Is.EqualTo("forest"));
			Assert.That(SkinManager.GetEquippedSkinForChef("antoine"), Is.EqualTo("summer"));
			Assert.That(_player.currentGemCount, Is.EqualTo(Game.instance.globalConfig.tutorialGems));

			TestWorld.Find<ItemStoreScene>().OnCloseButtonClicked();
			// The saved theme is checked only once the store is gone and BaseScene is current.
			TestWorld.RunUntil(() => TestWorld.Find<ItemStoreScene>() == null && SceneManager.GetCurrentSceneName() == "BaseScene");
			Assert.That(Saved().currentActiveTheme, Is.EqualTo("forest"));
		}

		[Test]
		public void PickingTheSecondChefShowsThatChefsSkins()
		{
			_player.unlockedChefs.Add("mei");
			OpenStore("skins");
			// Index 1 is the second unlocked chef, mei after antoine; the store then lists only
			// mei's two skins, in that order.
			TestWorld.Find<ItemStoreScene>().dropdown.value = 1;
			StandIn.Frame();
			Assert.That(TestWorld.Live<StoreItemButton>().Select(b => b.storeItem.id), Is.EqualTo(new[] { "mei_default", "mei_winter" }));
		}

		/// <summary>
		/// Waits until the options scene is topmost and gives it a frame to set up before returning
		/// its component.
		/// </summary>
		static OptionsScene OpenOptions()
		{
			SceneSwitcher.SwitchToOptionsScene();
			TestWorld.RunUntil(() => SceneManager.GetTopmostScene() == "OptionsScene");
			StandIn.Frame();
			return TestWorld.Find<OptionsScene>();
		}

		[Test]
		public void ChoosingTheSecondLanguageChangesTheLabelIsSavedAndRetranslatesTheRecords()
		{
			OptionsScene options = OpenOptions();
			Assert.That(options.languageDropdown.mainLabel.text, Is.EqualTo("English"));
			// The second language item's button is clicked as a user would; the label, the save
			// and the store records all follow.
			options.languageDropdown.items[1].GetComponent<Button>().onClick.Invoke();
			Assert.That(options.languageDropdown.mainLabel.text, Is.EqualTo("简体中文"));
			Assert.That(Saved().gameOptions.selectedLanguage, Is.EqualTo("zhCN"));

			options.OnCloseButtonClicked();
			TestWorld.RunUntil(() => SceneManager.GetCurrentSceneName() == "BaseScene");
			string name = null;
			// GetRecordById returns an optional; MatchSome sets name only when the record exists,
			// so a missing record leaves null and fails the check.
			Game.instance.storeRecords.GetRecordById("watch_ad").MatchSome(r => name = r.name);
			Assert.That(name, Is.EqualTo("免费宝石"));
		}

		[Test]
		public void TheSoundButtonTurnsSoundOffAndOn()
		{
			OptionsScene options = OpenOptions();
			// Each click toggles: the first sets volume 0 and saves isSoundOn false, the second
			// brings the volume back to 1.
			options.OnSoundButtonClicked();
			Assert.That(Game.GetComponent<AudioSource>().volume, Is.EqualTo(0f));
			Assert.That(Saved().gameOptions.isSoundOn, Is.False);
			options.OnSoundButtonClicked();
			Assert.That(Game.GetComponent<AudioSource>().volume, Is.EqualTo(1f));
		}

		[Test]
		public void ASoundAskedForBeforeTheSoundManagerHasStartedIsFound()
		{
			AudioClip cheer = Resources.Load<AudioClip>(SfxList.CHEER);
			// The manager is created and given its clips with no frame run in between, so the
			// lookup must work from the preloaded array alone.
			var sfxManager = new GameObject("Sounds").AddComponent<SfxManager>();
			sfxManager.preloadedSfx = new[] { cheer };
			Assert.That(sfxManager.GetPreloadedSfx(SfxList.CHEER), Is.SameAs(cheer));
		}

		[Test]
		public void ClearingSavesStartsOverAsANewPlayerThatTheNextSaveKeeps()
		{
			// Gems and a recipe are added so that the cleared state can be told apart from the
			// booted one.
			_player.IncreaseGems(7);
			_player.unlockedRecipes.Add("bruschetta");
			OptionsScene options = OpenOptions();
			options.OnClearSavesButtonClicked();
			Assert.That(TestWorld.PressNotice(), Is.EqualTo("Clear Saves"));
			TestWorld.RunUntil(() => SceneManager.GetTopmostScene() == "TutorialScene");
			// Saved explicitly after the restart into the tutorial, so the checks read what the
			// new Player writes: zero gems, no recipes or tutorials, and only antoine.
			Player.Save(Game.GetComponent<Player>());
			Assert.That(Saved().currentGemCount, Is.EqualTo(0));
			Assert.That(Saved().unlockedRecipes, Is.Empty);
			Assert.That(Saved().finishedTutorials, Is.Empty);
			Assert.That(Saved().unlockedChefs, Is.EqualTo(new[] { "antoine" }));
		}
	}
}
