/*
 * Build flags that G forwards. The platform flags follow Application.platform and IsRelease follows
 * the engine's development-build flag; the others are fixed (not local, not debug), so paths such as
 * the forced-update check run.
 */
using UnityEngine;

namespace Britevex
{
    public static class BuildConfig
    {
        public static bool IsAndroid
        {
            get { return Application.platform == RuntimePlatform.Android; }
        }

        public static bool IsIOS
        {
            get { return Application.platform == RuntimePlatform.IPhonePlayer; }
        }

        public static bool IsWindows
        {
            get { return Application.platform == RuntimePlatform.WindowsPlayer || Application.platform == RuntimePlatform.WindowsEditor; }
        }

        public static bool IsEditor
        {
            get { return Application.platform == RuntimePlatform.WindowsEditor || Application.platform == RuntimePlatform.OSXEditor; }
        }

        public const bool IsLocal = false;
        public static bool IsRelease
        {
            get { return !Debug.isDebugBuild; }
        }

        public const bool IsDebug = false;
        public const bool IsAppSolid = false;
    }
}
