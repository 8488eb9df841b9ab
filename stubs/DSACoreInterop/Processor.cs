// Stand-in for the processor query of Intel's native DSACoreInterop layer (CPUID). This one reads the first
// processor of /proc/cpuinfo: vendor_id, model name, cpu family and model.
using System.IO;
using System.Linq;

namespace DSACoreInterop
{
    /// <summary>
    /// The processor of this machine.
    /// </summary>
    public class Processor
    {
        private const string CpuInfoFile = "/proc/cpuinfo";

        public ProcessorDetails GetProcessorDetails()
        {
            var fields = File.ReadLines(CpuInfoFile)
                .TakeWhile(line => line.Trim().Length > 0)
                .Where(line => line.Contains(':'))
                .Select(line => line.Split(new[] { ':' }, 2))
                .GroupBy(pair => pair[0].Trim())
                .ToDictionary(group => group.Key, group => group.First()[1].Trim());

            fields.TryGetValue("cpu family", out string family);
            fields.TryGetValue("model", out string model);
            return new ProcessorDetails
            {
                Vendor = fields.TryGetValue("vendor_id", out string vendor) ? vendor : null,
                Brand = fields.TryGetValue("model name", out string brand) ? brand : null,
                Family = int.TryParse(family, out int familyNumber) ? familyNumber : 0,
                Model = int.TryParse(model, out int modelNumber) ? modelNumber : 0
            };
        }
    }
}
