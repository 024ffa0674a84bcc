/*
 * Collects the fixed bundle name strings as static read-only properties, so each name is written
 * in one place.
 */
namespace ChefWars
{
  /// <summary>
  /// The class has no instance state; only its static properties are used, and each returns the
  /// same literal on every call, with no setter to change it.
  /// </summary>
  public class BundleType
  {
    public static string PRE_SETUP_BUNDLE {
      get { return "pre_setup_bundle"; }
    }
    public static string CHEF_POSES_BUNDLE {
      get { return "chef_poses_bundle"; }
    }
    public static string CHEF_ICONS_BUNDLE {
      get { return "chef_icons_bundle"; }
    }
    public static string CHEF_SPINE_BUNDLE {
      get { return "chef_spine_bundle"; }
    }
    public static string QUIZ_SCENE_BUNDLE {
      get { return "quiz_scene_bundle"; }
    }
    public static string QUIZ_LIST_BUNDLE {
      get { return "quiz_list_bundle"; }
    }

    public static string QUIZ_TRIVIA_BUNDLE {
      get { return "quiz_trivia_bundle"; }
    }

    public static string DISHES_BUNDLE {
      get { return "dishes_bundle"; }
    }
    public static string AUDIO_BGM_BUNDLE {
      get { return "audio_bgm_bundle"; }
    }
    public static string STORE_SCENE_BUNDLE {
      get { return "store_scene_bundle"; }
    }
    /// <summary>
    /// Four names here share the base_ prefix: the scene bundle and three other base bundles.
    /// </summary>
    public static string BASE_SCENE_BUNDLE {
      get { return "base_scene_bundle"; }
    }
    public static string BASE_DEFAULT_BUNDLE {
      get { return "base_default_bundle"; }
    }
    public static string BASE_FOREST_BUNDLE {
      get { return "base_forest_bundle"; }
    }
    public static string BASE_KINDERGARTEN_BUNDLE {
      get { return "base_kindergarten_bundle"; }
    }
    /// <summary>
    /// Each value is its property name in lower case; keeping that pairing for new entries keeps
    /// the names predictable.
    /// </summary>
    public static string INGREDIENTS_BUNDLE {
      get { return "ingredients_bundle"; }
    }
    public static string RECIPES_BUNDLE {
      get { return "recipes_bundle"; }
    }
    public static string POSTCARDS_BUNDLE {
      get { return "postcards_bundle"; }
    }
    public static string TRINKETS_BUNDLE {
      get { return "trinkets_bundle"; }
    }
  }
}
