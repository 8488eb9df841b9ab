/*
 * Wraps the native battery query and turns any exception from it into a false result.
 */
namespace DSAArcDetect64.Models
{
    public class Battery
    {
        protected DSACoreInterop.Battery BatteryInterop { get; set; }

        public Battery() {
            BatteryInterop = new DSACoreInterop.Battery();
        }
        public bool DoesSystemHaveBattery()
        {
            bool? hasBattery = false;
            try
            {
               hasBattery = BatteryInterop.DoesSystemHaveBattery();
            }
            catch { }

            // When the query threw, this returns the initial false, since the empty catch leaves
            // the value unchanged.
            return (bool)hasBattery;
        }
    }
}
