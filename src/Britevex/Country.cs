/*
 * Holds the supported country codes and their display names as two parallel lists. The name at
 * index i belongs to the code at index i, so both lists must be edited together, at the same
 * position. ConvAvailableCountryCode passes a listed code through unchanged and turns any other
 * input into the last code, 00, the Global Alliance entry.
 */
using System.Collections.Generic;
using System.Linq;

namespace Britevex
{
    public class Country
    {
        /// <summary>
        /// Public, static and mutable, so any runtime change affects every caller and can break the
        /// index pairing with NameList. New codes belong before 00, because the fallback relies on
        /// that entry being last. With 68 entries, 00 sits at index 67, and JP at index 50 matches
        /// Japan at index 50 in NameList.
        /// </summary>
        public static List<string> CodeList = new List<string> {
            "RU", // Russian Federation
            "US", // United States
            "TW", // Taiwan
            "CA", // Canada
            "IT", // Italy
            "TR", // Turkey
            "KR", // Korea
            "BE", // Belgium
            "BR", // Brazil
            "UK", // United Kingdom
            "ES", // Spain
            "DE", // Germany
            "PH", // Philippines
            "VN", // Viet Nam
            "TH", // Thailand
            "FR", // France
            "SG", // Singapore
            "MX", // Mexico
            "CN", // China
            "CH", // Switzerland
            "PT", // Portugal
            "HK", // Hong Kong
            "MY", // Malaysia
            "NL", // Netherlands
            "AU", // Australia
            "ID", // Indonesia
            "PL", // Poland
            "DK", // Denmark
            "UA", // Ukraine
            "AR", // Argentina
            "CL", // Chile
            "RO", // Romania
            "HU", // Hungary
            "SA", // Saudi Arabia
            "CZ", // Czech Republic
            "MO", // Macau
            "SE", // Sweden
            "CO", // Colombia
            "KZ", // Kazakhstan
            "AT", // Austria
            "NO", // Norway
            "LT", // Lithuania
            "LU", // Luxembourg
            "GR", // Greece
            "BG", // Bulgaria
            "NZ", // New Zealand
            "IN", // India
            "AE", // United Arab Emirates
            "VE", // Venezuela
            "BY", // Belarus
            "JP", // Japan
            "LV", // Latvia
            "IL", // Israel
            "SK", // Slovakia
            "EE", // Estonia
            "KH", // Cambodia
            "SI", // Slovenia
            "ZA", // South Africa
            "IE", // Ireland
            "IQ", // Iraq
            "PE", // Peru
            "DO", // Dominican Republic
            "CY", // Cyprus
            "KW", // Kuwait
            "FI", // Finland
            "CR", // Costa Rica
            "EG", // Egypt
            "00", // Global Alliance
        };

        /// <summary>
        /// Same order and length as CodeList, so NameList[CodeList.IndexOf(code)] gives a code's
        /// name; index 0, for example, pairs RU with Russian Federation. An unlisted code gives -1,
        /// so only index with a listed code, such as one returned by ConvAvailableCountryCode.
        /// </summary>
        public static List<string> NameList = new List<string> {
            "Russian Federation", // RU
            "United States",      // US
            "Taiwan",             // TW
            "Canada",             // CA
            "Italy",              // IT
            "Turkey",             // TR
            "Korea",              // KR
            "Belgium",            // BE
            "Brazil",             // BR
            "United Kingdom",     // UK
            "Spain",              // ES
            "Germany",            // DE
            "Philippines",        // PH
            "Viet Nam",           // VN
            "Thailand",           // TH
            "France",             // FR
            "Singapore",          // SG
            "Mexico",             // MX
            "China",              // CN
            "Switzerland",        // CH
            "Portugal",           // PT
            "Hong Kong",          // HK
            "Malaysia",           // MY
            "Netherlands",        // NL
            "Australia",          // AU
            "Indonesia",          // ID
            "Poland",             // PL
            "Denmark",            // DK
            "Ukraine",            // UA
            "Argentina",          // AR
            "Chile",              // CL
            "Romania",            // RO
            "Hungary",            // HU
            "Saudi Arabia",       // SA
            "Czech Republic",     // CZ
            "Macau",              // MO
            "Sweden",             // SE
            "Colombia",           // CO
            "Kazakhstan",         // KZ
            "Austria",            // AT
            "Norway",             // NO
            "Lithuania",          // LT
            "Luxembourg",         // LU
            "Greece",             // GR
            "Bulgaria",           // BG
            "New Zealand",        // NZ
            "India",              // IN
            "United Arab Emirates", // AE
            "Venezuela",          // VE
            "Belarus",            // BY
            "Japan",              // JP
            "Latvia",             // LV
            "Israel",             // IL
            "Slovakia",           // SK
            "Estonia",            // EE
            "Cambodia",           // KH
            "Slovenia",           // SI
            "South Africa",       // ZA
            "Ireland",            // IE
            "Iraq",               // IQ
            "Peru",               // PE
            "Dominican Republic", // DO
            "Cyprus",             // CY
            "Kuwait",             // KW
            "Finland",            // FI
            "Costa Rica",         // CR
            "Egypt",              // EG
            "Global Alliance",    // 00
        };

        /// <summary>
        /// Returns countryCode when it appears in CodeList and the fallback otherwise, so while the
        /// lists are unchanged the result is always a listed code that can index NameList.
        /// </summary>
        public static string ConvAvailableCountryCode(string countryCode)
        {
            if (CodeList.FindIndex(s =>
            {
                // Exact ordinal match: case matters, so us, a padded code or null all fall back to
                // 00.
                return (s == countryCode);
            }) == -1)
            {
                // A linear search over 68 entries; a miss returns the final entry rather than
                // null.
                return CodeList.Last();
            }
            return countryCode;
        }
    }
}
