/*
 * Key/value metadata row per session; DCADBHelper.GetSessions parses VALUE into Session times.
 */
namespace Intel.SUR.DBAccessLayer
{
    public class DB_META_DATA
    {
        public System.DateTime TIME_STAMP_UTC { get; set; }
        public string KEY { get; set; }
        public string VALUE { get; set; }
        public long SESSION_ID { get; set; }
    }
}
