/*
 * Holds the Android and iOS version strings and inherits the serialization helpers with T set to
 * VersionInfo. ToLong turns a dotted version into a number for comparison.
 */
using UnityEngine;

namespace Britevex
{
/// <summary>
/// 버전 정보 
/// </summary>
public class VersionInfo : JsonEncrypt<VersionInfo> {
    /// <summary>
    /// aos version 
    /// </summary>
    public string AOSVersion { get; set; }

    /// <summary>
    /// ios version 
    /// </summary>
    public string IOSVersion { get; set; }

    public static long ToLong(string version)
    {
        long versionLong = 0;
        string[] tokens = version.Split(new char[] { '.' });
        for (int i = 0; i < tokens.Length; i++)
        {
            long value;
            if (!long.TryParse(tokens[i], out value))
            {
                return 0;
            }
            if (tokens.Length == 3)
            {
                switch (i)
                {
                    case 0:
                        versionLong += value * 1000000;
                        break;
                    case 1:
                        versionLong += value * 1000;
                        break;
                    case 2:
                        versionLong += value;
                        break;
                }
            }
            else if (tokens.Length == 4)
            {
                switch (i)
                {
                    case 0:
                        // value is a long, so this product cannot overflow an int.
                        versionLong += value * 1000000000;
                        break;
                    case 1:
                        versionLong += value * 1000000;
                        break;
                    case 2:
                        versionLong += value * 1000;
                        break;
                    case 3:
                        versionLong += value;
                        break;
                }
            }
        }

        return versionLong;
    }
}
}
