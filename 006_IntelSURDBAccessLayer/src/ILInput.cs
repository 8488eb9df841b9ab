/*
 * Read-only pairing of an input library and one of its inputs within a session. DCADBHelper builds
 * these from joined rows, passing the input's integer type widened to long, and the constructor
 * turns it into an ILDataTypes value.
 */
namespace Intel.SUR.DBAccessLayer
{
    public class ILInput
    {
        public string ILName { get; private set; }
        public int? ILId { get; private set; }
        public string Description { get; private set; }
        public int InputId { get; private set; }
        public long SessionId { get; private set; }
        public ILDataTypes ILDataType { get; private set; }

        public ILInput(string ilName, int? ilId, string description, int inputId, long sessionId, long? dataType)
        {
            this.ILName = ilName;
            this.ILId = ilId;
            this.Description = description;
            this.InputId = inputId;
            this.SessionId = sessionId;
            ILDataType = ParseILDataType(dataType);
        }

        /// <summary>
        /// A null type gives Undefined; any other number is cast without a range check, so values
        /// outside the enum pass through unnamed.
        /// </summary>
        public static ILDataTypes ParseILDataType(long? inputType)
        {
            if (!inputType.HasValue)
                return ILDataTypes.Undefined;
            return (ILDataTypes)inputType;
        }
    }
}
