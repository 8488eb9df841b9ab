/*
 * Lists the output formats a system report can use.
 */
namespace BelleZo.Models
{
    public enum SystemReportOutputType
    {
        Unknown,
        Html
    }
}
