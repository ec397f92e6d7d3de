/**
 * Simple helpers around LitJSon
 */
using UnityEngine;
using System;
using LitJson;

namespace Batch.Internal
{
    /// <summary>
    /// Lookup helpers that never throw: any exception from indexing, such as a missing key or a
    /// non-object JsonData, returns the caller's defaultValue.
    /// </summary>
    static class JsonDataExtensions
    {
        public static string GetString(this JsonData jsonData, string key, string defaultValue)
        {
            try
            {
                JsonData value = jsonData[key];
                if (value.IsString) // .ToString() method on JsonData uses a smart converter, but also does it on objects and arrays. We must be strict here.
                {
                    return (string)value;
                }
                if (value.IsArray || value.IsObject)
                {
                    return defaultValue; // We don't support arrays or json from parsing
                }
                return value.ToString(); // Other cases like bool, longs, etc
            }
            catch
            {
                return defaultValue;
            }
        }

        public static int GetInt(this JsonData jsonData, string key, int defaultValue)
        {
            try
            {
                // Only values stored as int are accepted; a long or double value returns
                // defaultValue instead of being narrowed.
                return jsonData[key].IsInt ? (int)jsonData[key] : defaultValue;
            }
            catch
            {
                return defaultValue;
            }
        }

        public static long GetLong(this JsonData jsonData, string key, long defaultValue)
        {
            try
            {
                // A value held as int makes the long cast throw, so the fallback reads it as int
                // and widens it; for example a stored 42 yields 42L.
                return (long)jsonData[key];
            }
            catch 
            {
                try
                {
                    int asInt = (int) jsonData[key];
                    return Convert.ToInt64(asInt);
                }
                catch
                {
                    return defaultValue;
                }
            }
        }

        public static bool GetBool(this JsonData jsonData, string key, bool defaultValue)
        {
            try
            {
                // The cast only succeeds on boolean values; a string such as "true" returns
                // defaultValue.
                return (bool)jsonData[key];
            }
            catch
            {
                return defaultValue;
            }
        }
        
        public static bool HasKey(this JsonData jsonData, string key)
        {
            try
            {
                // A key whose value is null counts as absent, as does any lookup that throws.
                return jsonData[key] != null;
            }
            catch
            {
                return false;
            }
        }
    }
}
