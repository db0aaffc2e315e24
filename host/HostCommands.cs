using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;

/// <summary>
/// What the engine and the device do for the player, one command a line; the host reads them from a script
/// or standard input, and tests drive the same ones. Each command but frames, wait, show and quit is followed
/// by one frame, so what it set in motion runs.
/// </summary>
public class HostCommands
{
	public const string FirstScene = "0. gameloader";
	public const float FrameTime = 1f / 30f;
	public const string Usage = "frames N | wait SECONDS | click OBJECT | send OBJECT METHOD [ARG] | type OBJECT TEXT | key KEYCODE | hold KEYCODE SECONDS | drag OBJECT TARGET|VALUE | pick OBJECT ITEM | swipe up|down|left|right | pause on|off | show | quit (OBJECT: a name, a path, or NAME#N for the Nth of that name)";

	private readonly TextWriter m_out;

	public HostCommands(TextWriter output)
	{
		m_out = output;
	}

	/// <summary>
	/// Loads the first scene as the engine does at start, in the frame that reads it in; prefabs are read from
	/// their views as scenes are.
	/// </summary>
	public void Boot()
	{
		Application.LoadLevel(FirstScene);
		EngineLoop.Frame(FrameTime);
	}

	/// <summary>
	/// Runs one command line; false once the program is to end.
	/// </summary>
	public bool Run(string line)
	{
		string command = Words(line, 2).FirstOrDefault();
		if (command == null || command.StartsWith("#"))
		{
			return true;
		}
		List<string> words = Words(line, command == "send" ? 4 : command == "type" || command == "hold" || command == "drag" || command == "pick" ? 3 : 2);
		string arg = words.Count > 1 ? words[1] : null;
		try
		{
			switch (command)
			{
				case "frames":
					EngineLoop.RunFrames(int.Parse(arg, CultureInfo.InvariantCulture), FrameTime);
					return true;
				case "wait":
					EngineLoop.RunFor(float.Parse(arg, CultureInfo.InvariantCulture), FrameTime);
					return true;
				case "show":
					foreach (string text in Screen())
					{
						m_out.WriteLine(text);
					}
					return true;
				case "quit":
					Application.Quit();
					return false;
				case "click":
					if (!UICamera.Click(Find(arg)))
					{
						m_out.WriteLine("host: " + arg + " cannot be clicked");
					}
					break;
				case "send":
					Send(Find(arg), words[2], words.Count > 3 ? words[3] : null);
					break;
				case "type":
					TypeText(Find(arg), words.Count > 2 ? words[2] : "");
					break;
				case "key":
					Input.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), arg, true));
					break;
				case "hold":
					Hold((KeyCode)Enum.Parse(typeof(KeyCode), arg, true), float.Parse(words[2], CultureInfo.InvariantCulture));
					break;
				case "drag":
					if (!Drag(Find(arg), words[2]))
					{
						m_out.WriteLine("host: " + arg + " cannot be dragged");
					}
					break;
				case "pick":
					Pick(Find(arg), words[2]);
					break;
				case "pause":
					EngineLoop.Pause(arg == "on" ? true : arg == "off" ? false : throw new FormatException("pause on|off"));
					break;
				case "swipe":
					if (EasyTouch.instance == null)
					{
						m_out.WriteLine("host: no touch input in this scene");
					}
					EasyTouch.RaiseSwipe((EasyTouch.SwipeType)Enum.Parse(typeof(EasyTouch.SwipeType), arg, true));
					break;
				default:
					throw new FormatException("unknown command");
			}
		}
		catch (Exception e) when (e is FormatException || e is ArgumentException || e is OverflowException)
		{
			m_out.WriteLine("host: " + line.Trim() + ": " + e.Message + " (commands: " + Usage + ")");
			return true;
		}
		EngineLoop.Frame(FrameTime);
		return true;
	}

	/// <summary>
	/// The texts of the active labels, in hierarchy order.
	/// </summary>
	public List<string> Labels()
	{
		List<string> texts = new List<string>();
		foreach (GameObject go in SceneLoader.Hierarchy(false))
		{
			foreach (UILabel label in go.GetComponents<UILabel>())
			{
				if (label.enabled && !string.IsNullOrEmpty(label.text))
				{
					texts.Add(label.text);
				}
			}
		}
		return texts;
	}

	/// <summary>
	/// The screen as text: the scene's name, then each active label's text on its own line.
	/// </summary>
	public List<string> Screen()
	{
		List<string> lines = new List<string> { "scene " + Application.loadedLevelName };
		lines.AddRange(Labels().Select(text => "  " + text.Replace("\n", "\\n")));
		return lines;
	}

	public static GameObject Find(string nameOrPath)
	{
		string[] parts = (nameOrPath ?? "").Split('#');
		int nth = 1;
		bool numbered = parts.Length == 2 && int.TryParse(parts[1], NumberStyles.None, CultureInfo.InvariantCulture, out nth) && nth > 0;
		GameObject go = nameOrPath == null ? null : numbered ? SceneLoader.Find(parts[0], nth) : SceneLoader.Find(nameOrPath);
		if (go == null)
		{
			throw new ArgumentException("no object " + nameOrPath);
		}
		return go;
	}

	// A button wired in the scene does this; the argument is read as the type the method takes.
	private static void Send(GameObject go, string method, string arg)
	{
		if (arg == null)
		{
			go.SendMessage(method);
			return;
		}
		System.Type type = ParameterType(go, method);
		go.SendMessage(method, type == null ? arg : SceneLoader.Value(arg, type));
	}

	private static System.Type ParameterType(GameObject go, string method)
	{
		foreach (MonoBehaviour script in go.GetComponents<MonoBehaviour>())
		{
			for (System.Type t = script.GetType(); t != typeof(MonoBehaviour); t = t.BaseType)
			{
				foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (m.Name == method && m.GetParameters().Length == 1)
					{
						return m.GetParameters()[0].ParameterType;
					}
				}
			}
		}
		return null;
	}

	private static void TypeText(GameObject go, string text)
	{
		UIInput input = go.GetComponent<UIInput>() ?? go.GetComponentInChildren<UIInput>(true);
		if (input == null)
		{
			throw new ArgumentException(go.name + " has no UIInput");
		}
		input.value = text;
		input.Submit();
	}

	// The key is down while the seconds pass, and up in the frame that follows.
	private static void Hold(KeyCode key, float seconds)
	{
		Input.KeyDown(key);
		EngineLoop.RunFor(seconds, FrameTime);
		Input.KeyUp(key);
	}

	// A drag onto another object, or along a slider to a value 0..1.
	private static bool Drag(GameObject go, string target)
	{
		float value;
		if (!float.TryParse(target, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
		{
			return UICamera.Drag(go, Find(target));
		}
		if (go.GetComponent<UISlider>() == null)
		{
			throw new ArgumentException(go.name + " has no UISlider");
		}
		return UICamera.Drag(go, null, value);
	}

	// The drop-down's item is chosen, as a tap on it in the open list does.
	private static void Pick(GameObject go, string item)
	{
		UIPopupList list = go.GetComponent<UIPopupList>() ?? go.GetComponentInChildren<UIPopupList>(true);
		if (list == null || !list.items.Contains(item))
		{
			throw new ArgumentException(list == null ? go.name + " has no UIPopupList" : "no item " + item + " (items: " + string.Join(", ", list.items) + ")");
		}
		list.value = item;
	}

	// At most count words; a word may be "quoted", and the last takes the rest of the line.
	private static List<string> Words(string line, int count)
	{
		List<string> words = new List<string>();
		string rest = line.Trim();
		while (rest.Length > 0)
		{
			int end = words.Count == count - 1 ? rest.Length
				: rest[0] == '"' ? Math.Min(rest.IndexOf('"', 1) + 1, rest.Length)
				: rest.IndexOf(' ');
			if (end <= 0)
			{
				end = rest.Length;
			}
			string word = rest.Substring(0, end);
			rest = rest.Substring(end).TrimStart();
			words.Add(word.Length >= 2 && word[0] == '"' && word[word.Length - 1] == '"' ? word.Substring(1, word.Length - 2) : word);
		}
		return words;
	}
}
