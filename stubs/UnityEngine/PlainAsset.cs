// Stand-in for Unity's asset files: reads the plain text prefabs (.prefab), ScriptableObjects (.asset) and text
// data (.csv .txt .json .bytes ...: a TextAsset) of the checkout; fills what a file leaves unset with blank
// placeholders; and holds Unity's serialization rules (which fields are serialized, copied by Instantiate).
//
// The plain format. One item a line; indentation (spaces; a tab counts 4) nests; lines starting with '#' are comments.
//   GameObject [name]             an object: first line of a .prefab (no name: the file's name). Below it, indented:
//     active: false   tag: T   layer: 5   position: x y z   rotation: x y z (euler)   scale: x y z    (local values)
//     component Full.Type.Name    a component (type by full name, any loaded assembly; `UnityEngine.` may be left out),
//                                 its field lines indented below it (`enabled: false` for a Behaviour)
//     GameObject [name]           a child object, nested the same way
//   asset Full.Type.Name          first line of a .asset file: a ScriptableObject; its field lines indented below
// A field line is `name: value`, or `name:` with an indented block below: for a nested [Serializable] object its
// field lines; for a list/array one `- value` line per element (`-` alone, then an indented block, for an object).
// Values, read by the field's type: numbers; true/false; enum names (flags `A | B`); strings (the rest of the line,
// or "quoted" with \n \t \" \\); Vector2/3/4, Quaternion (x y z w), Color (r g b [a]), Color32, Rect (x y w h) as
// numbers separated by spaces; `[a, b, c]` inline list of non-string values; `null`; `new` (a blank instance of the
// field's type); `ref <path>` an object of the same prefab by its path from the root (`ref .` is the root): the
// GameObject, its Transform, or the component of the field's type on it (`ref <path> Type`: the component of that
// type); `asset <path>` another asset file by its path under src/ (e.g. `asset Assets/resources/Table/UnitData.csv`),
// or the component of the field's type on a prefab (missing art, e.g. an audio clip: a blank one named after its file).
// Serialized fields the file does not mention are filled when it loads: strings with "", arrays/lists empty,
// reference fields with blank placeholders (a child GameObject named after the field carrying the component, an
// empty child GameObject, both on the object's layer, or a blank asset), 3 levels deep. A loaded prefab is an asset: not live until Instantiated.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;

namespace UnityEngine
{
	internal static class PlainAsset
	{
		static readonly string[] TextExtensions = { ".txt", ".csv", ".json", ".bytes", ".xml", ".tsv", ".html", ".htm", ".yaml" };
		static Dictionary<string, Type> s_types = new Dictionary<string, Type>();

		class Node
		{
			public int indent;
			public int line;
			public string text;
			public List<Node> children = new List<Node>();
		}

		class Context
		{
			public string file;
			public Dictionary<string, Object> cache;
			public GameObject root;
		}

		internal static bool IsAssetFile(string file)
		{
			return Rank(file) < 3;
		}

		// .prefab first, then .asset, then text data; anything else is not an asset here.
		internal static int Rank(string file)
		{
			string ext = Path.GetExtension(file).ToLowerInvariant();
			if (ext == ".prefab")
			{
				return 0;
			}
			if (ext == ".asset")
			{
				return 1;
			}
			return Array.IndexOf(TextExtensions, ext) >= 0 ? 2 : 3;
		}

		// Missing art: a texture, sprite, material or audio clip asked for (by its type, or by its file's extension) that
		// is not written as a plain asset loads as a blank placeholder of that type.
		internal static Object BlankArt(string path, Type type)
		{
			string ext = Path.GetExtension(path).ToLowerInvariant();
			if (ext == string.Empty)
			{
				return null;
			}
			if (type == typeof(Texture) || type == typeof(Object) && (ext == ".png" || ext == ".jpg"))
			{
				type = typeof(Texture2D);
			}
			else if (type == typeof(Object))
			{
				type = ext == ".mat" ? typeof(Material) : ext == ".wav" || ext == ".mp3" || ext == ".ogg" ? typeof(AudioClip) : null;
			}
			if (type != typeof(Texture2D) && type != typeof(Sprite) && type != typeof(Material) && type != typeof(AudioClip))
			{
				return null;
			}
			Object blank = (Object)Activator.CreateInstance(type);
			blank.name = Path.GetFileNameWithoutExtension(path);
			return blank;
		}

		// What Load<T> hands back: the asset if it is a T, or a prefab's root component of type T.
		internal static Object Pick(Object asset, Type type)
		{
			if (asset == null || type == null || type.IsInstanceOfType(asset))
			{
				return asset;
			}
			GameObject go = asset as GameObject;
			if (go != null && (typeof(Component).IsAssignableFrom(type) || type.IsInterface))
			{
				return go.GetComponent(type);
			}
			return null;
		}

		internal static Object Load(string file, Dictionary<string, Object> cache)
		{
			string key = Path.GetFullPath(file);
			Object found;
			if (cache.TryGetValue(key, out found))
			{
				return found;
			}
			if (!File.Exists(key))
			{
				return null;
			}
			Object result = null;
			string name = Path.GetFileNameWithoutExtension(key);
			int rank = Rank(key);
			if (rank == 2)
			{
				result = Path.GetExtension(key).ToLowerInvariant() == ".bytes" ? new TextAsset(File.ReadAllBytes(key)) : new TextAsset(File.ReadAllText(key));
				result.name = name;
				cache[key] = result;
			}
			else if (rank < 2)
			{
				Runtime.s_assetMode++;
				try
				{
					result = Read(key, name, cache);
				}
				finally
				{
					Runtime.s_assetMode--;
				}
			}
			if (result != null)
			{
				Assets.Add(result);
			}
			return result;
		}

		static Object Read(string file, string name, Dictionary<string, Object> cache)
		{
			List<Node> top = Parse(file);
			Context ctx = new Context();
			ctx.file = file;
			ctx.cache = cache;
			if (top.Count != 1)
			{
				Error(ctx, 1, "a plain asset holds exactly one top item (GameObject or asset)");
				return null;
			}
			Node n = top[0];
			if (Word(n.text) == "asset")
			{
				Type type = ResolveType(Rest(n.text));
				if (type == null)
				{
					Error(ctx, n.line, "unknown type " + Rest(n.text));
					return null;
				}
				Object obj = typeof(ScriptableObject).IsAssignableFrom(type) ? ScriptableObject.CreateInstance(type) : (Object)Serialization.CreateInstanceAny(type);
				obj.name = name;
				cache[file] = obj;
				HashSet<string> set = ApplyFields(obj, n, ctx);
				Serialization.FillPlaceholders(obj, null, set, Serialization.PlaceholderDepth);
				return obj;
			}
			if (Word(n.text) != "GameObject")
			{
				Error(ctx, n.line, "expected `GameObject` or `asset`");
				return null;
			}
			List<KeyValuePair<Component, Node>> comps = new List<KeyValuePair<Component, Node>>();
			GameObject root = Build(n, null, name, ctx, comps);
			ctx.root = root;
			cache[file] = root;
			List<HashSet<string>> sets = new List<HashSet<string>>();
			foreach (KeyValuePair<Component, Node> pair in comps)
			{
				sets.Add(ApplyFields(pair.Key, pair.Value, ctx));
			}
			for (int i = 0; i < comps.Count; i++)
			{
				Serialization.FillPlaceholders(comps[i].Key, comps[i].Key.gameObject, sets[i], Serialization.PlaceholderDepth);
			}
			return root;
		}

		static GameObject Build(Node n, Transform parent, string defaultName, Context ctx, List<KeyValuePair<Component, Node>> comps)
		{
			string name = Rest(n.text);
			GameObject go = new GameObject(name.Length > 0 ? name : defaultName);
			if (parent != null)
			{
				go.m_transform.m_parent = parent;
				parent.m_children.Add(go.m_transform);
			}
			List<Component> claimed = new List<Component>();
			foreach (Node c in n.children)
			{
				string word = Word(c.text);
				if (word == "GameObject")
				{
					Build(c, go.m_transform, "GameObject", ctx, comps);
				}
				else if (word == "component")
				{
					Type type = ResolveType(Rest(c.text));
					if (type == null || !typeof(Component).IsAssignableFrom(type))
					{
						Error(ctx, c.line, "unknown component type " + Rest(c.text));
						continue;
					}
					Component comp = null;
					foreach (Component existing in go.m_components)
					{
						if (existing.GetType() == type && !claimed.Contains(existing))
						{
							comp = existing;	// the Transform, or one added for a RequireComponent
							break;
						}
					}
					if (comp == null)
					{
						comp = go.AddComponent(type);
					}
					claimed.Add(comp);
					comps.Add(new KeyValuePair<Component, Node>(comp, c));
				}
				else
				{
					SetObjectProperty(go, c, ctx);
				}
			}
			return go;
		}

		static void SetObjectProperty(GameObject go, Node n, Context ctx)
		{
			int colon = n.text.IndexOf(':');
			string key = colon < 0 ? n.text : n.text.Substring(0, colon).Trim();
			string value = colon < 0 ? string.Empty : n.text.Substring(colon + 1).Trim();
			try
			{
				switch (key)
				{
					case "active":
						go.m_activeSelf = bool.Parse(value);
						return;
					case "tag":
						go.tag = value;
						return;
					case "layer":
						go.layer = int.Parse(value, CultureInfo.InvariantCulture);
						return;
					case "position":
						go.m_transform.m_localPosition = (Vector3)ReadNumbers(typeof(Vector3), value);
						return;
					case "rotation":
						go.m_transform.m_localRotation = Quaternion.Euler((Vector3)ReadNumbers(typeof(Vector3), value));
						return;
					case "scale":
						go.m_transform.m_localScale = (Vector3)ReadNumbers(typeof(Vector3), value);
						return;
				}
			}
			catch (Exception e)
			{
				Error(ctx, n.line, e.Message);
				return;
			}
			Error(ctx, n.line, "unknown line: " + n.text);
		}

		// Sets the field lines below `n` on `target`; returns the names it set.
		static HashSet<string> ApplyFields(object target, Node n, Context ctx)
		{
			HashSet<string> set = new HashSet<string>();
			foreach (Node line in n.children)
			{
				int colon = line.text.IndexOf(':');
				if (colon <= 0)
				{
					Error(ctx, line.line, "expected `name: value`");
					continue;
				}
				string key = line.text.Substring(0, colon).Trim();
				string value = line.text.Substring(colon + 1).Trim();
				try
				{
					if (key == "enabled" && target is Behaviour)
					{
						((Behaviour)target).m_enabled = bool.Parse(value);
						continue;
					}
					FieldInfo field = FindField(target.GetType(), key);
					PropertyInfo prop = field == null ? target.GetType().GetProperty(key, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic) : null;
					if (field == null && (prop == null || !prop.CanWrite))
					{
						Error(ctx, line.line, target.GetType().FullName + " has no field " + key);
						continue;
					}
					object v = ReadValue(field != null ? field.FieldType : prop.PropertyType, value, line, ctx);
					if (field != null)
					{
						field.SetValue(target, v);
					}
					else
					{
						prop.SetValue(target, v, null);
					}
					set.Add(key);
				}
				catch (Exception e)
				{
					Error(ctx, line.line, key + ": " + e.Message);
				}
			}
			return set;
		}

		static FieldInfo FindField(Type type, string name)
		{
			for (Type t = type; t != null; t = t.BaseType)
			{
				FieldInfo f = t.GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
				if (f != null)
				{
					return f;
				}
			}
			return null;
		}

		static object ReadValue(Type type, string text, Node n, Context ctx)
		{
			if (text.Length == 0 && n != null && n.children.Count > 0)
			{
				Type elem = Serialization.ElementType(type);
				if (elem != null)
				{
					List<object> items = new List<object>();
					foreach (Node item in n.children)
					{
						if (!item.text.StartsWith("-"))
						{
							throw new FormatException("expected `- value` in a list (line " + item.line + ")");
						}
						items.Add(ReadValue(elem, item.text.Substring(1).Trim(), item, ctx));
					}
					return MakeList(type, elem, items);
				}
				object nested = Serialization.CreateInstanceAny(type);
				HashSet<string> set = ApplyFields(nested, n, ctx);
				Serialization.FillPlaceholders(nested, ctx.root, set, Serialization.PlaceholderDepth);
				return nested;
			}
			if (text == "null")
			{
				return null;
			}
			if (text == "new")
			{
				return Serialization.Placeholder(type, n == null ? type.Name : Word(n.text).TrimEnd(':'), ctx.root, Serialization.PlaceholderDepth);
			}
			if (typeof(Object).IsAssignableFrom(type) || type.IsInterface)
			{
				return ReadReference(type, text, ctx);
			}
			if (type == typeof(string))
			{
				return Unquote(text);
			}
			if (type == typeof(bool))
			{
				return bool.Parse(text);
			}
			if (type.IsEnum)
			{
				return Enum.Parse(type, text.Replace('|', ','));
			}
			if (type.IsPrimitive || type == typeof(decimal))
			{
				return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
			}
			Type elemType = Serialization.ElementType(type);
			if (elemType != null)
			{
				string inner = text.Trim();
				if (!inner.StartsWith("[") || !inner.EndsWith("]"))
				{
					throw new FormatException("expected [a, b, ...] or a block of `- value` lines");
				}
				inner = inner.Substring(1, inner.Length - 2).Trim();
				List<object> items = new List<object>();
				if (inner.Length > 0)
				{
					foreach (string part in inner.Split(','))
					{
						items.Add(ReadValue(elemType, part.Trim(), null, ctx));
					}
				}
				return MakeList(type, elemType, items);
			}
			if (type.IsValueType)
			{
				return ReadNumbers(type, text);
			}
			throw new FormatException("cannot read a " + type.Name + " from `" + text + "`");
		}

		static object MakeList(Type type, Type elem, List<object> items)
		{
			if (type.IsArray)
			{
				Array a = Array.CreateInstance(elem, items.Count);
				for (int i = 0; i < items.Count; i++)
				{
					a.SetValue(items[i], i);
				}
				return a;
			}
			IList list = (IList)Activator.CreateInstance(type);
			foreach (object o in items)
			{
				list.Add(o);
			}
			return list;
		}

		static Object ReadReference(Type type, string text, Context ctx)
		{
			string word = Word(text);
			string path = Rest(text);
			if (word == "ref")
			{
				if (ctx.root == null)
				{
					throw new FormatException("`ref` is only for objects of the same prefab");
				}
				Transform t = path == "." ? ctx.root.m_transform : ctx.root.m_transform.Find(path);
				int sp = path.LastIndexOf(' ');
				Type named = t == null && sp > 0 ? ResolveType(path.Substring(sp + 1)) : null;
				if (named != null && type.IsAssignableFrom(named))
				{
					// `ref <path> Type`: the component of that type (for a field typed MonoBehaviour, Component ...)
					path = path.Substring(0, sp).Trim();
					t = path == "." ? ctx.root.m_transform : ctx.root.m_transform.Find(path);
					type = named;
				}
				if (t == null)
				{
					throw new FormatException("no object " + path + " in this prefab");
				}
				if (type.IsInstanceOfType(t.m_gameObject))
				{
					return t.m_gameObject;
				}
				Object found = PlainAsset.Pick(t.m_gameObject, type);
				if (found == null)
				{
					throw new FormatException(path + " has no " + type.Name);
				}
				return found;
			}
			if (word == "asset")
			{
				Object asset = Load(Path.Combine(EngineHost.SrcFolder, path), ctx.cache) ?? BlankArt(path, type);
				if (asset == null)
				{
					throw new FormatException("no asset file " + path);
				}
				Object found = Pick(asset, type);
				if (found == null)
				{
					throw new FormatException(path + " is not a " + type.Name);
				}
				return found;
			}
			throw new FormatException("expected null, new, ref <path> or asset <path>");
		}

		// A value type built from numbers: Vector2/3/4, Quaternion, Color, Color32, Rect ... (a constructor taking that many).
		static object ReadNumbers(Type type, string text)
		{
			string[] parts = text.Split(new char[] { ' ', '\t', ',' }, StringSplitOptions.RemoveEmptyEntries);
			foreach (ConstructorInfo ctor in type.GetConstructors())
			{
				ParameterInfo[] ps = ctor.GetParameters();
				if (ps.Length != parts.Length)
				{
					continue;
				}
				bool numeric = true;
				foreach (ParameterInfo p in ps)
				{
					numeric &= p.ParameterType.IsPrimitive && p.ParameterType != typeof(bool) && p.ParameterType != typeof(char);
				}
				if (!numeric)
				{
					continue;
				}
				object[] args = new object[ps.Length];
				for (int i = 0; i < ps.Length; i++)
				{
					args[i] = Convert.ChangeType(parts[i], ps[i].ParameterType, CultureInfo.InvariantCulture);
				}
				return ctor.Invoke(args);
			}
			if (parts.Length == 1)
			{
				MethodInfo implicitInt = type.GetMethod("op_Implicit", new Type[] { typeof(int) });
				if (implicitInt != null && implicitInt.ReturnType == type)
				{
					return implicitInt.Invoke(null, new object[] { int.Parse(parts[0], CultureInfo.InvariantCulture) });
				}
			}
			throw new FormatException("cannot read a " + type.Name + " from `" + text + "`");
		}

		static string Unquote(string text)
		{
			if (text.Length < 2 || text[0] != '"' || text[text.Length - 1] != '"')
			{
				return text;
			}
			StringBuilder sb = new StringBuilder();
			for (int i = 1; i < text.Length - 1; i++)
			{
				char c = text[i];
				if (c == '\\' && i + 1 < text.Length - 1)
				{
					char e = text[++i];
					sb.Append(e == 'n' ? '\n' : e == 't' ? '\t' : e);
				}
				else
				{
					sb.Append(c);
				}
			}
			return sb.ToString();
		}

		internal static Type ResolveType(string name)
		{
			Type found;
			if (s_types.TryGetValue(name, out found))
			{
				return found;
			}
			for (int pass = 0; pass < 2 && found == null; pass++)
			{
				if (pass == 1)
				{
					LoadReferences();
				}
				foreach (string candidate in new string[] { name, "UnityEngine." + name })
				{
					foreach (Assembly asm in AppDomain.CurrentDomain.GetAssemblies())
					{
						found = asm.GetType(candidate);
						if (found != null)
						{
							break;
						}
					}
					if (found != null)
					{
						break;
					}
				}
			}
			s_types[name] = found;
			return found;
		}

		// Unity knows every script assembly; here the program's references (and theirs) are loaded when first needed.
		static void LoadReferences()
		{
			Queue<Assembly> todo = new Queue<Assembly>(AppDomain.CurrentDomain.GetAssemblies());
			HashSet<string> seen = new HashSet<string>();
			while (todo.Count > 0)
			{
				foreach (AssemblyName reference in todo.Dequeue().GetReferencedAssemblies())
				{
					if (!seen.Add(reference.FullName))
					{
						continue;
					}
					try
					{
						todo.Enqueue(Assembly.Load(reference));
					}
					catch (Exception)
					{
					}
				}
			}
		}

		static string Word(string text)
		{
			int sp = text.IndexOf(' ');
			return sp < 0 ? text : text.Substring(0, sp);
		}

		static string Rest(string text)
		{
			int sp = text.IndexOf(' ');
			return sp < 0 ? string.Empty : text.Substring(sp + 1).Trim();
		}

		static void Error(Context ctx, int line, string message)
		{
			Debug.LogError(ctx.file + "(" + line + "): " + message);
		}

		static List<Node> Parse(string file)
		{
			List<Node> top = new List<Node>();
			List<Node> stack = new List<Node>();
			string[] lines = File.ReadAllLines(file);
			for (int i = 0; i < lines.Length; i++)
			{
				string raw = lines[i];
				string text = raw.Trim();
				if (text.Length == 0 || text.StartsWith("#"))
				{
					continue;
				}
				int indent = 0;
				foreach (char c in raw)
				{
					if (c == ' ')
					{
						indent++;
					}
					else if (c == '\t')
					{
						indent += 4;
					}
					else
					{
						break;
					}
				}
				Node n = new Node();
				n.indent = indent;
				n.line = i + 1;
				n.text = text;
				while (stack.Count > 0 && stack[stack.Count - 1].indent >= indent)
				{
					stack.RemoveAt(stack.Count - 1);
				}
				if (stack.Count == 0)
				{
					top.Add(n);
				}
				else
				{
					stack[stack.Count - 1].children.Add(n);
				}
				stack.Add(n);
			}
			return top;
		}
	}

	// The loaded assets: Resources' cache (AssetBundles keep their own) and the set of all loaded asset objects.
	internal static class Assets
	{
		internal static Dictionary<string, Object> s_resources = new Dictionary<string, Object>();
		static HashSet<Object> s_all = new HashSet<Object>();

		internal static void Add(Object o)
		{
			s_all.Add(o);
		}

		internal static bool IsAsset(Object o)
		{
			if (o is GameObject)
			{
				return !((GameObject)o).m_live;
			}
			if (o is Component)
			{
				return ((Component)o).m_gameObject != null && !((Component)o).m_gameObject.m_live;
			}
			return s_all.Contains(o);
		}

		internal static void Forget(Object o)
		{
			s_all.Remove(o);
			foreach (KeyValuePair<string, Object> pair in new List<KeyValuePair<string, Object>>(s_resources))
			{
				if (pair.Value == (object)o)
				{
					s_resources.Remove(pair.Key);
				}
			}
		}

		internal static void MarkDestroyed(Object o)
		{
			GameObject go = o as GameObject;
			if (go != null)
			{
				foreach (Component c in go.m_components)
				{
					c.m_destroyed = true;
				}
				foreach (Transform child in go.m_transform.m_children)
				{
					MarkDestroyed(child.m_gameObject);
				}
			}
			o.m_destroyed = true;
			Forget(o);
		}

		internal static void Reset()
		{
			s_resources.Clear();
			s_all.Clear();
		}
	}

	// Unity's serialization rules, as far as Instantiate and the placeholders need them.
	internal static class Serialization
	{
		internal const int PlaceholderDepth = 3;

		static Dictionary<Type, FieldInfo[]> s_serialized = new Dictionary<Type, FieldInfo[]>();
		static Dictionary<Type, FieldInfo[]> s_allFields = new Dictionary<Type, FieldInfo[]>();

		const BindingFlags Declared = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		internal static bool IsEngineType(Type t)
		{
			return t.Assembly == typeof(Object).Assembly;
		}

		static bool IsBase(Type t)
		{
			return t == typeof(object) || t == typeof(ValueType) || t == typeof(Object) || t == typeof(Component)
				|| t == typeof(Behaviour) || t == typeof(MonoBehaviour) || t == typeof(ScriptableObject);
		}

		internal static bool IsList(Type t)
		{
			return t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);
		}

		// The element type of an array or List<T>, else null.
		internal static Type ElementType(Type t)
		{
			if (t.IsArray)
			{
				return t.GetElementType();
			}
			return IsList(t) ? t.GetGenericArguments()[0] : null;
		}

		// A [Serializable] class or struct of the game or a plug-in.
		static bool IsPlain(Type t)
		{
			return !t.IsPrimitive && !t.IsEnum && !t.IsAbstract && !t.IsGenericType && !t.IsArray && t != typeof(string)
				&& !typeof(Object).IsAssignableFrom(t) && t.IsDefined(typeof(SerializableAttribute), false)
				&& t.Assembly != typeof(object).Assembly && !IsEngineType(t);
		}

		static bool IsSerializable(Type t)
		{
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t))
			{
				return true;
			}
			Type elem = ElementType(t);
			if (elem != null)
			{
				return (!t.IsArray || t.GetArrayRank() == 1) && ElementType(elem) == null && IsSerializable(elem);
			}
			if (IsEngineType(t))
			{
				return t.IsValueType || t.IsDefined(typeof(SerializableAttribute), false);
			}
			return IsPlain(t);
		}

		// Fields Unity serializes: public or [SerializeField], not static/readonly/[NonSerialized], of a serializable type.
		internal static FieldInfo[] SerializedFields(Type type)
		{
			FieldInfo[] result;
			if (s_serialized.TryGetValue(type, out result))
			{
				return result;
			}
			List<FieldInfo> list = new List<FieldInfo>();
			for (Type t = type; t != null && !IsBase(t); t = t.BaseType)
			{
				foreach (FieldInfo f in t.GetFields(Declared))
				{
					if (f.IsInitOnly || f.IsLiteral || f.IsDefined(typeof(NonSerializedAttribute), false))
					{
						continue;
					}
					if ((f.IsPublic || f.IsDefined(typeof(SerializeField), true)) && IsSerializable(f.FieldType))
					{
						list.Add(f);
					}
				}
			}
			result = list.ToArray();
			s_serialized[type] = result;
			return result;
		}

		// Every instance field (for the engine's own classes, whose state Instantiate copies whole).
		static FieldInfo[] AllFields(Type type)
		{
			FieldInfo[] result;
			if (s_allFields.TryGetValue(type, out result))
			{
				return result;
			}
			List<FieldInfo> list = new List<FieldInfo>();
			for (Type t = type; t != null && !IsBase(t); t = t.BaseType)
			{
				foreach (FieldInfo f in t.GetFields(Declared))
				{
					if (!f.IsLiteral)
					{
						list.Add(f);
					}
				}
			}
			result = list.ToArray();
			s_allFields[type] = result;
			return result;
		}

		internal static object CreateInstanceAny(Type t)
		{
			if (t.IsValueType || t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
			{
				return Activator.CreateInstance(t, true);
			}
			return System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t);
		}

		// Copies src's fields onto dst (same type): serialized fields, or all fields for an engine class.
		internal static void CopyFields(object src, object dst, Dictionary<Object, Object> map)
		{
			bool engine = IsEngineType(src.GetType());
			foreach (FieldInfo f in engine ? AllFields(src.GetType()) : SerializedFields(src.GetType()))
			{
				f.SetValue(dst, CopyValue(f.GetValue(src), map, 0, engine));
			}
		}

		static object CopyValue(object v, Dictionary<Object, Object> map, int depth, bool shallow)
		{
			if (v == null)
			{
				return null;
			}
			Object o = v as Object;
			if (!ReferenceEquals(o, null))
			{
				Object mapped;
				return map.TryGetValue(o, out mapped) ? mapped : o;
			}
			Type t = v.GetType();
			if (t.IsPrimitive || t.IsEnum || v is string)
			{
				return v;
			}
			if (t.IsArray && t.GetArrayRank() == 1)
			{
				Array a = (Array)v;
				Array n = Array.CreateInstance(t.GetElementType(), a.Length);
				for (int i = 0; i < a.Length; i++)
				{
					n.SetValue(CopyValue(a.GetValue(i), map, depth + 1, shallow), i);
				}
				return n;
			}
			if (IsList(t))
			{
				IList n = (IList)Activator.CreateInstance(t);
				foreach (object x in (IList)v)
				{
					n.Add(CopyValue(x, map, depth + 1, shallow));
				}
				return n;
			}
			if (!shallow && IsPlain(t) && depth < 8)
			{
				object n = CreateInstanceAny(t);
				foreach (FieldInfo f in SerializedFields(t))
				{
					f.SetValue(n, CopyValue(f.GetValue(v), map, depth + 1, false));
				}
				return n;
			}
			return v;
		}

		// Fills the serialized fields of `target` that are null and not in `set` (owner: the GameObject that
		// placeholder objects hang under; null for a ScriptableObject).
		internal static void FillPlaceholders(object target, GameObject owner, HashSet<string> set, int depth)
		{
			Type type = target.GetType();
			if (IsEngineType(type))
			{
				return;
			}
			foreach (FieldInfo f in SerializedFields(type))
			{
				if (set != null && set.Contains(f.Name))
				{
					continue;
				}
				object current = f.GetValue(target);
				if (current != null)
				{
					if (IsPlain(f.FieldType) && !f.FieldType.IsValueType && depth > 0)
					{
						FillPlaceholders(current, owner, null, depth - 1);
					}
					continue;
				}
				object v = Placeholder(f.FieldType, f.Name, owner, depth);
				if (v != null)
				{
					f.SetValue(target, v);
				}
			}
		}

		// The value a scene load gives a serialized field left unset.
		internal static object Placeholder(Type type, string name, GameObject owner, int depth)
		{
			if (type == typeof(string))
			{
				return string.Empty;
			}
			Type elem = ElementType(type);
			if (elem != null)
			{
				return type.IsArray ? Array.CreateInstance(elem, 0) : Activator.CreateInstance(type);
			}
			if (depth <= 0 || type.IsAbstract || type.IsInterface || IsBase(type) || type == typeof(AssetBundle))
			{
				return null;
			}
			if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
			{
				GameObject go = new GameObject(name);
				if (owner != null)
				{
					go.m_transform.SetParent(owner.m_transform, false);
					go.layer = owner.layer;
				}
				if (type == typeof(GameObject))
				{
					return go;
				}
				if (type == typeof(Transform))
				{
					return go.m_transform;
				}
				Component c = go.AddComponent(type);
				if (c != null)
				{
					FillPlaceholders(c, go, null, depth - 1);
				}
				return c;
			}
			if (typeof(ScriptableObject).IsAssignableFrom(type))
			{
				ScriptableObject so = ScriptableObject.CreateInstance(type);
				FillPlaceholders(so, null, null, depth - 1);
				return so;
			}
			if (typeof(Object).IsAssignableFrom(type))
			{
				return (Object)CreateInstanceAny(type);
			}
			if (IsPlain(type) && !type.IsValueType)
			{
				object o = CreateInstanceAny(type);
				FillPlaceholders(o, owner, null, depth - 1);
				return o;
			}
			return null;
		}
	}
}
