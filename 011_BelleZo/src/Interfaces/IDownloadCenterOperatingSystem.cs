using BelleZo.Models;

namespace BelleZo.Interfaces
{
    /// <summary>
    /// Finds the download center's operating system that this computer runs.
    /// </summary>
    public interface IDownloadCenterOperatingSystem
    {
        DownloadCenterOperatingSystem GetDownloadCenterOs();
    }
}
