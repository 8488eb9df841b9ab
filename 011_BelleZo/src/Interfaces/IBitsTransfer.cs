/*
 * Starts an interactive BITS download and returns the running job for the caller to track.
 */
using BITSReference1_5;
using System;

namespace BelleZo.Interfaces
{
    internal interface IBitsTransfer
    {
        IBackgroundCopyJob StartInteractiveTransfer(String remoteFilePath,
                                                    String downloadDirectory,
                                                    UInt64 fileSize,
                                                    uint timeout);
    }
}
