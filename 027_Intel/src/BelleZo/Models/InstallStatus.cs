/*
 * Reports the id, state and error code text of one install.
 */
#pragma warning disable 1591
using Intel.DSA.CommonCore.Enums;

namespace BelleZo.Models
{
    public class InstallStatus
    {
        public int Id { get; set; }

        public InstallationStatus Status { get; set; }

        public string ErrorCode { get; set; }
    }
}
