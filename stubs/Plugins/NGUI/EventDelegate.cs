// Stands in for NGUI's EventDelegate: a serializable (target, method name, parameters) call made by reflection.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

[Serializable]
public class EventDelegate
{
	[Serializable]
	public class Parameter
	{
		public UnityEngine.Object obj;
		public string field;

		// The object itself, or the named field/property of it.
		public object value
		{
			get
			{
				if (obj == null || string.IsNullOrEmpty(this.field))
				{
					return obj;
				}
				Type t = obj.GetType();
				FieldInfo f = t.GetField(this.field, Flags);
				if (f != null)
				{
					return f.GetValue(obj);
				}
				PropertyInfo p = t.GetProperty(this.field, Flags);
				return p != null ? p.GetValue(obj, null) : null;
			}
		}
	}

	const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

	[SerializeField] MonoBehaviour mTarget;
	[SerializeField] string mMethodName;
	[SerializeField] Parameter[] mParameters;

	public EventDelegate()
	{
	}

	public EventDelegate(MonoBehaviour target, string methodName)
	{
		mTarget = target;
		mMethodName = methodName;
		MethodInfo m = FindMethod();
		ParameterInfo[] ps = m != null ? m.GetParameters() : new ParameterInfo[0];
		mParameters = new Parameter[ps.Length];
		for (int i = 0; i < ps.Length; i++)
		{
			mParameters[i] = new Parameter();
		}
	}

	public MonoBehaviour target
	{
		get { return mTarget; }
	}

	public string methodName
	{
		get { return mMethodName; }
	}

	public Parameter[] parameters
	{
		get { return mParameters; }
	}

	MethodInfo FindMethod()
	{
		if (mTarget == null || string.IsNullOrEmpty(mMethodName))
		{
			return null;
		}
		for (Type t = mTarget.GetType(); t != null; t = t.BaseType)
		{
			MethodInfo m = t.GetMethod(mMethodName, Flags | BindingFlags.DeclaredOnly);
			if (m != null)
			{
				return m;
			}
		}
		return null;
	}

	// Calls the method on a live target; false when there is nothing to call.
	public bool Execute()
	{
		MethodInfo m = FindMethod();
		if (m == null)
		{
			return false;
		}
		ParameterInfo[] ps = m.GetParameters();
		object[] args = new object[ps.Length];
		for (int i = 0; i < ps.Length; i++)
		{
			args[i] = mParameters != null && i < mParameters.Length ? mParameters[i].value : null;
		}
		m.Invoke(mTarget, args);
		return true;
	}

	public static void Execute(List<EventDelegate> list)
	{
		if (list == null)
		{
			return;
		}
		// A callee may change the list while it runs.
		foreach (EventDelegate del in list.ToArray())
		{
			if (del != null)
			{
				del.Execute();
			}
		}
	}
}
