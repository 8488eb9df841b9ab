/*
 * Base class that keeps a DCADataContext passed in by its creator and never disposes it. Its
 * accessors return each typed counter table of a given context as an IQueryable of the shared
 * interface, so subclasses can pass any table to generic helpers such as
 * DCADBHelper.GetILDataWithTimeRange.
 */
using System.Linq;

namespace Intel.SUR.DBAccessLayer
{
    public abstract class DCADBQueryBase
    {
        protected DCADataContext dbContext = null;

        public DCADBQueryBase(DCADataContext db)
        {
            dbContext = db;
        }
        /// <summary>
        /// The accessors use the context passed as an argument, not the stored dbContext field.
        /// </summary>
        protected IQueryable<ICOUNTERS_TIME_DATA<byte[]>> GetBlobTable(DCADataContext db)
        {
            return db.COUNTERS_BLOB_TIME_DATA;
        }
        protected  IQueryable<ICOUNTERS_TIME_DATA<double?>> GetDoubleTable(DCADataContext db)
        {
            return db.COUNTERS_DOUBLE_TIME_DATA;
        }
        protected  IQueryable<ICOUNTERS_TIME_DATA<long?>> GetLongTable(DCADataContext db)
        {
            return db.COUNTERS_LL_TIME_DATA;
        }
        protected  IQueryable<ICOUNTERS_TIME_DATA<string>> GetStringTable(DCADataContext db)
        {
             return db.COUNTERS_STRING_TIME_DATA;
        }
        /// <summary>
        /// The ULL and UUID accessors yield long? rows, the same element type as GetLongTable.
        /// </summary>
        protected  IQueryable<ICOUNTERS_TIME_DATA<long?>> GetUnsignedLongTable(DCADataContext db)
        {
            return db.COUNTERS_ULL_TIME_DATA;
        }
        protected  IQueryable<ICOUNTERS_TIME_DATA<long?>> GetUUIDTable(DCADataContext db)
        {
             return db.COUNTERS_UUID_TIME_DATA;
        }
    }
}
