namespace Intel.SUR.Common.EventLogCollection
{
    /// <summary>
    /// Type of a collected event field.
    /// </summary>
    public enum DataType
    {
        String,
        Integer,
        HexInteger,
        Double,
        Boolean,
        Date
    }
}
