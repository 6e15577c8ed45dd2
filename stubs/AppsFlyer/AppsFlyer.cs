// Stand-in for the AppsFlyer plugin: logs the tracking calls, gives the id from the setting
// APPSFLYER_ID, and delivers the conversion data to the callback object the way the native SDK
// does (by object name, calling the named method on its components).
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class AppsFlyer
{
    public static void init(string devKey) { Debug.Log("[AppsFlyer] init"); }
    public static void setAppID(string appId) { Debug.Log("[AppsFlyer] app id " + appId); }
    public static void setIsDebug(bool isDebug) { }
    public static void trackAppLaunch() { Debug.Log("[AppsFlyer] app launch"); }

    public static string getAppsFlyerId()
    {
        return System.Environment.GetEnvironmentVariable("APPSFLYER_ID") ?? "1000000000000-1000000000000000000";
    }

    public static void trackRichEvent(string eventName, Dictionary<string, string> eventValues)
    {
        Debug.Log("[AppsFlyer] event " + eventName + " {" + string.Join(", ", eventValues.Select(kv => kv.Key + "=" + kv.Value)) + "}");
    }

    public static void loadConversionData(string callbackObject)
    {
        SendMessage(callbackObject, "didReceiveConversionData", "{\"af_status\":\"Organic\"}");
    }

    private static void SendMessage(string objectName, string method, string value)
    {
        GameObject go = GameObject.Find(objectName);
        if (go == null) return;
        foreach (MonoBehaviour mb in go.transform.GetComponentsInChildren<MonoBehaviour>())
        {
            var m = mb.GetType().GetMethod(method);
            if (m != null && mb.gameObject == go) m.Invoke(mb, new object[] { value });
        }
    }
}
