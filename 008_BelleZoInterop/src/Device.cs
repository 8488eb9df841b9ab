/*
 * Represents one device by its id string, an instance number and a natively allocated class GUID.
 * EnumerateDrivers passes these three values to a new DeviceDriverEnumerator and returns its
 * driver list. The enumerator is disposed before the method returns. Disposing the device frees
 * the GUID block.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

namespace BelleZo.Interop
{
    public partial class Device : IDisposable
    {
        private string _device_id;

        private uint _device_instance;

        private unsafe _GUID* _class_guid;

        public string DeviceId => _device_id;

        public unsafe List<DeviceDriver> EnumerateDrivers(List<Exception> Exceptions)
        {
            DeviceDriverEnumerator deviceDriverEnumerator = null;
            List<DeviceDriver> result;
            DeviceDriverEnumerator deviceDriverEnumerator2 = new DeviceDriverEnumerator(_device_id, _device_instance, _class_guid);
            // The flag records whether EnumerateDeviceDrivers returned. The finally block disposes
            // the enumerator only when the call threw, and the success path disposes it after the
            // block.
            bool completed = false;
            try
            {
                deviceDriverEnumerator = deviceDriverEnumerator2;
                result = deviceDriverEnumerator.EnumerateDeviceDrivers(Exceptions);
                completed = true;
            }
            finally
            {
                if (!completed && deviceDriverEnumerator != null)
                {
                    ((IDisposable)deviceDriverEnumerator).Dispose();
                }
            }
            ((IDisposable)deviceDriverEnumerator).Dispose();
            return result;
        }

        private unsafe void ReleaseClassGuid()
        {
            if (_class_guid != null)
            {
                // The 16-byte size matches a GUID. Nulling the field afterwards stops a second
                // call from freeing the block again.
                delete(_class_guid, 16u);
                _class_guid = null;
            }
        }

        /// <summary>
        /// Nothing is released when disposing is false.
        /// </summary>
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                ReleaseClassGuid();
            }
        }

        public void Dispose()
        {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }
    }
}
