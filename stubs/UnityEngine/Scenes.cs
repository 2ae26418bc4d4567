// Stand-in for Unity's scene loading: UnityEngine.SceneManagement.SceneManager/Scene and the old
// Application.LoadLevel* calls. A scene is a builder that the host registers (EngineHost.RegisterScene);
// loads happen at the next frame boundary, as in Unity.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine.SceneManagement
{
	public struct Scene
	{
		internal string m_name;

		public string name
		{
			get { return m_name; }
		}
	}

	public static class SceneManager
	{
		public static void LoadScene(string sceneName)
		{
			SceneLoader.Request(sceneName, false, false);
		}

		public static Scene GetActiveScene()
		{
			Scene s;
			s.m_name = SceneLoader.s_active;
			return s;
		}
	}
}

namespace UnityEngine
{
	public static partial class Application
	{
		public static AsyncOperation LoadLevelAsync(string name)
		{
			return SceneLoader.Request(name, false, true);
		}

		public static void LoadLevelAdditive(string name)
		{
			SceneLoader.Request(name, true, false);
		}

		public static string loadedLevelName
		{
			get { return SceneLoader.s_active; }
		}
	}

	internal static class SceneLoader
	{
		static List<string> s_names = new List<string>();
		static Dictionary<string, Action> s_builds = new Dictionary<string, Action>();
		static List<Load> s_pending = new List<Load>();
		internal static string s_active = string.Empty;

		class Load
		{
			public string name;
			public bool additive;
			public AsyncOperation op;
		}

		internal static void Register(string name, Action build)
		{
			if (!s_builds.ContainsKey(name))
			{
				s_names.Add(name);
			}
			s_builds[name] = build;
		}

		internal static int IndexOf(string name)
		{
			return s_names.IndexOf(name);
		}

		internal static void Reset()
		{
			s_names.Clear();
			s_builds.Clear();
			s_pending.Clear();
			s_active = string.Empty;
		}

		internal static AsyncOperation Request(string name, bool additive, bool async)
		{
			Load l = new Load();
			l.name = name;
			l.additive = additive;
			if (async)
			{
				l.op = new AsyncOperation();
			}
			s_pending.Add(l);
			return l.op;
		}

		// At the start of a frame: plain loads happen; an async load reaches 0.9, then waits for
		// allowSceneActivation (holding back the async loads queued after it).
		internal static void ProcessPending()
		{
			bool asyncBlocked = false;
			foreach (Load l in s_pending.ToArray())
			{
				if (l.op != null)
				{
					if (asyncBlocked)
					{
						continue;
					}
					if (l.op.m_progress < 0.9f)
					{
						l.op.m_progress = 0.9f;
					}
					if (!l.op.m_allowSceneActivation)
					{
						asyncBlocked = true;
						continue;
					}
				}
				s_pending.Remove(l);
				Perform(l);
				if (l.op != null)
				{
					l.op.m_progress = 1f;
					l.op.m_isDone = true;
				}
			}
		}

		static void Perform(Load l)
		{
			if (!l.additive)
			{
				foreach (GameObject go in Runtime.s_objects.ToArray())
				{
					if (!go.m_destroyed && go.m_transform.m_parent == null && !go.m_dontDestroyOnLoad)
					{
						Runtime.DestroyNow(go);
					}
				}
				s_active = l.name;
			}
			Action build;
			if (s_builds.TryGetValue(l.name, out build))
			{
				Runtime.Suspend();
				try
				{
					build();
				}
				catch (Exception e)
				{
					Debug.LogException(e);
				}
				finally
				{
					Runtime.Resume();
				}
			}
			else
			{
				Debug.Log("Scene '" + l.name + "' is not registered: loaded as an empty scene.");
			}
			if (!l.additive)
			{
				object index = IndexOf(l.name);
				foreach (MonoBehaviour mb in Runtime.s_behaviours.ToArray())
				{
					if (mb.m_destroyed || !mb.m_gameObject.activeInHierarchy)
					{
						continue;
					}
					MethodInfo m = Messages.Find(mb.GetType(), "OnLevelWasLoaded", index);
					if (m != null)
					{
						Messages.Invoke(mb, m, m.GetParameters().Length == 1 ? new object[] { index } : null);
					}
				}
			}
		}
	}
}
