/*
 * Language choices in which every member except SystemDefault takes the number of its UserLanguage
 * counterpart, so a cast between the two enums keeps the language.
 */
namespace Intel.DSA.CommonCore.Models
{
    public enum LanguageSetting
    {
        Pig = UserLanguage.Pig,
        /// <summary>
        /// -1 is not a UserLanguage value, so this choice has no counterpart there.
        /// </summary>
        SystemDefault = -1,
        En = UserLanguage.En,
        Fr = UserLanguage.Fr,
        De = UserLanguage.De,
        Es = UserLanguage.Es,
        It = UserLanguage.It,
        PtBr = UserLanguage.PtBr,
        Ja = UserLanguage.Ja,
        Ru = UserLanguage.Ru,
        Ko = UserLanguage.Ko,
        ZhCn = UserLanguage.ZhCn,
        ZhTw = UserLanguage.ZhTw,
        Id = UserLanguage.Id,
        Pl = UserLanguage.Pl,
        Th = UserLanguage.Th,
        Tr = UserLanguage.Tr,
        Vi = UserLanguage.Vi
    }
}
