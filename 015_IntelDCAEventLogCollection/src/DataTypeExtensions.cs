/*
 * Converts configured string values into typed objects by looking up a parser for each DataType in
 * a fixed table.
 */
namespace Intel.DCA.EventLogCollection
{
    using Intel.SUR.Common.EventLogCollection;
    using System;
    using System.Collections.Generic;

    public static class DataTypeExtensions
    {
        private delegate object Parser(string source);

        private static readonly Dictionary<DataType, Parser> Parsers = new Dictionary<DataType, Parser>
        {
            {DataType.String, s => s},
            {DataType.Integer, s => long.Parse(s)},
            {DataType.HexInteger, s => Convert.ToInt64(s, 16)},
            {DataType.Double, s => double.Parse(s)},
            {DataType.Boolean, s => bool.Parse(s)},
            {DataType.Date, s => DateTime.Parse(s).ToUniversalTime()}
        };

        /// <summary>
        /// A DataType missing from the table raises KeyNotFoundException, and bad text raises
        /// FormatException. For example, HexInteger with "1F" yields 31L.
        /// </summary>
        public static object Parse(this DataType dataType, string source)
        {
            return Parsers[dataType](source);
        }
    }
}
