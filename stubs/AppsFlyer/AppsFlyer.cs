// Stand-in for the AppsFlyer attribution SDK's AppsFlyer class: settings and events are printed and
// kept in StandInLog ("AppsFlyer: ..."); the AppsFlyer id is made once per install and kept in PlayerPrefs.
using System;
using System.Collections.Generic;
using UnityEngine;

public static class AppsFlyer
{
	private const string ID_KEY = "AppsFlyerStandIn.appsFlyerId";

	public static void setAppsFlyerKey(string key)
	{
		StandInLog.Record("AppsFlyer", "setAppsFlyerKey " + key);
	}

	public static void setIsDebug(bool shouldEnable)
	{
		StandInLog.Record("AppsFlyer", "setIsDebug " + shouldEnable);
	}

	public static void setAppID(string appleAppId)
	{
		StandInLog.Record("AppsFlyer", "setAppID " + appleAppId);
	}

	public static void init(string devKey, string callbackObject)
	{
		StandInLog.Record("AppsFlyer", "init (callbacks to '" + callbackObject + "')");
	}

	public static void trackRichEvent(string eventName, Dictionary<string, string> eventValues)
	{
		List<string> pairs = new List<string>();
		if (eventValues != null)
		{
			foreach (KeyValuePair<string, string> pair in eventValues)
			{
				pairs.Add(pair.Key + "=" + pair.Value);
			}
		}
		StandInLog.Record("AppsFlyer", "trackRichEvent " + eventName + (pairs.Count > 0 ? " {" + string.Join(", ", pairs) + "}" : ""));
	}

	public static string getAppsFlyerId()
	{
		string id = PlayerPrefs.GetString(ID_KEY, string.Empty);
		if (id.Length == 0)
		{
			id = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() + "-" + System.Random.Shared.NextInt64(1000000000000000000L, long.MaxValue);
			PlayerPrefs.SetString(ID_KEY, id);
			PlayerPrefs.Save();
		}
		return id;
	}
}
