/*
 * Maps between DSA's language choices and .NET cultures. A LanguageSetting resolves to a
 * UserLanguage, with SystemDefault falling back to a given or culture-derived language. A
 * UserLanguage becomes a CultureInfo through GetLanguageString, which feeds the date patterns, the
 * release date format and the thread cultures. Culture names and URI paths map back to a
 * UserLanguage, with En when nothing matches.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Intel.DSA.CommonCore.Enums;
using Intel.DSA.CommonCore.Interfaces;
using Intel.DSA.CrossCommonCore.Controllers;
using Intel.DSA.CrossCommonCore.Rules.Enums;

namespace Intel.DSA.CommonCore.Controllers
{
    /// <summary>
    /// The languages DSA shows itself in: from the language setting, the system's culture or a web address.
    /// A <see cref="LanguageSetting"/> other than SystemDefault has the number of its <see cref="UserLanguage"/>.
    /// </summary>
    public class LocalizationController : BaseLocalizationController, ILocalization
    {
        public CultureInfo GetCurrentCulture()
        {
            return CultureInfo.CurrentUICulture;
        }

        public string GetCultureFromLanguageSetting(LanguageSetting languageSetting, UserLanguage systemDefaultLanguage)
        {
            return GetLanguageString(GetUserLanguageFromLanguageSetting(languageSetting, systemDefaultLanguage));
        }

        public UserLanguage GetUserLanguageFromLanguageSetting(LanguageSetting languageSetting, string currentCultureName)
        {
            // The culture name is first turned into a UserLanguage by prefix match, then used as
            // the fallback for SystemDefault.
            return GetUserLanguageFromLanguageSetting(languageSetting, GetUserLanguageFromCultureName(currentCultureName));
        }

        public UserLanguage GetUserLanguageFromLanguageSetting(LanguageSetting languageSetting, UserLanguage systemDefaultLanguage)
        {
            // Works because a non-default LanguageSetting shares its number with its UserLanguage;
            // a number that is no UserLanguage member also falls back to the system default
            // language.
            return languageSetting != LanguageSetting.SystemDefault && Enum.IsDefined(typeof(UserLanguage), (int)languageSetting)
                ? (UserLanguage)(int)languageSetting
                : systemDefaultLanguage;
        }

        public UserLanguage GetUserLanguageFromUriPath(string language, string country)
        {
            foreach (UserLanguage userLanguage in Enum.GetValues(typeof(UserLanguage)))
            {
                // Each language's own path parts are produced and compared ignoring case. Language
                // and country must both match, and the first hit in enumeration order wins.
                GetUriPathFromUserLanguage(userLanguage, out string uriLanguage, out string uriCountry);
                if (string.Equals(uriLanguage, language, StringComparison.OrdinalIgnoreCase) &&
                    string.Equals(uriCountry, country, StringComparison.OrdinalIgnoreCase))
                {
                    return userLanguage;
                }
            }

            return UserLanguage.En;
        }

        public CultureInfo CultureInfoFromUserLanguage(UserLanguage userLanguage)
        {
            return CultureInfo.GetCultureInfo(GetLanguageString(userLanguage));
        }

        /// <summary>
        /// The culture's long date pattern without the day of the week.
        /// </summary>
        public string CleanLongDatePattern(UserLanguage userLanguage)
        {
            return CleanDatePattern(CultureInfoFromUserLanguage(userLanguage).DateTimeFormat.LongDatePattern);
        }

        /// <summary>
        /// The culture's short date pattern without the day of the week.
        /// </summary>
        public string CleanShortDatePattern(UserLanguage userLanguage)
        {
            return CleanDatePattern(CultureInfoFromUserLanguage(userLanguage).DateTimeFormat.ShortDatePattern);
        }

        public string LocalizeReleaseDate(DateTime releaseDate, UserLanguage userLanguage)
        {
            // Uses the short pattern with the weekday removed, formatted with the language's own
            // culture, so month names come out in that language.
            return releaseDate.ToString(CleanShortDatePattern(userLanguage), CultureInfoFromUserLanguage(userLanguage));
        }

        public void SetThreadCulture(UserLanguage userLanguage)
        {
            var culture = CultureInfoFromUserLanguage(userLanguage);
            // Only the calling thread changes; formatting culture and UI culture are both set so
            // formatting and resource lookup agree.
            Thread.CurrentThread.CurrentCulture = culture;
            Thread.CurrentThread.CurrentUICulture = culture;
        }

        private static UserLanguage GetUserLanguageFromCultureName(string cultureName)
        {
            var name = cultureName ?? string.Empty;
            var languages = Enum.GetValues(typeof(UserLanguage)).Cast<UserLanguage>();
            // Keeps every language whose culture string is a prefix of the name, longest first, so
            // a more specific string beats a shorter one it starts with. A null name is read as
            // empty, and no match gives En.
            var match = languages.Where(l => name.StartsWith(GetLanguageString(l), StringComparison.OrdinalIgnoreCase))
                                 .OrderByDescending(l => GetLanguageString(l).Length).ToList();
            return match.Count > 0 ? match[0] : UserLanguage.En;
        }

        private static string CleanDatePattern(string pattern)
        {
            // Removes three or more d's (the day name) with an adjacent comma or period and
            // spacing. For example, "dddd, MMMM d, yyyy" loses "dddd, " and becomes "MMMM d,
            // yyyy", while "d" and "dd" stay.
            return Regex.Replace(pattern, @"d{3,}[,.]?\s*|\s*[,.]?\s*d{3,}", string.Empty).Trim();
        }
    }
}
