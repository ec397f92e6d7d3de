// Stand-in for CodeStage Anti-Cheat Toolkit's ObscuredPrefs: values go to UnityEngine.PlayerPrefs
// under keys of its own ("ObscuredPrefs." + key), unencrypted.
using UnityEngine;

namespace CodeStage.AntiCheat.ObscuredTypes
{
	public static class ObscuredPrefs
	{
		private const string PREFIX = "ObscuredPrefs.";

		public static void SetInt(string key, int value)
		{
			// No tamper check runs here, unlike the toolkit's ObscuredPrefs, so a value edited
			// directly in PlayerPrefs reads back as edited.
			PlayerPrefs.SetInt(PREFIX + key, value);
		}

		public static int GetInt(string key, int defaultValue = 0)
		{
			return PlayerPrefs.GetInt(PREFIX + key, defaultValue);
		}

		public static void SetString(string key, string value)
		{
			PlayerPrefs.SetString(PREFIX + key, value);
		}

		public static string GetString(string key, string defaultValue = "")
		{
			return PlayerPrefs.GetString(PREFIX + key, defaultValue);
		}

		public static void SetBool(string key, bool value)
		{
			PlayerPrefs.SetInt(PREFIX + key, value ? 1 : 0);
		}

		public static bool GetBool(string key, bool defaultValue = false)
		{
			return PlayerPrefs.GetInt(PREFIX + key, defaultValue ? 1 : 0) != 0;
		}

		public static void DeleteKey(string key)
		{
			PlayerPrefs.DeleteKey(PREFIX + key);
		}

		public static void Save()
		{
			PlayerPrefs.Save();
		}
	}
}
