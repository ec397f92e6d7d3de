/*
 * Checks the Batch helpers built into the game assembly. The JSON getters are reached through
 * reflection and read a shared document. The Logger is checked for its debug filtering and its
 * "[Batch][method]" format through Unity's log event. Interstitial and Ad are checked to report
 * only NoAdDisplayed when asked to display.
 */
using System;
using System.Collections.Generic;
using LitJson;
using UnityEngine;
using Xunit;

// Batch helpers (JsonDataExtensions, Logger, the discontinued Interstitial).
public class BatchTests
{
    /// <summary>
    /// Holds one value of each kind: string, small int, a long above int's 2147483647, double,
    /// bool, a bool written as a string, an array and null. Each assertion picks the key for the
    /// type branch it exercises.
    /// </summary>
    const string JSON = "{\"s\":\"text\",\"i\":42,\"big\":5000000000,\"d\":1.5,\"b\":true,\"sb\":\"true\",\"arr\":[1],\"nul\":null}";

    // JsonDataExtensions is internal to the game assembly.
    static object Get(string method, object json, string key, object defaultValue = null)
    {
        // The type is looked up by name through Batch.Config's assembly. If the name stops
        // matching, GetType returns null and the next line throws NullReferenceException.
        var type = typeof(Batch.Config).Assembly.GetType("Batch.Internal.JsonDataExtensions");
        // Only HasKey is called without a default, so it gets just json and key. A getter called
        // with a null default would get too few arguments.
        var args = defaultValue == null ? new[] { json, key } : new[] { json, key, defaultValue };
        // The null target works because extension methods are static. The result comes back boxed,
        // so it is compared as object against the expected int, long, bool or string.
        return type.GetMethod(method).Invoke(null, args);
    }

    [Fact]
    public void JsonGetters_ReturnStoredValues()
    {
        var data = JsonMapper.ToObject(JSON);

        Assert.Equal("text", Get("GetString", data, "s", "-"));
        Assert.Equal(42, Get("GetInt", data, "i", -1));
        Assert.Equal(5000000000L, Get("GetLong", data, "big", -1L));
        Assert.Equal(true, Get("GetBool", data, "b", false));
        Assert.Equal(true, Get("HasKey", data, "s"));
    }

    // Each row takes another branch of GetString: scalar to text, array/object refused.
    [Theory]
    [InlineData("b", "True")]
    [InlineData("arr", "-")]
    public void GetString_ConvertsScalarsOnly(string key, string expected)
    {
        // The bool true becomes "True" through its text conversion, while the array is refused and
        // yields the "-" default.
        Assert.Equal(expected, Get("GetString", JsonMapper.ToObject(JSON), key, "-"));
    }

    // Wrong types, missing keys and non-object input give the default instead of throwing.
    [Fact]
    public void JsonGetters_FallBackToDefaults()
    {
        var data = JsonMapper.ToObject(JSON);
        var array = JsonMapper.ToObject("[1,2]");

        // "d" holds 1.5, a double, so GetInt returns the default 7 instead of truncating the value
        // to 1.
        Assert.Equal(7, Get("GetInt", data, "d", 7));
        Assert.Equal(7, Get("GetInt", array, "i", 7));
        // An int value is accepted by GetLong and widened, so 42 comes back as 42L.
        Assert.Equal(42L, Get("GetLong", data, "i", 7L));
        Assert.Equal(7L, Get("GetLong", data, "s", 7L));
        // "sb" is the string "true", which GetBool does not parse, so the default false comes
        // back.
        Assert.Equal(false, Get("GetBool", data, "sb", false));
        Assert.Equal("-", Get("GetString", array, "s", "-"));
        Assert.Equal(false, Get("HasKey", data, "none"));
        // A key that is present but holds null counts as absent.
        Assert.Equal(false, Get("HasKey", data, "nul"));
    }

    // Only debug == false writes, at the level asked for, as "[Batch][method] message".
    [Fact]
    public void Logger_WritesPrefixedMessagesOnlyWhenNotDebug()
    {
        Fresh.World();
        var logs = new List<(LogType, string)>();
        Application.logMessageReceived += (m, s, t) => logs.Add((t, m));
        var error = new InvalidOperationException("boom");

        // Both debug == true calls, one with text and one with an exception, must leave no entry.
        Batch.Internal.Logger.Error(true, "Start", "hidden");
        Batch.Internal.Logger.Log(true, "Start", error);
        Batch.Internal.Logger.Error(false, "Start", "failed");
        Batch.Internal.Logger.Log(false, "Open", "opened");
        // The exception was never thrown, so its StackTrace is null and the expected message is
        // just "[Batch][Run] boom\n".
        Batch.Internal.Logger.Error(false, "Run", error);

        Assert.Equal(new[] { (LogType.Error, "[Batch][Start] failed"), (LogType.Log, "[Batch][Open] opened"),
            (LogType.Error, "[Batch][Run] boom\n" + error.StackTrace) }, logs);
    }

    // Display never shows an ad: it only reports NoAdDisplayed, at once; Ad behaves the same.
    [Fact]
    public void DiscontinuedInterstitial_DisplayOnlyReportsNoAd()
    {
        var seen = new List<string>();
        foreach (Batch.Interstitial ad in new[] { new Batch.Interstitial("p"), new Batch.Ad("p") })
        {
            // The sender check proves each ad raises the event with itself as sender.
            ad.NoAdDisplayed += (s, e) => seen.Add(ReferenceEquals(s, ad) ? "none" : "wrong sender");
            ad.AdDisplayed += (s, e) => seen.Add("displayed");
            ad.AdClosed += (s, e) => seen.Add("closed");
            ad.Display();
        }
        // With no handlers attached, Display must still complete without throwing.
        new Batch.Interstitial("p").Display();

        Assert.Equal(new[] { "none", "none" }, seen);
    }
}
