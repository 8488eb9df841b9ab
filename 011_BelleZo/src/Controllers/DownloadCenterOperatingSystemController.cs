using System.Collections.Generic;
using BelleZo.Models;
using Newtonsoft.Json;

namespace BelleZo.Controllers
{
    /// <summary>
    /// The operating systems of the download center.
    /// </summary>
    public partial class DownloadCenterOperatingSystemController
    {
        /// <summary>
        /// Parses the OS list (os-list.json): an array of operating systems with Id, Name, Version, Is64Bit and IsServer.
        /// </summary>
        /// <param name="json">Json content of the OS list</param>
        /// <returns>The operating systems, or null if the content is empty</returns>
        public static List<DownloadCenterOperatingSystem> ParseOperatingSystems(string json)
        {
            return JsonConvert.DeserializeObject<List<DownloadCenterOperatingSystem>>(json);
        }
    }
}
