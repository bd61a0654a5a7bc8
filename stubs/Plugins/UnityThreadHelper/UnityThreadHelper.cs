// Replacement for Unity Thread Helper: for repeatable runs a "thread" runs its work at once, on the caller's frame, and dispatched work runs on the next frame update.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace UnityThreading
{
	public class ActionThread
	{
		readonly Action action;

		internal ActionThread(Action action)
		{
			this.action = action;
		}

		// Never true: the work is done before Start returns.
		public bool IsAlive { get { return false; } }

		// Runs the work to its end. An exception ends only this work, as it would end only its thread.
		public void Start()
		{
			try
			{
				action();
			}
			catch (Exception e)
			{
				Debug.LogError(e.ToString());
			}
		}

		/// <summary>
		/// Empty in this stub: the work already ended inside Start, whereas the library's Abort
		/// stops its thread.
		/// </summary>
		public void Abort()
		{
		}
	}

	public class Dispatcher
	{
		readonly List<Action> queue = new List<Action>();

		// Queues the action for the main loop's next update.
		public void Dispatch(Action action)
		{
			queue.Add(action);
		}

		internal void ProcessTasks()
		{
			if (queue.Count == 0) return;
			Action[] actions = queue.ToArray();
			queue.Clear();
			for (int i = 0; i < actions.Length; i++) actions[i]();
		}
	}
}

public class UnityThreadHelper : MonoBehaviour
{
	static UnityThreadHelper instance;
	readonly UnityThreading.Dispatcher dispatcher = new UnityThreading.Dispatcher();

	// The helper's dispatcher: its work goes with the helper's object.
	public static UnityThreading.Dispatcher Dispatcher
	{
		get
		{
			EnsureHelper();
			return instance.dispatcher;
		}
	}

	static void EnsureHelper()
	{
		if (instance != null) return;
		GameObject go = new GameObject("[UnityThreadHelper]");
		DontDestroyOnLoad(go);
		instance = go.AddComponent<UnityThreadHelper>();
	}

	public static UnityThreading.ActionThread CreateThread(Action action, bool autoStartThread = true)
	{
		EnsureHelper();
		UnityThreading.ActionThread thread = new UnityThreading.ActionThread(action);
		if (autoStartThread) thread.Start();
		return thread;
	}

	void Update()
	{
		dispatcher.ProcessTasks();
	}
}
