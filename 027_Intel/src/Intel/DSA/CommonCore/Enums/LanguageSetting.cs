/*
 * Language options. SystemDefault is -1, so En is 0, and explicit values skip 4, 7, 12 and 14.
 */
namespace Intel.DSA.CommonCore.Enums
{
    public enum LanguageSetting
    {
        SystemDefault = -1,

        En,

        Fr,

        De,

        Es,

        PtBr = 5,

        Ja,

        Ko = 8,

        ZhCn,

        ZhTw,

        Id,

        Th = 13,

        Vi = 15
    }
}
