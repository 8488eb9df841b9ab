/*
 * Builds a query that joins counter rows to their inputs and keeps those whose input description
 * is in inputNames. Each match becomes a Data<T> with that description attached.
 */
using System.Linq;

namespace Intel.SUR.DBAccessLayer
{
    public partial class DCADBHelper
    {
        /// <summary>
        /// The rows of a counter table whose input has one of the given descriptions, with that description.
        /// </summary>
        public static IQueryable<Data<T>> GetILData<T>(DCADataContext db, IQueryable<ICOUNTERS_TIME_DATA<T>> dataTable, string[] inputNames)
        {
            // Both ID_INPUT and SESSION_ID must match. A row with no matching INPUTS entry is
            // dropped, and a row that matches several appears once per match.
            var result = from d in dataTable
                         join i in db.INPUTS on new { d.ID_INPUT, d.SESSION_ID } equals new { i.ID_INPUT, i.SESSION_ID }
                         where inputNames.Contains(i.INPUT_DESCRIPTION)
                         select new Data<T>
                         {
                             MeasurementTime = d.MEASUREMENT_TIME,
                             InputId = d.ID_INPUT,
                             SessionId = d.SESSION_ID,
                             Description = i.INPUT_DESCRIPTION,
                             PrivateData = d.PRIVATE_DATA,
                             Value = d.VALUE
                         };
            // Nothing runs yet: the IQueryable executes only when enumerated, so db must stay
            // usable until then.
            return result;
        }
    }
}
