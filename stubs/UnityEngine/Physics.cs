// Stand-in for Unity's trigger physics: SphereCollider/BoxCollider on objects; each frame the overlaps of active
// colliders (at least one a trigger; world position and scale, boxes axis-aligned) send OnTriggerEnter/OnTriggerExit
// to the MonoBehaviours of both objects. No rigid bodies: a pair needs none (colliders of one object, or of an
// object and its parents/children, never meet). The project's layer collision matrix: the NGUI layer's colliders
// (the UI's touch boxes) meet no other layer's (the field's).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Collider : Component
	{
		public bool enabled { get; set; } = true;
		public bool isTrigger { get; set; }
	}

	public class SphereCollider : Collider
	{
		public Vector3 center { get; set; }
		public float radius { get; set; } = 0.5f;
	}

	public class BoxCollider : Collider
	{
		public Vector3 center { get; set; }
		public Vector3 size { get; set; } = Vector3.one;
	}

	public static class Physics
	{
		static Dictionary<long, KeyValuePair<Collider, Collider>> s_touching = new Dictionary<long, KeyValuePair<Collider, Collider>>();

		internal static void Reset()
		{
			s_touching.Clear();
		}

		static bool Active(Collider c)
		{
			return !c.m_destroyed && c.enabled && c.m_gameObject.m_live && c.m_gameObject.activeInHierarchy;
		}

		internal static void Simulate()
		{
			List<Collider> cols = Runtime.s_colliders.FindAll(Active);
			int ui = LayerMask.NameToLayer("NGUI");
			Dictionary<long, KeyValuePair<Collider, Collider>> now = new Dictionary<long, KeyValuePair<Collider, Collider>>();
			for (int i = 0; i < cols.Count; i++)
			{
				for (int j = i + 1; j < cols.Count; j++)
				{
					Collider a = cols[i], b = cols[j];
					if ((!a.isTrigger && !b.isTrigger) || a.transform.IsChildOf(b.transform) || b.transform.IsChildOf(a.transform)
						|| (a.m_gameObject.layer == ui) != (b.m_gameObject.layer == ui))
					{
						continue;
					}
					if (Overlap(a, b))
					{
						now[Key(a, b)] = new KeyValuePair<Collider, Collider>(a, b);
					}
				}
			}
			Dictionary<long, KeyValuePair<Collider, Collider>> before = s_touching;
			s_touching = now;
			foreach (KeyValuePair<long, KeyValuePair<Collider, Collider>> pair in now)
			{
				if (!before.ContainsKey(pair.Key))
				{
					Send(pair.Value, "OnTriggerEnter");
				}
			}
			foreach (KeyValuePair<long, KeyValuePair<Collider, Collider>> pair in before)
			{
				if (!now.ContainsKey(pair.Key) && Active(pair.Value.Key) && Active(pair.Value.Value))
				{
					Send(pair.Value, "OnTriggerExit");
				}
			}
		}

		static long Key(Collider a, Collider b)
		{
			int x = a.GetInstanceID(), y = b.GetInstanceID();
			return x < y ? ((long)x << 32) | (uint)y : ((long)y << 32) | (uint)x;
		}

		static void Send(KeyValuePair<Collider, Collider> pair, string message)
		{
			Messages.SendToObject(pair.Key.m_gameObject, message, pair.Value);
			if (!pair.Value.m_destroyed)
			{
				Messages.SendToObject(pair.Value.m_gameObject, message, pair.Key);
			}
		}

		static Vector3 Center(Collider c)
		{
			Vector3 local = c is SphereCollider ? ((SphereCollider)c).center : ((BoxCollider)c).center;
			return c.transform.TransformPoint(local);
		}

		static Vector3 Abs(Vector3 v)
		{
			return new Vector3(Math.Abs(v.x), Math.Abs(v.y), Math.Abs(v.z));
		}

		static float Radius(SphereCollider s)
		{
			Vector3 sc = Abs(s.transform.lossyScale);
			return s.radius * Math.Max(sc.x, Math.Max(sc.y, sc.z));
		}

		static Vector3 HalfSize(BoxCollider b)
		{
			return Abs(Vector3.Scale(b.size, b.transform.lossyScale)) * 0.5f;
		}

		static bool Overlap(Collider a, Collider b)
		{
			if (!(a is SphereCollider || a is BoxCollider) || !(b is SphereCollider || b is BoxCollider))
			{
				return false;
			}
			Vector3 ca = Center(a), cb = Center(b);
			if (a is SphereCollider && b is SphereCollider)
			{
				float r = Radius((SphereCollider)a) + Radius((SphereCollider)b);
				return (ca - cb).sqrMagnitude < r * r;
			}
			if (a is BoxCollider && b is BoxCollider)
			{
				Vector3 ha = HalfSize((BoxCollider)a), hb = HalfSize((BoxCollider)b);
				return Math.Abs(ca.x - cb.x) < ha.x + hb.x && Math.Abs(ca.y - cb.y) < ha.y + hb.y && Math.Abs(ca.z - cb.z) < ha.z + hb.z;
			}
			SphereCollider s = (a as SphereCollider) ?? (SphereCollider)b;
			BoxCollider box = (a as BoxCollider) ?? (BoxCollider)b;
			Vector3 sc = Center(s), bc = Center(box), h = HalfSize(box);
			Vector3 closest = new Vector3(Clamp(sc.x, bc.x - h.x, bc.x + h.x), Clamp(sc.y, bc.y - h.y, bc.y + h.y), Clamp(sc.z, bc.z - h.z, bc.z + h.z));
			float rs = Radius(s);
			return (sc - closest).sqrMagnitude < rs * rs;
		}

		static float Clamp(float v, float lo, float hi)
		{
			return v < lo ? lo : (v > hi ? hi : v);
		}
	}
}
