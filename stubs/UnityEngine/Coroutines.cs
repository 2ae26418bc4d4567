// Stand-in for Unity's coroutine types: Coroutine, YieldInstruction, WaitForSeconds, WaitForEndOfFrame,
// CustomYieldInstruction, AsyncOperation and ResourceRequest. The runtime (EngineHost.cs) resumes them.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class YieldInstruction
	{
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour m_owner;
		internal IEnumerator m_routine;
		internal string m_methodName;
		internal bool m_done;
		internal object m_wait;			// what the routine yielded last
		internal double m_resumeAt;		// for WaitForSeconds, on the scaled clock
		internal int m_lastFrame;		// the frame it last ran in
		internal List<Coroutine> m_waiters;

		internal Coroutine()
		{
		}
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal float m_Seconds;

		public WaitForSeconds(float seconds)
		{
			m_Seconds = seconds;
		}
	}

	public sealed class WaitForEndOfFrame : YieldInstruction
	{
	}

	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }

		public object Current
		{
			get { return null; }
		}

		public bool MoveNext()
		{
			return keepWaiting;
		}

		public void Reset()
		{
		}
	}

	// A scene load or an asset request that completes on a later frame (the runtime advances it).
	public class AsyncOperation : YieldInstruction
	{
		internal bool m_isDone;
		internal float m_progress;
		internal bool m_allowSceneActivation = true;
		internal int m_startFrame;

		internal AsyncOperation()
		{
			m_startFrame = Time.frameCount;
		}

		public bool isDone
		{
			get { return m_isDone; }
		}

		public float progress
		{
			get { return m_progress; }
		}

		public bool allowSceneActivation
		{
			get { return m_allowSceneActivation; }
			set { m_allowSceneActivation = value; }
		}
	}

	public class ResourceRequest : AsyncOperation
	{
		internal Object m_asset;
		internal string m_path;
		internal Type m_type;

		internal ResourceRequest()
		{
		}

		public Object asset
		{
			get { return m_asset; }
		}
	}
}
