/*
 * Reports the system UTC clock until SetDateTime is called, then UtcNow keeps returning that fixed
 * value.
 */
using Intel.DSA.CommonCore.Interfaces;
using System;


namespace Intel.DSA.CommonCore.Controllers.Computer
{
    /// <summary>
    /// Controller class for system time service
    /// </summary>
    public class Time : ITime
    {
        private Func<DateTime> _currentUtcTime = () => DateTime.UtcNow;

        public void SetDateTime(DateTime utcNow)
        {
            // The captured value never advances, so the clock stays frozen.
            _currentUtcTime = () => utcNow;
        }

        public DateTime UtcNow => _currentUtcTime();
    }
}
