// The Player: does Unity's part and no more. It registers the scenes' roots (src/Assets/Scenes/<Scene>.prefab),
// hands the game's requests to the server stand-in, loads "Title", then runs frames and reads commands:
//   send <object> <method> [arg]   what a tap on an NGUI button does: call that method on that object
//                                  (`path#n`: the n-th active object at that path, where a list's rows share it)
//   press <x> <y>                  touch the screen at pixel (x, y) (from the bottom left), or move the held touch there
//   release                        lift the touch
//   wait <seconds>                 run frames, each lasting at least its 1/30 s of real time (as a device's frame does:
//                                  the game's saving thread and the device clock move on with them)
//   show                           print the active objects with their labels' text and their playing sounds
//   quit
using System;
using System.IO;
using System.Text;
using UnityEngine;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

public static class Player
{
	public static readonly string[] Scenes = { "Title", "Menu", "Battle", "BattleResult", "VsResult", "Credit" };

	// Registers the scenes and the server, then loads the first scene (tests start the game the same way).
	public static void Boot()
	{
		GameServer.Server.Install();
		AssetBundle scenes = new AssetBundle(Path.Combine(EngineHost.SrcFolder, "Assets", "Scenes"));
		foreach (string scene in Scenes)
		{
			GameObject root = scenes.LoadAsset<GameObject>(scene + ".prefab");
			EngineHost.RegisterScene(scene, () => { Object.Instantiate(root).name = root.name; });
		}
		// The battle backgrounds: scenes of their own (Data.BattleBGType names) that the Battle scene loads additively.
		foreach (string file in Directory.GetFiles(Path.Combine(EngineHost.SrcFolder, "Assets", "Scenes", "BattleBG"), "*.prefab"))
		{
			GameObject root = scenes.LoadAsset<GameObject>("BattleBG/" + Path.GetFileName(file));
			EngineHost.RegisterScene(Path.GetFileNameWithoutExtension(file), () => { Object.Instantiate(root).name = root.name; });
		}
		SceneManager.LoadScene("Title");
		EngineHost.Step();
	}

	// The optional argument names the folder of the saved data (PlayerPrefs, persistentDataPath, the server's users).
	public static void Main(string[] args)
	{
		if (args.Length > 0)
		{
			EngineHost.DataFolder = Path.GetFullPath(args[0]);
		}
		Boot();
		string line;
		while ((line = Console.ReadLine()) != null)
		{
			string[] words = line.Trim().Split(new[] { ' ' }, 4, StringSplitOptions.RemoveEmptyEntries);
			if (words.Length == 0)
			{
				continue;
			}
			if (words[0] == "quit")
			{
				break;
			}
			if (words[0] == "wait" && words.Length > 1)
			{
				Wait(float.Parse(words[1], System.Globalization.CultureInfo.InvariantCulture));
			}
			else if (words[0] == "send" && words.Length > 2)
			{
				Send(words[1], words[2], words.Length > 3 ? words[3] : null);
			}
			else if (words[0] == "press" && words.Length > 2)
			{
				Press(float.Parse(words[1], System.Globalization.CultureInfo.InvariantCulture), float.Parse(words[2], System.Globalization.CultureInfo.InvariantCulture));
			}
			else if (words[0] == "release")
			{
				Release();
			}
			else if (words[0] == "show")
			{
				Console.Write(Show());
			}
			else
			{
				Console.WriteLine("commands: send <object> <method> [arg] | press <x> <y> | release | wait <seconds> | show | quit");
			}
		}
		PlayerPrefs.Save();		// as Unity does when the application quits
	}

	// The frames of `seconds`, each one sleeping the rest of its 1/30 s of real time (tests step without it).
	static void Wait(float seconds)
	{
		System.Diagnostics.Stopwatch frame = new System.Diagnostics.Stopwatch();
		for (int i = (int)Math.Ceiling(seconds / EngineHost.FrameTime - 0.0001); i > 0; i--)
		{
			frame.Restart();
			EngineHost.Step();
			int rest = (int)Math.Ceiling(EngineHost.FrameTime * 1000 - frame.Elapsed.TotalMilliseconds);
			if (rest > 0)
			{
				System.Threading.Thread.Sleep(rest);
			}
		}
	}

	public static void Send(string objectName, string method, string arg)
	{
		GameObject target = Find(objectName);
		if (target == null)
		{
			Console.WriteLine("no active object " + objectName);
			return;
		}
		if (arg == null)
		{
			target.SendMessage(method);
		}
		else
		{
			target.SendMessage(method, arg);
		}
		EngineHost.Step();
	}

	// A finger on the screen (the engine's mouse button 0 and position): held, over the frames that follow, until Release.
	public static void Press(float x, float y)
	{
		Input.mousePosition = new Vector3(x, y, 0f);
		Input.SetMouseButton(0, true);
		EngineHost.Step();
	}

	public static void Release()
	{
		Input.SetMouseButton(0, false);
		EngineHost.Step();
	}

	// `Grid/Row(Clone)#2`: the second active object (in the order of the hierarchy) whose path ends in Grid/Row(Clone).
	public static GameObject Find(string path)
	{
		int hash = path.LastIndexOf('#');
		if (hash < 0)
		{
			return GameObject.Find(path);
		}
		string[] parts = path.Substring(0, hash).Split('/');
		int n = int.Parse(path.Substring(hash + 1));
		foreach (Transform root in Object.FindObjectsOfType<Transform>())
		{
			if (root.parent == null && root.gameObject.activeInHierarchy)
			{
				foreach (Transform t in root.GetComponentsInChildren<Transform>())
				{
					Transform p = t;
					int i = parts.Length - 1;
					while (i >= 0 && p != null && p.name == parts[i])
					{
						p = p.parent;
						i--;
					}
					if (i < 0 && --n == 0)
					{
						return t.gameObject;
					}
				}
			}
		}
		return null;
	}

	public static string Show()
	{
		StringBuilder text = new StringBuilder();
		foreach (Transform t in Object.FindObjectsOfType<Transform>())
		{
			if (t.parent == null)
			{
				Show(t, 0, text);
			}
		}
		return text.ToString();
	}

	// What is heard of a source: its volume through its mixer group, whose volume (dB) the game's mixer exposes as
	// "<group>Volume" (BGMVolume, SoundVolume ...), under "MasterVolume".
	static float Heard(AudioSource source)
	{
		float volume = source.volume;
		float db;
		if (source.outputAudioMixerGroup != null)
		{
			foreach (string parameter in new[] { source.outputAudioMixerGroup.name + "Volume", "MasterVolume" })
			{
				if (source.outputAudioMixerGroup.audioMixer.GetFloat(parameter, out db))
				{
					volume *= (float)Math.Pow(10, db / 20);
				}
			}
		}
		return volume;
	}

	static void Show(Transform t, int depth, StringBuilder text)
	{
		if (!t.gameObject.activeInHierarchy)
		{
			return;
		}
		UILabel label = t.GetComponent<UILabel>();
		text.Append(' ', depth * 2).Append(t.name);
		if (label != null)
		{
			text.Append(": ").Append(label.text);
		}
		text.AppendLine();
		foreach (AudioSource source in t.GetComponents<AudioSource>())
		{
			if (source.isPlaying)
			{
				text.Append(' ', depth * 2 + 2).Append("AudioSource: ").Append(source.clip.name).Append(" (volume ").Append(Heard(source).ToString("0.##", System.Globalization.CultureInfo.InvariantCulture)).AppendLine(")");
			}
		}
		for (int i = 0; i < t.childCount; i++)
		{
			Show(t.GetChild(i), depth + 1, text);
		}
	}
}
