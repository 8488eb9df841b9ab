/*
 * Passes the download-directory lookup straight to Global.Download and returns its result
 * unchanged.
 */
using Intel.DSA.CommonCore;

namespace DSAServiceHelper
{
    internal class Resolve
    {
        internal static string GetUsersDownloadDirectory()
        {
            return Global.Download.GetUsersDownloadDirectory();
        }
    }
}
