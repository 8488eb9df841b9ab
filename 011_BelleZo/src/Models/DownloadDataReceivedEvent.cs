/*
 * Delegate signature for download progress notifications carrying DownloadDataReceivedEventArgs.
 */
namespace BelleZo.Models
{
    internal delegate void DownloadDataReceivedEvent(object sender, DownloadDataReceivedEventArgs e);
}
