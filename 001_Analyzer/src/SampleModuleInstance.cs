/*
 * Describes one version of a module file and compares versions by file time, size, file version
 * and product version, ignoring when it was seen. save and restore share one fixed order, storing
 * dates as DateTime.ToBinary longs so their Kind survives.
 */
using System;
using System.IO;

namespace Analyzer
{
    /// <summary>
    /// One version of a module file (size, time and versions) and when it was first seen.
    /// </summary>
    public class SampleModuleInstance
    {
        internal long _FileSize;
        internal DateTime _FileTime;
        internal string _FileVersion;
        internal string _ProductVersion;
        internal DateTime _TimeSeen;

        internal bool Equals(DateTime fileTime, long fileSize, string fileVersion, string productVersion)
        {
            return _FileTime == fileTime && _FileSize == fileSize && _FileVersion == fileVersion && _ProductVersion == productVersion;
        }

        internal bool Equals(SampleModuleInstance other)
        {
            // A null other gives false instead of throwing.
            return other != null && Equals(other._FileTime, other._FileSize, other._FileVersion, other._ProductVersion);
        }

        internal void save(BinaryWriter bw)
        {
            bw.Write(_FileSize);
            bw.Write(_FileTime.ToBinary());
            // BinaryWriter.Write(string) throws on null, so both version strings must be set
            // before save.
            bw.Write(_FileVersion);
            bw.Write(_ProductVersion);
            bw.Write(_TimeSeen.ToBinary());
        }

        internal void restore(BinaryReader br)
        {
            _FileSize = br.ReadInt64();
            _FileTime = DateTime.FromBinary(br.ReadInt64());
            _FileVersion = br.ReadString();
            _ProductVersion = br.ReadString();
            _TimeSeen = DateTime.FromBinary(br.ReadInt64());
        }
    }
}
