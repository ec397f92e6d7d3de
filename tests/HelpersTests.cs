/*
 * Each test starts from Fresh.World() and watches results through Unity's log callback or public
 * static state. The DDebug tests change static switches and put them back in a finally block so
 * later tests see the defaults. The TimedAction tests drive time in fixed 0.25 s engine steps and
 * call UpdateTimer after each step, so four ticks make one second.
 */
using System;
using System.Collections.Generic;
using Galnovia.Helpers;
using UnityEngine;
using Xunit;

// DDebug tag filtering, MonoSingleton instance provision and the TimedAction countdown.
public class HelpersTests
{
    public class ProbeSingleton : MonoSingleton<ProbeSingleton>
    {
        /// <summary>
        /// Counts Init calls, so a test can tell whether an instance was initialized once, twice or
        /// not at all.
        /// </summary>
        public int inits;
        public override void Init() => inits++;
    }

    public class TornDownSingleton : MonoSingleton<TornDownSingleton> { }

    /// <summary>
    /// The handler stays subscribed, so the list keeps collecting; tests clear it before the part
    /// they check.
    /// </summary>
    static List<(string text, LogType type)> CaptureLogs()
    {
        var logs = new List<(string, LogType)>();
        Application.logMessageReceived += (text, stack, type) => logs.Add((text, type));
        return logs;
    }

    /// <summary>
    /// The engine step comes before UpdateTimer, so each call sees the 0.25 s that just elapsed.
    /// </summary>
    static void Tick(TimedAction timer, int frames)
    {
        for (int i = 0; i < frames; i++) { EngineHost.Step(0.25f); timer.UpdateTimer(); }
    }

    [Fact]
    public void DDebug_EnabledTags_LetOnlyListedTagsThrough_ErrorsAlwaysPass()
    {
        Fresh.World();
        var logs = CaptureLogs();
        try
        {
            DDebug.Log("all pass", "UI");
            Assert.Equal(("UI: all pass", LogType.Log), Assert.Single(logs));
            // A non-empty list lets through only logs and warnings with a listed tag, and untagged
            // ones are dropped too; errors pass whatever their tag.
            DDebug.EnabledTags = new[] { Log.Tag.IAP };
            logs.Clear();
            DDebug.Log("kept", Log.Tag.IAP);
            DDebug.Log("dropped", "UI");
            DDebug.Log("untagged dropped");
            DDebug.LogWarning("warn dropped", "UI");
            DDebug.LogWarning("warn kept", Log.Tag.IAP);
            DDebug.LogError("error kept", "UI");

            Assert.Equal(new[] { ("IAP: kept", LogType.Log), ("IAP: warn kept", LogType.Warning), ("UI: error kept", LogType.Error) }, logs);
        }
        finally { DDebug.EnabledTags = new string[0]; }
    }

    [Fact]
    public void DDebug_LogsDisabled_KeepsOnlyErrors_ContextErrorAndExceptionCarryBuildDate()
    {
        Fresh.World();
        var logs = CaptureLogs();
        try
        {
            // The switch is static, so it is restored before the asserts; an assert that fails
            // then cannot leave logging off for other tests.
            DDebug.LogsEnabled = false;
            logs.Clear();
            DDebug.Log("no");
            DDebug.LogWarning("no", new GameObject("ctx"));
            DDebug.LogError("plain", "T");
            DDebug.LogError("ctx", new GameObject("ctx2"), "T");
            DDebug.LogException(new InvalidOperationException("boom"));
        }
        finally { DDebug.LogsEnabled = true; }

        // Only errors with a context object and exceptions get this suffix; the plain LogError
        // does not.
        string build = " Build(" + DDebug.GetBuildDate() + ")";
        Assert.Equal(3, logs.Count);
        Assert.Equal(("T: plain", LogType.Error), logs[0]);
        Assert.Equal(("T: ctx" + build, LogType.Error), logs[1]);
        Assert.Equal(LogType.Exception, logs[2].type);
        Assert.EndsWith("boom" + build, logs[2].text);
    }

    [Fact]
    public void MonoSingleton_Instance_FindsTheSceneObject_ElseCreatesOneOnce()
    {
        Fresh.World();
        var placed = new GameObject("Placed").AddComponent<ProbeSingleton>();
        // Clearing the cached instance makes the next lookup find the placed object; inits stays
        // 1, so finding it does not call Init again.
        MonoSingleton<ProbeSingleton>.DestroyInstance();
        Assert.Same(placed, ProbeSingleton.instance);
        Assert.Equal(1, placed.inits);

        Fresh.World();
        // With nothing in the scene, the lookup creates one object named after the type, then
        // returns that same object on later calls.
        ProbeSingleton made = ProbeSingleton.instance;
        Assert.NotNull(made);
        Assert.Equal(typeof(ProbeSingleton).ToString(), made.gameObject.name);
        Assert.Same(made, ProbeSingleton.instance);
        Assert.Single(UnityEngine.Object.FindObjectsOfType<ProbeSingleton>());
        Assert.Equal(1, made.inits);
    }

    // A second instance that awakes while one exists (a reloaded scene's copy) initializes itself, not the first.
    [Fact]
    public void MonoSingleton_SecondInstance_InitializesItself()
    {
        Fresh.World();
        var first = new GameObject("first").AddComponent<ProbeSingleton>();
        var second = new GameObject("second").AddComponent<ProbeSingleton>();

        Assert.Equal((1, 1), (first.inits, second.inits));
        Assert.Same(first, ProbeSingleton.instance);
    }

    [Fact]
    public void MonoSingleton_AfterOnDestroy_CreatesNothing_UntilANewInstanceAwakes()
    {
        Fresh.World();
        var logs = CaptureLogs();
        var first = new GameObject("first").AddComponent<TornDownSingleton>();
        UnityEngine.Object.Destroy(first.gameObject);
        // Destroy takes effect only on the next step, which runs OnDestroy; after that the lookup
        // logs an error instead of creating a new object.
        EngineHost.Step(0.1f);

        Assert.True(TornDownSingleton.instance == null);
        Assert.Empty(UnityEngine.Object.FindObjectsOfType<TornDownSingleton>());
        Assert.Contains(logs, l => l.type == LogType.Error && l.text.Contains("Problem during the creation of"));

        var second = new GameObject("second").AddComponent<TornDownSingleton>();
        Assert.Same(second, TornDownSingleton.instance);
        Assert.True(TornDownSingleton.exists);
    }

    [Fact]
    public void TimedAction_FiresOnceWhenTimeRunsOut_PausesAndResumes_RefillsToMax()
    {
        Fresh.World();
        var timer = new TimedAction(1f);
        int fired = 0;
        timer.ActionFinishedTimer += () => fired++;

        // 1 s at 0.25 s per tick: two ticks leave 0.5 s, paused ticks take nothing, two more leave
        // 0, and it fires only once the remainder goes below zero.
        Tick(timer, 2);                 // 0.5 s left
        timer.EnableTimer(false);
        Tick(timer, 10);                // paused
        timer.EnableTimer(true);
        Tick(timer, 2);                 // exactly 0 left: not below zero yet
        Assert.Equal(0, fired);
        Tick(timer, 1);
        Assert.Equal(1, fired);

        Tick(timer, 10);                // stays off after firing
        Assert.Equal(1, fired);
        Assert.False(timer.IsTimerOn);

        // The refill to 1 s takes four ticks to reach 0, and the fifth fires.
        timer.EnableTimer(true);        // refilled to the full second
        Tick(timer, 4);
        Assert.Equal(1, fired);
        Tick(timer, 1);
        Assert.Equal(2, fired);

        // The restart runs inside the finish event, so the timer stays on. The 1 s refill fires on
        // the fifth tick, then 0.5 s runs 0.25, 0, -0.25 and fires on the third.
        timer.ActionFinishedTimer += () => timer.SetTimer(0.5f);    // a subscriber restarts it
        timer.EnableTimer(true);
        Tick(timer, 5);
        Assert.Equal(3, fired);
        Assert.True(timer.IsTimerOn);
        Tick(timer, 3);
        Assert.Equal(4, fired);
    }

    [Fact]
    public void TimedAction_CountsUnscaledTime_SetAdditionalTimeReplacesRemainingButNotMax()
    {
        Fresh.World();
        // A zero time scale would stop scaled time, so the timer firing shows it counts unscaled
        // time.
        Time.timeScale = 0f;
        var timer = new TimedAction(10f);
        int fired = 0;
        timer.ActionFinishedTimer += () => fired++;

        Tick(timer, 2);
        // Two ticks leave 9.5 s, which becomes 0.5 s; three ticks take it to -0.25 s and it fires.
        timer.SetAdditionalTime(0.5f);  // 9.5 s left becomes 0.5 s
        Tick(timer, 3);
        Assert.Equal(1, fired);         // counted although timeScale is 0

        timer.EnableTimer(true);        // max is still 10 s
        // The refill uses the untouched 10 s maximum: 40 ticks reach exactly 0, and the 41st
        // fires.
        Tick(timer, 40);
        Assert.Equal(1, fired);
        Tick(timer, 1);
        Assert.Equal(2, fired);

        timer.SetTimer(0.5f);           // new max, running again
        Tick(timer, 3);
        Assert.Equal(3, fired);
    }
}
