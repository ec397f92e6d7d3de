// Stand-in for Firebase Remote Config (Firebase.RemoteConfig): defaults set by the app, a fetch that
// reads a JSON object file (RemoteConfigStandIn.FilePath, else the VOXEL_REMOTE_CONFIG environment
// variable; no file means nothing is fetched), and fetched/active values kept per install under
// Application.persistentDataPath, as the SDK keeps them on the device.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;
using System.Threading.Tasks;
using UnityEngine;

namespace Firebase.RemoteConfig
{
	/// <summary>Host setting for the stand-in (not part of the SDK).</summary>
	public static class RemoteConfigStandIn
	{
		/// <summary>The file FetchAsync reads, e.g. {"subscription_screen":"brush_blue","bucket_use_count":3}.</summary>
		public static string FilePath;
	}

	public class ConfigSettings
	{
		public bool IsDeveloperMode { get; set; }
	}

	public struct ConfigValue
	{
		private static readonly string[] s_trueWords = { "1", "true", "t", "yes", "y", "on" };
		private static readonly string[] s_falseWords = { "", "0", "false", "f", "no", "n", "off" };

		private readonly string _value;

		internal ConfigValue(string value)
		{
			_value = value;
		}

		public string StringValue { get { return _value ?? string.Empty; } }

		public bool BooleanValue
		{
			get
			{
				string word = StringValue.Trim().ToLowerInvariant();
				if (Array.IndexOf(s_trueWords, word) >= 0) return true;
				if (Array.IndexOf(s_falseWords, word) >= 0) return false;
				throw new FormatException("Remote config value '" + StringValue + "' is not a boolean");
			}
		}
	}

	public static class FirebaseRemoteConfig
	{
		private const string STORE_FILE = "FirebaseRemoteConfig.json";
		private const string PATH_VARIABLE = "VOXEL_REMOTE_CONFIG";

		private static readonly object s_lock = new object();
		private static Dictionary<string, string> s_defaults = new Dictionary<string, string>();

		/// <summary>
		/// IsDeveloperMode is stored but never read, so fetches here are never throttled, whereas
		/// the SDK limits how often a device fetches unless developer mode is on.
		/// </summary>
		public static ConfigSettings Settings { get; set; } = new ConfigSettings();

		public static void SetDefaults(IDictionary<string, object> defaults)
		{
			Dictionary<string, string> values = new Dictionary<string, string>();
			foreach (KeyValuePair<string, object> pair in defaults)
			{
				values[pair.Key] = pair.Value is bool ? ((bool)pair.Value ? "true" : "false") : Convert.ToString(pair.Value, CultureInfo.InvariantCulture);
			}
			lock (s_lock) { s_defaults = values; }
		}

		/// <summary>The active (fetched and activated) value, else the default, else empty.</summary>
		public static ConfigValue GetValue(string key)
		{
			lock (s_lock)
			{
				string value;
				Stored stored = Load();
				if (stored.Active != null && stored.Active.TryGetValue(key, out value)) return new ConfigValue(value);
				if (s_defaults.TryGetValue(key, out value)) return new ConfigValue(value);
				return new ConfigValue(null);
			}
		}

		/// <summary>
		/// Reads the file on every call and has no cache expiration, unlike the SDK, which can
		/// answer from its cache instead of fetching.
		/// </summary>
		public static Task FetchAsync()
		{
			string path = RemoteConfigStandIn.FilePath ?? Environment.GetEnvironmentVariable(PATH_VARIABLE);
			if (string.IsNullOrEmpty(path) || !File.Exists(path))
			{
				StandInLog.Record("RemoteConfig", "fetch: no config file, nothing fetched");
				return Task.CompletedTask;
			}
			try
			{
				Dictionary<string, string> values = new Dictionary<string, string>();
				using (JsonDocument document = JsonDocument.Parse(File.ReadAllText(path)))
				{
					foreach (JsonProperty property in document.RootElement.EnumerateObject())
					{
						JsonElement v = property.Value;
						values[property.Name] = v.ValueKind == JsonValueKind.String ? v.GetString()
							: v.ValueKind == JsonValueKind.True ? "true"
							: v.ValueKind == JsonValueKind.False ? "false"
							: v.GetRawText();
					}
				}
				lock (s_lock)
				{
					Stored stored = Load();
					stored.Fetched = values;
					Save(stored);
				}
				StandInLog.Record("RemoteConfig", "fetched " + values.Count + " values from " + path);
				return Task.CompletedTask;
			}
			catch (Exception e)
			{
				StandInLog.Record("RemoteConfig", "fetch failed: " + e.Message);
				return Task.FromException(e);
			}
		}

		/// <summary>Makes the last fetched values active; false when there is nothing new.</summary>
		public static bool ActivateFetched()
		{
			lock (s_lock)
			{
				Stored stored = Load();
				if (stored.Fetched == null)
				{
					return false;
				}
				stored.Active = stored.Fetched;
				stored.Fetched = null;
				Save(stored);
			}
			StandInLog.Record("RemoteConfig", "activated fetched values");
			return true;
		}

		private class Stored
		{
			public Dictionary<string, string> Fetched { get; set; }
			public Dictionary<string, string> Active { get; set; }
		}

		private static string StorePath()
		{
			return Path.Combine(Application.persistentDataPath, STORE_FILE);
		}

		private static Stored Load()
		{
			string path = StorePath();
			return File.Exists(path) ? JsonSerializer.Deserialize<Stored>(File.ReadAllText(path)) : new Stored();
		}

		private static void Save(Stored stored)
		{
			Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(StorePath())));
			File.WriteAllText(StorePath(), JsonSerializer.Serialize(stored));
		}
	}
}
