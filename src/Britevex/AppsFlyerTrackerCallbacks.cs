/*
 * Receives tracking SDK callbacks as string messages. Conversion results go to
 * G.ExternalServiceManager, the receipt callbacks ignore their argument, and the rest only print.
 */
using UnityEngine;

namespace Britevex
{
    public class AppsFlyerTrackerCallbacks : MonoBehaviour
    {
        public void didReceiveConversionData(string conversionData)
        {
            // The raw string is passed on without parsing.
            G.ExternalServiceManager.OnAppsFlyerReceiveConversionData(conversionData);
        }

        public void didReceiveConversionDataWithError(string error)
        {
            G.ExternalServiceManager.OnAppsFlyerReceiveConversionDataWithError(error);
        }

        public void didFinishValidateReceipt(string validateResult)
        {
        }

        public void didFinishValidateReceiptWithError(string error)
        {
        }

        void Start()
        {
            // print goes through Debug.Log, so while ApplicationComponent is enabled these lines
            // also reach its HandleLog and the Common.Logging logger.
            print("AppsFlyerTrackerCallbacks on Start");
        }

        public void onAppOpenAttribution(string validateResult)
        {
            print("AppsFlyerTrackerCallbacks:: got onAppOpenAttribution  = " + validateResult);
        }

        public void onAppOpenAttributionFailure(string error)
        {
            print("AppsFlyerTrackerCallbacks:: got onAppOpenAttributionFailure error = " + error);
        }

        public void onInAppBillingSuccess()
        {
            print("AppsFlyerTrackerCallbacks:: got onInAppBillingSuccess succcess");
        }

        public void onInAppBillingFailure(string error)
        {
            print("AppsFlyerTrackerCallbacks:: got onInAppBillingFailure error = " + error);
        }
    }
}
