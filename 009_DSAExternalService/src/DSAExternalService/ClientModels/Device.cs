/*
 * Pairs a detected device's name, category and current driver version with the update record
 * matched to it during detection.
 */
namespace DSAExternalService.ClientModels
{
    public class Device
    {
        public uint Id { get; set; }
        public string Name { get; set; }
        public string Category { get; set; }
        public string CurrentDriverVersion { get; set; }
        public string UnmodifiedCurrentDriverVersion { get; set; }
        public AvailableUpdate UpdatedDriver { get; set; }
    }
}
