// Stand-in for the AdColony plugin: every zone has a video, and showing it reports it started and
// watched to the end at once.
using System;

public static class AdColony
{
    public static event Action OnVideoStarted;
    public static event Action<bool> OnVideoFinished;
    public static event Action<bool, string> OnAdAvailabilityChange;

    public static void Configure(string appVersion, string appId, params string[] zoneIds)
    {
        UnityEngine.Debug.Log("[AdColony] configure " + appId + " zones=" + string.Join(",", zoneIds));
    }

    public static bool IsVideoAvailable(string zoneId) { return true; }

    public static bool ShowVideoAd(string zoneId)
    {
        UnityEngine.Debug.Log("[AdColony] show " + zoneId + ": finished");
        if (OnVideoStarted != null) OnVideoStarted();
        if (OnVideoFinished != null) OnVideoFinished(true);
        return true;
    }
}
