/*
 * Reads CPU identification from the native processor wrapper and reports whether the vendor string
 * is the Intel one.
 */
namespace DSAArcDetect64.Models
{
    public class Processor
    {
        private const string VendorIntel = "GenuineIntel";
        private Config Config { get; set; }
        protected DSACoreInterop.Processor ProcessorNative { get; set; }

        public Processor(Config config)
        {
            Config = config;
            ProcessorNative = new DSACoreInterop.Processor();
        }

        /// <summary>
        /// All four details are passed out whatever the result. The vendor test is case-sensitive,
        /// so "genuineintel" would not match.
        /// </summary>
        public bool IsIntelProcessor(out string vendor, out string brand, out int family, out int model)
        {
            var procDetails = ProcessorNative.GetProcessorDetails();

            vendor = procDetails.Vendor;
            brand = procDetails.Brand;
            family = procDetails.Family;
            model = procDetails.Model;
            
            return string.Compare(vendor, VendorIntel, false) == 0;
        }
    }
}
