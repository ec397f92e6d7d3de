using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using GoogleMobileAds.Api;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

// The engine stand-in is one static world, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

static class Fresh
{
    static List<(FieldInfo field, object value)> s_statics;

    // A new data folder and an empty world, as a new launch of the app would have: no objects, no scenes,
    // no prefs, the game's static fields back at their first values, default stand-ins.
    public static string World()
    {
        s_statics ??= Statics();
        foreach (var (field, value) in s_statics) field.SetValue(null, value);
        string dir = Path.Combine(Path.GetTempPath(), "voxeltests", Guid.NewGuid().ToString("N"));
        EngineHost.Reset(dir);
        StandInStore.Reset();
        AdsStandIn.Reset();
        StandInLog.Clear();
        return dir;
    }

    // A fresh world with the example's scenes, started from "Splash" up to the menu.
    public static void Game()
    {
        Program.Start(World());
    }

    // Opens a model from its gallery tile, as a player's tap would.
    public static void Open(VoxelImageScriptable model)
    {
        Program.Click(model.ImageName);
        Program.Wait(2f);
    }

    static List<(FieldInfo, object)> Statics()
    {
        var fields = new List<(FieldInfo, object)>();
        foreach (Type type in typeof(UI).Assembly.GetTypes().Where(t => !t.IsGenericTypeDefinition))
        {
            RuntimeHelpers.RunClassConstructor(type.TypeHandle);
            foreach (FieldInfo f in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                if (!f.IsLiteral && !f.IsInitOnly) fields.Add((f, f.GetValue(null)));
        }
        return fields;
    }
}
