/*
 * Per-record install state sent to clients, with the service's status enum as an int.
 */
namespace DSARestService.ClientModels
{
    public class InstallStatus
    {
        public uint Id { get; set; }
        public int Status { get; set; }
    }
}
