/*
 * Records whether a download or an install was started manually, automatically, or through an API.
 */
namespace BelleZo.Models
{
    public enum DownloadInitiationType
    {
        Manual, Automatic, Api
    }

    public enum InstallInitiationType
    {
        Manual, Automatic, Api
    }
}
