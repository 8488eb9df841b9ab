/*
 * Interface languages numbered 0 to 15 in a fixed order, plus Pig at -2, which is outside that
 * range.
 */
namespace Intel.DSA.CommonCore.Models
{
    public enum UserLanguage
    {
        Pig = -2,
        En = 0,
        Fr = 1,
        De = 2,
        Es = 3,
        It = 4,
        PtBr = 5,
        Ja = 6,
        Ru = 7,
        Ko = 8,
        ZhCn = 9,
        ZhTw = 10,
        Id = 11,
        Pl = 12,
        Th = 13,
        Tr = 14,
        Vi = 15
    }
}
