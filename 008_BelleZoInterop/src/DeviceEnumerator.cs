/*
 * Keeps a filter string and flag word for device enumeration. Without arguments the filter stays
 * null and flags are zero. EnumerateDevices() delegates with a new exception list.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace DSACoreInterop
{
    public partial class DeviceEnumerator
    {
        private string _filter;

        private uint _flags = 0;

        public DeviceEnumerator(string Filter, uint Flags)
        {
            _filter = Filter;
            _flags = Flags;
        }

        public DeviceEnumerator()
        {
            _flags = 0;
        }

        public List<Device> EnumerateDevices()
        {
            return EnumerateDevices(new List<Exception>());
        }
    }
}
