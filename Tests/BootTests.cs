using System.IO;
using ChefWars;
using NUnit.Framework;
using UnityEngine;
using Wellador;

namespace Tests
{
	public class BootTests
	{
		[SetUp]
		public void SetUp()
		{
			TestWorld.Reset();
		}

		static T Live<T>() where T : Component
		{
			foreach(GameObject gameObject in StandIn.AllObjects())
			{
				T component = gameObject.GetComponents<T>().Length > 0 ? gameObject.GetComponents<T>()[0] : null;
				if(component != null)
				{
					return component;
				}
			}
			return null;
		}

		[Test]
		public void AFirstRunShowsTheCloudNoticeAndItsOkGoesOnToTheBase()
		{
			TestWorld.BootUntil(() => SceneManager.GetTopmostScene() == "NotificationScene");
			var notice = Live<NotificationScene>();
			Assert.That(notice.titleLabel.text, Is.EqualTo("Cloud Save"));
			Assert.That(notice.mainLabel.text, Does.Contain("Google Play Games"));

			notice.button1.onClick.Invoke();
			TestWorld.RunUntil(() => SceneManager.GetTopmostScene() == "BaseScene", 5f);
			Assert.That(SceneManager.GetCurrentSceneName(), Is.EqualTo("BaseScene"));
		}

		[Test]
		public void AReturningPlayerGetsTheSavedFieldsBackAndGoesStraightToTheBase()
		{
			TestWorld.BootUntil(() => SceneManager.GetTopmostScene() == "NotificationScene");
			Player player = Game.GetComponent<Player>();
			player.currentGemCount = 42;
			player.finishedTutorials.Add(TutorialId.START);
			Player.Save(player, true);
			Assert.That(File.Exists(Path.Combine(TestWorld.saveFolder, "player.mck")), Is.True);
			Assert.That(File.Exists(Path.Combine(TestWorld.saveFolder, "cloud", "player")), Is.True, "the cloud copy");

			TestWorld.Reset(true);
			TestWorld.BootUntil(() => SceneManager.GetTopmostScene() == "BaseScene");
			player = Game.GetComponent<Player>();
			Assert.That(player.currentGemCount, Is.EqualTo(42));
			Assert.That(player.finishedTutorials, Does.Contain(TutorialId.START));
		}

		[Test]
		public void TheNewerCloudCopyWinsOverAnOlderFile()
		{
			TestWorld.BootUntil(() => SceneManager.GetTopmostScene() == "NotificationScene");
			Player player = Game.GetComponent<Player>();
			player.currentGemCount = 5;
			Player.Save(player, true);
			var file = SaveManager.LoadFromFile<PlayerSave>("player");
			file.dateSaved = System.DateTime.Now.AddDays(-1).ToString();
			file.data.currentGemCount = 1;
			SaveManager.SaveToFile("player", file);

			TestWorld.Reset(true);
			TestWorld.BootUntil(() => SceneManager.GetTopmostScene() == "BaseScene");
			Assert.That(Game.GetComponent<Player>().currentGemCount, Is.EqualTo(5));
		}

		[Test]
		public void FameReachingALevelsMinimumLevelsUp()
		{
			TestWorld.BootUntil(() => SceneManager.GetTopmostScene() == "NotificationScene");
			Player player = Game.GetComponent<Player>();
			uint leveledTo = 0;
			player.onLeveledUp += level => leveledTo = level;
			FameLevel second = FameLevel.GetFameLevel(Game.instance.fameLevelRecords, 2);

			player.currentFameCount = (uint)second.famePointsMin - 1;
			Assert.That(leveledTo, Is.EqualTo(0));
			player.currentFameCount = (uint)second.famePointsMin;
			Assert.That(leveledTo, Is.EqualTo(2));
			Assert.That(player.currentFameLevel, Is.EqualTo(2));
		}

		[Test]
		public void ThreeQuickPressesOpenTheDebugOverlay()
		{
			TestWorld.BootUntil(() => SceneManager.GetTopmostScene() == "NotificationScene");
			var overlay = Live<DebugOverlay>();
			overlay.openButton.onClick.Invoke();
			overlay.openButton.onClick.Invoke();
			Assert.That(overlay.debugContainer.activeSelf, Is.False);
			overlay.openButton.onClick.Invoke();
			Assert.That(overlay.debugContainer.activeSelf, Is.True);

			DebugOverlay.Log("pepper");
			Assert.That(overlay.debugLabel.text, Does.Contain("pepper"));
		}
	}
}
