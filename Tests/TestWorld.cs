using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Reflection;
using NUnit.Framework;
using UnityEngine;

[assembly: NonParallelizable]

namespace Tests
{
	/// <summary>
	/// A fresh world for each test: the engine stand-in reset, the game's static state back to its
	/// values at the first reset (as in a new process), and an empty save folder.
	/// </summary>
	public static class TestWorld
	{
		public static string saveFolder;

		static List<KeyValuePair<FieldInfo, object>> _initialStatics;

		public static void Reset(bool keepSaves = false)
		{
			if(_initialStatics == null)
			{
				_initialStatics = new List<KeyValuePair<FieldInfo, object>>();
				foreach(Type type in typeof(ChefWars.Game).Assembly.GetTypes().Concat(typeof(GameObject).Assembly.GetTypes()).Where(t => !t.IsGenericTypeDefinition))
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
			StandIn.Reset(1);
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

		/// <summary>Loads what the base scene would for invention: the ingredient and recipe bundles and records.</summary>
		public static void LoadIngredientsAndRecipes()
		{
			var assetManager = ChefWars.Game.GetComponent<Wellador.AssetBundleManager>();
			bool ready = false;
			assetManager.LoadAssetBundle("ingredients_bundle")
				.Then(bundle => assetManager.LoadAssetBundle("recipes_bundle"))
				.Then(bundle => ChefWars.Game.instance.LoadIngredientRecord())
				.Then(() => ChefWars.Game.instance.LoadRecipeRecord())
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
	}
}
