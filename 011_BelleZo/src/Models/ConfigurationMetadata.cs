namespace BelleZo.Models
{
    /// <summary>
    /// Metadata of a configuration data bundle (<see cref="Interfaces.IConfigurationDataSource.GetConfigurationMetadata"/>).
    /// </summary>
    public class ConfigurationMetadata
    {
    }
}
