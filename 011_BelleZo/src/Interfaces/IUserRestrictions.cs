/*
 * Contract reporting three conditions: metered connection, battery saver, and low battery.
 */
namespace BelleZo.Interfaces
{
    public interface IUserRestrictions
    {
        bool IsMeteredConnection();

        bool IsBatterySaver();

        bool IsLowBattery();
    }
}
