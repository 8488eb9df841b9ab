using Intel.DSA.CommonCore.Controllers;
using Intel.DSA.CommonCore.Controllers.Computer;
using Intel.DSA.CommonCore.Interfaces;

namespace Intel.DSA.CommonCore
{
    /// <summary>
    /// Static class containing global objects.
    /// </summary>
    public static class Global
    {
        /// <summary>
        /// Initialized base registry object.
        /// </summary>
        public static IBaseRegistry Registry { get; private set; }

        /// <summary>
        /// Controls the loading and maintenance of language settings and values.
        /// </summary>
        public static LocalizationController Localization { get; private set; }

        /// <summary>
        /// Static class constructor
        /// </summary>
        static Global()
        {
            Registry = new Controllers.Computer.BaseRegistryController();
            Localization = new LocalizationController();
        }
    }
}
