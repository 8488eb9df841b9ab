namespace DSACoreInterop
{
    /// <summary>
    /// Identification of the processor (CPUID vendor, brand string, family and model).
    /// </summary>
    public class ProcessorDetails
    {
        public string Vendor { get; set; }
        public string Brand { get; set; }
        public int Family { get; set; }
        public int Model { get; set; }
    }
}
