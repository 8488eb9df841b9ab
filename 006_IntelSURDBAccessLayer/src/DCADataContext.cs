namespace Intel.SUR.DBAccessLayer
{
    using System.Data.Entity;
    using System.Data.SQLite;


    /// <summary>
    /// Entity Framework context over a SQLite database. The context is built with ownership of its
    /// connection, so disposing the context also disposes the SQLiteConnection it creates.
    /// </summary>
    public class DCADataContext : DbContext
    {
        /// <summary>
        /// Creates a new instance of the DCADataContext class
        /// </summary>
        /// <param name="connectionString">a valid connection string</param>
        public DCADataContext(string connectionString)
            : base(new SQLiteConnection { ConnectionString = connectionString }, true)
        {
        }

        /// <summary>
        /// the blob counter value database table
        /// </summary>
        public virtual DbSet<COUNTERS_BLOB_TIME_DATA> COUNTERS_BLOB_TIME_DATA { get; set; }

        /// <summary>
        /// the double counter value database table
        /// </summary>
        public virtual DbSet<COUNTERS_DOUBLE_TIME_DATA> COUNTERS_DOUBLE_TIME_DATA { get; set; }

        /// <summary>
        /// the LongLong counter value database table
        /// </summary>
        public virtual DbSet<COUNTERS_LL_TIME_DATA> COUNTERS_LL_TIME_DATA { get; set; }

        /// <summary>
        ///  the string counter value database table
        /// </summary>
        public virtual DbSet<COUNTERS_STRING_TIME_DATA> COUNTERS_STRING_TIME_DATA { get; set; }

        /// <summary>
        ///  the unsigned LongLong counter value database table
        /// </summary>
        public virtual DbSet<COUNTERS_ULL_TIME_DATA> COUNTERS_ULL_TIME_DATA { get; set; }

        /// <summary>
        /// the UUID counter value database table
        /// </summary>
        public virtual DbSet<COUNTERS_UUID_TIME_DATA> COUNTERS_UUID_TIME_DATA { get; set; }

        /// <summary>
        ///  the meta data key/value pair database table
        /// </summary>
        public virtual DbSet<DB_META_DATA> DB_META_DATA { get; set; }

        /// <summary>
        ///  the input libraries database table
        /// </summary>
        public virtual DbSet<INPUT_LIBRARIES> INPUT_LIBRARIES { get; set; }

        /// <summary>
        ///  the inputs database table
        /// </summary>
        public virtual DbSet<INPUT> INPUTS { get; set; }

        /// <summary>
        /// Configures the primary keys for each of the database tables
        /// </summary>
        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            // Every counter table uses the same four-part key. Two rows may share input, time and
            // session as long as PRIVATE_DATA differs; a row repeating all four values collides
            // with an existing one. The order of the members here sets the key order that Find
            // expects.
            modelBuilder.Entity<COUNTERS_BLOB_TIME_DATA>().HasKey(data => new
            {
                data.ID_INPUT,
                data.MEASUREMENT_TIME,
                data.SESSION_ID,
                data.PRIVATE_DATA
            });

            modelBuilder.Entity<COUNTERS_DOUBLE_TIME_DATA>().HasKey(data => new
            {
                data.ID_INPUT,
                data.MEASUREMENT_TIME,
                data.SESSION_ID,
                data.PRIVATE_DATA
            });

            modelBuilder.Entity<COUNTERS_LL_TIME_DATA>().HasKey(data => new
            {
                data.ID_INPUT,
                data.MEASUREMENT_TIME,
                data.SESSION_ID,
                data.PRIVATE_DATA
            });

            modelBuilder.Entity<COUNTERS_STRING_TIME_DATA>().HasKey(data => new
            {
                data.ID_INPUT,
                data.MEASUREMENT_TIME,
                data.SESSION_ID,
                data.PRIVATE_DATA
            });

            modelBuilder.Entity<COUNTERS_ULL_TIME_DATA>().HasKey(data => new
            {
                data.ID_INPUT,
                data.MEASUREMENT_TIME,
                data.SESSION_ID,
                data.PRIVATE_DATA
            });

            modelBuilder.Entity<COUNTERS_UUID_TIME_DATA>().HasKey(data => new
            {
                data.ID_INPUT,
                data.MEASUREMENT_TIME,
                data.SESSION_ID,
                data.PRIVATE_DATA
            });

            // Meta data is keyed by time as well as key and session, so one key can hold several
            // timestamped values within a session.
            modelBuilder.Entity<DB_META_DATA>().HasKey(data => new
            {
                data.TIME_STAMP_UTC,
                data.KEY,
                data.SESSION_ID
            });

            // SESSION_ID is part of the key, so the same library ID may appear once per session.
            modelBuilder.Entity<INPUT_LIBRARIES>().HasKey(il => new
            {
                il.ID_INPUT_LIBRARY,
                il.SESSION_ID
            });

            // Input IDs only need to be unique within a session.
            modelBuilder.Entity<INPUT>().HasKey(input => new
            {
                input.ID_INPUT,
                input.SESSION_ID
            });
        }
    }
}
