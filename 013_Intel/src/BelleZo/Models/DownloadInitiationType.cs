/*
 * Three named values, numbered 0 to 2, for how a download started.
 */
namespace BelleZo.Models
{
    public enum DownloadInitiationType
    {
        Manual,
        Automatic,
        Api
    }
}
