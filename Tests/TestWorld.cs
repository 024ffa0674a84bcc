using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Reflection;
using ChefWars;
using NUnit.Framework;
using UnityEngine;
using Wellador;

[assembly: NonParallelizable]

namespace Tests
{
	/// <summary>
	/// A fresh world for each test: the engine stand-in reset, the game's static state back to its
	/// values at the first reset (as in a new process), and an empty save folder. Then the boot as the
	/// start does it, and what the tests look up and press on the screen.
	/// </summary>
	public static class TestWorld
	{
		public static string saveFolder;

		static List<KeyValuePair<FieldInfo, object>> _initialStatics;

		public static void Reset(bool keepSaves = false, int seed = 1)
		{
			if(_initialStatics == null)
			{
				_initialStatics = new List<KeyValuePair<FieldInfo, object>>();
				foreach(Type type in typeof(Game).Assembly.GetTypes().Concat(typeof(GameObject).Assembly.GetTypes()).Where(t => !t.IsGenericTypeDefinition))
				{
					RuntimeHelpers.RunClassConstructor(type.TypeHandle);
					foreach(FieldInfo field in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
						.Where(f => !f.IsLiteral && !f.IsInitOnly))
					{
						_initialStatics.Add(new KeyValuePair<FieldInfo, object>(field, field.GetValue(null)));
					}
				}
			}
			// Each static back to its first value; a collection is made anew, empty as it started.
			foreach(var initial in _initialStatics)
			{
				object value = initial.Value;
				if(value is System.Collections.ICollection && !(value is Array))
				{
					value = Activator.CreateInstance(value.GetType());
				}
				initial.Key.SetValue(null, value);
			}
			StandIn.Reset(seed);
			if(keepSaves)
			{
				return;
			}
			saveFolder = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(saveFolder);
			Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", saveFolder);
		}

		/// <summary>Boots as the start does and runs frames until the condition holds (at most the given seconds).</summary>
		public static void BootUntil(Func<bool> condition, float maxSeconds = 20f)
		{
			Program.Boot();
			RunUntil(condition, maxSeconds);
		}

		/// <summary>A first run in a fresh world up to the cloud notice: the records, tutorials and player are set up.</summary>
		public static Player Boot(int seed = 1)
		{
			Reset(false, seed);
			BootUntil(() => SceneManager.GetTopmostScene() == "NotificationScene");
			return Game.GetComponent<Player>();
		}

		/// <summary>
		/// A first run on to the base: setUp changes the player before the notice's OK asks for the base,
		/// inRoom runs once the base scene is there and before it sets up its room.
		/// </summary>
		public static BaseScene ToBase(Action<Player> setUp = null, Action inRoom = null)
		{
			Player player = Boot();
			if(setUp != null) setUp(player);
			Find<NotificationScene>().button1.onClick.Invoke();
			RunUntil(() => Find<BaseScene>() != null);
			if(inRoom != null) inRoom();
			RunUntil(() => Find<BaseScene>().characterPositions != null);
			return Find<BaseScene>();
		}

		/// <summary>A returning player: the start tutorial done and logged in today.</summary>
		public static void Returning(Player player)
		{
			player.finishedTutorials.Add(TutorialId.START);
			player.AddLoginDate(Game.GetCurrentDate());
		}

		/// <summary>Loads what the base scene would: the ingredient and recipe bundles, and the ingredient, recipe and postcard records.</summary>
		public static void LoadRecords()
		{
			var assetManager = Game.GetComponent<AssetBundleManager>();
			bool ready = false;
			assetManager.LoadAssetBundle("ingredients_bundle")
				.Then(bundle => assetManager.LoadAssetBundle("recipes_bundle"))
				.Then(bundle => Game.instance.LoadIngredientRecord())
				.Then(() => Game.instance.LoadRecipeRecord())
				.Then(() => Game.instance.LoadPostcardRecord())
				.Then(() => ready = true);
			RunUntil(() => ready);
		}

		public static void RunUntil(Func<bool> condition, float maxSeconds = 20f)
		{
			for(float t = 0; t < maxSeconds && !condition(); t += 1f / 30f)
			{
				StandIn.Frame();
			}
			Assert.That(condition(), Is.True, "condition not reached in " + maxSeconds + " s");
		}

		/// <summary>The live components of that class on active objects, in load order.</summary>
		public static List<T> Live<T>() where T : Component
		{
			return StandIn.AllObjects().Where(o => o.activeInHierarchy).SelectMany(o => o.GetComponents<T>()).ToList();
		}

		/// <summary>The live components of that class, active or not (GetComponent would add one where missing).</summary>
		public static List<T> All<T>() where T : Component
		{
			return StandIn.AllObjects().SelectMany(o => o.GetComponents<T>()).ToList();
		}

		/// <summary>The one loaded last, active or not (a notice's layout may hide its root), or null.</summary>
		public static T Find<T>() where T : Component
		{
			return All<T>().LastOrDefault();
		}

		/// <summary>The notice on top, once it has loaded.</summary>
		public static NotificationScene Notice()
		{
			RunUntil(() => SceneManager.GetTopmostScene() == "NotificationScene" && Find<NotificationScene>().titleLabel.text != "");
			return Find<NotificationScene>();
		}

		/// <summary>Presses button 1 (OK / Yes) of the notice on top; its title.</summary>
		public static string PressNotice()
		{
			NotificationScene notice = Notice();
			string title = notice.titleLabel.text;
			notice.button1.onClick.Invoke();
			StandIn.Frame();
			return title;
		}

		/// <summary>Presses the shown inventory icon of that name (an ingredient, recipe or chef).</summary>
		public static void PressIcon(string iconName)
		{
			Live<InventoryIcon>().First(icon => icon.name == iconName).OnClicked();
			StandIn.Frame();
		}

		/// <summary>The names of the shown inventory icons (those that pass the filter).</summary>
		public static string[] ShownIcons(Func<InventoryIcon, bool> which = null)
		{
			return Live<InventoryIcon>().Where(icon => which == null || which(icon)).Select(icon => icon.name).ToArray();
		}

		/// <summary>Moves a bundle folder or a JSON asset under StreamingAssets aside until disposed, so loading it fails.</summary>
		public static IDisposable Without(string path)
		{
			string from = Path.Combine(Application.streamingAssetsPath, path), aside = from + ".aside";
			if(Directory.Exists(from)) Directory.Move(from, aside); else File.Move(from, aside);
			return new PutBack(() => { if(Directory.Exists(aside)) Directory.Move(aside, from); else File.Move(aside, from); });
		}

		sealed class PutBack : IDisposable
		{
			readonly Action _undo;
			public PutBack(Action undo) { _undo = undo; }
			public void Dispose() { _undo(); }
		}

		/// <summary>Whether a save file holds that text.</summary>
		public static bool Saved(string text)
		{
			return Directory.GetFiles(saveFolder, "*", SearchOption.AllDirectories).Any(f => File.ReadAllText(f).Contains(text));
		}
	}
}
