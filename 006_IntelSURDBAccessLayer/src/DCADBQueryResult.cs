using System.Collections.Generic;
using System.Data.SQLite;
using System.Data.SQLite.EF6;
using System.Data.SQLite.Linq;
using System.Linq;


namespace Intel.SUR.DBAccessLayer
{
    /// <summary>
    /// Used as a return argument for <see cref="DCADBHelper.QueryData"/>.
    /// Dependancy Note: Due to Entity Framework's derred execution (http://msdn.microsoft.com/en-us/library/bb738633.aspx)
    /// it is sugested that the code should first call all calles <code>QueryData()</code> and
    /// only then call to <see cref="DCADBHelper.Initialize"/> and use the return value of
    /// <code>QueryData()</code>
    /// </summary>
    public class DCADBQueryResult
    {
        /// <summary>
        /// These queries are deferred. They run only when they are enumerated, so the context that
        /// produced them must still be open at that point.
        /// </summary>
        public IQueryable<Data<byte[]>> BlobData { get; internal set; }
        public IQueryable<Data<double?>> DoubleData { get; internal set; }
        public IQueryable<Data<long?>> LongData { get; internal set; }
        public IQueryable<Data<string>> StringData { get; internal set; }
        public IQueryable<Data<long?>> UnsignedLongData { get; internal set; }
        public IQueryable<Data<long?>> UUIDData { get; internal set; }

        /// <summary>
        /// Unlike the queries above, this dictionary is already filled in and does not need the
        /// context.
        /// </summary>
        public Dictionary<long, Session> Sessions { get; internal set; }

    }

    /// <summary>
    /// Used as a return argument for <see cref="DCADBHelper.QueryData"/>.
    /// Dependancy Note: Due to Entity Framework's derred execution (http://msdn.microsoft.com/en-us/library/bb738633.aspx)
    /// it is sugested that the code should first call all calles <code>QueryData()</code> and
    /// only then call to <see cref="DCADBHelper.Initialize"/> and use the return value of
    /// <code>QueryData()</code>
    /// </summary>
    public class DCADBCounterQueryResult
    {
        /// <summary>
        /// Raw counter rows without input descriptions; like the queries above, they are deferred
        /// and need the context to stay open until they are read.
        /// </summary>
        public IQueryable<ICOUNTERS_TIME_DATA<byte[]>> BlobData { get; internal set; }
        public IQueryable<ICOUNTERS_TIME_DATA<double?>> DoubleData { get; internal set; }
        public IQueryable<ICOUNTERS_TIME_DATA<long?>> LongData { get; internal set; }
        public IQueryable<ICOUNTERS_TIME_DATA<string>> StringData { get; internal set; }
        public IQueryable<ICOUNTERS_TIME_DATA<long?>> UnsignedLongData { get; internal set; }
        public IQueryable<ICOUNTERS_TIME_DATA<long?>> UUIDData { get; internal set; }

        public Dictionary<long, Session> Sessions { get; internal set; }
    }
}
