/*
 * Pre-expand message kinds; None is 0, the default value.
 */
namespace Intel.DSA.CommonCore.Rules.Enums
{
    public enum PreExpandMessageType
    {
        None = 0,
        WithoutOptIn = 1,
        WithOptIn = 2,
        Is4IdRecord = 3
    }
}
