/*
 * Builds a read-only driver record from two native SetupAPI driver-info structures. It reads
 * strings and fields at fixed byte offsets, unpacks the 64-bit version and picks a release date.
 */
using System;
using System.Runtime.CompilerServices;
using System.IO;

namespace BelleZo.Interop
{
    public class DeviceDriver
    {
        private string _device_id;

        private string _description;

        private string _manufacturer;

        private Version _version;

        private DateTime? _release_date;

        private string _inf_file;

        /// <summary>
        /// The date falls back in steps. The driver date is used if its year is 2000 or later,
        /// otherwise the INF date, otherwise the INF file's UTC creation time.
        /// </summary>
        private DateTime? GetDateTimeFromFileTime(_FILETIME DriverDate, _FILETIME InfDate, string InfFile)
        {
            DateTime current = to_datetime(DriverDate);
            if (current.Year < 2000)
            {
                current = to_datetime(InfDate);
                if (current.Year < 2000)
                {
                    FileInfo current2 = new FileInfo(InfFile);
                    if (current2 != null)
                    {
                        current = current2.CreationTimeUtc;
                    }
                }
            }
            return current;
        }

        private Version GetVersionFromDriverVersion(ulong DriverVersion)
        {
            // A zero version means none was given, so the property is null.
            if (DriverVersion == 0L)
            {
                return null;
            }
            // The four 16-bit fields run from high to low. For example, 0x000A00004A610001 becomes
            // 10.0.19041.1.
            return new Version((int)(DriverVersion >> 48), (int)(DriverVersion >> 32) & 0xFFFF, (int)(DriverVersion >> 16) & 0xFFFF, (int)DriverVersion & 0xFFFF);
        }

        public string DeviceId
        {
            get { return _device_id; }
        }

        public string Description
        {
            get { return _description; }
        }

        public string Manufacturer
        {
            get { return _manufacturer; }
        }

        public Version Version
        {
            get { return _version; }
        }

        public DateTime? ReleaseDate
        {
            get { return _release_date; }
        }

        public string InfFile
        {
            get { return _inf_file; }
        }

        public unsafe DeviceDriver(string DeviceId, _SP_DRVINFO_DATA_V2_W* DriverInfoData, _SP_DRVINFO_DETAIL_DATA_W* DriverInfoDetailData)
        {
            _device_id = null;
            _device_id = DeviceId;
            // Each string is read from a 256-character wide array and stops at its first null. The
            // description starts at byte 12 and the manufacturer field at byte 1036.
            _description = new string((char*)((nint)DriverInfoData + 12));
            _manufacturer = new string((char*)((nint)DriverInfoData + 1036));
            // The INF file name starts at byte 536 of the detail structure.
            string infFile = new string((char*)((nint)DriverInfoDetailData + 536));
            _inf_file = infFile;
            // The driver date is at byte 1548 of the driver data. The INF date is at byte 4 of the
            // detail data.
            DateTime? releaseDate = GetDateTimeFromFileTime(*(_FILETIME*)((nint)DriverInfoData + 1548), *(_FILETIME*)((nint)DriverInfoDetailData + 4), infFile);
            _release_date = releaseDate;
            _version = GetVersionFromDriverVersion((ulong)(*(long*)((nint)DriverInfoData + 1556)));
        }
    }
}
