/*
 * Delegate signature for notifications that a download stopped, with DownloadStoppedEventArgs.
 */
namespace BelleZo.Models
{
    internal delegate void DownloadStoppedEvent(object sender, DownloadStoppedEventArgs e);
}
