/*
 * Tests of SceneManager's scene stack through SceneSwitcher. Pushed scenes stack over the current
 * scene, and loading the base scene replaces the whole stack. Queued notices show one at a time. A
 * scene gets its bundles before Start, and onFinishedLoadingScene fires only after the load call
 * returns.
 */
using ChefWars;
using NUnit.Framework;
using UnityEngine;
using UnityEngine.UI;
using Wellador;

namespace Tests
{
	public class SceneStackTests
	{
		[Test]
		public void PushStacksOnTheCurrentSceneAndLoadReplacesTheWholeStack()
		{
			TestWorld.Boot();
			bool closed = false;
			SceneSwitcher.SwitchToQuestsScene(() => closed = true);
			// Options stacks over Quests, which stacks over the startup notice, while MainScene
			// stays the current scene.
			SceneSwitcher.SwitchToOptionsScene();
			TestWorld.RunUntil(() => SceneManager.GetTopmostScene() == "OptionsScene");
			Assert.That(SceneManager.GetCurrentSceneName(), Is.EqualTo("MainScene"));
			Assert.That(new object[] { TestWorld.Find<NotificationScene>(), TestWorld.Find<QuestsScene>() }, Has.None.Null);

			// Loading the base destroys every stacked scene, which runs the quests scene's close
			// callback.
			SceneSwitcher.SwitchToBaseScene();
			TestWorld.RunUntil(() => TestWorld.Find<BaseScene>() != null);
			Assert.That(SceneManager.GetCurrentSceneName(), Is.EqualTo("BaseScene"));
			Assert.That(new object[] { TestWorld.Find<NotificationScene>(), TestWorld.Find<QuestsScene>(), TestWorld.Find<OptionsScene>() }, Has.All.Null);
			Assert.That(closed, Is.True, "the quests scene's OnDestroy ran");
		}

		[Test]
		public void QueuedNoticesShowOneAtATimeInTheOrderAskedWithTheirParameters()
		{
			TestWorld.Boot();
			// The startup notice is removed so the queue starts empty.
			SceneManager.UnloadScene("NotificationScene");
			NotificationScene.CreateAndShow("First", "", "OK");
			NotificationScene.CreateAndShow("Second", "", "OK");
			Assert.That(TestWorld.Notice().titleLabel.text, Is.EqualTo("First"), "its parameters reached it before its Start");
			StandIn.RunSeconds(0.5f);
			Assert.That(TestWorld.All<NotificationScene>(), Has.Count.EqualTo(1), "the second waits");
			TestWorld.PressNotice();
			Assert.That(TestWorld.PressNotice(), Is.EqualTo("Second"));
		}

		[Test]
		public void ASceneGetsItsBundlesBeforeItStartsAndFinishedLoadingFiresLater()
		{
			TestWorld.Boot().unlockedTrinkets.AddRange(new[] { "antoine_whisk", "mei_wok" });
			int finished = 0;
			SceneManager.onFinishedLoadingScene += () => finished++;
			SceneSwitcher.SwitchToTrinketsScene();
			// The handler must not run during the switch call itself.
			Assert.That(finished, Is.EqualTo(0), "never inside the LoadScene call");

			// The trinket shelf fetches its art from trinkets_bundle in its Start.
			TestWorld.RunUntil(() => TestWorld.Find<TrinketsScene>() != null && TestWorld.Find<TrinketsScene>().trinketsContainer.childCount == 2);
			Image whisk = TestWorld.Find<TrinketsScene>().trinketsContainer.GetChild(0).GetComponent<Image>();
			Assert.That(whisk.sprite.name, Is.EqualTo("trinket_antoine_whisk"));
			Assert.That(whisk.GetComponentInChildren<TMPro.TMP_Text>().text, Is.Not.Empty.And.Not.EqualTo("TRINKET_ANTOINE_WHISK_DESC"));
			// After the shelf fills, the event has fired exactly once.
			Assert.That(finished, Is.EqualTo(1));
		}
	}
}
