/*
 * Wraps Unity's Debug with two static filters. Log and LogWarning print only while LogsEnabled is
 * true, and only if their tag is in EnabledTags when that array is non-empty. The LogError
 * overloads and LogException ignore both filters. Each message is prefixed with its tag and a
 * colon. The context overload of LogError and LogException also append a build stamp that
 * GetBuildDate derives from the assembly version.
 */
using UnityEngine;
using System.Diagnostics;
using System;
using Debug = UnityEngine.Debug;

namespace Galnovia.Helpers
{
    /// <summary>
    /// modificated static 'Debug' class.
    /// </summary>
    public static class DDebug
    {
        /// <summary>
        /// shows all logs if LogsEnabled is true.
        /// shows only error logs if LogsEnabled is false.
        /// </summary>
        public static bool LogsEnabled
        {
            get { return s_logsEnabled; }
            set
            {
                s_logsEnabled = value;
                // Disabling logs is announced through LogError, because error logs are the only
                // ones still shown afterwards.
                if (!s_logsEnabled)
                {
                    Debug.LogError("==========================\n== ONLY ERROR LOGS WILL BE DISPLAYED ==\n==========================");
                }
            }
        }
        private static bool s_logsEnabled = true;

        /// <summary>
        /// only shows logs with enabled tags.
        /// </summary>
        public static string[] EnabledTags
        {
            get { return s_enabledTags; }
            set
            {
                s_enabledTags = value;
                // The tag list is announced only while logs are enabled and the array is
                // non-empty. Assigning an empty array removes the tag filter without any message.
                if (s_logsEnabled && s_enabledTags.Length > 0)
                {
                    string tags = string.Empty;
                    foreach (string tag in s_enabledTags)
                        tags += (tag + "\n");

                    Debug.LogError("==========================\nONLY LOGS WITH FOLLOWING TAGS WILL BE DISPLAYED:" + tags + "==========================");
                }
            }
        }
        /// <summary>
        /// An empty array means no tag filter, so by default every tag passes.
        /// </summary>
        private static string[] s_enabledTags = new string[] { };
        #region methods

        public static void Log(object message, string tag = "")
        {
            if (s_logsEnabled)
            {
                // Array.IndexOf matches strings exactly and case-sensitively. While a filter is
                // set, a call with the default empty tag passes only if the array itself holds an
                // empty string.
                if (s_enabledTags.Length == 0 || Array.IndexOf(s_enabledTags, tag) >= 0)
                {
                    // With tag "UI" and message 5 this prints "UI: 5", and with no tag it prints
                    // ": 5". A null message throws on ToString.
                    string logMessage = tag + ": " + message.ToString();
                    Debug.Log(logMessage);
                }
            }
        }

        public static void LogWarning(object message, string tag = "")
        {
            if (s_logsEnabled)
            {
                if (s_enabledTags.Length == 0 || Array.IndexOf(s_enabledTags, tag) >= 0)
                {
                    string logMessage = tag + ": " + message.ToString();
                    Debug.LogWarning(logMessage);
                }
            }
        }

        public static void LogWarning(object message, UnityEngine.Object context, string tag = "")
        {
            if (s_logsEnabled)
            {
                if (s_enabledTags.Length == 0 || Array.IndexOf(s_enabledTags, tag) >= 0)
                {
                    string logMessage = tag + ": " + message.ToString();
                    Debug.LogWarning(logMessage, context);
                }
            }
        }

        /// <summary>
        /// Errors bypass both LogsEnabled and EnabledTags, so they print even with logs disabled.
        /// Unlike the context overload, this one adds no build stamp.
        /// </summary>
        public static void LogError(object message, string tag = "")
        {
            string logMessage = tag + ": " + message.ToString();
            Debug.LogError(logMessage);
        }

        public static void LogError(object message, UnityEngine.Object context, string tag = "")
        {
            string logMessage = tag + ": " + message.ToString() + " Build(" + GetBuildDate() + ")";
            Debug.LogError(logMessage, context);
        }

        /// <summary>
        /// extended exception with build date for easier built app debugging.
        /// </summary>
        public static void LogException(Exception exception)
        {
            // The original exception is kept as the inner exception, so Unity still reports its
            // type, stack trace and own inner exceptions.
            exception = new Exception(exception.Message + " Build(" + GetBuildDate() + ")", exception);
            Debug.LogException(exception);
        }


        public static string GetBuildDate()
        {
            Version v = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
            DateTime d = new DateTime(2000, 01, 01, 00, 00, 00);
            // Build is taken as a count of days and Revision as two-second units added to the base
            // date. For example, Build 10 and Revision 1800 add 10 days and 3600 seconds, which is
            // one hour.
            TimeSpan t = new System.TimeSpan(v.Build, 0, 0, v.Revision * 2);
            d = d.Add(t);

            // The parts are not zero-padded and come in day.month.year order, so one hour and five
            // minutes appears as "1:5".
            string dateString = d.Day + "." + d.Month + "." + d.Year + " " + d.Hour + ":" + d.Minute;

            return dateString;
        }
        #endregion
    }
}
