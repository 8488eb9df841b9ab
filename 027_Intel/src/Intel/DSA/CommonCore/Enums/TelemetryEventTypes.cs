namespace Intel.DSA.CommonCore.Enums
{
    //DO NOT REMOVE ITEMS FROM THIS ENUM
    //We can add items to this enum, but do not remove them because there may be dependencies
    public enum TelemetryEventTypes
    {
        /// <summary>
        /// Values are implicit, so None is 0 and the default. Add new members at the end.
        /// </summary>
        None,
        Info,
        Exception
    }
}
