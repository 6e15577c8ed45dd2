/*
 * Maps runtime platforms to asset bundle folder names and trims bundle file paths down to asset
 * names. Also defines the font config read from GameData/Config, plus ConfigSystem, which loads
 * that config once on construction and answers language and font queries.
 */
using System.IO;
using UnityEngine;

namespace Britevex
{
    public class AssetBundleUtility
    {
        public static string GetPlatformName()
        {
            return GetPlatformForAssetBundles(Application.platform);
        }

        public static string GetPlatformForAssetBundles(RuntimePlatform platform)
        {
            switch (platform)
            {
                case RuntimePlatform.Android:
                    return "Android";
                case RuntimePlatform.IPhonePlayer:
                    return "iOS";
                case RuntimePlatform.WebGLPlayer:
                    return "WebGL";
                case RuntimePlatform.WindowsPlayer:
                case RuntimePlatform.WindowsEditor:
                    return "Windows";
                case RuntimePlatform.OSXEditor:
                case RuntimePlatform.OSXPlayer:
                    return "OSX";
                default:
                    // Platforms not listed, such as Linux, yield null.
                    return null;
            }
        }

        public static string GetAssetPath(string path)
        {
            // Paths under streamingassets give an empty name; both markers match lowercase only.
            if (path.IndexOf("streamingassets") != -1)
            {
                return string.Empty;
            }

            var i = path.IndexOf("assetbundles") + "assetbundles".Length + 1;
            // A missing marker gives -1 + 13 = 12, which equals the marker's length, so that case
            // also returns empty, as does a marker at the very end of the path.
            if (i == "assetbundles".Length || i >= path.Length)
            {
                return string.Empty;
            }

            // For data/assetbundles/ui/icon.png: i = 5 + 12 + 1 = 18, and length 29 minus 18 minus
            // 4 for .png leaves 7 characters, giving ui/icon.
            return path.Substring(i, path.Length - (i + Path.GetExtension(path).Length));
        }
    }

    public class FontData
    {
        public string AssetBundleName { get; set; }
        public string AssetName { get; set; }
    }

    public class Config
    {
        public string AssetBundleUrl { get; set; }
        public float AssetBundleDownloadTimeOut { get; set; }
        public System.Collections.Generic.Dictionary<Language, FontData> FontDataTable { get; set; }
    }

    public class ConfigSystem
    {
        public Config Config { get; private set; }

        public ConfigSystem()
        {
            Config = GameDataJsonHelper.Load<Config>(@"GameData/Config");
        }
        
        public System.Collections.Generic.List<Language> LanguageList
        {
            get
            {
                // Returns a fresh copy of the table's keys on each call.
                return System.Linq.Enumerable.ToList(Config.FontDataTable.Keys);
            }
        }

        public FontData GetFontData(Language language)
        {
            FontData value = null;
            if(Config.FontDataTable.TryGetValue(language, out value))
            {
                return value;
            }
            // An unknown language gives null rather than throwing.
            return null;
        }
    }
}
