using DSARestService.Core.UUPs;
using Newtonsoft.Json;

namespace DSARestService.ClientModels
{
    /// <summary>
    /// Install status for the client to display
    /// </summary>
    public class InstallStatus
    {

        /// <summary>
        /// The UUPSet for this application
        /// </summary>
        public uint Id { get; set; }

        /// <summary>
        /// The status of the install
        /// </summary>
        public int Status { get; set; }

    }
}
