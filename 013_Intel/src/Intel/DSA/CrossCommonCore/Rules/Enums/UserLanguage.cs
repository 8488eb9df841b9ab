/*
 * Languages the user can choose, each Description giving the language's own name for display.
 */
namespace Intel.DSA.CrossCommonCore.Rules.Enums
{
    public enum UserLanguage
    {
        [System.ComponentModel.Description("English")]
        En,

        [System.ComponentModel.Description("Français")]
        Fr,

        [System.ComponentModel.Description("Deutsch")]
        De,

        [System.ComponentModel.Description("Español")]
        Es,

        /// <summary>
        /// Explicit values leave gaps: En to Es are 0 to 3, so 4 is skipped, PtBr is 5 and Ja 6.
        /// </summary>
        [System.ComponentModel.Description("Português (Brasil)")]
        PtBr = 5,

        [System.ComponentModel.Description("日本語")]
        Ja,

        /// <summary>
        /// Ko jumps to 8, then ZhCn 9, ZhTw 10, Id 11; Th is 13 and Vi 15.
        /// </summary>
        [System.ComponentModel.Description("한국어")]
        Ko = 8,

        [System.ComponentModel.Description("简体中文")]
        ZhCn,

        [System.ComponentModel.Description("繁體中文")]
        ZhTw,

        [System.ComponentModel.Description("Bahasa Indonesia")]
        Id,

        [System.ComponentModel.Description("ภาษาไทย")]
        Th = 13,

        [System.ComponentModel.Description("Tiếng Việt")]
        Vi = 15
    }
}
