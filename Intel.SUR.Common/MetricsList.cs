using System.Collections.Generic;

namespace Intel.SUR.Common
{
    /// <summary>
    /// The metrics that a task asks <see cref="DIRECT_DB_ACCESS"/> for, each with the input description under
    /// which the IDC collector records it (an unsigned counter).
    /// </summary>
    public class MetricsList
    {
        private readonly Dictionary<MetricsMap.metrics, string> _inputDescriptions = new Dictionary<MetricsMap.metrics, string>();

        internal IDictionary<MetricsMap.metrics, string> InputDescriptions { get { return _inputDescriptions; } }

        /// <summary>
        /// The battery and sleep metrics: AC/DC mode (0 DC, 1 AC), percent and seconds of battery left
        /// (uint.MaxValue when unknown), and the S-state changes.
        /// </summary>
        public void Add_DynamicBattery()
        {
            _inputDescriptions[MetricsMap.metrics.BATTERY_ACDCMODE] = "ACPI-BATTERY:::AC_DC::";
            _inputDescriptions[MetricsMap.metrics.BATTERY_POWER] = "ACPI-BATTERY:::REMAINING_CAPACITY:%:";
            _inputDescriptions[MetricsMap.metrics.BATTERY_TIME_REMAINING] = "ACPI-BATTERY:::REMAINING_TIME:SECONDS:";
            _inputDescriptions[MetricsMap.metrics.PLATFORM_POWERRESUME] = "OS:::SSTATE_UP::";
            _inputDescriptions[MetricsMap.metrics.PLATFORM_POWERSUSPEND] = "OS:::SSTATE_DOWN::";
        }
    }
}
