/*
 * Bit flags that can combine, so Downloading | Installing equals 3.
 */
using System;

namespace BelleZo.Models
{
    [Flags]
    public enum ReadySessionStateDetail
    {
        None = 0,
        Downloading = 1 << 0,
        Installing = 1 << 1
    }
}
