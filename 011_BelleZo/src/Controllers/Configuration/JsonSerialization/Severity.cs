/*
 * Three severity grades, from informational to error, for serialization messages.
 */
namespace BelleZo.Controllers.Configuration.JsonSerialization
{
    public enum Severity
    {
        Information,
        Warning,
        Error
    }
}
