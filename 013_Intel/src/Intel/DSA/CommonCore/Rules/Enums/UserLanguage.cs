/*
 * Lists the languages a user can choose, each fixed to an explicit number and carrying a
 * Description with the language's name written in that language.
 */
using System.ComponentModel;

namespace Intel.DSA.CommonCore.Rules.Enums
{
    public enum UserLanguage
    {
        /// <summary>
        /// Set to -2, apart from the contiguous 0 to 15 numbering the other members use.
        /// </summary>
        [Description("Igpay Atinlay")]
        Pig = -2,
        [Description("English")] En = 0,
        [Description("Français")] Fr = 1,
        [Description("Deutsch")] De = 2,
        [Description("Español")] Es = 3,
        [Description("Italiano")] It = 4,
        [Description("Português (Brasil)")] PtBr = 5,
        [Description("日本語")] Ja = 6,
        [Description("Pусский")] Ru = 7,
        [Description("한국어")] Ko = 8,
        [Description("简体中文")] ZhCn = 9,
        [Description("繁體中文")] ZhTw = 10,
        [Description("Bahasa Indonesia")] Id = 11,
        [Description("Polski")] Pl = 12,
        [Description("ภาษาไทย")] Th = 13,
        [Description("Türkçe")] Tr = 14,
        [Description("Tiếng Việt")] Vi = 15,
    }
}
