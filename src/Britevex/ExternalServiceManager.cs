/*
 * Runs the game's rewarded-video and interstitial ads and its analytics reporting through Tapjoy,
 * AppsFlyer, AdColony, Unity Ads and AdMob. Start builds one PlacementData per PlacementType,
 * wires the SDK callbacks and launches three endless coroutines: one retries the Tapjoy
 * connection, one pre-requests Tapjoy content and one flushes queued purchase events.
 * ShowPlacement allows one user-initiated show at a time. It stores the placement in
 * currentUserInitiatedPlacementData, tries the networks in turn and waits for SDK callbacks to
 * write IsFinished or AdmobRequestResult on that shared record. The Track* methods turn old and
 * new game values into banded levels and report the newly reached levels to AppsFlyer and Tapjoy.
 * The SetCohort* methods push the Tapjoy user level and cohort variables, and only while Tapjoy is
 * connected.
 */
namespace Britevex
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Text;
    using Common.Logging;
    using GoogleMobileAds.Api;
    using TapjoyUnity;
    using UnityEngine;
    using UnityEngine.Advertisements;
    using Debug = UnityEngine.Debug;
    using System.Linq;
    /// <summary>
    /// Unity must attach this component to a GameObject so that Start is called and the coroutines
    /// can run. All ad and tracking state for the session lives in this one instance, and the SDK
    /// callbacks below reach it through the handlers subscribed in Start.
    /// </summary>
    public class ExternalServiceManager : MonoBehaviour
    {
        /// <summary>
        /// Selects which networks ProcessShowPlacementInternal may try. ALL lets a show fall
        /// through Unity Ads, AdColony, Tapjoy and AdMob in that order. Any other value skips every
        /// block except the one for that network.
        /// </summary>
        public enum AdsName
        {
            ALL,
            UnityAds,
            AdColony,
            Tapjoy,
            Admob
        }

        /// <summary>
        /// An auto-property of an enum type defaults to the enum's zero value, which is ALL, so
        /// every network is tried until a caller restricts it.
        /// </summary>
        public AdsName OnlyWatchAdsName { get; set; }

        /// <summary>
        /// Only Start reads this flag, to set Tapjoy and AppsFlyer debug mode. A later change is
        /// not passed on to those SDKs by this class.
        /// </summary>
        public static bool IsDebugOrSandbox = false;
        /// <summary>
        /// ConnectTapjoy picks one of these two keys by platform. Platforms that are neither
        /// Android nor iOS never connect.
        /// </summary>
        private static readonly string TapjoySdkKey_Android = "YOUR_TAPJOY_SDK_KEY_ANDROID";
        private static readonly string TapjoySdkKey_iOS = "YOUR_TAPJOY_SDK_KEY_IOS";

        /// <summary>
        /// Assigned first thing in Start. Logger returns null until Start has run, and every method
        /// that logs assumes Start has already happened.
        /// </summary>
        private ILog logger;

        public ILog Logger
        {
            get { return this.logger; }
        }

        /// <summary>
        /// True from the moment ProcessShowUserInitiatedPlacement stores its placement until the
        /// internal show coroutine returns. ShowPlacement rejects new requests while this is true.
        /// </summary>
        public bool IsProcessingShowUserInitiatedPlacement
        {
            get { return this.currentUserInitiatedPlacementData != null; }
        }

        /// <summary>
        /// Returns the AppsFlyer ID. OnTapjoyConnectSuccess also sets this same value as the Tapjoy
        /// user ID, so both services see one identifier.
        /// </summary>
        public static string GetSnuid()
        {
            return AppsFlyer.getAppsFlyerId();
        }

        /// <summary>
        /// InitPlacementData fills this once, with one entry per PlacementType in enum order.
        /// Nothing adds or removes entries afterwards, so the coroutines can enumerate it without
        /// the list changing underneath them.
        /// </summary>
        private List<PlacementData> placementDataList = new List<PlacementData>();

        /// <summary>
        /// The single record shared by the show coroutine and every SDK callback. Callbacks write
        /// results only into this record, so a result that arrives while it is null is logged and
        /// otherwise dropped.
        /// </summary>
        private PlacementData currentUserInitiatedPlacementData = null;

        /// <summary>
        /// Cached once in Start. If no TapjoyComponent instance exists at that moment, TryConnect
        /// never issues a connect for the rest of the session.
        /// </summary>
        private bool isTapjoyComponentExist = false;

        /// <summary>
        /// Prevents a second Connect while one is pending. ConnectTapjoy sets it, and both the
        /// success and the failure callback clear it so the retry loop can try again.
        /// </summary>
        private bool isTapjoyConnectRequested = false;

        /// <summary>
        /// OnAppsFlyerReceiveConversionData stores the raw conversion string here unchanged.
        /// </summary>
        private string appsFlyerConversionData = null;
        /// <summary>
        /// Cached in Start from AppsFlyer and written to the debug log.
        /// </summary>
        private string appsFlyerId = null;
        /// <summary>
        /// At most one interstitial exists at a time. ShowAdmobInterstitial creates it, and it is
        /// destroyed either when it closes or when the AdMob step of a show fails. The AdMob block
        /// refuses to start while this is non-null.
        /// </summary>
        private InterstitialAd curAdmobInterstitialAd;

        /// <summary>
        /// A shorthand for the SDK's connection state, read by the show path and the purchase
        /// queue.
        /// </summary>
        private bool isTapjoyConnected
        {
            get { return TapjoyUnity.Tapjoy.IsConnected; }
        }

        /// <summary>
        /// A snapshot of TrackPurchaseToTapjoy's arguments, kept while Tapjoy is not connected so
        /// the purchase can be sent later with the same values.
        /// </summary>
        private class TapjoyPurchaseEvent
        {
            public string ProductId;
            public string CurrencyCode;
            public double ProductPrice;
            public string CampaignId;
        }

        /// <summary>
        /// Filled by TrackPurchaseToTapjoy while Tapjoy is disconnected.
        /// ProcessTrackPurchaseToTapjoy sends the entries in insertion order and then clears the
        /// list.
        /// </summary>
        private List<TapjoyPurchaseEvent> tapjoyPurchaseEvents = new List<TapjoyPurchaseEvent>();

#region MonoBehaviour
        /// <summary>
        /// The order matters here. The logger must exist before any catch block uses it.
        /// InitPlacementData must run before the AdColony setup because the zone IDs are read from
        /// placementDataList. Each SDK has its own try block, so one failing SDK does not keep the
        /// others from initializing. The coroutines start last, after every handler is in place.
        /// </summary>
        private void Start()
        {
            this.logger = new LogSource("ExtSvc");

            this.InitPlacementData();

            try
            {
                // Records whether a TapjoyComponent is in the scene right now. TryConnect relies
                // on this cached answer rather than checking again.
                this.isTapjoyComponentExist = TapjoyUnity.Internal.TapjoyComponent.FindInstance () != null;
                this.isTapjoyConnectRequested = false;

                // Passes IsDebugOrSandbox and G.GooglePlay_ProjectNumber to Tapjoy before any
                // connect is attempted. The first connect can come only from the retry coroutine,
                // which starts at the end of Start.
                TapjoyUnity.Tapjoy.SetDebugEnabled (IsDebugOrSandbox);
                TapjoyUnity.Tapjoy.SetGcmSender (G.GooglePlay_ProjectNumber);
            
                // These are subscriptions to events on the static Tapjoy class. They set the
                // connect flags and end the waiting loops of a show via IsFinished.
                TapjoyUnity.Tapjoy.OnConnectSuccess += this.OnTapjoyConnectSuccess;
                TapjoyUnity.Tapjoy.OnConnectFailure += this.OnTapjoyConnectFailure;
                TapjoyUnity.Tapjoy.OnVideoStart += this.OnTapjoyVideoStart;
                TapjoyUnity.Tapjoy.OnVideoError += this.OnTapjoyVideoError;
                TapjoyUnity.Tapjoy.OnVideoComplete += this.OnTapjoyVideoComplete;

                // The placement callbacks receive the TJPlacement and find the matching
                // PlacementData by GetName(). This works because CreateTapjoyPlacement names each
                // placement with the same string stored in PlacementData.Name.
                TapjoyUnity.TJPlacement.OnRequestSuccess += this.OnTapJoyPlacementRequestSuccess;
                TapjoyUnity.TJPlacement.OnRequestFailure += this.OnTapJoyPlacementRequestFailure;
                TapjoyUnity.TJPlacement.OnContentReady += this.OnTapJoyPlacementContentReady;
                TapjoyUnity.TJPlacement.OnContentShow += this.OnTapJoyPlacementContentShow;
                TapjoyUnity.TJPlacement.OnContentDismiss += this.OnTapJoyPlacementContentDismiss;
                TapjoyUnity.TJPlacement.OnPurchaseRequest += this.OnTapJoyPlacementPurchaseRequest;
            }
            catch (Exception ex)
            {
                this.logger.Error("Tapjoy initialization throw exception.", ex);
            }

            try
            {
                // AppsFlyer is set up and the app launch is tracked before the ID is read, so
                // GetSnuid and the Tapjoy user ID see the ID AppsFlyer reports after init.
                AppsFlyer.init("YOUR_APPSFLYER_DEV_KEY");
                AppsFlyer.setAppID("com.example.sm");
                AppsFlyer.setIsDebug(IsDebugOrSandbox);
                AppsFlyer.loadConversionData ("AppsFlyerTrackerCallbacks");
                AppsFlyer.trackAppLaunch();
                this.appsFlyerId = AppsFlyer.getAppsFlyerId();
                this.logger.Debug("AppsFlyerId = " + this.appsFlyerId);
            }
            catch (Exception ex)
            {
                this.logger.Error("AppsFlyer initialization throw exception.", ex);
            }

            try
            {
                // Stays null on any platform other than Android or iOS. In that case Configure is
                // skipped, but the handlers below are still subscribed.
                string adColonyAppId = null;
                if (G.IsAndroid)
                {
                    adColonyAppId = "YOUR_ADCOLONY_APP_ID_ANDROID";
                }
                else if (G.IsIOS)
                {
                    adColonyAppId = "YOUR_ADCOLONY_APP_ID_IOS";
                }

                // Gathers the non-empty AdColony zone of every placement, so placements without an
                // AdColony zone are left out of Configure.
                List<string> zoneIds = new List<string>();
                foreach (PlacementData data in this.placementDataList)
                {
                    string zoneId = data.AdColonyZoneId;
                    if (!string.IsNullOrEmpty(zoneId))
                    {
                        zoneIds.Add(zoneId);
                    }
                }

                // Configure runs only when a platform app ID was chosen, and it receives all
                // collected zones in one call.
                if (!string.IsNullOrEmpty(adColonyAppId))
                {
                    this.logger.DebugFormat("AdColony configured : ver={0} appId={1} zoneIds={2}", "version:1.0,store:google", adColonyAppId, zoneIds.ToString());
                    AdColony.Configure("version:1.0,store:google", adColonyAppId, zoneIds.ToArray());
                }

                // The started and finished handlers write into currentUserInitiatedPlacementData.
                // The availability handler only logs.
                AdColony.OnVideoStarted += OnAdColonyVideoStarted;
                AdColony.OnVideoFinished += OnAdColonyVideoFinished;
                AdColony.OnAdAvailabilityChange += OnAdColonyAdAvailabilityChange;
            }
            catch (Exception ex)
            {
                this.logger.Error("AdColony initialization throw exception.", ex);
            }
            // These three loops run for as long as this component's coroutines run. Each one
            // reschedules itself with WaitForSeconds and never ends on its own.
            this.StartCoroutine(this.ProcessTryConnect());
            this.StartCoroutine(this.ProcessPrepareTapjoyPlacement());
            this.StartCoroutine(this.ProcessTrackPurchaseToTapjoy());
        }

        /// <summary>
        /// Calls TryConnect at once and then every 5 seconds, so after a failed connect the next
        /// attempt comes at most about 5 seconds later.
        /// </summary>
        private IEnumerator ProcessTryConnect()
        {
            for (;;)
            {
                TryConnect();
                yield return new WaitForSeconds(5.0f);
            }
        }

        /// <summary>
        /// Connects only when all of these hold: G.Ac.AvailableInternet() is true, a
        /// TapjoyComponent was found in Start, no connect is pending, and Tapjoy is not already
        /// connected. Any failed condition makes the call a no-op until the next tick.
        /// </summary>
        private void TryConnect()
        {
            if (!G.Ac.AvailableInternet())
            {
                return;
            }

            if (this.isTapjoyComponentExist)
            {
                if (!this.isTapjoyConnectRequested)
                {                    
                    if (!TapjoyUnity.Tapjoy.IsConnected)
                    {
                        this.ConnectTapjoy();
                    }
                }
            }
        }

        /// <summary>
        /// Asks PrepareTapjoyPlacement to request content for each placement, one second apart,
        /// then pauses 5 seconds. For example, with 7 placements one pass takes about 12 seconds.
        /// PrepareTapjoyPlacement itself returns early until Tapjoy is connected and the placements
        /// exist.
        /// </summary>
        private IEnumerator ProcessPrepareTapjoyPlacement()
        {
            for (;;)
            {
                foreach (PlacementData data in this.placementDataList)
                {
                    this.PrepareTapjoyPlacement(data.Type);
                    yield return new WaitForSeconds(1.0f);
                }
                yield return new WaitForSeconds(5.0f);
            }
        }
#endregion

        /// <summary>
        /// Builds per-network lookup tables, then creates one PlacementData for every PlacementType
        /// value. A type missing from a table gets string.Empty for that network. The show path
        /// checks each ID with IsNullOrEmpty and skips the network when it is empty. For example,
        /// Construction has no AdMob entry, so its AdMob step is skipped.
        /// </summary>
        private void InitPlacementData()
        {
            // Unity Ads placement IDs. These are passed to Advertisement.IsReady and
            // Advertisement.Show.
            Dictionary<PlacementType, string> unityAdsMap = new Dictionary<PlacementType, string>();
            unityAdsMap.Add(PlacementType.FreeGem, "rewardedVideo");
            unityAdsMap.Add(PlacementType.Construction, "construction");
            unityAdsMap.Add(PlacementType.DamageBreak, "damageBreak");
            unityAdsMap.Add(PlacementType.DebuffReduce, "debuffReduce");
            unityAdsMap.Add(PlacementType.DebuffContinue, "debuffContinue");
            unityAdsMap.Add(PlacementType.LuckyVideo, "luckyVideo");
            unityAdsMap.Add(PlacementType.Cleaner, "cleaner");

            // Android AdColony zones. The iOS table below has the same keys.
            Dictionary<PlacementType, string> adColonyMapAndroid = new Dictionary<PlacementType, string>();
            adColonyMapAndroid.Add(PlacementType.FreeGem, "YOUR_ADCOLONY_ZONE_ID_ANDROID_FREEGEM");
            adColonyMapAndroid.Add(PlacementType.Construction, "YOUR_ADCOLONY_ZONE_ID_ANDROID_CONSTRUCTION");
            adColonyMapAndroid.Add(PlacementType.DamageBreak, "YOUR_ADCOLONY_ZONE_ID_ANDROID_DAMAGEBREAK");
            adColonyMapAndroid.Add(PlacementType.DebuffReduce, "YOUR_ADCOLONY_ZONE_ID_ANDROID_DEBUFFREDUCE");
            adColonyMapAndroid.Add(PlacementType.DebuffContinue, "YOUR_ADCOLONY_ZONE_ID_ANDROID_DEBUFFCONTINUE");
            adColonyMapAndroid.Add(PlacementType.LuckyVideo, "YOUR_ADCOLONY_ZONE_ID_ANDROID_LUCKYVIDEO");
            adColonyMapAndroid.Add(PlacementType.Cleaner, "YOUR_ADCOLONY_ZONE_ID_ANDROID_CLEANER");

            Dictionary<PlacementType, string> adColonyMapIos = new Dictionary<PlacementType, string>();
            adColonyMapIos.Add(PlacementType.FreeGem, "YOUR_ADCOLONY_ZONE_ID_IOS_FREEGEM");
            adColonyMapIos.Add(PlacementType.Construction, "YOUR_ADCOLONY_ZONE_ID_IOS_CONSTRUCTION");
            adColonyMapIos.Add(PlacementType.DamageBreak, "YOUR_ADCOLONY_ZONE_ID_IOS_DAMAGEBREAK");
            adColonyMapIos.Add(PlacementType.DebuffReduce, "YOUR_ADCOLONY_ZONE_ID_IOS_DEBUFFREDUCE");
            adColonyMapIos.Add(PlacementType.DebuffContinue, "YOUR_ADCOLONY_ZONE_ID_IOS_DEBUFFCONTINUE");
            adColonyMapIos.Add(PlacementType.LuckyVideo, "YOUR_ADCOLONY_ZONE_ID_IOS_LUCKYVIDEO");
            adColonyMapIos.Add(PlacementType.Cleaner, "YOUR_ADCOLONY_ZONE_ID_IOS_CLEANER");

            // Each list holds two ad unit IDs. Index 0 is chosen when G.IsAndroid is true and
            // index 1 otherwise. For example, FreeGem on Android gets the first entry of its list.
            Dictionary<PlacementType, List<string>> admobMapAndroidAndIos = new Dictionary<PlacementType, List<string>>();
            admobMapAndroidAndIos.Add(PlacementType.FreeGem, new List<string>() { "YOUR_ADMOB_AD_UNIT_ID_ANDROID_FREEGEM", "YOUR_ADMOB_AD_UNIT_ID_IOS_FREEGEM" });
            admobMapAndroidAndIos.Add(PlacementType.DamageBreak, new List<string>() { "YOUR_ADMOB_AD_UNIT_ID_ANDROID_DAMAGEBREAK", "YOUR_ADMOB_AD_UNIT_ID_IOS_DAMAGEBREAK" });
            admobMapAndroidAndIos.Add(PlacementType.DebuffReduce, new List<string>() { "YOUR_ADMOB_AD_UNIT_ID_ANDROID_DEBUFFREDUCE", "YOUR_ADMOB_AD_UNIT_ID_IOS_DEBUFFREDUCE" });
            admobMapAndroidAndIos.Add(PlacementType.DebuffContinue, new List<string>() { "YOUR_ADMOB_AD_UNIT_ID_ANDROID_DEBUFFCONTINUE", "YOUR_ADMOB_AD_UNIT_ID_IOS_DEBUFFCONTINUE" });
            admobMapAndroidAndIos.Add(PlacementType.LuckyVideo, new List<string>() { "YOUR_ADMOB_AD_UNIT_ID_ANDROID_LUCKYVIDEO", "YOUR_ADMOB_AD_UNIT_ID_IOS_LUCKYVIDEO" });
            admobMapAndroidAndIos.Add(PlacementType.Cleaner, new List<string>() { "YOUR_ADMOB_AD_UNIT_ID_ANDROID_CLEANER", "YOUR_ADMOB_AD_UNIT_ID_IOS_CLEANER" });

            // Enum.GetValues returns the values in ascending numeric order, which fixes the order
            // of placementDataList and of the preparation pass.
            Array typeArray = Enum.GetValues (typeof(PlacementType));
            foreach (object value in typeArray)
            {
                PlacementType type = (PlacementType)value;
                // Name is type.ToString(). CreateTapjoyPlacement uses the same string as the
                // Tapjoy placement name, and that match is how Tapjoy callbacks find their record
                // through GetPlacementData. TapjoyPlacement starts null and IsTapjoyRequestSent
                // starts false.
                this.placementDataList.Add (new PlacementData () {
                    Type = type,
                    Name = type.ToString (),
                    TapjoyPlacement = null,
                    IsTapjoyRequestSent = false,
                    UnityAdsIntergationId = unityAdsMap.ContainsKey(type) ? unityAdsMap[type] : string.Empty,
                    AdmobAdUnitId =
                        admobMapAndroidAndIos.ContainsKey(type) ? admobMapAndroidAndIos[type][G.IsAndroid ? 0 : 1] : string.Empty,
                    AdColonyZoneId_Android = adColonyMapAndroid.ContainsKey(type) ? adColonyMapAndroid[type] : string.Empty,
                    AdColonyZoneId_iOS = adColonyMapIos.ContainsKey(type) ? adColonyMapIos[type] : string.Empty,
                });
            }
        }

        /// <summary>
        /// Runs on every successful Tapjoy connect and replaces each placement's TJPlacement with a
        /// new one named after its PlacementType. Until this has run once, TapjoyPlacement is null
        /// and PrepareTapjoyPlacement returns early.
        /// </summary>
        private void CreateTapjoyPlacement()
        {
            foreach (PlacementData placement in this.placementDataList)
            {
                placement.TapjoyPlacement = TapjoyUnity.TJPlacement.CreatePlacement (placement.Type.ToString ());
            }
        }

        /// <summary>
        /// A linear search with ordinal string equality against PlacementData.Name. Returns null
        /// for an unknown name, and ShowPlacement and PrepareTapjoyPlacement treat null as "do
        /// nothing".
        /// </summary>
        private PlacementData GetPlacementData(string name)
        {
            foreach (PlacementData data in this.placementDataList)
            {
                if (data.Name == name)
                {
                    return data;
                }
            }
            return null;
        }
        
        /// <summary>
        /// Chooses the SDK key by platform. On a platform that is neither Android nor iOS it
        /// returns before setting isTapjoyConnectRequested, so TryConnect keeps reaching this call
        /// every tick with no effect.
        /// </summary>
        private void ConnectTapjoy()
        {
            if (G.IsAndroid)
            {
                TapjoyUnity.Tapjoy.Connect (TapjoySdkKey_Android);
            }
            else if (G.IsIOS)
            {
                TapjoyUnity.Tapjoy.Connect (TapjoySdkKey_iOS);
            }
            else
            {
                return;
            }
            // The flag is set only after Connect is issued. One of OnTapjoyConnectSuccess or
            // OnTapjoyConnectFailure then clears it.
            this.logger.Debug("TapjoyConnect requested");
            this.isTapjoyConnectRequested = true;
        }

        /// <summary>
        /// Sends the full cohort set at once. The user level is the asset band. Variable 1 is the
        /// free gem band, variable 2 is the raw farmland count and variable 3 is the gem-use band.
        /// The explicit decimal-to-int cast truncates toward zero, so 12.9 becomes 12, and it
        /// throws OverflowException for values outside the int range.
        /// </summary>
        public void SetCohortAll(decimal asset, int totalFreeGem, int farmlandCount, decimal gemUse)
        {
            if (!TapjoyUnity.Tapjoy.IsConnected)
            {
                return;
            }
            int assetLevel = this.CalcCohort_AssetLevel(asset);
            TapjoyUnity.Tapjoy.SetUserLevel(assetLevel);
            
            string gemLevel = this.CalcCohort_GemLevel(totalFreeGem);
            TapjoyUnity.Tapjoy.SetUserCohortVariable(1, gemLevel);
            
            TapjoyUnity.Tapjoy.SetUserCohortVariable(2, farmlandCount.ToString());

            string gemUseLevel = this.CalcCohort_GemLevel((int)gemUse);
            TapjoyUnity.Tapjoy.SetUserCohortVariable(3, gemUseLevel);
        }

        /// <summary>
        /// Sends a new user level only when the asset band changes. For example, two assets that
        /// CalcCohort_AssetLevel maps to the same level produce no call.
        /// </summary>
        public void SetCohortAsset(decimal oldAsset, decimal newAsset)
        {
            if (!TapjoyUnity.Tapjoy.IsConnected)
            {
                return;
            }
            int oldAssetLevel = this.CalcCohort_AssetLevel(oldAsset);
            int newAssetLevel = this.CalcCohort_AssetLevel(newAsset);
            if (oldAssetLevel != newAssetLevel)
            {
                TapjoyUnity.Tapjoy.SetUserLevel(newAssetLevel);
            }
        }

        /// <summary>
        /// Cohort variable 1 is updated only when the free gem total crosses into a different band
        /// string. For example, 15 to 18 stays "11~20" and sends nothing.
        /// </summary>
        public void SetCohortFreeGem(int oldTotalFreeGem, int newTotalFreeGem)
        {
            if (!TapjoyUnity.Tapjoy.IsConnected)
            {
                return;
            }
            string oldGemLevel = this.CalcCohort_GemLevel(oldTotalFreeGem);
            string newGemLevel = this.CalcCohort_GemLevel(newTotalFreeGem);
            if (oldGemLevel != newGemLevel)
            {
                TapjoyUnity.Tapjoy.SetUserCohortVariable(1, newGemLevel);
            }
        }

        /// <summary>
        /// Unlike the banded setters, this sends the farmland count on every call, because variable
        /// 2 holds the raw count.
        /// </summary>
        public void SetCohortFarmland(int newFarmlandCount)
        {
            if (!TapjoyUnity.Tapjoy.IsConnected)
            {
                return;
            }
            TapjoyUnity.Tapjoy.SetUserCohortVariable(2, newFarmlandCount.ToString());
        }

        /// <summary>
        /// Bands the gem-use totals the same way as free gems, after truncating the decimals to
        /// int. Variable 3 changes only when the band string differs.
        /// </summary>
        public void SetCohortGemUse(decimal oldValue, decimal newValue)
        {
            if (!TapjoyUnity.Tapjoy.IsConnected)
            {
                return;
            }
            string oldGemUseLevel = this.CalcCohort_GemLevel((int)oldValue);
            string newGemUseLevel = this.CalcCohort_GemLevel((int)newValue);
            if (oldGemUseLevel != newGemUseLevel)
            {
                TapjoyUnity.Tapjoy.SetUserCohortVariable(3, newGemUseLevel);
            }
        }

        /// <summary>
        /// Anything below MC.D_1000 is level 0. Otherwise the level is the integral digit count
        /// minus 3. For example, if MathHelper.GetIntegralDigitCount reports 7 digits, the level is
        /// 4.
        /// </summary>
        private int CalcCohort_AssetLevel(decimal value)
        {
            if (value < MC.D_1000)
            {
                return 0;
            }
            return MathHelper.GetIntegralDigitCount(value) - 3;
        }

        /// <summary>
        /// Maps a count to a band label. Zero is its own band, and the width grows from 10 up to
        /// 1000 at the top. For example, 57 returns "51~100" and 4500 returns "4001~5000". Because
        /// only zero is tested before the first upper bound, a negative value also returns "1~10".
        /// </summary>
        private string CalcCohort_GemLevel(int value)
        {
            if (value == 0)
            {
                return "0";
            }
            if (value <= 10)
            {
                return "1~10";
            }
            if (value <= 20)
            {
                return "11~20";
            }
            if (value <= 30)
            {
                return "21~30";
            }
            if (value <= 40)
            {
                return "31~40";
            }
            if (value <= 50)
            {
                return "41~50";
            }
            if (value <= 100)
            {
                return "51~100";
            }
            if (value <= 200)
            {
                return "101~200";
            }
            if (value <= 300)
            {
                return "201~300";
            }
            if (value <= 400)
            {
                return "301~400";
            }
            if (value <= 500)
            {
                return "401~500";
            }
            if (value <= 1000)
            {
                return "501~1000";
            }
            if (value <= 2000)
            {
                return "1001~2000";
            }
            if (value <= 3000)
            {
                return "2001~3000";
            }
            if (value <= 4000)
            {
                return "3001~4000";
            }
            if (value <= 5000)
            {
                return "4001~5000";
            }
            return "5001~";
        }


        /// <summary>
        /// Issues one content request per placement. IsTapjoyRequestSent stays true until
        /// OnTapJoyPlacementRequestSuccess or OnTapJoyPlacementRequestFailure clears it. If content
        /// is already cached, nothing is requested.
        /// </summary>
        public void PrepareTapjoyPlacement(PlacementType type)
        {
            if (!TapjoyUnity.Tapjoy.IsConnected)
            {
                return;
            }

            PlacementData placementData = this.GetPlacementData (type.ToString ());
            if (placementData == null || placementData.TapjoyPlacement == null)
            {
                return;
            }

            if (placementData.IsTapjoyRequestSent)
            {
                // 이미 한 번 요청을 보냈기 때문에 다시 하지 않는다.
                return;
            }
            // A request goes out only when no content is cached. The flag is set before
            // RequestContent so that a callback fired during the call still clears it afterwards.
            if (!placementData.TapjoyPlacement.IsContentAvailable ())
            {
                placementData.IsTapjoyRequestSent = true;
                placementData.TapjoyPlacement.RequestContent ();
                return;
            }
        }
        
        /// <summary>
        /// Starts a user-initiated show for the given type. For an unknown type, or while another
        /// show is running, it returns without starting anything and never invokes resultCallback.
        /// With isSave it calls G.MainContext.Save() before the coroutine starts.
        /// </summary>
        public void ShowPlacement (PlacementType type, Action<bool> resultCallback = null, bool isSave = true)
        {
            PlacementData placementData = this.GetPlacementData (type.ToString ());
            if (placementData == null)
            {
                return;
            }
            if (this.currentUserInitiatedPlacementData != null)
            {
                this.logger.WarnFormat ("Already showing placement. cur={0} try={1}", this.currentUserInitiatedPlacementData.Name, placementData.Name);
                return;
            }

            if (isSave)
            {
                G.MainContext.Save();
            }
            // StartCoroutine runs the coroutine synchronously up to its first yield, so
            // currentUserInitiatedPlacementData is already set when ShowPlacement returns. A
            // second call in the same frame is therefore rejected.
            this.StartCoroutine(this.ProcessShowUserInitiatedPlacement (placementData, resultCallback));
        }

        /// <summary>
        /// Wraps one show attempt. It resets the result fields, turns the sound volume down, runs
        /// the network waterfall, then reports timing and outcome, calls resultCallback, handles
        /// the no-ad case and updates achievements. IsFinished decides whether the callback
        /// receives true.
        /// </summary>
        private IEnumerator ProcessShowUserInitiatedPlacement(PlacementData placementData, Action<bool> resultCallback)
        {
            // Clears the results of any earlier show of this placement, because the waiting loops
            // and the reward decision read these fields.
            placementData.IsFinished = null;
            placementData.AdmobRequestResult = null;
            placementData.Log = new StringBuilder();

            G.SoundManager.SetVolume(0.0f, 0.5f);

            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();
            
            // Set only after Log is created, so callbacks fired during the show can always append
            // to Log. It is cleared before Log is nulled.
            this.currentUserInitiatedPlacementData = placementData;

            // Waits until the internal waterfall coroutine has finished, whether an ad ended, a
            // network timed out or nothing was available.
            yield return this.StartCoroutine(this.ProcessShowPlacementInternal(placementData));

            // Cleared right away, so SDK callbacks that arrive after this point no longer change
            // this placement's result.
            this.currentUserInitiatedPlacementData = null;

            stopwatch.Stop();

            string log = placementData.Log.ToString();
            // The internal coroutine writes a line starting with "NoAvailableAd" only at its very
            // end, which it reaches when no network showed anything. The force-stop paths return
            // before that line, so a timeout is not treated as no ad.
            bool isNoAvailableAd = log.Contains("NoAvailableAd");
            G.ActLogManager.PlacementLog(placementData.Type, (float)stopwatch.Elapsed.TotalSeconds, isNoAvailableAd, log);
            
            // Nulling Log tells the Tapjoy request callbacks to stop appending to this placement's
            // log.
            placementData.Log = null;

            G.SoundManager.SetVolume(G.MainContext.IsMute ? 0.0f : 1.0f, 1.0f);

            // Only an explicit true counts as watched. A null, which happens after a force stop,
            // or a false, after a skip, error or failed load, gives the callback false.
            bool isShowVidio = placementData.IsFinished.HasValue && placementData.IsFinished.Value;
            if (resultCallback != null)
            {
                // 콜백에서 SM 값을 변경하는 한다면 그동안 MB에 남아있던 무겁고 씬에 의존적인 정보를 날아가기 때문에 짬나는대로 메모리에 올려놓는다.
                G.MainContext.Load(false);
                // Invoked after the state reload in the Korean comment above. The callback gets
                // the watched flag computed just before.
                resultCallback(isShowVidio);
            }

            // When no network had an ad, it offers the NoAdChance purchase dialog only if
            // G.Ac.AvailableInternet() is true, G.MainContext.IsNoAdChanceAvailable() is true and
            // the store product and its metadata exist. Otherwise it shows the plain confirm
            // dialog.
            if (isNoAvailableAd)
            {
                ItemData noAdChanceItemData = ItemData.Table.Get(GameConst.Data.NoAdChanceItemId);
                UnityEngine.Purchasing.Product product = G.IapManager.GetProduct(noAdChanceItemData);
                if (G.Ac.AvailableInternet() && G.MainContext.IsNoAdChanceAvailable() && product != null && product.metadata != null)
                {
                    UiDialogHandle findUiDialogHandle = G.UiManager.ShowModalPrefabByName("NoAdChanceDialog", UiManager.ModalOption.BlackCurtain, null);
                    IfNoAdChanceDialog findIfNoAdChanceDialog = findUiDialogHandle.Dialog as IfNoAdChanceDialog;
                    findIfNoAdChanceDialog.Setup(noAdChanceItemData, product.metadata.isoCurrencyCode, product.metadata.localizedPriceString);
                }
                else
                {
                    // 보상은 해주고 확인창을 띄운다.
                    IfConfirmDialog.ShowConfirmDialog("#sb(Confirm)", "#sb(NoAvailableAd)", "#sb(OK)", null);
                }
            }

            // Runs after every finished show attempt, whether or not a video was watched or any ad
            // was found.
            G.MainContext.IncAchievementValue(AchievementType.AdWatch);
            G.MainContext.CheckUnlockNewFarmland();
        }

        /// <summary>
        /// The time budget is 75 seconds counted from the start of the whole waterfall, not of each
        /// network. For example, if Unity Ads used 30 seconds, a later Tapjoy wait has about 45
        /// seconds left. When it fires, it appends "Force stop" to the placement's Log and the
        /// caller ends the show with IsFinished possibly still null.
        /// </summary>
        private bool IsForceStopToShowPlacement (DateTime startTime, PlacementData placementData)
        {
            double duration = (DateTime.UtcNow - startTime).TotalSeconds;
            if (duration > 75.0d)
            {
                this.logger.DebugFormat("Force stop to show placement. name={0}", placementData != null ? placementData.Name : string.Empty);
                placementData.Log.AppendLine(string.Format("Force stop {0}", placementData.Name));
                return true;
            }
            return false;
        }

        /// <summary>
        /// Tries the networks in a fixed order, each gated by OnlyWatchAdsName. Once a network
        /// starts an ad, the coroutine waits for the result and ends. Otherwise it records
        /// "&lt;network&gt; nothing Ns" and falls through to the next network. Reaching the end
        /// means nothing played: it writes the NoAvailableAd line and raises GeNoAvailableAd.
        /// </summary>
        private IEnumerator ProcessShowPlacementInternal(PlacementData placementData)
        {
            StringBuilder log = placementData.Log;
            DateTime startTime = DateTime.UtcNow;
            // One stopwatch is reused for every network and reset at the start of each block, so
            // each "nothing" line reports only that network's time, rounded to whole seconds.
            Stopwatch stopwatch = new Stopwatch();
            log.AppendLine(string.Format("{0} start {1}", placementData.Name, startTime.ToString("o")));

            // Unity Ads is tried only when the placement has a Unity Ads ID and the SDK reports
            // that ID ready. Otherwise it falls through at once.
            if (OnlyWatchAdsName == AdsName.ALL || OnlyWatchAdsName == AdsName.UnityAds)
            {
                stopwatch.Start();
                if (!string.IsNullOrEmpty (placementData.UnityAdsIntergationId))
                {
                    if (Advertisement.IsReady (placementData.UnityAdsIntergationId))
                    {
                        this.logger.Debug ("UnityAds is ready and try to show. name=" + placementData.Name);
                        log.AppendLine("UnityAdds IsReady");
                        ShowOptions showOptions = new ShowOptions
                        {
                            resultCallback = this.OnUnityAdsShowResult
                        };
                        // OnUnityAdsShowResult sets IsFinished, which ends the loop below.
                        Advertisement.Show (placementData.UnityAdsIntergationId, showOptions);
                        // Polls once per frame. The 75-second budget is checked after each frame.
                        while (!placementData.IsFinished.HasValue)
                        {
                            yield return null;
                            if (this.IsForceStopToShowPlacement(startTime, placementData))
                            {
                                yield break;
                            }
                        }
                        // The coroutine ends here even when the result was a skip or failure
                        // (IsFinished false). A Unity Ads ad that started is never followed by
                        // another network.
                        yield break;
                    }
                    else
                    {
                        this.logger.Debug ("UnityAds is not ready. Try next ads. name=" + placementData.Name);
                        log.AppendLine("UnityAdds is not Ready");
                    }
                }
                stopwatch.Stop();
                log.AppendLine(string.Format("UnityAdds nothing {0}s", Mathf.RoundToInt((float)stopwatch.Elapsed.TotalSeconds)));
            }

            if (OnlyWatchAdsName == AdsName.ALL || OnlyWatchAdsName == AdsName.AdColony)
            {
                stopwatch.Reset();
                stopwatch.Start();
                // The loop runs exactly once. It exists so that break can jump past the AdColony
                // attempt straight to the timing line.
                for(int i = 0; i < 1; ++i)
                {
                    if (!string.IsNullOrEmpty(placementData.AdColonyZoneId))
                    {
                        if (!AdColony.IsVideoAvailable(placementData.AdColonyZoneId))
                        {
                            this.logger.Debug("AdColony video is not avaliable now. name=" + placementData.Name);
                            log.AppendLine("AdColony is not avaliable");
                            break;
                        }
                        // A false return means AdColony did not start the ad. The coroutine logs
                        // that and moves on to Tapjoy.
                        if (AdColony.ShowVideoAd(placementData.AdColonyZoneId))
                        {
                            // OnAdColonyVideoFinished sets IsFinished, which ends this wait.
                            while (!placementData.IsFinished.HasValue)
                            {
                                yield return null;
                                if (this.IsForceStopToShowPlacement(startTime, placementData))
                                {
                                    yield break;
                                }
                            }
                            yield break;
                        }
                        else
                        {
                            this.logger.Info("AdColony ShowVideoAd() failed. name=" + placementData.Name);
                            log.AppendLine("AdColony ShowVideoAd() failed");
                        }
                    }
                }
                stopwatch.Stop();
                log.AppendLine(string.Format("AdColony nothing {0}s", Mathf.RoundToInt((float)stopwatch.Elapsed.TotalSeconds)));
            }

            if (OnlyWatchAdsName == AdsName.ALL || OnlyWatchAdsName == AdsName.Tapjoy)
            {
                stopwatch.Reset();
                stopwatch.Start();
                // When connected, it requests content if none is cached and no request is pending.
                // It then waits for any pending request, including one started by the background
                // preparation loop, before checking for content.
                if (this.isTapjoyConnected)
                {
                    if (!placementData.IsTapjoyRequestSent)
                    {
                        if (!placementData.TapjoyPlacement.IsContentAvailable())
                        {
                            logger.DebugFormat("Try Tapjoy RequestContent. name={0}, t={1}", placementData.Name, DateTime.UtcNow.ToString("o"));
                            log.AppendLine("Tapjoy Request");
                            placementData.TapjoyPlacement.RequestContent();
                            placementData.IsTapjoyRequestSent = true;
                        }
                    }
                    // OnTapJoyPlacementRequestSuccess and OnTapJoyPlacementRequestFailure clear
                    // this flag, so this loop ends either way or on the 75-second limit.
                    while (placementData.IsTapjoyRequestSent)
                    {
                        yield return null;
                        if (this.IsForceStopToShowPlacement(startTime, placementData))
                        {
                            yield break;
                        }
                    }

                    // After the request has settled, content may still be missing. In that case it
                    // logs "not available" and falls through to AdMob.
                    if (placementData.TapjoyPlacement.IsContentAvailable())
                    {
                        logger.DebugFormat("Tapjoy content show. name={0}, t={1}", placementData.Name, DateTime.UtcNow.ToString("o"));
                        log.AppendLine("Tapjoy show");
                        placementData.TapjoyPlacement.ShowContent();

                        // OnTapjoyVideoComplete or OnTapjoyVideoError sets IsFinished, which ends
                        // this wait.
                        while (!placementData.IsFinished.HasValue)
                        {
                            yield return null;
                            if (this.IsForceStopToShowPlacement(startTime, placementData))
                            {
                                yield break;
                            }
                        }
                        // Requests fresh content right after a show so that the next show of this
                        // placement can use a cached ad.
                        this.PrepareTapjoyPlacement(placementData.Type);
                        yield break;
                    }
                    else
                    {
                        this.logger.Debug("TapjoyPlacement content not available. name=" + placementData.Name);
                        log.AppendLine("Tapjoy not available");
                    }
                }
                else
                {
                    this.logger.Debug ("Tapjoy not connected. Try next ads. name=" + placementData.Name);
                    log.AppendLine("Tapjoy Try next ads");
                }
                stopwatch.Stop();
                log.AppendLine(string.Format("Tapjoy nothing {0}s", Mathf.RoundToInt((float)stopwatch.Elapsed.TotalSeconds)));
            }

            // Admob
            if (OnlyWatchAdsName == AdsName.ALL || OnlyWatchAdsName == AdsName.Admob)
            {
                stopwatch.Reset();
                stopwatch.Start();
                // AdMob is tried only when the placement has an ad unit ID for this platform.
                if (!string.IsNullOrEmpty(placementData.AdmobAdUnitId))
                {
                    if (this.curAdmobInterstitialAd != null)
                    {
                        // 이런 일은 있어서는 안된다.
                        this.logger.WarnFormat("Current Admob is not null. name=" + placementData.Name);
                    }
                    else
                    {
                        // Creates and loads a new interstitial, then waits for the loaded or
                        // failed callback to set AdmobRequestResult.
                        this.ShowAdmobInterstitial(placementData);
                        while (!placementData.AdmobRequestResult.HasValue)
                        {
                            yield return null;
                            if (this.IsForceStopToShowPlacement(startTime, placementData))
                            {
                                yield break;
                            }
                        }
                        // On a successful load the ad is shown and the coroutine ends without
                        // waiting for the close. The loaded callback has already set IsFinished to
                        // true.
                        if (placementData.AdmobRequestResult.Value)
                        {
                            if (this.curAdmobInterstitialAd.IsLoaded())
                            {
                                this.curAdmobInterstitialAd.Show();
                                yield break;
                            }
                            else
                            {
                                // 이런 일은 있어서는 안된다.
                                this.logger.WarnFormat("AdmobRequestResult is true, but currentAdmobInterstitialAd is not loaded.");
                            }
                        }

                        // 이렇게 된다는건 Admob은 실패했다는 것이다.
                        this.logger.Debug("currentAdmobInterstitialAd is destroyed.");
                        // Releases the interstitial and clears the field so that the next AdMob
                        // attempt passes the "not null" check at the start of this block.
                        this.curAdmobInterstitialAd.Destroy();
                        this.curAdmobInterstitialAd = null;
                    }
                }
                stopwatch.Stop();
                log.AppendLine(string.Format("Admob nothing {0}s", Mathf.RoundToInt((float) stopwatch.Elapsed.TotalSeconds)));
            }


            // The NoAvailableAd line written here is the marker that
            // ProcessShowUserInitiatedPlacement searches for.
            log.AppendLine(string.Format("end {0}", DateTime.UtcNow.ToString("o")));
            log.AppendLine(string.Format("NoAvailableAd {0}s", Mathf.RoundToInt((float) (DateTime.UtcNow - startTime).TotalSeconds)));
            // Raised only on the fall-through path, so listeners hear about it only when no
            // network played an ad.
            G.GameEventSystem.TriggerEvent(new GeNoAvailableAd());
        }

#region TapjoyCallback
        /// <summary>
        /// Recreates every TJPlacement and sets the AppsFlyer ID as the Tapjoy user ID. It then
        /// clears the pending flag, and TryConnect stays idle afterwards because Tapjoy reports
        /// itself connected.
        /// </summary>
        public void OnTapjoyConnectSuccess()
        {
            this.logger.Debug("Handle Tapjoy Connect Success");
            this.CreateTapjoyPlacement ();

            TapjoyUnity.Tapjoy.SetUserID (AppsFlyer.getAppsFlyerId ());

            this.isTapjoyConnectRequested = false;
        }
        
        /// <summary>
        /// Clearing the flag lets ProcessTryConnect issue a new connect on its next 5-second tick.
        /// </summary>
        public void OnTapjoyConnectFailure()
        {
            this.logger.Debug("Handle Tapjoy Connect Failure");
            this.isTapjoyConnectRequested = false;
        }

        public void OnTapjoyVideoStart()
        {
            logger.DebugFormat("OnTapjoyVideoStart t={0}", DateTime.UtcNow.ToString("o"));
        }
        
        /// <summary>
        /// Marks the running show as failed, which ends the Tapjoy wait in the show path and makes
        /// the result callback receive false.
        /// </summary>
        public void OnTapjoyVideoError(string status)
        {
            this.logger.Debug("OnTapjoyVideoError, status: " + status);

            if (this.currentUserInitiatedPlacementData != null)
            {
                this.currentUserInitiatedPlacementData.IsFinished = false;
            }
        }
        
        /// <summary>
        /// Marks the running show as watched. A completion that arrives after the show ended finds
        /// no current placement and is only logged.
        /// </summary>
        public void OnTapjoyVideoComplete()
        {
            logger.DebugFormat("OnTapjoyVideoComplete t={0}", DateTime.UtcNow.ToString("o"));
            if (this.currentUserInitiatedPlacementData != null)
            {
                this.currentUserInitiatedPlacementData.IsFinished = true;
            }
        }

        /// <summary>
        /// Clears the pending flag of the matching placement, which releases the show path's
        /// request wait and lets PrepareTapjoyPlacement request again later. It appends to Log only
        /// while ProcessShowUserInitiatedPlacement is holding one for that placement.
        /// </summary>
        public void OnTapJoyPlacementRequestSuccess(TapjoyUnity.TJPlacement placement) 
        {
            this.logger.DebugFormat("OnTapJoyPlacementRequestSuccess. name={0}, r={1}, t={2}", placement.GetName(), placement.IsContentAvailable().ToString(), DateTime.UtcNow.ToString("o"));
            PlacementData placementData = this.GetPlacementData(placement.GetName());
            placementData.IsTapjoyRequestSent = false;
            if (placementData.Log != null)
            {
                placementData.Log.AppendLine(string.Format("OnTapJoyReqSucc. name={0}, r={1}, t={2}", placement.GetName(), placement.IsContentAvailable().ToString(), DateTime.UtcNow.ToString("o")));
            }
        }

        /// <summary>
        /// Handled like a success except that the error text is logged. Either way the flag clears,
        /// so the show path then checks IsContentAvailable and the preparation loop may retry.
        /// </summary>
        public void OnTapJoyPlacementRequestFailure(TapjoyUnity.TJPlacement placement, string error) 
        {
            this.logger.DebugFormat("OnTapJoyPlacementRequestFailure. name={0}, err={1}, t={2}", placement.GetName(), error, DateTime.UtcNow.ToString("o"));
            PlacementData placementData = this.GetPlacementData(placement.GetName());
            placementData.IsTapjoyRequestSent = false;
            if (placementData.Log != null)
            {
                placementData.Log.AppendLine(string.Format("OnTapJoyReqFail. name={0}, err={1}, t={2}", placement.GetName(), error, DateTime.UtcNow.ToString("o")));
            }
        }

        public void OnTapJoyPlacementContentReady(TapjoyUnity.TJPlacement placement) 
        {
            this.logger.DebugFormat("OnTapJoyPlacementContentReady. name={0}, t={1}" , placement.GetName(), DateTime.UtcNow.ToString("o"));
        }

        public void OnTapJoyPlacementContentShow(TapjoyUnity.TJPlacement placement) 
        {
            this.logger.DebugFormat("OnTapJoyPlacementContentShow name={0} t={1}" , placement.GetName(), DateTime.UtcNow.ToString("o"));
        }

        public void OnTapJoyPlacementContentDismiss(TapjoyUnity.TJPlacement placement) 
        {
            this.logger.Debug("OnTapJoyPlacementContentDismiss. name=" + placement.GetName());
        }

        /// <summary>
        /// Forwards the product ID from the Tapjoy purchase request to
        /// G.IapManager.BuyProductByStoreProductName. This class does not report the purchase
        /// result back to Tapjoy.
        /// </summary>
        public void OnTapJoyPlacementPurchaseRequest(TapjoyUnity.TJPlacement placement, TapjoyUnity.TJActionRequest request, string productId) 
        {
            this.logger.Debug("OnTapJoyPlacementPurchaseRequest. name=" + placement.GetName() + ", req=" + request.requestID + ", pid=" + productId);
            G.IapManager.BuyProductByStoreProductName(productId);
        }

        /// <summary>
        /// Sends immediately when connected. Otherwise it queues a TapjoyPurchaseEvent, so
        /// purchases made before the connect are still reported later.
        /// </summary>
        public void TrackPurchaseToTapjoy(string productId, string currencyCode, double productPrice, string campaignId = null)
        {
            if (this.isTapjoyConnected)
            {
                TapjoyUnity.Tapjoy.TrackPurchase (productId, currencyCode, productPrice, campaignId);
            }
            else
            {
                this.tapjoyPurchaseEvents.Add(new TapjoyPurchaseEvent()
                {
                    ProductId = productId,
                    CurrencyCode = currencyCode,
                    ProductPrice = productPrice,
                    CampaignId = campaignId,
                });
            }
        }

        /// <summary>
        /// Checks once per second. When connected and the queue is non-empty, it sends every queued
        /// purchase in order and then empties the list. Everything runs on the main thread, so
        /// nothing can add to the list during the loop.
        /// </summary>
        private IEnumerator ProcessTrackPurchaseToTapjoy()
        {
            for (;;)
            {
                yield return new WaitForSeconds(1.0f);

                if (!this.isTapjoyConnected)
                {
                    continue;
                }

                if (this.tapjoyPurchaseEvents.Count == 0)
                {
                    continue;
                }

                foreach (TapjoyPurchaseEvent ev in this.tapjoyPurchaseEvents)
                {
                    TapjoyUnity.Tapjoy.TrackPurchase (ev.ProductId, ev.CurrencyCode, ev.ProductPrice, ev.CampaignId);
                }
                this.tapjoyPurchaseEvents.Clear();
                
            }
        }

        /// <summary>
        /// Unlike purchases, events are not queued. A call made while Tapjoy is disconnected sends
        /// nothing.
        /// </summary>
        public void TrackEventToTapjoy(string category, string name, long value = 0L)
        {
            if (TapjoyUnity.Tapjoy.IsConnected)
            {
                TapjoyUnity.Tapjoy.TrackEvent(category, name, value);
            }
        }

        #endregion TapjoyCallback

        #region UnityAdsCallback

        /// <summary>
        /// Only ShowResult.Finished counts as watched. Any other result sets IsFinished to false,
        /// which ends the Unity Ads wait with a failed outcome.
        /// </summary>
        private void OnUnityAdsShowResult(ShowResult result)
        {
            this.logger.DebugFormat("OnUnityAdsShowResult. ret={0}, cur={1}", result.ToString(), this.currentUserInitiatedPlacementData != null ? this.currentUserInitiatedPlacementData.Name : "null");
            if (this.currentUserInitiatedPlacementData != null)
            {
                if (result == ShowResult.Finished)
                {
                    this.currentUserInitiatedPlacementData.IsFinished = true;
                }
                else
                {
                    this.currentUserInitiatedPlacementData.IsFinished = false;
                }
            }
        }
        #endregion UnityAdsCallback

        #region AdColonyCallback
        /// <summary>
        /// Log is always non-null while currentUserInitiatedPlacementData is set, because the show
        /// coroutine creates Log before setting the current placement and nulls it only after
        /// clearing it.
        /// </summary>
        private void OnAdColonyVideoStarted()
        {
            this.logger.Debug("Esm:: OnAdColonyVideoStarted");
            if (this.currentUserInitiatedPlacementData != null)
            {
                this.currentUserInitiatedPlacementData.Log.AppendLine("OnAdColonyVideoStarted");
            }
        }

        /// <summary>
        /// adWasShown becomes the show result directly. Either value ends the AdColony wait in the
        /// show path.
        /// </summary>
        private void OnAdColonyVideoFinished(bool adWasShown)
        {
            this.logger.Debug("Esm:: OnAdColonyVideoFinished " + adWasShown.ToString());
            if (this.currentUserInitiatedPlacementData != null)
            {
                this.currentUserInitiatedPlacementData.Log.AppendLine(string.Format("OnAdColonyVideoFinished {0}", adWasShown.ToString()));
            }

            if (this.currentUserInitiatedPlacementData != null)
            {
                if (adWasShown)
                {
                    this.currentUserInitiatedPlacementData.IsFinished = true;
                }
                else
                {
                    this.currentUserInitiatedPlacementData.IsFinished = false;
                }
            }
        }

        /// <summary>
        /// Availability changes are only logged. The show path asks AdColony.IsVideoAvailable at
        /// show time instead.
        /// </summary>
        private void OnAdColonyAdAvailabilityChange(bool available, string zoneId)
        {
            this.logger.Debug("Esm:: OnAdColonyAdAvailabilityChange " + available.ToString() + " " + zoneId);
        }
        #endregion

        #region AdmobCallback

        /// <summary>
        /// Creates a new interstitial for each attempt and attaches all handlers before LoadAd, so
        /// a load result cannot arrive before its handler exists. The request adds "SIMULATOR" as a
        /// test device and sets child-directed treatment to false.
        /// </summary>
        private void ShowAdmobInterstitial(PlacementData placementData)
        {
            this.curAdmobInterstitialAd = new InterstitialAd(placementData.AdmobAdUnitId);
            
            this.curAdmobInterstitialAd.OnAdLoaded += this.OnAdmobInterstitialLoaded;
            this.curAdmobInterstitialAd.OnAdFailedToLoad += this.OnAdmobInterstitialFailedToLoad;
            this.curAdmobInterstitialAd.OnAdOpening += this.OnAdmobInterstitialOpening;
            this.curAdmobInterstitialAd.OnAdClosed += this.OnAdmobInterstitialClosed;
            this.curAdmobInterstitialAd.OnAdLeavingApplication += this.OnAdmobInterstitialLeavingApplication;
            
            AdRequest request = new AdRequest.Builder()
                .AddTestDevice("SIMULATOR")
                .TagForChildDirectedTreatment(false)
                .Build();
            this.curAdmobInterstitialAd.LoadAd(request);
        }

        /// <summary>
        /// Sets both AdmobRequestResult and IsFinished to true. The show coroutine therefore counts
        /// the interstitial as watched once it loads, and its wait loop ends.
        /// </summary>
        public void OnAdmobInterstitialLoaded(object sender, EventArgs args)
        {
            this.logger.Debug("OnAdmobInterstitialLoaded.");
            if (this.curAdmobInterstitialAd == null)
            {
                this.logger.WarnFormat ("currentAdmobInterstitialAd is null on OnAdmobInterstitialLoaded");
            }
            if (this.currentUserInitiatedPlacementData != null)
            {
                this.currentUserInitiatedPlacementData.AdmobRequestResult = true;
                this.currentUserInitiatedPlacementData.IsFinished = true;
            }
        }
        
        /// <summary>
        /// Sets both fields to false. The show path then destroys the interstitial and falls
        /// through to the no-ad ending.
        /// </summary>
        public void OnAdmobInterstitialFailedToLoad(object sender, AdFailedToLoadEventArgs args)
        {
            this.logger.Debug("OnAdmobInterstitialFailedToLoad.");
            if (this.curAdmobInterstitialAd == null)
            {
                this.logger.WarnFormat ("currentAdmobInterstitialAd is null on OnAdmobInterstitialFailedToLoad");
            }
            if (this.currentUserInitiatedPlacementData != null)
            {
                this.currentUserInitiatedPlacementData.AdmobRequestResult = false;
                this.currentUserInitiatedPlacementData.IsFinished = false;
            }
        }
        
        public void OnAdmobInterstitialOpening(object sender, EventArgs args)
        {
            this.logger.Debug("OnAdmobInterstitialOpened.");
        }
        
        /// <summary>
        /// Destroys the interstitial after the user closes it and clears the field, so the next
        /// AdMob attempt is allowed to create a new one.
        /// </summary>
        public void OnAdmobInterstitialClosed(object sender, EventArgs args)
        {
            this.logger.Debug("OnAdmobInterstitialClosed.");
            if (this.curAdmobInterstitialAd != null)
            {
                this.logger.Debug("currentAdmobInterstitialAd is destroyed.");
                this.curAdmobInterstitialAd.Destroy();
                this.curAdmobInterstitialAd = null;
            }
            else
            {
                this.logger.WarnFormat("currentAdmobInterstitialAd is null on OnAdmobInterstitialFailedToLoad");
            }
        }
        
        public void OnAdmobInterstitialLeavingApplication(object sender, EventArgs args)
        {
            this.logger.Debug("OnAdmobInterstitialLeftApplication.");
        }
        #endregion

#region AppsFlyerCallback
        /// <summary>
        /// Sends an event with an empty value map. The overloads below build the map from
        /// name/value pairs. Dictionary.Add throws ArgumentException if two of the given names are
        /// equal.
        /// </summary>
        public void TrackEventToAppsFlyer(string inAppEventType)
        {
            AppsFlyer.trackRichEvent(inAppEventType, new Dictionary<string, string>());
        }

        public void TrackEventToAppsFlyer(string inAppEventType, string paramName0, string paramValue0)
        {
            Dictionary<string, string> eventValue = new Dictionary<string, string>();
            eventValue.Add(paramName0, paramValue0);
            AppsFlyer.trackRichEvent(inAppEventType, eventValue);
        }

        public void TrackEventToAppsFlyer(string inAppEventType, string paramName0, string paramValue0, string paramName1, string paramValue1)
        {
            Dictionary<string, string> eventValue = new Dictionary<string, string>();
            eventValue.Add(paramName0, paramValue0);
            eventValue.Add(paramName1, paramValue1);
            AppsFlyer.trackRichEvent(inAppEventType, eventValue);
        }

        public void TrackEventToAppsFlyer(string inAppEventType, string paramName0, string paramValue0, string paramName1, string paramValue1, string paramName2, string paramValue2)
        {
            Dictionary<string, string> eventValue = new Dictionary<string, string>();
            eventValue.Add(paramName0, paramValue0);
            eventValue.Add(paramName1, paramValue1);
            eventValue.Add(paramName2, paramValue2);
            AppsFlyer.trackRichEvent(inAppEventType, eventValue);
        }

        /// <summary>
        /// Uses the standard AppsFlyer parameter names and the "af_purchase" event. Quantity is
        /// sent as its decimal string, for example 3 becomes "3".
        /// </summary>
        public void TrackPurchaseEventToAppsFlyer(string revenue, string contentId, string currency, int quantity, string receiptId)
        {
            Dictionary<string, string> eventValue = new Dictionary<string, string>();
            eventValue.Add(InAppEventParameterName.REVENUE, revenue);
            eventValue.Add(InAppEventParameterName.CONTENT_ID, contentId);
            eventValue.Add(InAppEventParameterName.CURRENCY, currency);
            eventValue.Add(InAppEventParameterName.QUANTITY, quantity.ToString());
            eventValue.Add(InAppEventParameterName.RECEIPT_ID, receiptId);
            AppsFlyer.trackRichEvent("af_purchase", eventValue);
        }
#endregion

        /// <summary>
        /// Puts both asset values into bands 0 to 6 using the MC thresholds and sends one AppsFlyer
        /// event and one Tapjoy event for each band reached above the old one. For example, old
        /// band 1 and new band 3 send the events for bands 2 and 3. An equal or lower new band
        /// sends nothing.
        /// </summary>
        public void TrackAssetEventToAppsFlyerAndTapjoy(decimal oldAsset, decimal newAsset)
        {
            int oldLevel;
            if (oldAsset < MC.D_100000)
            {
                oldLevel = 0;
            }
            else if (oldAsset < MC.D_1M)
            {
                oldLevel = 1;
            }
            else if (oldAsset < MC.D_1B)
            {
                oldLevel = 2;
            }
            else if (oldAsset < MC.D_1T)
            {
                oldLevel = 3;
            }
            else if (oldAsset < MC.D_1QD)
            {
                oldLevel = 4;
            }
            else if (oldAsset < MC.D_1QT)
            {
                oldLevel = 5;
            }
            else
            {
                oldLevel = 6;
            }

            int newLevel;
            if (newAsset < MC.D_100000)
            {
                newLevel = 0;
            }
            else if (newAsset < MC.D_1M)
            {
                newLevel = 1;
            }
            else if (newAsset < MC.D_1B)
            {
                newLevel = 2;
            }
            else if (newAsset < MC.D_1T)
            {
                newLevel = 3;
            }
            else if (newAsset < MC.D_1QD)
            {
                newLevel = 4;
            }
            else if (newAsset < MC.D_1QT)
            {
                newLevel = 5;
            }
            else
            {
                newLevel = 6;
            }


            // Walking from oldLevel + 1 upward makes sure that a jump over several thresholds
            // still reports each skipped milestone, in ascending order.
            if (oldLevel < newLevel)
            {
                for (int level = oldLevel + 1; level <= newLevel; ++level)
                {
                    if (level == 1)
                    {
                        this.TrackEventToAppsFlyer(InAppEventType.ASSET_ACHIEVED_100000);
                        this.TrackEventToTapjoy(InAppEventType.ASSET_ACHIEVED, InAppEventType.ASSET_ACHIEVED_100000);
                    }
                    else if (level == 2)
                    {
                        this.TrackEventToAppsFlyer(InAppEventType.ASSET_ACHIEVED_1M);
                        this.TrackEventToTapjoy(InAppEventType.ASSET_ACHIEVED, InAppEventType.ASSET_ACHIEVED_1M);
                    }
                    else if (level == 3)
                    {
                        this.TrackEventToAppsFlyer(InAppEventType.ASSET_ACHIEVED_1B);
                        this.TrackEventToTapjoy(InAppEventType.ASSET_ACHIEVED, InAppEventType.ASSET_ACHIEVED_1B);
                    }
                    else if (level == 4)
                    {
                        this.TrackEventToAppsFlyer(InAppEventType.ASSET_ACHIEVED_1T);
                        this.TrackEventToTapjoy(InAppEventType.ASSET_ACHIEVED, InAppEventType.ASSET_ACHIEVED_1T);
                    }
                    else if (level == 5)
                    {
                        this.TrackEventToAppsFlyer(InAppEventType.ASSET_ACHIEVED_1QD);
                        this.TrackEventToTapjoy(InAppEventType.ASSET_ACHIEVED, InAppEventType.ASSET_ACHIEVED_1QD);
                    }
                    else if (level == 6)
                    {
                        this.TrackEventToAppsFlyer(InAppEventType.ASSET_ACHIEVED_1QT);
                        this.TrackEventToTapjoy(InAppEventType.ASSET_ACHIEVED, InAppEventType.ASSET_ACHIEVED_1QT);
                    }
                }
            }
        }

        /// <summary>
        /// InAppEventType.GetAdEventTypeForAppsFlyer decides from the type and count whether this
        /// count is a milestone. An empty or null result sends nothing.
        /// </summary>
        public void TrackAdEventToAppsFlyer(PlacementType type, int count)
        {
            string eventType = InAppEventType.GetAdEventTypeForAppsFlyer(type, count);
            if (!string.IsNullOrEmpty(eventType))
            {
                this.TrackEventToAppsFlyer(eventType);
            }
        }

        /// <summary>
        /// Same pattern for Tapjoy, keyed on the total ad count only and sent under the AD
        /// category.
        /// </summary>
        public void TrackAdEventToTapjoy(int totalCount)
        {
            string eventType = InAppEventType.GetAdEventTypeForTapjoy(totalCount);
            if (!string.IsNullOrEmpty(eventType))
            {
                this.TrackEventToTapjoy(InAppEventType.AD, eventType);
            }
        }

        /// <summary>
        /// Bands for gem use: 0 is band 0, below 10 is band 1, below 50 band 2, below 100 band 3,
        /// below 1000 band 4, below 5000 band 5, anything higher band 6. For example, going from 8
        /// to 120 moves from band 1 to band 4 and sends GEM_USE_10, GEM_USE_50 and GEM_USE_100.
        /// </summary>
        public void TrackGemUseEventToAppsFlyerAndTapjoy(decimal oldValue, decimal newValue)
        {
            int oldLevel;
            if (oldValue == 0)
            {
                oldLevel = 0;
            }
            else if (oldValue < 10)
            {
                oldLevel = 1;
            }
            else if (oldValue < 50)
            {
                oldLevel = 2;
            }
            else if (oldValue < 100)
            {
                oldLevel = 3;
            }
            else if (oldValue < 1000)
            {
                oldLevel = 4;
            }
            else if (oldValue < 5000)
            {
                oldLevel = 5;
            }
            else
            {
                oldLevel = 6;
            }
            
            int newLevel;
            if (newValue == 0)
            {
                newLevel = 0;
            }
            else if (newValue < 10)
            {
                newLevel = 1;
            }
            else if (newValue < 50)
            {
                newLevel = 2;
            }
            else if (newValue < 100)
            {
                newLevel = 3;
            }
            else if (newValue < 1000)
            {
                newLevel = 4;
            }
            else if (newValue < 5000)
            {
                newLevel = 5;
            }
            else
            {
                newLevel = 6;
            }

            if (oldLevel < newLevel)
            {
                for (int level = oldLevel + 1; level <= newLevel; ++level)
                {
                    if (level == 1)
                    {
                        this.TrackEventToAppsFlyer(InAppEventType.GEM_USE_1);
                        this.TrackEventToTapjoy(InAppEventType.GEM_USE, InAppEventType.GEM_USE_1);
                    }
                    else if (level == 2)
                    {
                        this.TrackEventToAppsFlyer(InAppEventType.GEM_USE_10);
                        this.TrackEventToTapjoy(InAppEventType.GEM_USE, InAppEventType.GEM_USE_10);
                    }
                    else if (level == 3)
                    {
                        this.TrackEventToAppsFlyer(InAppEventType.GEM_USE_50);
                        this.TrackEventToTapjoy(InAppEventType.GEM_USE, InAppEventType.GEM_USE_50);
                    }
                    else if (level == 4)
                    {
                        this.TrackEventToAppsFlyer(InAppEventType.GEM_USE_100);
                        this.TrackEventToTapjoy(InAppEventType.GEM_USE, InAppEventType.GEM_USE_100);
                    }
                    else if (level == 5)
                    {
                        this.TrackEventToAppsFlyer(InAppEventType.GEM_USE_1000);
                        this.TrackEventToTapjoy(InAppEventType.GEM_USE, InAppEventType.GEM_USE_1000);
                    }
                    else if (level == 6)
                    {
                        this.TrackEventToAppsFlyer(InAppEventType.GEM_USE_5000);
                        this.TrackEventToTapjoy(InAppEventType.GEM_USE, InAppEventType.GEM_USE_5000);
                    }
                }
            }
        }

        /// <summary>
        /// Counts below 20 act as their own level. 20–29 map to 21, 30–39 to 22, 40–44 to 23 and 45
        /// or more to 24. Levels 1–19 send FARMLAND_D formatted with the level, and levels 21–24
        /// send fixed milestones. For example, 3 to 5 sends the events for 4 and 5, and 21 to 41
        /// sends FARMLAND_30 and FARMLAND_40.
        /// </summary>
        public void TrackFarmlandMaxCountEventToAppsFlyerAndTapjoy(int oldValue, int newValue)
        {
            int oldLevel;
            if (oldValue < 20)
            {
                oldLevel = oldValue;
            }
            else if (oldValue < 30)
            {
                oldLevel = 21;
            }
            else if (oldValue < 40)
            {
                oldLevel = 22;
            }
            else if (oldValue < 45)
            {
                oldLevel = 23;
            }
            else
            {
                oldLevel = 24;
            }
            
            int newLevel;
            if (newValue < 20)
            {
                newLevel = newValue;
            }
            else if (newValue < 30)
            {
                newLevel = 21;
            }
            else if (newValue < 40)
            {
                newLevel = 22;
            }
            else if (newValue < 45)
            {
                newLevel = 23;
            }
            else
            {
                newLevel = 24;
            }
            
            if (oldLevel < newLevel)
            {
                for (int level = oldLevel + 1; level <= newLevel; ++level)
                {
                    if (1 <= level && level < 20)
                    {
                        string eventType = string.Format(InAppEventType.FARMLAND_D, level);
                        this.TrackEventToAppsFlyer(eventType);
                        this.TrackEventToTapjoy(InAppEventType.FARMLAND, eventType);
                    }
                    else if (level == 21)
                    {
                        this.TrackEventToAppsFlyer(InAppEventType.FARMLAND_20);
                        this.TrackEventToTapjoy(InAppEventType.FARMLAND, InAppEventType.FARMLAND_20);
                    }
                    else if (level == 22)
                    {
                        this.TrackEventToAppsFlyer(InAppEventType.FARMLAND_30);
                        this.TrackEventToTapjoy(InAppEventType.FARMLAND, InAppEventType.FARMLAND_30);
                    }
                    else if (level == 23)
                    {
                        this.TrackEventToAppsFlyer(InAppEventType.FARMLAND_40);
                        this.TrackEventToTapjoy(InAppEventType.FARMLAND, InAppEventType.FARMLAND_40);
                    }
                    else if (level == 24)
                    {
                        this.TrackEventToAppsFlyer(InAppEventType.FARMLAND_45);
                        this.TrackEventToTapjoy(InAppEventType.FARMLAND, InAppEventType.FARMLAND_45);
                    }
                }
            }
        }

        /// <summary>
        /// The opened count is capped at level 20, and every level from 1 to 20 gets its own
        /// formatted event. For example, 18 to 25 caps the new level at 20 and sends
        /// FARMLAND_OPEN_D for 19 and 20.
        /// </summary>
        public void TrackFarmlandOpenCountEventToAppsFlyerAndTapjoy(int oldValue, int newValue)
        {
            int oldLevel;
            if (oldValue < 20)
            {
                oldLevel = oldValue;
            }
            else
            {
                oldLevel = 20;
            }

            int newLevel;
            if (newValue < 20)
            {
                newLevel = newValue;
            }
            else
            {
                newLevel = 20;
            }
            
            if (oldLevel < newLevel)
            {
                for (int level = oldLevel + 1; level <= newLevel; ++level)
                {
                    if (1 <= level && level <= 20)
                    {
                        string eventType = string.Format(InAppEventType.FARMLAND_OPEN_D, level);
                        this.TrackEventToAppsFlyer(eventType);
                        this.TrackEventToTapjoy(InAppEventType.FARMLAND_OPEN, eventType);
                    }
                }
            }
        }

        /// <summary>
        /// Reports one farmland opening under FARMLAND_OPEN, with the event type chosen by whether
        /// gems or money paid for it.
        /// </summary>
        public void TrackFarmlandOpenByItemEventToAppsFlyerAndTapjoy(bool isByGem)
        {
            string eventType;
            if (isByGem)
            {
                eventType = InAppEventType.FARMLAND_OPEN_GEM;
            }
            else
            {
                eventType = InAppEventType.FARMLAND_OPEN_MONEY;
            }
            this.TrackEventToAppsFlyer(eventType);
            this.TrackEventToTapjoy(InAppEventType.FARMLAND_OPEN, eventType);
        }

        /// <summary>
        /// Bands for the maximum level: below 5 is band 0, below 10 band 1, below 20 band 2, below
        /// 30 band 3, below 40 band 4, otherwise band 5. For example, 7 to 25 moves from band 1 to
        /// band 3 and sends FARMLAND_LEVEL_10 and FARMLAND_LEVEL_20.
        /// </summary>
        public void TrackFarmlandMaxLevelEventToAppsFlyerAndTapjoy(int oldValue, int newValue)
        {
            int oldLevel;
            if (oldValue < 5)
            {
                oldLevel = 0;
            }
            else if (oldValue < 10)
            {
                oldLevel = 1;
            }
            else if (oldValue < 20)
            {
                oldLevel = 2;
            }
            else if (oldValue < 30)
            {
                oldLevel = 3;
            }
            else if (oldValue < 40)
            {
                oldLevel = 4;
            }
            else
            {
                oldLevel = 5;
            }
            
            int newLevel;
            if (newValue < 5)
            {
                newLevel = 0;
            }
            else if (newValue < 10)
            {
                newLevel = 1;
            }
            else if (newValue < 20)
            {
                newLevel = 2;
            }
            else if (newValue < 30)
            {
                newLevel = 3;
            }
            else if (newValue < 40)
            {
                newLevel = 4;
            }
            else
            {
                newLevel = 5;
            }
            
            if (oldLevel < newLevel)
            {
                for (int level = oldLevel + 1; level <= newLevel; ++level)
                {
                    if (level == 1)
                    {
                        this.TrackEventToAppsFlyer(InAppEventType.FARMLAND_LEVEL_5);
                        this.TrackEventToTapjoy(InAppEventType.FARMLAND_LEVEL, InAppEventType.FARMLAND_LEVEL_5);
                    }
                    else if (level == 2)
                    {
                        this.TrackEventToAppsFlyer(InAppEventType.FARMLAND_LEVEL_10);
                        this.TrackEventToTapjoy(InAppEventType.FARMLAND_LEVEL, InAppEventType.FARMLAND_LEVEL_10);
                    }
                    else if (level == 3)
                    {
                        this.TrackEventToAppsFlyer(InAppEventType.FARMLAND_LEVEL_20);
                        this.TrackEventToTapjoy(InAppEventType.FARMLAND_LEVEL, InAppEventType.FARMLAND_LEVEL_20);
                    }
                    else if (level == 4)
                    {
                        this.TrackEventToAppsFlyer(InAppEventType.FARMLAND_LEVEL_30);
                        this.TrackEventToTapjoy(InAppEventType.FARMLAND_LEVEL, InAppEventType.FARMLAND_LEVEL_30);
                    }
                    else if (level == 5)
                    {
                        this.TrackEventToAppsFlyer(InAppEventType.FARMLAND_LEVEL_40);
                        this.TrackEventToTapjoy(InAppEventType.FARMLAND_LEVEL, InAppEventType.FARMLAND_LEVEL_40);
                    }
                }
            }
        }

        /// <summary>
        /// Only the exact counts 1, 5, 10, 20 and 30 send an event. Any other count, for example 6,
        /// sends nothing. Crossings are not detected, so a milestone is reported only if this
        /// method is called with exactly that count.
        /// </summary>
        public void TrackSnsShareEventToAppsFlyerAndTapjoy(int count)
        {
            int index = 0;
            if (count == 1)
            {
                index = 1;
            }
            else if (count == 5)
            {
                index = 2;
            }
            else if (count == 10)
            {
                index = 3;
            }
            else if (count == 20)
            {
                index = 4;
            }
            else if (count == 30)
            {
                index = 5;
            }

            if (index != 0)
            {
                if (index == 1)
                {
                    this.TrackEventToAppsFlyer(InAppEventType.SNS_REWARD_1);
                    this.TrackEventToTapjoy(InAppEventType.SNS_REWARD, InAppEventType.SNS_REWARD_1);
                }
                else if (index == 2)
                {
                    this.TrackEventToAppsFlyer(InAppEventType.SNS_REWARD_5);
                    this.TrackEventToTapjoy(InAppEventType.SNS_REWARD, InAppEventType.SNS_REWARD_5);
                }
                else if (index == 3)
                {
                    this.TrackEventToAppsFlyer(InAppEventType.SNS_REWARD_10);
                    this.TrackEventToTapjoy(InAppEventType.SNS_REWARD, InAppEventType.SNS_REWARD_10);
                }
                else if (index == 4)
                {
                    this.TrackEventToAppsFlyer(InAppEventType.SNS_REWARD_20);
                    this.TrackEventToTapjoy(InAppEventType.SNS_REWARD, InAppEventType.SNS_REWARD_20);
                }
                else if (index == 5)
                {
                    this.TrackEventToAppsFlyer(InAppEventType.SNS_REWARD_30);
                    this.TrackEventToTapjoy(InAppEventType.SNS_REWARD, InAppEventType.SNS_REWARD_30);
                }
            }
        }

        /// <summary>
        /// Takes count - 1 as the previous value and sends only the event of the new band, and only
        /// when the band changed. For example, count 1 moves from band 0 to 1 and sends
        /// FARMLAND_SELL_1. Count 11 moves from band 6 to 7 and sends FARMLAND_SELL_11. Count 7
        /// stays in band 6 and sends nothing.
        /// </summary>
        public void TrackFarmlandSellEventToAppsFlyerAndTapjoy(int count)
        {
            int oldCount = count - 1;
            int newCount = count;
            
            int oldLevel;
            if (oldCount < 1)
            {
                oldLevel = 0;
            }
            else if (oldCount < 2)
            {
                oldLevel = 1;
            }
            else if (oldCount < 3)
            {
                oldLevel = 2;
            }
            else if (oldCount < 4)
            {
                oldLevel = 3;
            }
            else if (oldCount < 5)
            {
                oldLevel = 4;
            }
            else if (oldCount < 6)
            {
                oldLevel = 5;
            }
            else if (oldCount < 11)
            {
                oldLevel = 6;
            }
            else if (oldCount < 21)
            {
                oldLevel = 7;
            }
            else if (oldCount < 31)
            {
                oldLevel = 8;
            }
            else
            {
                oldLevel = 9;
            }
            
            int newLevel;
            if (newCount < 1)
            {
                newLevel = 0;
            }
            else if (newCount < 2)
            {
                newLevel = 1;
            }
            else if (newCount < 3)
            {
                newLevel = 2;
            }
            else if (newCount < 4)
            {
                newLevel = 3;
            }
            else if (newCount < 5)
            {
                newLevel = 4;
            }
            else if (newCount < 6)
            {
                newLevel = 5;
            }
            else if (newCount < 11)
            {
                newLevel = 6;
            }
            else if (newCount < 21)
            {
                newLevel = 7;
            }
            else if (newCount < 31)
            {
                newLevel = 8;
            }
            else
            {
                newLevel = 9;
            }

            if (oldLevel != newLevel)
            {
                int level = newLevel;
                if (level == 1)
                {
                    this.TrackEventToAppsFlyer(InAppEventType.FARMLAND_SELL_1);
                    this.TrackEventToTapjoy(InAppEventType.FARMLAND_SELL, InAppEventType.FARMLAND_SELL_1);
                }
                else if (level == 2)
                {
                    this.TrackEventToAppsFlyer(InAppEventType.FARMLAND_SELL_2);
                    this.TrackEventToTapjoy(InAppEventType.FARMLAND_SELL, InAppEventType.FARMLAND_SELL_2);
                }
                else if (level == 3)
                {
                    this.TrackEventToAppsFlyer(InAppEventType.FARMLAND_SELL_3);
                    this.TrackEventToTapjoy(InAppEventType.FARMLAND_SELL, InAppEventType.FARMLAND_SELL_3);
                }
                else if (level == 4)
                {
                    this.TrackEventToAppsFlyer(InAppEventType.FARMLAND_SELL_4);
                    this.TrackEventToTapjoy(InAppEventType.FARMLAND_SELL, InAppEventType.FARMLAND_SELL_4);
                }
                else if (level == 5)
                {
                    this.TrackEventToAppsFlyer(InAppEventType.FARMLAND_SELL_5);
                    this.TrackEventToTapjoy(InAppEventType.FARMLAND_SELL, InAppEventType.FARMLAND_SELL_5);
                }
                else if (level == 6)
                {
                    this.TrackEventToAppsFlyer(InAppEventType.FARMLAND_SELL_6);
                    this.TrackEventToTapjoy(InAppEventType.FARMLAND_SELL, InAppEventType.FARMLAND_SELL_6);
                }
                else if (level == 7)
                {
                    this.TrackEventToAppsFlyer(InAppEventType.FARMLAND_SELL_11);
                    this.TrackEventToTapjoy(InAppEventType.FARMLAND_SELL, InAppEventType.FARMLAND_SELL_11);
                }
                else if (level == 8)
                {
                    this.TrackEventToAppsFlyer(InAppEventType.FARMLAND_SELL_21);
                    this.TrackEventToTapjoy(InAppEventType.FARMLAND_SELL, InAppEventType.FARMLAND_SELL_21);
                }
                else if (level == 9)
                {
                    this.TrackEventToAppsFlyer(InAppEventType.FARMLAND_SELL_31);
                    this.TrackEventToTapjoy(InAppEventType.FARMLAND_SELL, InAppEventType.FARMLAND_SELL_31);
                }
            }
        }

        /// <summary>
        /// Stores the conversion data string as received, without parsing it, and logs it.
        /// </summary>
        public void OnAppsFlyerReceiveConversionData(string conversionData) 
        {
            this.appsFlyerConversionData = conversionData;
            this.logger.Debug("Esm:: got conversion data = " + conversionData);
        }

        /// <summary>
        /// Errors are only logged. appsFlyerConversionData keeps whatever value it held before.
        /// </summary>
        public void OnAppsFlyerReceiveConversionDataWithError(string error){
            this.logger.Debug("Esm:: got conversion data error = " + error);
        }
    }
}
