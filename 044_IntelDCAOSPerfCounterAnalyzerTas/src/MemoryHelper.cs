/*
 * Gets the machine's installed RAM by adding up the Capacity of every Win32_PhysicalMemory entry
 * returned by WMI. It then divides the total by a power of 1024 for the unit asked for, which is
 * megabytes unless another unit is given.
 */
using System;
using System.Linq;
using System.Management;

namespace Intel.DCA.OSPerfCounterAnalyzerTasks
{
    public class MemoryHelper
    {
        public enum MemSizeUnit { Bytes, KBytes, MBytes, GBytes, TBytes }

        public static ulong GetPhysicalMemorySize(MemSizeUnit unit = MemSizeUnit.MBytes)
        {
            ulong memoryInBytes = 0;
            ulong memory;

            using (var searcher = new ManagementObjectSearcher())
            {
                // Returns one row per physical memory module, so the capacities are added together
                // across modules.
                searcher.Query.QueryString = "select * from Win32_PhysicalMemory";
                var moc = searcher.Get();
                foreach (var mo in moc)
                {
                    // The WMI value comes back boxed and is unboxed straight to ulong.
                    memoryInBytes += (ulong)mo["Capacity"];
                }

                memory = memoryInBytes < 0 ? 0 : memoryInBytes;
            }

            // Integer division truncates. For example, 8589934592 bytes divided by 1048576 gives
            // 8192 MB, and any remainder under 1 MB is dropped.
            return memory / GetDenominator(unit);
        }

        private static ulong GetDenominator(MemSizeUnit unit)
        {
            // Binary units: each step up multiplies by 1024, so TBytes is 1024^4 and still fits in
            // a ulong.
            ulong BytesPerKBytes = 1024;

            switch (unit)
            {
                case MemSizeUnit.Bytes:
                    return 1;
                case MemSizeUnit.KBytes:
                    return BytesPerKBytes;
                case MemSizeUnit.MBytes:
                    return BytesPerKBytes * BytesPerKBytes;
                case MemSizeUnit.GBytes:
                    return BytesPerKBytes * BytesPerKBytes * BytesPerKBytes;
                case MemSizeUnit.TBytes:
                    return BytesPerKBytes * BytesPerKBytes * BytesPerKBytes * BytesPerKBytes;
                default:
                    throw new InvalidOperationException("Not supported memory size unit: " + unit.ToString());
            }
        }
    }
}
