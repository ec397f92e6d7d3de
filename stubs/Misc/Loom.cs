// Stand-in for Loom, the main-thread dispatcher script that Unity games copy in from the Unity community
// (outside code, not in this repository): work queued from any thread runs in the runner's next Update.
using System;
using System.Collections.Generic;
using UnityEngine;

public class Loom : MonoBehaviour
{
	private static readonly List<Action> s_queue = new List<Action>();
	private static Loom s_current;

	/// <summary>Creates the runner object on first use; call it on the main thread.</summary>
	public static void Initialize()
	{
		if (s_current != null)
		{
			return;
		}
		if (!ReferenceEquals(s_current, null))
		{
			// The previous runner was destroyed with its world: its pending work goes with it.
			lock (s_queue) { s_queue.Clear(); }
		}
		GameObject go = new GameObject("Loom");
		DontDestroyOnLoad(go);
		s_current = go.AddComponent<Loom>();
	}

	/// <summary>Safe from any thread; the action runs in the runner's next Update.</summary>
	public static void QueueOnMainThread(Action action)
	{
		if (action == null)
		{
			return;
		}
		lock (s_queue) { s_queue.Add(action); }
	}

	private void Awake()
	{
		if (s_current == null)
		{
			s_current = this;
		}
	}

	private void Update()
	{
		if (s_current != this)
		{
			return;
		}
		Action[] batch;
		lock (s_queue)
		{
			if (s_queue.Count == 0)
			{
				return;
			}
			batch = s_queue.ToArray();
			s_queue.Clear();
		}
		foreach (Action action in batch)
		{
			try
			{
				action();
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
		}
	}

	private void OnDestroy()
	{
		if (ReferenceEquals(s_current, this))
		{
			s_current = null;
			lock (s_queue) { s_queue.Clear(); }
		}
	}
}
