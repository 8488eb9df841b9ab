using System;

namespace Intel.DSA.CommonCore.Helpers
{
    /// <summary>
    /// Folders that Windows gives.
    /// </summary>
    public static class CommonConstants
    {
        /// <summary>
        /// Program Files: the 64-bit one on 64-bit Windows, also from a 32-bit process; the environment variable
        /// ProgramW6432 or ProgramFiles where the system gives no such folder.
        /// </summary>
        public static string ProgramFilesDir =>
            Environment.GetEnvironmentVariable("ProgramW6432") ?? Environment.GetEnvironmentVariable("ProgramFiles") ??
            Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
    }
}
