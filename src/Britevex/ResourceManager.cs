/*
 * Loads assets from Resources and instantiates prefabs. It keeps the font downloaded for each
 * language: TryLoadFontFromAssetBundle fetches the language's font bundle from
 * <Config.AssetBundleUrl>/<platform>/<bundle name> within Config.AssetBundleDownloadTimeOut seconds,
 * and LoadFont answers that font, or the default font while none is loaded. LoadGameData runs
 * GameDataLoader over the text assets in Resources/GameData/ (GameConst and the six tables).
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Common.Logging;
using UnityEngine;

namespace Britevex
{
    /// <summary>
    /// Prefab paths go through LoadPrefab, so a missing prefab is logged once and the path-based
    /// Instantiate overloads return null instead of throwing. Fonts live in fontTable for as long
    /// as this object does, and the only way in is a successful download. LoadFont never waits for
    /// a download; until one succeeds for a language, it answers the default font. LoadGameData
    /// wraps Resources and the caller's onError into the two callbacks GameDataLoader uses, then
    /// yields until the loader's own enumerator finishes.
    /// </summary>
    public class ResourceManager
    {
        private const string GameDataPath = "GameData/";
        private const string DefaultFontPath = "Font/Default";

        private static readonly ILog logger = LogManager.GetLogger("ResourceManager");

        /// <summary>
        /// Entries are only added here, never removed, so a font stays cached even when the
        /// language changes.
        /// </summary>
        private readonly Dictionary<Language, Font> fontTable = new Dictionary<Language, Font>();

        public GameObject Instantiate(GameObject prefab)
        {
            return UnityEngine.Object.Instantiate(prefab);
        }

        public GameObject Instantiate(GameObject prefab, Transform parent)
        {
            return UnityEngine.Object.Instantiate(prefab, parent);
        }

        public GameObject Instantiate(string assetPath)
        {
            var prefab = LoadPrefab(assetPath);
            // Null means the prefab is missing. LoadPrefab has already logged it, so callers only
            // need to test for null.
            return prefab != null ? Instantiate(prefab) : null;
        }

        public GameObject Instantiate(string assetPath, Transform parent)
        {
            var prefab = LoadPrefab(assetPath);
            return prefab != null ? Instantiate(prefab, parent) : null;
        }

        private GameObject LoadPrefab(string assetPath)
        {
            var prefab = Load<GameObject>(assetPath);
            if (prefab == null)
            {
                logger.ErrorFormat("Prefab not found {0}", assetPath);
            }
            return prefab;
        }

        public T Load<T>(string path) where T : UnityEngine.Object
        {
            return Resources.Load<T>(path);
        }

        public Sprite LoadSprite(string path)
        {
            return Load<Sprite>(path);
        }

        public Font LoadFont(Language language)
        {
            Font font;
            // With no entry for the language, the default font is fetched from Resources again on
            // every call.
            return fontTable.TryGetValue(language, out font) ? font : Load<Font>(DefaultFontPath);
        }

        public IEnumerator LoadGameData(Action<float> onProgress, Action<string> onError)
        {
            var loader = new GameDataLoader
            {
                OnLoad = name =>
                {
                    // Null comes back for a missing asset or for one that is not a TextAsset, so
                    // the loader gets null rather than an exception from this callback.
                    var textAsset = Resources.Load(GameDataPath + name) as TextAsset;
                    return textAsset != null ? textAsset.text : null;
                },
                OnError = (name, e) =>
                {
                    logger.Error(string.Format("LoadGameData failed at {0}", name), e);
                    // The caller gets only the table name; the exception itself goes only to the
                    // log.
                    onError(name);
                },
            };
            yield return loader.LoadAsync(onProgress);
        }

        public IEnumerator TryLoadFontFromAssetBundle(string assetBundleName, string assetName, Language language, Action<float, bool> onProgress, Action<string> onError)
        {
            if (fontTable.ContainsKey(language))
            {
                // The second argument is true only while a download is running, so this reports
                // completion with no download.
                onProgress(1f, false);
                yield break;
            }

            var config = G.ConfigSystem.Config;
            var url = string.Format("{0}/{1}/{2}", config.AssetBundleUrl, AssetBundleUtility.GetPlatformName(), assetBundleName);
            // The deadline is in scaled game time. For example, Time.time 12 with a timeout of 30
            // gives a deadline of 42.
            var timeOut = Time.time + config.AssetBundleDownloadTimeOut;
            onProgress(0f, true);
            using (var www = new WWW(url))
            {
                // This polls once per frame. The using block disposes the WWW on every exit,
                // including the yield breaks.
                while (!www.isDone && Time.time < timeOut)
                {
                    yield return null;
                }

                var error = !www.isDone ? "timeout" : www.error;
                Font font = null;
                if (string.IsNullOrEmpty(error))
                {
                    var assetBundle = www.assetBundle;
                    font = assetBundle != null ? assetBundle.LoadAsset<Font>(assetName) : null;
                    error = font == null ? "no font " + assetName : null;
                }
                if (error != null)
                {
                    logger.ErrorFormat("TryLoadFontFromAssetBundle {0} failed: {1}", url, error);
                    onError(error);
                    // fontTable is left unchanged, so a later call retries. onProgress gets no
                    // final call here; failure is reported only through onError.
                    yield break;
                }

                fontTable[language] = font;
                onProgress(1f, false);
            }
        }
    }
}
