/*
 * Reasons a session is invalid: version, OS, language, source environment, detection override,
 * state, or beta opt-in change.
 */
namespace BelleZo.Models
{
    public enum InvalidSessionReason
    {
        WrongVersion,
        OsChanged,
        UserLanguageChanged,
        SourceEnvironmentChanged,
        OverrideIntelDetectionChanged,
        InvalidSessionState,
        BetaOptInChanged
    };
}
