/*
 * Contract that returns a JSON string for a given manufacturer name.
 */
namespace BelleZo.Interfaces
{
    public interface IArcDetect
    {
        string GetOutputJson(string manufacturerName);
    }
}
