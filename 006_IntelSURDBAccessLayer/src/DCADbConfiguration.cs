namespace Intel.SUR.DBAccessLayer
{
    using System.Data.Common;
    using System.Data.Entity;
    using System.Data.Entity.Core.EntityClient;
    using System.Data.Entity.Core.Common;
    using System.Data.Entity.Infrastructure;
    using System.Data.SQLite;
    using System.Data.SQLite.EF6;

    /// <summary>
    /// Entity Framework settings of <see cref="DCADataContext"/> (found by EF in this assembly): SQLite as the
    /// provider, without an app.config, and no database initializer (the collector owns the database).
    /// </summary>
    public class DCADbConfiguration : DbConfiguration
    {
        public DCADbConfiguration()
        {
            SetProviderFactory("System.Data.SQLite", SQLiteFactory.Instance);
            SetProviderFactory("System.Data.SQLite.EF6", SQLiteProviderFactory.Instance);
            SetProviderServices("System.Data.SQLite", (DbProviderServices)SQLiteProviderFactory.Instance.GetService(typeof(DbProviderServices)));
            SetProviderFactoryResolver(new ProviderFactoryResolver());
            SetDatabaseInitializer<DCADataContext>(null);
        }

        private class ProviderFactoryResolver : IDbProviderFactoryResolver
        {
            public DbProviderFactory ResolveProviderFactory(DbConnection connection)
            {
                if (connection is EntityConnection)
                {
                    return EntityProviderFactory.Instance;
                }
                return SQLiteFactory.Instance;
            }
        }
    }
}
