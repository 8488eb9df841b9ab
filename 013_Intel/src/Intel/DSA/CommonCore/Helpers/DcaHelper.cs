using System.IO;

namespace Intel.DSA.CommonCore.Helpers
{
    /// <summary>
    /// The Intel Computing Improvement Program (DCA) that DSA opens for the user's consent.
    /// </summary>
    public static class DcaHelper
    {
        /// <summary>
        /// Whether the program is installed.
        /// </summary>
        public static bool IsDcaAvailable()
        {
            return File.Exists(DcaExecutablePath());
        }

        /// <summary>
        /// SurConsent.exe in the program's folder, Intel\SUR\QUEENCREEK under Program Files.
        /// </summary>
        public static string DcaExecutablePath()
        {
            return Path.Combine(CommonConstants.ProgramFilesDir, "Intel", "SUR", "QUEENCREEK", "SurConsent.exe");
        }
    }
}
