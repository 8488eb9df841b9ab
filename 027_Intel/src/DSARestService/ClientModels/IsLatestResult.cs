/*
 * Reports whether the installed version is the latest, and which version is installed.
 */
#pragma warning disable 1591


namespace DSARestService.ClientModels
{
    public class IsLatestResult
    {
        public bool IsLatest { get; set; }

        public string InstalledVersion { get; set; }
    }
}
#pragma warning restore 1591
