/*
 * Translates a UserLanguage value into two forms: a separate language and country pair from the
 * switch, and a single tag looked up in a static read-only dictionary. Both methods are static and
 * keep no other state, so they can be called in any order.
 */
using Intel.DSA.CrossCommonCore.Rules.Enums;
using System.Collections.Generic;

namespace Intel.DSA.CrossCommonCore.Controllers
{
    public class BaseLocalizationController
    {
        /// <summary>
        /// Fills both out parameters on every path; for example ZhTw yields language "zh" and
        /// country "tw", and PtBr yields "pt" and "br".
        /// </summary>
        public static void GetUriPathFromUserLanguage(UserLanguage userLanguage, out string language, out string country)
        {
            switch (userLanguage)
            {
                case UserLanguage.De:
                    language = "de";
                    country = "de";
                    break;
                case UserLanguage.En:
                    language = "en";
                    country = "us";
                    break;
                case UserLanguage.Es:
                    language = "es";
                    country = "xl";
                    break;
                case UserLanguage.Fr:
                    language = "fr";
                    country = "fr";
                    break;
                case UserLanguage.Ja:
                    language = "ja";
                    country = "jp";
                    break;
                case UserLanguage.Ko:
                    language = "ko";
                    country = "kr";
                    break;
                case UserLanguage.PtBr:
                    language = "pt";
                    country = "br";
                    break;
                case UserLanguage.Id:
                    language = "id";
                    country = "id";
                    break;
                case UserLanguage.Th:
                    language = "th";
                    country = "th";
                    break;
                case UserLanguage.Vi:
                    language = "vi";
                    country = "vn";
                    break;
                case UserLanguage.ZhTw:
                    language = "zh";
                    country = "tw";
                    break;
                case UserLanguage.ZhCn:
                    language = "zh";
                    country = "cn";
                    break;
                // Any value outside the listed members, such as a number cast to UserLanguage,
                // falls back to the same pair as En.
                default:
                    language = "en";
                    country = "us";
                    break;
            }
        }

        // In the Bootstrap the value that appears in the WebAPI is the "code".  We are mapping the user language to what WebAPI is expecting.
        private static readonly Dictionary<UserLanguage, string> _userLanguageToBaseLanguage = new Dictionary<UserLanguage, string>()
        {
            { UserLanguage.En, "en" },
            { UserLanguage.Fr, "fr" },
            { UserLanguage.De, "de" },
            { UserLanguage.Es, "es" },
            { UserLanguage.PtBr, "pt-BR" },
            { UserLanguage.Ja, "ja" },
            { UserLanguage.Ko, "ko" },
            { UserLanguage.ZhCn, "zh-CN" },
            { UserLanguage.ZhTw, "zh-TW" },
            { UserLanguage.Id, "id" },
            { UserLanguage.Th, "th" },
            { UserLanguage.Vi, "vi" }
        };

        /// <summary>
        /// Unlike the switch above, this has no fallback: an enum value missing from the table
        /// makes the dictionary indexer throw KeyNotFoundException. Region-specific members return
        /// a hyphenated tag, e.g. ZhCn gives "zh-CN" and PtBr gives "pt-BR".
        /// </summary>
        public static string GetLanguageString(UserLanguage languageSettingEnum)
        {
            return _userLanguageToBaseLanguage[languageSettingEnum];
        }
    }
}
