using System.Collections.Generic;
using System.Threading.Tasks;
using BelleZo.Models;
using Intel.DSA.CrossCommonCore.Rules.Enums;

namespace BelleZo.Interfaces
{
    /// <summary>
    /// The download center's records (drivers, programs, BIOS ...) for an operating system.
    /// </summary>
    public interface IDownloadCenterRecordSource
    {
        Task<List<SoftwareConfiguration>> GetRecords(uint operatingSystemId, UserLanguage userLanguage);

        Task<List<SoftwareConfiguration>> GetIntelSystemRecords(uint intelSystemId, uint operatingSystemId, UserLanguage userLanguage);
    }
}
