// The start: does the Unity player's part and no more. It creates the boot scene's objects (the
// Game object and the DebugOverlay, filled as the engine stand-in fills scene objects), loads
// SplashScene, runs frames, and reads typed commands, one a line, from standard input.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using EngineScenes = UnityEngine.SceneManagement.SceneManager;

public static class Program
{
	// The managers the boot scene's Game object holds: every component the game reaches through
	// Game.GetComponent<T>().
	static readonly string[] GameComponents = {
		"Game", "AssetBundleManager", "LocalizationManager", "Player", "AudioSource", "InputManager",
		"DebugConfig", "TutorialManager", "QuestManager", "SfxManager", "BGMManager", "AdsManager", "IAPManager"
	};

	/// <summary>The Unity player's boot: the boot scene's objects, then SplashScene.</summary>
	public static void Boot()
	{
		// Each name is resolved with FindTypeOrNull and unresolved names are dropped, so a manager
		// class found in neither searched assembly is left off the Game object rather than
		// stopping the boot.
		Type[] components = GameComponents.Select(FindTypeOrNull).Where(t => t != null).ToArray();
		StandIn.CreateSceneObject("Game", components);
		StandIn.CreateSceneObject("DebugOverlay", typeof(DebugOverlay));
		Wellador.SceneManager.LoadScene("SplashScene", null);
		StandIn.Frame();
	}

	/// <summary>
	/// Reads commands until end of input or a line reading quit. Lines are trimmed; blank ones and
	/// ones starting with # are skipped without echo, and every other line is echoed after "&gt; "
	/// so output follows the command that caused it. Returns 0 whether or not commands failed.
	/// </summary>
	public static int Main()
	{
		Boot();

		string line;
		while((line = Console.ReadLine()) != null)
		{
			line = line.Trim();
			if(line.Length == 0 || line.StartsWith("#"))
			{
				continue;
			}
			Console.WriteLine("> " + line);
			if(line == "quit")
			{
				break;
			}
			try
			{
				Run(line);
			}
			catch(Exception e)
			{
				// Call runs methods through MethodInfo.Invoke, which wraps the method's own
				// exception in a TargetInvocationException; unwrapping it prints the game's
				// exception type and message instead of the wrapper's.
				Exception inner = e is TargetInvocationException && e.InnerException != null ? e.InnerException : e;
				Console.WriteLine("start: " + inner.GetType().Name + ": " + inner.Message);
			}
		}
		return 0;
	}

	/// <summary>
	/// Splits off the first word as the command; the rest, trimmed, is its argument text, or empty.
	/// After call, click and type one frame is run and after key two, so the action's effects are
	/// applied before the next line; wait and show run no extra frame.
	/// </summary>
	static void Run(string line)
	{
		string[] parts = line.Split(new[] { ' ' }, 2);
		string rest = parts.Length > 1 ? parts[1].Trim() : "";
		switch(parts[0])
		{
			case "wait":
				StandIn.RunSeconds(float.Parse(rest, CultureInfo.InvariantCulture));
				break;
			case "call":
				Call(rest);
				StandIn.Frame();
				break;
			case "click":
				// The target may be a Button field, or any component whose GameObject carries a
				// Button, which is then pressed; a value that is neither a Button nor a Component
				// fails the cast and is reported.
				object pressed = FieldValue(rest);
				(pressed as Button ?? ((Component)pressed).GetComponent<Button>()).onClick.Invoke();
				StandIn.Frame();
				break;
			case "type":
				// Only the first space splits: "type Type.field two words" types "two words" into
				// that field, and with nothing after the field an empty string is submitted.
				string[] typeParts = rest.Split(new[] { ' ' }, 2);
				((TMP_InputField)FieldValue(typeParts[0])).StandInTypeAndSubmit(typeParts.Length > 1 ? typeParts[1] : "");
				StandIn.Frame();
				break;
			case "key":
				StandIn.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), rest, true));
				StandIn.Frame();
				StandIn.Frame();
				break;
			case "show":
				Show(rest);
				break;
			default:
				Console.WriteLine("start: unknown command " + parts[0]);
				break;
		}
	}

	static Type FindType(string name)
	{
		Type type = FindTypeOrNull(name);
		if(type == null)
		{
			throw new ArgumentException("no class " + name);
		}
		return type;
	}

	/// <summary>
	/// Matches the simple class name only, searching the game's assembly before the engine's and
	/// returning the first hit, so of two same-named classes in different namespaces only the first
	/// enumerated is reachable.
	/// </summary>
	static Type FindTypeOrNull(string name)
	{
		foreach(Assembly assembly in new[] { typeof(ChefWars.Game).Assembly, typeof(GameObject).Assembly })
		{
			foreach(Type type in GetTypes(assembly))
			{
				if(type.Name == name)
				{
					return type;
				}
			}
		}
		return null;
	}

	static IEnumerable<Type> GetTypes(Assembly assembly)
	{
		try
		{
			return assembly.GetTypes();
		}
		catch(ReflectionTypeLoadException e)
		{
			// GetTypes throws when some types fail to load but still lists the loadable ones;
			// keeping those means one unloadable type does not hide every class of the assembly.
			return e.Types.Where(t => t != null);
		}
	}

	/// <summary>Live components of the type, topmost scene first, then the objects kept across loads.</summary>
	static IEnumerable<Component> LiveComponents(Type type)
	{
		var scenes = new List<UnityEngine.SceneManagement.Scene>();
		for(int i = EngineScenes.sceneCount - 1; i >= 0; i--)
		{
			scenes.Add(EngineScenes.GetSceneAt(i));
		}
		// Scenes were collected from the highest index down, so the most recently loaded scene
		// sorts first. An object in no listed scene gets int.MaxValue and sorts after all listed
		// ones; OrderBy is stable, so objects in one scene keep StandIn.AllObjects order.
		IEnumerable<GameObject> objects = StandIn.AllObjects()
			.Where(o => o != null && o.activeInHierarchy)
			.OrderBy(o => { int index = scenes.IndexOf(o.scene); return index < 0 ? int.MaxValue : index; });
		foreach(GameObject gameObject in objects)
		{
			// IsInstanceOfType lets a subclass match its base class; only the first match on each
			// GameObject is yielded, so two matching components on one object count once toward a
			// #n index.
			Component component = gameObject.GetComponents<Component>().FirstOrDefault(c => c != null && type.IsInstanceOfType(c));
			if(component != null)
			{
				yield return component;
			}
		}
	}

	/// <summary>"Type" or "Type#n": the first, or the n-th (from 1), live component of that class.</summary>
	static Component LiveComponent(string typeName)
	{
		string[] parts = typeName.Split('#');
		// "#n" counts from 1, so "Chef#2" skips one match. "#0" gives -1, which Skip treats as
		// zero and so yields the first; a non-numeric suffix throws FormatException.
		int index = parts.Length > 1 ? int.Parse(parts[1]) - 1 : 0;
		Component component = LiveComponents(FindType(parts[0])).Skip(index).FirstOrDefault();
		if(component == null)
		{
			throw new ArgumentException("no live " + typeName);
		}
		return component;
	}

	static Type ComponentType(string typeName)
	{
		return FindType(typeName.Split('#')[0]);
	}

	/// <summary>"Type.field" (Type may be "Type#n"), or just "Type#n": the component itself.</summary>
	static object FieldValue(string typeDotField)
	{
		int dot = typeDotField.LastIndexOf('.');
		if(dot < 0)
		{
			return LiveComponent(typeDotField);
		}
		string typeName = typeDotField.Substring(0, dot);
		string fieldName = typeDotField.Substring(dot + 1);
		FieldInfo field = null;
		// Walks up the base classes with DeclaredOnly because GetField does not return private
		// fields declared on a base class; the first class declaring the name wins.
		for(Type t = ComponentType(typeName); t != null && field == null; t = t.BaseType)
		{
			field = t.GetField(fieldName, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
		}
		if(field == null)
		{
			throw new ArgumentException("no field " + typeDotField);
		}
		return field.GetValue(field.IsStatic ? null : LiveComponent(typeName));
	}

	/// <summary>
	/// "call Type.Method a b": arguments are split on spaces, so a string argument cannot contain
	/// one. A target without a dot makes Substring throw on index -1, which Main reports.
	/// </summary>
	static void Call(string rest)
	{
		string[] parts = rest.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
		int dot = parts[0].LastIndexOf('.');
		string typeName = parts[0].Substring(0, dot);
		Type type = ComponentType(typeName);
		string methodName = parts[0].Substring(dot + 1);
		string[] args = parts.Skip(1).ToArray();
		// Only public methods are candidates. An overload fits when its required parameters are at
		// most the argument count and its total parameters at least that count; the shortest
		// fitting one wins, so "Add 5" picks Add(int) over Add(int, int step = 1), and missing
		// trailing arguments take their defaults below.
		MethodInfo method = type.GetMethods(BindingFlags.Public | BindingFlags.Static | BindingFlags.Instance)
			.Where(m => m.Name == methodName
				&& m.GetParameters().Count(p => !p.IsOptional) <= args.Length
				&& m.GetParameters().Length >= args.Length)
			.OrderBy(m => m.GetParameters().Length)
			.FirstOrDefault();
		if(method == null)
		{
			throw new ArgumentException("no public method " + parts[0] + " taking " + args.Length + " arguments");
		}
		ParameterInfo[] parameters = method.GetParameters();
		object[] values = new object[parameters.Length];
		for(int i = 0; i < parameters.Length; i++)
		{
			values[i] = i < args.Length ? Convert(args[i], parameters[i].ParameterType) : parameters[i].DefaultValue;
		}
		object result = method.Invoke(method.IsStatic ? null : LiveComponent(typeName), values);
		if(method.ReturnType != typeof(void))
		{
			Console.WriteLine("= " + (result ?? "null"));
		}
	}

	/// <summary>
	/// The literal null becomes null for any parameter type, enum names ignore case, and strings
	/// pass as typed. Anything else goes through Convert.ChangeType with the invariant culture, so
	/// "1.5" fills a float and "true" a bool.
	/// </summary>
	static object Convert(string text, Type type)
	{
		if(text == "null")
		{
			return null;
		}
		if(type.IsEnum)
		{
			return Enum.Parse(type, text, true);
		}
		if(type == typeof(string))
		{
			return text;
		}
		return System.Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
	}

	/// <summary>
	/// Prints every loaded scene's name in index order, then the texts and buttons of one scene:
	/// the scene holding the named live component, or with no argument the highest-index scene.
	/// </summary>
	static void Show(string typeName)
	{
		Console.WriteLine("scenes: " + string.Join(", ", Enumerable.Range(0, EngineScenes.sceneCount).Select(i => EngineScenes.GetSceneAt(i).name)));
		if(EngineScenes.sceneCount == 0)
		{
			return;
		}
		UnityEngine.SceneManagement.Scene scene = typeName.Length > 0
			? LiveComponent(typeName).gameObject.scene
			: EngineScenes.GetSceneAt(EngineScenes.sceneCount - 1);
		Console.WriteLine("[" + scene.name + "]");
		foreach(GameObject root in scene.GetRootGameObjects())
		{
			foreach(Component component in root.GetComponentsInChildren<Component>())
			{
				if(!component.gameObject.activeInHierarchy)
				{
					continue;
				}
				// Each component is checked on its own, so an object with both a non-empty text
				// and a Button prints two lines; newlines in a text become " / " to keep one line
				// per item.
				if(component is TMP_Text && !string.IsNullOrEmpty(((TMP_Text)component).text))
				{
					Console.WriteLine("  " + component.name + ": " + ((TMP_Text)component).text.Replace("\n", " / "));
				}
				else if(component is Button)
				{
					Console.WriteLine("  [" + component.name + "]");
				}
			}
		}
	}
}
