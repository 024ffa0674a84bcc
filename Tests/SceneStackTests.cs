using System.Collections.Generic;
using NUnit.Framework;
using UnityEngine;
using Wellador;

namespace Tests
{
	/// <summary>A scene component that records what happens to it, in order.</summary>
	public abstract class RecordingScene : SceneComponent
	{
		public static List<string> events = new List<string>();
		public static AssetBundleManager assetManager;

		public override void ReceiveSceneParameters(SceneParameters sceneParameters)
		{
			events.Add(GetType().Name + " parameters " + GetSceneParameter<string>("dish", sceneParameters, true));
		}

		void Start()
		{
			events.Add(GetType().Name + " start" + (assetManager != null && assetManager.HasLoadedAssetBundle("test_records_bundle") ? " with bundle" : ""));
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
			events.Add(GetType().Name + " destroyed");
		}
	}

	public class Kitchen : RecordingScene { }
	public class Larder : RecordingScene { }
	public class Cellar : RecordingScene { }

	public class SceneStackTests
	{
		[SetUp]
		public void SetUp()
		{
			TestWorld.Reset();
			RecordingScene.events.Clear();
		}

		static void Settle()
		{
			StandIn.RunSeconds(0.3f);
		}

		[Test]
		public void PushStacksAndLoadReplacesTheWholeStack()
		{
			SceneManager.LoadScene("Kitchen", null);
			Settle();
			SceneManager.LoadScene("Larder", null, null, LoadSceneType.PUSH);
			Settle();
			Assert.That(SceneManager.GetTopmostScene(), Is.EqualTo("Larder"));
			Assert.That(SceneManager.GetCurrentSceneName(), Is.EqualTo("Kitchen"));
			Assert.That(RecordingScene.events, Does.Not.Contain("Kitchen destroyed"));

			SceneManager.LoadScene("Cellar", null);
			Settle();
			Assert.That(RecordingScene.events, Does.Contain("Kitchen destroyed").And.Contain("Larder destroyed"));
			Assert.That(SceneManager.GetTopmostScene(), Is.EqualTo("Cellar"));
			Assert.That(SceneManager.GetCurrentSceneName(), Is.EqualTo("Cellar"));
		}

		[Test]
		public void ParametersAndBundlesArriveBeforeTheSceneStartsAndFinishedLoadingFiresLater()
		{
			var assetManager = StandIn.CreateSceneObject("Game", typeof(AssetBundleManager)).GetComponent<AssetBundleManager>();
			RecordingScene.assetManager = assetManager;
			int finished = 0;
			SceneManager.onFinishedLoadingScene += () => finished++;
			SceneManager.LoadScene("Kitchen", new SceneParameters(new { dish = "paella" }),
				new BundleLoadingParameters(new[] { "test_records_bundle" }, assetManager), LoadSceneType.PUSH);
			Assert.That(finished, Is.EqualTo(0), "never inside the LoadScene call");
			Settle();

			Assert.That(RecordingScene.events, Is.EqualTo(new[] { "Kitchen parameters paella", "Kitchen start with bundle" }));
			Assert.That(finished, Is.EqualTo(1));
		}

		[Test]
		public void AQueuedSceneWaitsForTheOneBeforeItToClose()
		{
			SceneManager.LoadScene("Kitchen", null);
			Settle();
			SceneManager.QueueScene("Larder", null);
			SceneManager.QueueScene("Cellar", null);
			Settle();
			Assert.That(SceneManager.GetTopmostScene(), Is.EqualTo("Larder"));

			SceneManager.UnloadScene("Larder");
			Settle();
			Assert.That(RecordingScene.events, Does.Contain("Larder destroyed"));
			Assert.That(SceneManager.GetTopmostScene(), Is.EqualTo("Cellar"));
		}
	}
}
