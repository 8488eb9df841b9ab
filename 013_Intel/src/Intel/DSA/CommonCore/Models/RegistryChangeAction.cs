/*
 * Four registry edits: add or delete a key, set or delete a value.
 */
namespace Intel.DSA.CommonCore.Models
{
    public enum RegistryChangeAction
    {
        AddKey,
        DeleteKey,
        SetValue,
        DeleteValue
    }
}
