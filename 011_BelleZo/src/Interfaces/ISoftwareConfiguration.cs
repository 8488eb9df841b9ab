using BelleZo.Models;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace BelleZo.Interfaces
{
    public interface ISoftwareConfiguration
    {
        /// <summary>
        /// Filters the given list of software configurations in place of returning one.
        /// </summary>
        void FilterConfigurations(List<SoftwareConfiguration> softwareConfigurations);

        /// <summary>
        /// Variant that also uses the board number, for Intel system configurations.
        /// </summary>
        void FilterIntelSystemConfigurations(List<SoftwareConfiguration> softwareConfigurations, string boardNumber);

        /// <summary>
        /// Returns all driver configurations
        /// </summary>
        /// <returns>List of driver configurations</returns>
        ReadOnlyCollection<SoftwareConfiguration> GetDriverConfigurations();

        /// <summary>
        /// returns all program configurations
        /// </summary>
        /// <returns>List of program configurations</returns>
        ReadOnlyCollection<SoftwareConfiguration> GetProgramConfigurations();

        /// <summary>
        /// Returns all custom configurations
        /// </summary>
        /// <returns>List of custom configurations</returns>
        ReadOnlyCollection<SoftwareConfiguration> GetCustomConfigurations();

        /// <summary>
        /// Returns all registry configurations
        /// </summary>
        ReadOnlyCollection<SoftwareConfiguration> GetRegistryConfigurations();

        /// <summary>
        /// Returns a single BIOS configuration, not a collection.
        /// </summary>
        SoftwareConfiguration GetBiosConfiguration();

        /// <summary>
        /// Judged from board manufacturer and model, with the configurations as extra input.
        /// </summary>
        bool IsIntelSystem(string boardManufacturer, string boardModel, List<SoftwareConfiguration> softwareConfigurations);
    }
}
