/*
 * Fetches the store versions (VersionInfo as JSON) from G.VersionInfoUrl when it starts.
 * IsForcedUpdate is true once they arrived and this platform's store holds a newer version than
 * G.Version; OpenAppStore counts down and then opens the store page, after which the caller quits.
 */
using System;
using System.Collections;
using Common.Logging;
using UnityEngine;

namespace Britevex
{
    public class UpdateManager : MonoBehaviour
    {
        private const int OpenAppStoreWaitSecond = 5;

        private ILog logger;
        private VersionInfo versionInfo;

        private void Start()
        {
            logger = new LogSource("UpdateManager");
            StartCoroutine(LoadVersionInfo());
        }

        private IEnumerator LoadVersionInfo()
        {
            var www = new WWW(G.VersionInfoUrl);
            yield return www;

            if (!string.IsNullOrEmpty(www.error) || string.IsNullOrEmpty(www.text))
            {
                logger.WarnFormat("LoadVersionInfo failed: {0}", www.error);
                yield break;
            }
            versionInfo = VersionInfo.FromJson(www.text);
        }

        public bool IsForcedUpdate()
        {
            if (versionInfo == null)
            {
                return false;
            }
            var storeVersion = G.IsIOS ? versionInfo.IOSVersion : versionInfo.AOSVersion;
            return !string.IsNullOrEmpty(storeVersion) && VersionInfo.ToLong(storeVersion) > VersionInfo.ToLong(G.Version);
        }

        public IEnumerator OpenAppStore(Action<float> onRemainTime)
        {
            for (var remainTime = OpenAppStoreWaitSecond; remainTime > 0; remainTime--)
            {
                onRemainTime(remainTime);
                yield return new WaitForSeconds(1f);
            }

            var directUrl = G.IsIOS ? GameConst.Data.AppleAppStoreDirectUrl : GameConst.Data.GoogleAppStoreDirectUrl;
            var url = G.IsIOS ? GameConst.Data.AppleAppStoreUrl : GameConst.Data.GoogleAppStoreUrl;
            Application.OpenURL(string.IsNullOrEmpty(directUrl) ? url : directUrl);
        }
    }
}
