// Stand-in for iTween (the tween library): a component that moves, rotates or tweens a value on its object over time, then calls oncomplete.
using System;
using System.Collections;
using System.Globalization;
using UnityEngine;

public class iTween : MonoBehaviour
{
	public enum EaseType { linear, easeOutExpo, easeInOutExpo, easeInQuint, easeOutQuint, easeInOutBack }
	public enum LoopType { none, loop, pingPong }

	string method;
	Hashtable args;
	float time, delay, elapsed;
	EaseType easeType;
	LoopType loopType;
	bool isLocal, started, reverse;
	Vector3 from, to;
	Quaternion baseRotation;

	public static Hashtable Hash(params object[] args)
	{
		Hashtable hash = new Hashtable(args.Length / 2);
		for (int i = 0; i + 1 < args.Length; i += 2)
		{
			hash[args[i]] = args[i + 1];
		}
		return hash;
	}

	public static void MoveTo(GameObject target, Vector3 position, float time) { MoveTo(target, Hash("position", position, "time", time)); }
	public static void MoveTo(GameObject target, Hashtable args) { Launch(target, args, "moveto"); }
	public static void MoveBy(GameObject target, Vector3 amount, float time) { MoveBy(target, Hash("amount", amount, "time", time)); }
	public static void MoveBy(GameObject target, Hashtable args) { Launch(target, args, "moveby"); }
	public static void RotateTo(GameObject target, Vector3 rotation, float time) { RotateTo(target, Hash("rotation", rotation, "time", time)); }
	public static void RotateTo(GameObject target, Hashtable args) { Launch(target, args, "rotateto"); }
	public static void RotateAdd(GameObject target, Hashtable args) { Launch(target, args, "rotateadd"); }
	public static void RotateBy(GameObject target, Hashtable args) { Launch(target, args, "rotateby"); }
	public static void ValueTo(GameObject target, Hashtable args) { Launch(target, args, "valueto"); }

	// 同じ種類(移動/回転)の先行 tween は止めて, 新しい tween を対象に付ける.
	static void Launch(GameObject target, Hashtable raw, string method)
	{
		Hashtable args = new Hashtable();
		foreach (DictionaryEntry e in raw)
		{
			args[e.Key.ToString().ToLowerInvariant()] = e.Value;
		}
		if (method != "valueto")
		{
			foreach (iTween other in target.GetComponents<iTween>())
			{
				if (other.args != null && other.method.Substring(0, 4) == method.Substring(0, 4))
				{
					other.args = null;
					Destroy(other);
				}
			}
		}
		iTween tween = target.AddComponent<iTween>();
		tween.method = method;
		tween.args = args;
		tween.time = tween.Float("time", 1f);
		tween.delay = tween.Float("delay", 0f);
		tween.isLocal = args["islocal"] is bool && (bool)args["islocal"];
		tween.easeType = args["easetype"] is string ? (EaseType)Enum.Parse(typeof(EaseType), (string)args["easetype"], true) : args.Contains("easetype") ? (EaseType)args["easetype"] : EaseType.easeOutExpo;
		tween.loopType = args["looptype"] is string ? (LoopType)Enum.Parse(typeof(LoopType), (string)args["looptype"], true) : args.Contains("looptype") ? (LoopType)args["looptype"] : LoopType.none;
	}

	float Float(string key, float def)
	{
		return args.Contains(key) ? Convert.ToSingle(args[key], CultureInfo.InvariantCulture) : def;
	}

	Vector3 Axes(Vector3 v)
	{
		return new Vector3(Float("x", v.x), Float("y", v.y), Float("z", v.z));
	}

	// 遅延の後, 開始値と目標値を決める.
	void Begin()
	{
		Transform t = transform;
		switch (method)
		{
			case "moveto":
				from = isLocal ? t.localPosition : t.position;
				to = Axes(args.Contains("position") ? (Vector3)args["position"] : from);
				break;
			case "moveby":
				from = t.position;
				to = from + t.rotation * Axes(args.Contains("amount") ? (Vector3)args["amount"] : Vector3.zero);
				break;
			case "rotateto":
				from = (isLocal ? t.localRotation : t.rotation).eulerAngles;
				Vector3 target = Axes(args.Contains("rotation") ? (Vector3)args["rotation"] : from);
				to = from + new Vector3(Shortest(target.x - from.x), Shortest(target.y - from.y), Shortest(target.z - from.z));
				break;
			case "rotateadd":
			case "rotateby":
				baseRotation = t.localRotation;
				from = Vector3.zero;
				to = Axes(args.Contains("amount") ? (Vector3)args["amount"] : Vector3.zero) * (method == "rotateby" ? 360f : 1f);
				break;
			case "valueto":
				from = new Vector3(Float("from", 0f), 0f, 0f);
				to = new Vector3(Float("to", 0f), 0f, 0f);
				break;
		}
	}

	// -180..180 度の最短の回転量.
	static float Shortest(float delta)
	{
		return ((delta % 360f) + 540f) % 360f - 180f;
	}

	void Apply(float p)
	{
		Vector3 v = from + (to - from) * Ease(p);
		Transform t = transform;
		switch (method)
		{
			case "moveto":
			case "moveby":
				if (isLocal && method == "moveto")
				{
					t.localPosition = v;
				}
				else
				{
					t.position = v;
				}
				break;
			case "rotateto":
				if (isLocal)
				{
					t.localRotation = Quaternion.Euler(v);
				}
				else
				{
					t.rotation = Quaternion.Euler(v);
				}
				break;
			case "rotateadd":
			case "rotateby":
				t.localRotation = baseRotation * Quaternion.Euler(v);
				break;
			case "valueto":
				Callback("onupdate", v.x);
				break;
		}
	}

	void Callback(string key, object value)
	{
		if (args[key] is string)
		{
			GameObject target = args[key + "target"] as GameObject;
			(target != null ? target : gameObject).SendMessage((string)args[key], value, SendMessageOptions.DontRequireReceiver);
		}
	}

	void Update()
	{
		if (args == null)
		{
			return;
		}
		if (delay > 0f)
		{
			delay -= Time.deltaTime;
			return;
		}
		if (!started)
		{
			Begin();
			started = true;
		}
		elapsed += Time.deltaTime;
		float p = time > 0f ? Mathf.Clamp01(elapsed / time) : 1f;
		Apply(reverse ? 1f - p : p);
		if (p < 1f)
		{
			return;
		}
		Callback("oncomplete", args["oncompleteparams"]);
		if (loopType == LoopType.none)
		{
			Destroy(this);
			return;
		}
		elapsed = 0f;
		reverse = loopType == LoopType.pingPong && !reverse;
	}

	float Ease(float t)
	{
		switch (easeType)
		{
			case EaseType.easeOutExpo:
				return t >= 1f ? 1f : 1f - MathF.Pow(2f, -10f * t);
			case EaseType.easeInOutExpo:
				if (t <= 0f || t >= 1f)
				{
					return t <= 0f ? 0f : 1f;
				}
				return t < 0.5f ? 0.5f * MathF.Pow(2f, 20f * t - 10f) : 1f - 0.5f * MathF.Pow(2f, 10f - 20f * t);
			case EaseType.easeInQuint:
				return t * t * t * t * t;
			case EaseType.easeOutQuint:
				return 1f - MathF.Pow(1f - t, 5f);
			case EaseType.easeInOutBack:
				const float s = 1.70158f * 1.525f;
				float u = 2f * t;
				if (u < 1f)
				{
					return 0.5f * u * u * ((s + 1f) * u - s);
				}
				u -= 2f;
				return 0.5f * (u * u * ((s + 1f) * u + s) + 2f);
			default:
				return t;
		}
	}
}
