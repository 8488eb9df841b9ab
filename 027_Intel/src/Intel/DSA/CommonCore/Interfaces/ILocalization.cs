/*
 * Declares culture and language handling: turning a LanguageSetting into a culture name or a
 * UserLanguage, producing date patterns and localized release dates for a UserLanguage, and
 * setting the thread culture.
 */
using Intel.DSA.CommonCore.Enums;
using Intel.DSA.CrossCommonCore.Rules.Enums;
using System;
using System.Globalization;

namespace Intel.DSA.CommonCore.Interfaces
{
    public interface ILocalization
    {
        CultureInfo GetCurrentCulture();
        string GetCultureFromLanguageSetting(LanguageSetting languageSetting, UserLanguage systemDefaultLanguage);
        /// <summary>
        /// The two overloads differ only in the second argument, taking the language either as a
        /// culture name string or as a UserLanguage value.
        /// </summary>
        UserLanguage GetUserLanguageFromLanguageSetting(LanguageSetting languageSetting, string currentCultureName);
        UserLanguage GetUserLanguageFromLanguageSetting(LanguageSetting languageSetting, UserLanguage systemDefaultLanguage);
        string CleanLongDatePattern(UserLanguage userLanguage);
        string CleanShortDatePattern(UserLanguage userLanguage);
        string LocalizeReleaseDate(DateTime releaseDate, UserLanguage userLanguage);
        void SetThreadCulture(UserLanguage userLanguage);
    }
}
