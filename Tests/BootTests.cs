/*
 * NUnit tests of the start-up path through TestWorld.Boot: the first-run cloud notice, saving and
 * reloading the player across TestWorld.Reset(true), choosing the newer of the local and cloud
 * copies, and opening the debug overlay.
 */
using System.IO;
using ChefWars;
using NUnit.Framework;
using Wellador;

namespace Tests
{
	public class BootTests
	{
		[Test]
		public void AFirstRunShowsTheCloudNoticeAndItsOkGoesOnToTheBase()
		{
			TestWorld.Boot();
			NotificationScene notice = TestWorld.Notice();
			Assert.That(notice.titleLabel.text, Is.EqualTo("Cloud Save"));
			Assert.That(notice.mainLabel.text, Does.Contain("Google Play Games"));

			// Pressing button1 on the notice must bring the base to the top within five seconds.
			notice.button1.onClick.Invoke();
			TestWorld.RunUntil(() => SceneManager.GetTopmostScene() == "BaseScene", 5f);
			Assert.That(SceneManager.GetCurrentSceneName(), Is.EqualTo("BaseScene"));
		}

		[Test]
		public void AReturningPlayerGetsTheSavedFieldsBackAndGoesStraightToTheBase()
		{
			Player player = TestWorld.Boot();
			player.currentGemCount = 42;
			player.finishedTutorials.Add(TutorialId.START);
			// Save with true is expected to write both the local player.mck and a cloud copy.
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
			Player player = TestWorld.Boot();
			player.currentGemCount = 5;
			Player.Save(player, true);
			var file = SaveManager.LoadFromFile<PlayerSave>("player");
			// The local file is backdated a day and holds 1 gem, so the cloud copy's 5 gems are
			// expected after the next boot.
			file.dateSaved = System.DateTime.Now.AddDays(-1).ToString();
			file.data.currentGemCount = 1;
			SaveManager.SaveToFile("player", file);

			TestWorld.Reset(true);
			TestWorld.BootUntil(() => SceneManager.GetTopmostScene() == "BaseScene");
			Assert.That(Game.GetComponent<Player>().currentGemCount, Is.EqualTo(5));
		}

		[Test]
		public void ThreeQuickPressesOpenTheDebugOverlay()
		{
			TestWorld.Boot();
			var overlay = TestWorld.Find<DebugOverlay>();
			overlay.openButton.onClick.Invoke();
			overlay.openButton.onClick.Invoke();
			// Two presses leave the container hidden; the third opens it.
			Assert.That(overlay.debugContainer.activeSelf, Is.False);
			overlay.openButton.onClick.Invoke();
			Assert.That(overlay.debugContainer.activeSelf, Is.True);

			DebugOverlay.Log("pepper");
			Assert.That(overlay.debugLabel.text, Does.Contain("pepper"));
		}
	}
}
