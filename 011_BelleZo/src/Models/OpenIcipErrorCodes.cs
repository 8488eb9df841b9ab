/*
 * Result codes for opening ICIP: zero for success, then open failure, then not installed.
 */
namespace BelleZo.Models
{
    public enum OpenIcipErrorCodes
    {
        NoError = 0,
        OpenFailed = 1,
        NotInstalled = 2
    }
}
