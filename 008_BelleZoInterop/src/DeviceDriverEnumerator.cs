/*
 * Holds one device's id, instance number and class GUID, together with native device-info and
 * driver-info buffers and a device info set handle. The parameterless EnumerateDeviceDrivers
 * delegates with a fresh exception list. Disposing frees every native block and destroys the info
 * set.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

namespace BelleZo.Interop
{
    public partial class DeviceDriverEnumerator : IDisposable
    {
        private string _device_id;

        private uint _device_instance;

        private unsafe _GUID* _class_guid;

        private unsafe _SP_DEVINFO_DATA* _devinfo_data;

        private unsafe _SP_DRVINFO_DATA_V2_W* _drvinfo_data;

        private unsafe void* _device_info_set;

        /// <summary>
        /// The driver-info buffer is allocated only once. Its first int is set to 1564, the buffer
        /// size, as the size field SetupAPI checks.
        /// </summary>
        private unsafe void InitializeDriverInfoData()
        {
            if (_drvinfo_data == null)
            {
                void* ptr = @new(1564u);
                _drvinfo_data = (_SP_DRVINFO_DATA_V2_W*)ptr;
                *(int*)ptr = 1564;
            }
        }

        public List<DeviceDriver> EnumerateDeviceDrivers()
        {
            return EnumerateDeviceDrivers(new List<Exception>());
        }

        /// <summary>
        /// Each block is freed with its own size: 16 for the GUID, 28 for the device-info data and
        /// 1564 for the driver info. Each freed pointer is nulled so it is not freed twice.
        /// </summary>
        private unsafe void ReleaseResources()
        {
            void* ptr = _device_info_set;
            if (_class_guid != null)
            {
                delete(_class_guid, 16u);
                _class_guid = null;
            }
            if (_devinfo_data != null)
            {
                delete(_devinfo_data, 28u);
                _devinfo_data = null;
            }
            if (_drvinfo_data != null)
            {
                delete(_drvinfo_data, 1564u);
                _drvinfo_data = null;
            }
            if (ptr != null)
            {
                SetupDiDestroyDeviceInfoList(ptr);
            }
        }

        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                ReleaseResources();
            }
        }

        public void Dispose()
        {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }
    }
}
