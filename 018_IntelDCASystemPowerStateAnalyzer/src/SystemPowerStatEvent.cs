/*
 * Holds one power-state measurement as an immutable event: its time, decoded event kind, detail
 * code and the open and close times of the session it belongs to. The constructor fills every
 * property from a data row and a session lookup. The static IsSState and IsIdleState predicates
 * are what SystemPowerStat uses to split events between its two reports.
 */
namespace Intel.DCA.SystemPowerStateAnalyzerTask
{
    using System;
    using System.Collections.Generic;
    using Intel.SUR.DBAccessLayer;
    using Intel.SUR.Common;


    public class SystemPowerStatEvent
    {
        public DateTime OpenTimeUTC
        {
            get;
            private set;
        }

        public DateTime OpenTimeLocal
        {
            get;
            private set;
        }

        public DateTime CloseTimeUTC
        {
            get;
            private set;
        }

        public DateTime CloseTimeLocal
        {
            get;
            private set;
        }

        public DateTime Timestamp
        {
            get;
            private set;
        }

        public PowerStateEvents PowerStateEvent
        {
            get;
            private set;
        }

        public PowerStateEventDetails Details
        {
            get;
            private set;
        }

        public long SessionId
        {
            get;
            private set;
        }

        public SystemPowerStatEvent(Data<Nullable<long>> data, Dictionary<long, Session> sessions)
        {
            Timestamp = data.MeasurementTime;
            SessionId = data.SessionId;
            PowerStateEvent = GetPowerStateEvent(data);
            Details = GetPowerStateDetails(data);
            // The session must be present in the dictionary, otherwise the indexer throws
            // KeyNotFoundException and the event is not built.
            OpenTimeUTC = sessions[SessionId].OpenTimeUTC;
            OpenTimeLocal = sessions[SessionId].OpenTimeLocal;
            CloseTimeUTC = sessions[SessionId].CloseTimeUTC;
            CloseTimeLocal = sessions[SessionId].CloseTimeLocal;
        }

        private PowerStateEvents GetPowerStateEvent(Data<Nullable<long>> data)
        {
            if (data == null)
                return PowerStateEvents.Invalid;

            // Descriptions must match the OS strings exactly; any other text, including a
            // different letter case, maps to Invalid and so falls into neither report.
            switch (data.Description)
            {
                case SystemPowerStat.STR_OS_SSTATE_UP:
                    return PowerStateEvents.SystemUp;
                case SystemPowerStat.STR_OS_SSTATE_DOWN:
                    return PowerStateEvents.SystemDown;
                case SystemPowerStat.STR_OS_IDLE_ON:
                    return PowerStateEvents.IdleStart;
                case SystemPowerStat.STR_OS_IDLE_OFF:
                    return PowerStateEvents.IdleEnd;
                default:
                    break;
            }
            return PowerStateEvents.Invalid;
        }

        private PowerStateEventDetails GetPowerStateDetails(Data<Nullable<long>> data)
        {
            if (data == null)
                return PowerStateEventDetails.Invalid;

            // The measured long is narrowed to int and cast without a range check, so 5 becomes
            // Bootup while 9 yields an unnamed enum value rather than Invalid; a null Value throws
            // InvalidOperationException.
            return (PowerStateEventDetails)(int)data.Value.Value;
        }

        public static bool IsSState(SystemPowerStatEvent data)
        {
            if (data == null)
                return false;

            return (data.PowerStateEvent == PowerStateEvents.SystemUp ||
                    data.PowerStateEvent == PowerStateEvents.SystemDown);
        }

        public static bool IsIdleState(SystemPowerStatEvent data)
        {
            if (data == null)
                return false;

            return (data.PowerStateEvent == PowerStateEvents.IdleStart || 
                    data.PowerStateEvent == PowerStateEvents.IdleEnd);
        }

    }

    public enum PowerStateEvents
    {
        /// <summary>
        /// Only Invalid is numbered explicitly; the rest count on from it, SystemUp 1 through
        /// IdleEnd 4.
        /// </summary>
        Invalid = 0,
        SystemUp,
        SystemDown,
        IdleStart,
        IdleEnd        
    }

    public enum PowerStateEventDetails
    {
        /// <summary>
        /// These numbers are the codes carried in the measurement's Value and decoded by
        /// GetPowerStateDetails.
        /// </summary>
        Invalid = 0,
        Shutdown = 1,
        OffOther = 2,
        Suspend = 3,
        SuspendBoot = 4,
        Bootup = 5,
        Resume = 6,
    }
}
