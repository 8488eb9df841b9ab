/*
 * Thin wrapper over the native firmware queries for UEFI boot mode and PCIe slot count. Each call
 * goes straight to the native object created in the constructor.
 */
namespace DSAArcDetect64.Models
{
    public class Firmware
    {
        protected DSACoreInterop.Firmware FirmwareInterop { get; set; }

        public Firmware() {
            FirmwareInterop = new DSACoreInterop.Firmware();
        }

        public bool IsRunningInUefiMode()
        {
            return FirmwareInterop.IsRunningInUefiMode();
        }

        public uint GetPcieSlotCount()
        {
            return FirmwareInterop.GetPcieSlotCount();
        }
    }
}
