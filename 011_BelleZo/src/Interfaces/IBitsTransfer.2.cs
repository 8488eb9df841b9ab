/*
 * Contract for starting a BITS download and returning the job for the caller to control.
 */
using BITSReference1_5;

namespace BelleZo.Interfaces
{
    public interface IBitsTransfer
    {
        IBackgroundCopyJob StartInteractiveTransfer(
            string remoteFilePath,
            string downloadDirectory,
            ulong fileSize,
            uint timeout); 
    }
}
