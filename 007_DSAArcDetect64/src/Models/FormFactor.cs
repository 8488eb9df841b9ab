/*
 * Treats a system as mobile exactly when a battery is detected, so a failed battery query counts
 * as not mobile.
 */
namespace DSAArcDetect64.Models
{
    public class FormFactor
    {
        public bool IsMobile()
        {
            Battery battery = new Battery();
            if (battery.DoesSystemHaveBattery() == true)
            {
                return true;
            }

            return false;
        }
    }
}
