// Stand-in for the Tapjoy SDK (TapjoyUnity): Connect succeeds on the next frame, every placement
// has content, showing it plays the video to the end at once, and the user, cohort and tracking
// calls are logged. TapjoyComponent is the SDK's scene object; it delivers the next-frame callbacks.
using System;
using System.Collections.Generic;
using UnityEngine;
using TapjoyUnity.Internal;

namespace TapjoyUnity
{
    public abstract class TapjoyRuntimeCallbacks
    {
        public abstract string GetFyberUserId();
    }

    public class TJActionRequest
    {
        public string requestID;
    }

    public static class Tapjoy
    {
        public static bool IsConnected { get; private set; }

        public static event Action OnConnectSuccess;
        public static event Action OnConnectFailure;
        public static event Action OnVideoStart;
        public static event Action<string> OnVideoError;
        public static event Action OnVideoComplete;

        public static void Connect(string sdkKey)
        {
            Debug.Log("[Tapjoy] connect");
            // sdkKey is ignored and the connection never fails; success is queued and fires on the
            // next Update of TapjoyComponent.
            TapjoyComponent.FindInstance().Later(() =>
            {
                IsConnected = true;
                if (OnConnectSuccess != null) OnConnectSuccess();
            });
        }

        public static void SetDebugEnabled(bool enabled) { }
        public static void SetGcmSender(string senderId) { }
        public static void SetUserID(string userId) { Debug.Log("[Tapjoy] user id " + userId); }
        public static void SetUserLevel(int level) { Debug.Log("[Tapjoy] user level " + level); }

        public static void SetUserCohortVariable(int index, string value)
        {
            Debug.Log("[Tapjoy] cohort " + index + " = " + value);
        }

        public static void TrackPurchase(string productId, string currencyCode, double productPrice, string campaignId)
        {
            Debug.Log("[Tapjoy] purchase " + productId + " " + productPrice + " " + currencyCode);
        }

        public static void TrackEvent(string category, string name, long value)
        {
            Debug.Log("[Tapjoy] event " + category + "/" + name + " " + value);
        }

        internal static void PlayVideo()
        {
            if (OnVideoStart != null) OnVideoStart();
            if (OnVideoComplete != null) OnVideoComplete();
        }
    }

    public class TJPlacement
    {
        private readonly string name;

        public static event Action<TJPlacement> OnRequestSuccess;
        public static event Action<TJPlacement, string> OnRequestFailure;
        public static event Action<TJPlacement> OnContentReady;
        public static event Action<TJPlacement> OnContentShow;
        public static event Action<TJPlacement> OnContentDismiss;
        public static event Action<TJPlacement, TJActionRequest, string> OnPurchaseRequest;

        private TJPlacement(string name) { this.name = name; }

        public static TJPlacement CreatePlacement(string name) { return new TJPlacement(name); }

        public string GetName() { return name; }

        /// <summary>
        /// Always true, even before any content has been requested.
        /// </summary>
        public bool IsContentAvailable() { return true; }

        public void RequestContent()
        {
            TapjoyComponent.FindInstance().Later(() =>
            {
                if (OnRequestSuccess != null) OnRequestSuccess(this);
                if (OnContentReady != null) OnContentReady(this);
            });
        }

        /// <summary>
        /// The show, video start, video complete and dismiss callbacks all fire synchronously, in
        /// that order, before ShowContent returns.
        /// </summary>
        public void ShowContent()
        {
            Debug.Log("[Tapjoy] show " + name);
            if (OnContentShow != null) OnContentShow(this);
            Tapjoy.PlayVideo();
            if (OnContentDismiss != null) OnContentDismiss(this);
        }
    }
}

namespace TapjoyUnity.Internal
{
    public class TapjoyComponent : MonoBehaviour
    {
        private static TapjoyComponent instance;
        private readonly List<Action> pending = new List<Action>();

        public static TapjoyComponent FindInstance()
        {
            if (instance == null)
            {
                var go = new GameObject("TapjoyUnity");
                DontDestroyOnLoad(go);
                instance = go.AddComponent<TapjoyComponent>();
            }
            return instance;
        }

        internal void Later(Action action) { pending.Add(action); }

        private void Update()
        {
            // The queue is copied and cleared first, so an action that queues another one leaves
            // it for the next frame.
            var actions = pending.ToArray();
            pending.Clear();
            foreach (Action action in actions) action();
        }
    }

    public static class ApiBindingAndroid
    {
        /// <summary>
        /// Installs nothing.
        /// </summary>
        public static void Install() { }
    }
}
