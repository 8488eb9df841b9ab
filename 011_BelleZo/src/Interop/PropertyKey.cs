/*
 * Sequential layout packed at 4 bytes: a format GUID, then an integer property id.
 */
using System;
using System.Runtime.InteropServices;

namespace BelleZo.Interop
{
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct PropertyKey
    {
        Guid formatId;
        int propertyId;
    }
}
