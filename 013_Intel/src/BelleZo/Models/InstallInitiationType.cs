/*
 * The same three values, 0 to 2, for how an install started.
 */
namespace BelleZo.Models
{
    public enum InstallInitiationType
    {
        Manual,
        Automatic,
        Api
    }
}
