/*
 * Plain data holder pairing a boolean flag with an installed-version string, without validation.
 */
namespace DSARestService.ClientModels
{
  public class IsLatestResult
  {
    public bool IsLatest { get; set; }
    public string InstalledVersion { get; set; }
  }
}
