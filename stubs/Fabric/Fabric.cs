// Stand-in for Fabric's Answers and Crashlytics kits (Fabric.Answers, Fabric.Crashlytics): each call
// is printed and kept in StandInLog ("Answers: ..." / "Crashlytics: ...") instead of being sent.
using System.Collections.Generic;
using System.Globalization;

namespace Fabric.Answers
{
	public static class Answers
	{
		/// <summary>
		/// Answers caps event names, attribute counts and value lengths; this stub checks none of
		/// them and records every call whole.
		/// </summary>
		public static void LogCustom(string eventName, Dictionary<string, object> customAttributes = null)
		{
			Record("LogCustom " + eventName, customAttributes);
		}

		public static void LogPurchase(decimal? price = null, string currency = null, bool? success = null, string itemName = null,
			string itemType = null, string itemId = null, Dictionary<string, object> customAttributes = null)
		{
			Record("LogPurchase " + itemId + " (" + itemName + ", " + itemType + ") " + Text(price) + " " + currency + " success=" + Text(success), customAttributes);
		}

		public static void LogStartCheckout(decimal? totalPrice = null, string currency = null, int? itemCount = null,
			Dictionary<string, object> customAttributes = null)
		{
			Record("LogStartCheckout " + Text(totalPrice) + " " + currency + " items=" + Text(itemCount), customAttributes);
		}

		public static void LogContentView(string contentName = null, string contentType = null, string contentId = null,
			Dictionary<string, object> customAttributes = null)
		{
			Record("LogContentView " + contentName + " (" + contentType + ")" + (contentId == null ? "" : " id=" + contentId), customAttributes);
		}

		public static void LogShare(string method = null, string contentName = null, string contentType = null, string contentId = null,
			Dictionary<string, object> customAttributes = null)
		{
			Record("LogShare " + contentName + " (" + contentType + ") via " + method + (contentId == null ? "" : " id=" + contentId), customAttributes);
		}

		private static string Text(object value)
		{
			return value == null ? "null" : System.Convert.ToString(value, CultureInfo.InvariantCulture);
		}

		private static void Record(string line, Dictionary<string, object> attributes)
		{
			if (attributes != null && attributes.Count > 0)
			{
				List<string> pairs = new List<string>();
				foreach (KeyValuePair<string, object> pair in attributes)
				{
					pairs.Add(pair.Key + "=" + Text(pair.Value));
				}
				line += " {" + string.Join(", ", pairs) + "}";
			}
			StandInLog.Record("Answers", line);
		}
	}
}

namespace Fabric.Crashlytics
{
	public static class Crashlytics
	{
		/// <summary>
		/// In the kit this line joins the next crash report; here it is only recorded.
		/// </summary>
		public static void Log(string message)
		{
			StandInLog.Record("Crashlytics", message);
		}
	}
}
