/*
 * Platforms the Facebook SDK can report; any reference to the obsolete WebPlayer value raises a
 * build warning.
 */
namespace Facebook.Unity {
    using System;

    public enum FacebookUnityPlatform
    {
        Unknown,
        Android,
        IOS,
        WebGL,
        [Obsolete("Please use FacebookUnityPlatform.WebGL which is more accurate.")]
        WebPlayer
    }
}
