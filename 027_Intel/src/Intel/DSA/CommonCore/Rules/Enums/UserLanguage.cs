/*
 * Lists the user-interface languages, each with its display name in its own script as a
 * Description attribute. En is pinned at 0 and later members count up from there (Fr 1, De 2,
 * through Vi 15), while Pig stands apart at -2. Inserting a member mid-list renumbers every member
 * after it.
 */
using System.ComponentModel;

namespace Intel.DSA.CommonCore.Rules.Enums
{
    public enum UserLanguage
    {
        [Description("Igpay Atinlay")]
        Pig = -2,

        [Description("English")]
        En = 0,

        [Description("Français")]
        Fr,

        [Description("Deutsch")]
        De,

        [Description("Español")]
        Es,

        [Description("Italiano")]
        It,

        [Description("Português (Brasil)")]
        PtBr,

        [Description("日本語")]
        Ja,

        [Description("Pусский")]
        Ru,

        [Description("한국어")]
        Ko,

        [Description("简体中文")]
        ZhCn,

        [Description("繁體中文")]
        ZhTw,

        [Description("Bahasa Indonesia")]
        Id,

        [Description("Polski")]
        Pl,

        [Description("ภาษาไทย")]
        Th,

        [Description("Türkçe")]
        Tr,

        [Description("Tiếng Việt")]
        Vi,
    }
}
