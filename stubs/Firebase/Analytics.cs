// Stand-in for Firebase Analytics (Firebase.Analytics): each event, user property and screen is
// printed and kept in StandInLog ("Firebase: ...") instead of being sent.
using System;
using System.Globalization;

namespace Firebase.Analytics
{
	public class Parameter
	{
		private readonly string _name;
		private readonly string _value;

		public Parameter(string parameterName, string parameterValue)
		{
			_name = parameterName;
			_value = parameterValue;
		}

		public Parameter(string parameterName, long parameterValue)
		{
			_name = parameterName;
			_value = parameterValue.ToString(CultureInfo.InvariantCulture);
		}

		public Parameter(string parameterName, double parameterValue)
		{
			_name = parameterName;
			_value = parameterValue.ToString(CultureInfo.InvariantCulture);
		}

		public override string ToString()
		{
			return _name + "=" + _value;
		}
	}

	public static class FirebaseAnalytics
	{
		public const string EventBeginCheckout = "begin_checkout";
		public const string EventSelectContent = "select_content";
		public const string EventShare = "share";
		public const string ParameterCurrency = "currency";
		public const string ParameterItemCategory = "item_category";
		public const string ParameterItemId = "item_id";
		public const string ParameterItemVariant = "item_variant";
		public const string ParameterQuantity = "quantity";
		public const string ParameterValue = "value";

		/// <summary>
		/// Kept only in memory and true at every start, whereas the SDK keeps this setting across
		/// launches; while false, nothing is recorded.
		/// </summary>
		private static volatile bool s_collectionEnabled = true;

		public static void SetAnalyticsCollectionEnabled(bool enabled)
		{
			s_collectionEnabled = enabled;
		}

		public static void LogEvent(string name)
		{
			// Any name is recorded here, while the SDK drops events with overlong names or
			// reserved prefixes.
			Record("LogEvent " + name);
		}

		public static void LogEvent(string name, params Parameter[] parameters)
		{
			Record("LogEvent " + name + "(" + string.Join(", ", Array.ConvertAll(parameters ?? new Parameter[0], p => p == null ? "null" : p.ToString())) + ")");
		}

		public static void SetUserProperty(string name, string property)
		{
			Record("SetUserProperty " + name + "=" + property);
		}

		public static void SetCurrentScreen(string screenName, string screenClass)
		{
			Record("SetCurrentScreen " + screenName + " (" + screenClass + ")");
		}

		private static void Record(string line)
		{
			if (s_collectionEnabled)
			{
				StandInLog.Record("Firebase", line);
			}
		}
	}
}
