using System;
using System.IO;
using GoogleMobileAds.Api;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

// The engine stand-in is one static world, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

static class Fresh
{
    // A new data folder and an empty world: no objects, no scenes, no prefs, default stand-ins.
    public static string World()
    {
        string dir = Path.Combine(Path.GetTempPath(), "voxeltests", Guid.NewGuid().ToString("N"));
        EngineHost.Reset(dir);
        StandInStore.Reset();
        AdsStandIn.Reset();
        StandInLog.Clear();
        return dir;
    }
}
