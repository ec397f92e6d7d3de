// Not a stand-in for any library: the shared record of what the service stand-ins (analytics,
// attribution, crash log, ads, store, share) were asked to do, printed and kept for tests to read.
using System.Collections.Generic;
using UnityEngine;

public static class StandInLog
{
	private static readonly List<string> s_entries = new List<string>();

	/// <summary>A copy of every entry so far, oldest first, each "Service: what happened".</summary>
	public static List<string> Entries
	{
		get { lock (s_entries) { return new List<string>(s_entries); } }
	}

	public static void Clear()
	{
		lock (s_entries) { s_entries.Clear(); }
	}

	internal static void Record(string service, string line)
	{
		string entry = service + ": " + line;
		lock (s_entries) { s_entries.Add(entry); }
		Debug.Log("[" + service + "] " + line);
	}
}
