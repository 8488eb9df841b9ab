using BelleZo.Models;

namespace BelleZo.Interfaces
{
    /// <summary>
    /// Facts about this computer: operating system, BIOS, motherboard, processor and disk drives.
    /// </summary>
    public interface ISystemInformation
    {
        DetectedOperatingSystem GetOperatingSystem();

        string GetIntelSystemBiosVersion(uint intelSystemId);

        string GetBiosVersionWmi();

        string GetBiosVersionRegistry();

        bool IsOsLtsc();

        string GetDiskDriveCaption(string diskDriveDeviceId);

        string GetDiskDriveFirmwareVersion(string diskDriveDeviceId);

        string GetMotherboardManufacturer();

        string GetMotherboardModel();

        int GetProcessorId();
    }
}
