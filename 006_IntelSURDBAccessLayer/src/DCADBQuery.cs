/*
 * Builds one result from the six typed counter tables and the session list of the database.
 * ExecuteQuery reads each table through DCADBHelper.GetILData with the same input names, then
 * reads the sessions. Every call runs all seven reads again, and nothing is cached between calls.
 */
namespace Intel.SUR.DBAccessLayer
{
    /// <summary>
    /// Queries every counter table for the given inputs, and the sessions of the database.
    /// </summary>
    public class DCADBQuery : DCADBQueryBase
    {
        /// <summary>
        /// The input names are the filter for every table read, passed on exactly as given.
        /// </summary>
        private readonly string[] inputNames;

        public DCADBQuery(DCADataContext db, string[] inputNames)
            : base(db)
        {
            this.inputNames = inputNames;
        }

        public DCADBQueryResult ExecuteQuery()
        {
            // The reads run one after another in initializer order, each against the same
            // dbContext.
            return new DCADBQueryResult
            {
                BlobData = DCADBHelper.GetILData(dbContext, GetBlobTable(dbContext), inputNames),
                DoubleData = DCADBHelper.GetILData(dbContext, GetDoubleTable(dbContext), inputNames),
                LongData = DCADBHelper.GetILData(dbContext, GetLongTable(dbContext), inputNames),
                StringData = DCADBHelper.GetILData(dbContext, GetStringTable(dbContext), inputNames),
                UnsignedLongData = DCADBHelper.GetILData(dbContext, GetUnsignedLongTable(dbContext), inputNames),
                UUIDData = DCADBHelper.GetILData(dbContext, GetUUIDTable(dbContext), inputNames),
                Sessions = DCADBHelper.GetSessions(dbContext)
            };
        }
    }
}
