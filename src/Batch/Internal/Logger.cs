/*
 * Static helpers that write to the Unity console with a "[Batch][method]" prefix; the Exception
 * overloads join message and stack trace with a newline and pass the text to the matching string
 * overload.
 */
using UnityEngine;
using System;

using Batch.Internal;

using LitJson;
using Batch;

namespace Batch.Internal {
    public static class Logger {
        const bool DEV_MODE = false;

        public static void Error(bool debug, string method, string message) {
            // Messages are only written when debug is false; passing true suppresses them.
            if (debug) {
                return;
            }

            Debug.LogError(String.Format("[Batch][{0}] {1}", method, message));
        }
        public static void Error(bool debug, string method, Exception exception) {
            Error(debug, method, String.Format("{0}\n{1}", exception.Message, exception.StackTrace));
        }

        public static void Log(bool debug, string method, string message) {
            if (debug) { return; }
            Debug.Log(String.Format("[Batch][{0}] {1}", method, message));
        }
        public static void Log(bool debug, string method, Exception exception) {
            Log(debug, method, String.Format("{0}\n{1}", exception.Message, exception.StackTrace));
        }
    }
}
