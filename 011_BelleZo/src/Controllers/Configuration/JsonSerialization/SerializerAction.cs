/*
 * Selects the direction of a JSON serialization step: reading or writing.
 */
namespace BelleZo.Controllers.Configuration.JsonSerialization
{
    public enum SerializerAction
    {
        Deserialize, Serialize
    }
}
