// Stand-in for the Unity player loop: the host's entry points (EngineHost: settings, scene table, Step/Reset)
// and the runtime behind them (object registry, lifecycle messages, frames, coroutines, Invoke, destroys).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace UnityEngine
{
	// What the host (example/, tests/) calls. One Step() is one frame of Time.deltaTime (1/30 s scaled).
	public static class EngineHost
	{
		static string s_srcFolder;
		static string s_dataFolder;

		// Raised by Reset(): engine classes holding statics (PlayerPrefs, Input ...) clear them here.
		public static event Action Resetting;

		// The checkout's src/ folder (holds Assets/resources and Assets/Game/ABResources).
		public static string SrcFolder
		{
			get
			{
				if (s_srcFolder == null)
				{
					s_srcFolder = FindSrcFolder(Directory.GetCurrentDirectory()) ?? FindSrcFolder(AppContext.BaseDirectory);
				}
				return s_srcFolder;
			}
			set { s_srcFolder = value; }
		}

		// Where PlayerPrefs and Application.persistentDataPath live.
		public static string DataFolder
		{
			get
			{
				if (s_dataFolder == null)
				{
					s_dataFolder = Path.Combine(Path.GetTempPath(), "soulknights-unity-data");
				}
				return s_dataFolder;
			}
			set { s_dataFolder = value; }
		}

		public static float FrameTime
		{
			get { return Time.Step; }
		}

		static string FindSrcFolder(string start)
		{
			for (DirectoryInfo d = new DirectoryInfo(start); d != null; d = d.Parent)
			{
				if (Directory.Exists(Path.Combine(d.FullName, "src", "Assets", "resources")))
				{
					return Path.Combine(d.FullName, "src");
				}
			}
			return null;
		}

		// Runs one frame.
		public static void Step()
		{
			Runtime.Frame();
		}

		// Runs frames until `seconds` of unscaled simulated time have passed.
		public static void Run(float seconds)
		{
			int frames = (int)Math.Ceiling(seconds / Time.Step - 0.0001);
			for (int i = 0; i < frames; i++)
			{
				Runtime.Frame();
			}
		}

		// What the OS does when another app (a share sheet, a store page) comes to the front (true) and goes (false):
		// OnApplicationPause(paused) to every running behaviour.
		public static void ApplicationPause(bool paused)
		{
			Runtime.ApplicationPause(paused);
		}

		// A scene's roots: `build` creates them (as a scene file would); Awake/OnEnable run once it returns.
		public static void RegisterScene(string name, Action build)
		{
			SceneLoader.Register(name, build);
		}

		// Destroys every object, forgets scenes, loaded assets, coroutines and the clock.
		public static void Reset()
		{
			Runtime.Reset();
			SceneLoader.Reset();
			Assets.Reset();
			Resources.Reset();
			Physics.Reset();
			Time.Reset();
			if (Resetting != null)
			{
				Resetting();
			}
		}
	}

	internal static class Runtime
	{
		internal static int s_assetMode;
		internal static List<GameObject> s_objects = new List<GameObject>();
		internal static List<MonoBehaviour> s_behaviours = new List<MonoBehaviour>();
		internal static List<Collider> s_colliders = new List<Collider>();
		static List<Coroutine> s_coroutines = new List<Coroutine>();
		static List<InvokeEntry> s_invokes = new List<InvokeEntry>();
		static List<PendingDestroy> s_destroyQueue = new List<PendingDestroy>();
		static int s_suspend;
		static List<GameObject> s_touched = new List<GameObject>();
		static HashSet<GameObject> s_touchedSet = new HashSet<GameObject>();
		static long s_invokeSeq;

		class InvokeEntry
		{
			public MonoBehaviour owner;
			public string method;
			public double at;
			public long seq;
			public bool cancelled;
		}

		struct PendingDestroy
		{
			public Object obj;
			public double at;
		}

		internal static void Reset()
		{
			s_suspend = 0;
			s_assetMode = 0;
			s_touched.Clear();
			s_touchedSet.Clear();
			// OnDestroy handlers may make new objects (a singleton's Instance): destroy those as well
			for (int pass = 0; pass < 8 && s_objects.Count > 0; pass++)
			{
				foreach (GameObject go in s_objects.ToArray())
				{
					if (!go.m_destroyed && go.m_transform.m_parent == null)
					{
						DestroyNow(go);
					}
				}
			}
			foreach (GameObject go in s_objects)
			{
				Assets.MarkDestroyed(go);
			}
			s_objects.Clear();
			s_behaviours.Clear();
			s_colliders.Clear();
			s_coroutines.Clear();
			s_invokes.Clear();
			s_destroyQueue.Clear();
		}

		// ---- one frame ----

		internal static void Frame()
		{
			Time.Advance();
			SceneLoader.ProcessPending();
			Resources.ProcessPending();
			Physics.Simulate();
			RunStarts();
			RunMessage("Update");
			Animator.Advance(Time.deltaTime);
			RunInvokes();
			RunCoroutines(false);
			RunMessage("LateUpdate");
			RunMessage("OnGUI");
			RunCoroutines(true);
			ProcessDestroys();
		}

		static void RunStarts()
		{
			for (int pass = 0; pass < 16; pass++)
			{
				bool any = false;
				foreach (MonoBehaviour mb in s_behaviours.ToArray())
				{
					if (!mb.m_destroyed && !mb.m_started && mb.m_onEnableCalled)
					{
						mb.m_started = true;
						any = true;
						Messages.Call(mb, "Start");
					}
				}
				if (!any)
				{
					break;
				}
			}
		}

		internal static void ApplicationPause(bool paused)
		{
			foreach (MonoBehaviour mb in s_behaviours.ToArray())
			{
				if (!mb.m_destroyed && mb.m_started && mb.m_onEnableCalled)
				{
					MethodInfo m = Messages.Find(mb.GetType(), "OnApplicationPause", paused);
					if (m != null && m.GetParameters().Length == 1)
					{
						Messages.Invoke(mb, m, new object[] { paused });
					}
				}
			}
		}

		static void RunMessage(string name)
		{
			foreach (MonoBehaviour mb in s_behaviours.ToArray())
			{
				if (!mb.m_destroyed && mb.m_started && mb.m_onEnableCalled)
				{
					Messages.Call(mb, name);
				}
			}
		}

		// ---- registry ----

		internal static void Register(Component c)
		{
			if (c is MonoBehaviour)
			{
				s_behaviours.Add((MonoBehaviour)c);
			}
			else if (c is Collider)
			{
				s_colliders.Add((Collider)c);
			}
		}

		internal static List<Object> FindLive(Type type, bool firstOnly)
		{
			List<Object> result = new List<Object>();
			foreach (GameObject go in s_objects)
			{
				if (go.m_destroyed || !go.activeInHierarchy)
				{
					continue;
				}
				if (type.IsInstanceOfType(go))
				{
					result.Add(go);
				}
				else
				{
					foreach (Component c in go.m_components)
					{
						if (type.IsInstanceOfType(c))
						{
							result.Add(c);
						}
					}
				}
				if (firstOnly && result.Count > 0)
				{
					break;
				}
			}
			return result;
		}

		// ---- lifecycle ----

		internal static void Suspend()
		{
			s_suspend++;
		}

		internal static void Resume()
		{
			if (--s_suspend > 0)
			{
				return;
			}
			GameObject[] touched = s_touched.ToArray();
			s_touched.Clear();
			s_touchedSet.Clear();
			foreach (GameObject go in touched)
			{
				RefreshTree(go);
			}
		}

		static void Touch(GameObject go)
		{
			if (s_touchedSet.Add(go))
			{
				s_touched.Add(go);
			}
		}

		// Brings a component's Awake/OnEnable/OnDisable in line with its object's state (as Unity does).
		internal static void Refresh(Component c)
		{
			GameObject go = c.m_gameObject;
			if (go == null || !go.m_live || c.m_destroyed || go.m_destroyed)
			{
				return;
			}
			if (s_suspend > 0)
			{
				Touch(go);
				return;
			}
			Behaviour mb = c as Behaviour;
			if (mb == null)
			{
				return;
			}
			if (go.activeInHierarchy)
			{
				if (!mb.m_awoken)
				{
					mb.m_awoken = true;
					Messages.Call(mb, "Awake");
					if (mb.m_destroyed || !go.activeInHierarchy)
					{
						return;
					}
				}
				if (mb.m_enabled && !mb.m_onEnableCalled)
				{
					mb.m_onEnableCalled = true;
					Messages.Call(mb, "OnEnable");
				}
				else if (!mb.m_enabled && mb.m_onEnableCalled)
				{
					mb.m_onEnableCalled = false;
					Messages.Call(mb, "OnDisable");
				}
			}
			else
			{
				if (mb is MonoBehaviour)
				{
					StopCoroutines((MonoBehaviour)mb, null);
				}
				if (mb.m_onEnableCalled)
				{
					mb.m_onEnableCalled = false;
					Messages.Call(mb, "OnDisable");
				}
			}
		}

		internal static void RefreshTree(GameObject go)
		{
			if (go == null || !go.m_live || go.m_destroyed)
			{
				return;
			}
			if (s_suspend > 0)
			{
				Touch(go);
				return;
			}
			foreach (Component c in go.m_components.ToArray())
			{
				Refresh(c);
			}
			foreach (Transform child in go.m_transform.m_children.ToArray())
			{
				RefreshTree(child.m_gameObject);
			}
		}

		// ---- destroy ----

		internal static void ScheduleDestroy(Object obj, float t)
		{
			if (Assets.IsAsset(obj))
			{
				Debug.LogError("Destroying assets is not permitted to avoid data loss.");
				return;
			}
			PendingDestroy d;
			d.obj = obj;
			d.at = Time.s_time + t;
			s_destroyQueue.Add(d);
		}

		static void ProcessDestroys()
		{
			for (int pass = 0; pass < 16; pass++)
			{
				List<Object> due = new List<Object>();
				for (int i = 0; i < s_destroyQueue.Count; )
				{
					if (s_destroyQueue[i].at <= Time.s_time + 1e-6)
					{
						due.Add(s_destroyQueue[i].obj);
						s_destroyQueue.RemoveAt(i);
					}
					else
					{
						i++;
					}
				}
				if (due.Count == 0)
				{
					break;
				}
				foreach (Object o in due)
				{
					DestroyNow(o);
				}
			}
		}

		internal static void DestroyNow(Object obj)
		{
			if (obj.m_destroyed)
			{
				return;
			}
			if (obj is GameObject)
			{
				DestroyGameObject((GameObject)obj);
			}
			else if (obj is Transform)
			{
				Debug.LogError("Destroying the transform component is not allowed.");
			}
			else if (obj is Component)
			{
				Component c = (Component)obj;
				if (c is Behaviour && ((Behaviour)c).m_onEnableCalled)
				{
					((Behaviour)c).m_onEnableCalled = false;
					Messages.Call((Behaviour)c, "OnDisable");
				}
				Kill(c);
				if (c.m_gameObject != null)
				{
					c.m_gameObject.m_components.Remove(c);
				}
				Compact();
			}
			else
			{
				obj.m_destroyed = true;
				Assets.Forget(obj);
			}
		}

		static void DestroyGameObject(GameObject go)
		{
			List<GameObject> tree = new List<GameObject>();
			CollectTree(go, tree);
			foreach (GameObject g in tree)
			{
				foreach (Component c in g.m_components.ToArray())
				{
					Behaviour mb = c as Behaviour;
					if (mb != null && mb.m_onEnableCalled)
					{
						mb.m_onEnableCalled = false;
						Messages.Call(mb, "OnDisable");
					}
				}
			}
			foreach (GameObject g in tree)
			{
				foreach (Component c in g.m_components.ToArray())
				{
					Kill(c);
				}
				g.m_destroyed = true;
			}
			Transform p = go.m_transform.m_parent;
			if (p != null)
			{
				p.m_children.Remove(go.m_transform);
			}
			Compact();
		}

		static void CollectTree(GameObject go, List<GameObject> tree)
		{
			tree.Add(go);
			foreach (Transform child in go.m_transform.m_children)
			{
				CollectTree(child.m_gameObject, tree);
			}
		}

		static void Kill(Component c)
		{
			if (c is MonoBehaviour)
			{
				StopCoroutines((MonoBehaviour)c, null);
				CancelInvokes((MonoBehaviour)c);
			}
			if (c is Behaviour && ((Behaviour)c).m_awoken)
			{
				Messages.Call((Behaviour)c, "OnDestroy");
			}
			c.m_destroyed = true;
		}

		static void Compact()
		{
			s_objects.RemoveAll(o => o.m_destroyed);
			s_behaviours.RemoveAll(o => o.m_destroyed);
			s_colliders.RemoveAll(o => o.m_destroyed);
		}

		// ---- coroutines ----

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
		{
			if (routine == null)
			{
				throw new NullReferenceException("routine is null");
			}
			GameObject go = owner.m_gameObject;
			if (owner.m_destroyed || go == null || !go.m_live || !go.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
				return null;
			}
			Coroutine co = new Coroutine();
			co.m_owner = owner;
			co.m_routine = routine;
			co.m_methodName = methodName;
			s_coroutines.Add(co);
			Advance(co);
			return co;
		}

		static void Advance(Coroutine co)
		{
			co.m_lastFrame = Time.s_frameCount;
			bool more;
			try
			{
				more = co.m_routine.MoveNext();
			}
			catch (Exception e)
			{
				Debug.LogException(e);
				more = false;
			}
			if (co.m_done)
			{
				return;
			}
			if (!more)
			{
				Finish(co);
				return;
			}
			object y = co.m_routine.Current;
			co.m_wait = y;
			if (y is WaitForSeconds)
			{
				co.m_resumeAt = Time.s_time + ((WaitForSeconds)y).m_Seconds;
			}
			else if (y is IEnumerator && !(y is CustomYieldInstruction))
			{
				Coroutine child = StartCoroutine(co.m_owner, (IEnumerator)y, null);
				co.m_wait = child;
				WaitFor(co, child);
			}
			else if (y is Coroutine)
			{
				WaitFor(co, (Coroutine)y);
			}
		}

		static void WaitFor(Coroutine co, Coroutine child)
		{
			if (child != null && !child.m_done)
			{
				if (child.m_waiters == null)
				{
					child.m_waiters = new List<Coroutine>();
				}
				child.m_waiters.Add(co);
			}
		}

		static void Finish(Coroutine co)
		{
			co.m_done = true;
			if (co.m_waiters == null)
			{
				return;
			}
			// a coroutine waiting on this one goes on at once, as in Unity
			foreach (Coroutine w in co.m_waiters)
			{
				if (!w.m_done && w.m_wait == co)
				{
					Advance(w);
				}
			}
		}

		static bool Ready(Coroutine co, bool endOfFrame)
		{
			object y = co.m_wait;
			if (y is WaitForEndOfFrame)
			{
				return endOfFrame;
			}
			if (endOfFrame)
			{
				return false;
			}
			if (y == null)
			{
				return true;
			}
			if (y is WaitForSeconds)
			{
				return Time.s_time + 1e-6 >= co.m_resumeAt;
			}
			if (y is Coroutine)
			{
				return ((Coroutine)y).m_done;
			}
			if (y is AsyncOperation)
			{
				return ((AsyncOperation)y).m_isDone;
			}
			if (y is CustomYieldInstruction)
			{
				try
				{
					return !((CustomYieldInstruction)y).keepWaiting;
				}
				catch (Exception e)
				{
					Debug.LogException(e);
					return true;
				}
			}
			return true;
		}

		static void RunCoroutines(bool endOfFrame)
		{
			foreach (Coroutine co in s_coroutines.ToArray())
			{
				if (co.m_done)
				{
					continue;
				}
				if (co.m_owner.m_destroyed)
				{
					co.m_done = true;
					continue;
				}
				if (!endOfFrame && co.m_lastFrame == Time.s_frameCount)
				{
					continue;
				}
				if (Ready(co, endOfFrame))
				{
					Advance(co);
				}
			}
			s_coroutines.RemoveAll(c => c.m_done);
		}

		// predicate null: all of the owner's coroutines
		internal static void StopCoroutines(MonoBehaviour owner, Predicate<Coroutine> match)
		{
			foreach (Coroutine co in s_coroutines)
			{
				if (co.m_owner == (object)owner && !co.m_done && (match == null || match(co)))
				{
					co.m_done = true;
				}
			}
		}

		// ---- Invoke ----

		internal static void AddInvoke(MonoBehaviour owner, string method, float time)
		{
			InvokeEntry e = new InvokeEntry();
			e.owner = owner;
			e.method = method;
			e.at = Time.s_time + time;
			e.seq = ++s_invokeSeq;
			s_invokes.Add(e);
		}

		internal static void CancelInvokes(MonoBehaviour owner)
		{
			s_invokes.RemoveAll(e => e.owner == (object)owner);
		}

		static void RunInvokes()
		{
			List<InvokeEntry> due = s_invokes.FindAll(e => !e.cancelled && e.at <= Time.s_time + 1e-6);
			due.Sort((a, b) => a.at != b.at ? a.at.CompareTo(b.at) : a.seq.CompareTo(b.seq));
			foreach (InvokeEntry e in due)
			{
				if (e.cancelled || e.owner.m_destroyed)
				{
					e.cancelled = true;
					continue;
				}
				e.cancelled = true;
				MethodInfo m = Messages.Find(e.owner.GetType(), e.method, null);
				if (m == null)
				{
					Debug.LogError("Trying to Invoke method: " + e.owner.GetType().Name + "." + e.method + " couldn't be called.");
					continue;
				}
				Messages.Invoke(e.owner, m, null);
			}
			s_invokes.RemoveAll(e => e.cancelled);
		}
	}

	// Finds and calls message methods by name (public or not, declared anywhere above MonoBehaviour/Behaviour).
	internal static class Messages
	{
		static Dictionary<Type, Dictionary<string, MethodInfo>> s_cache = new Dictionary<Type, Dictionary<string, MethodInfo>>();

		const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		// A method named `name` taking no argument, or one argument that `value` fits.
		internal static MethodInfo Find(Type type, string name, object value)
		{
			for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour); t = t.BaseType)
			{
				MethodInfo none = null;
				foreach (MethodInfo m in t.GetMethods(Flags))
				{
					if (m.Name != name)
					{
						continue;
					}
					ParameterInfo[] ps = m.GetParameters();
					if (ps.Length == 0)
					{
						none = m;
					}
					else if (ps.Length == 1 && value != null && ps[0].ParameterType.IsInstanceOfType(value))
					{
						return m;
					}
				}
				if (none != null)
				{
					return none;
				}
			}
			return null;
		}

		static MethodInfo FindCached(Type type, string name)
		{
			Dictionary<string, MethodInfo> byName;
			if (!s_cache.TryGetValue(type, out byName))
			{
				byName = new Dictionary<string, MethodInfo>();
				s_cache[type] = byName;
			}
			MethodInfo m;
			if (!byName.TryGetValue(name, out m))
			{
				m = Find(type, name, null);
				if (m != null && m.GetParameters().Length != 0)
				{
					m = null;
				}
				byName[name] = m;
			}
			return m;
		}

		// A lifecycle message (Awake, Start, Update ...), if the behaviour has it.
		internal static void Call(Behaviour mb, string name)
		{
			MethodInfo m = FindCached(mb.GetType(), name);
			if (m != null)
			{
				Invoke(mb, m, null);
			}
		}

		// Calls `name` with `value` (or without, if it takes none) on every MonoBehaviour of the object.
		internal static bool SendToObject(GameObject go, string name, object value)
		{
			bool received = false;
			foreach (Component c in go.m_components.ToArray())
			{
				if (!(c is MonoBehaviour) || c.m_destroyed)
				{
					continue;
				}
				MethodInfo m = Find(c.GetType(), name, value);
				if (m != null)
				{
					received = true;
					Invoke(c, m, m.GetParameters().Length == 1 ? new object[] { value } : null);
				}
			}
			return received;
		}

		internal static void Invoke(object target, MethodInfo m, object[] args)
		{
			try
			{
				m.Invoke(target, args);
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException ?? e);
			}
		}
	}
}
