namespace BelleZo.Models
{
    /// <summary>
    /// The nodes read from SystemGather.xml.
    /// </summary>
    public class SystemGather
    {
        public SystemGatherNode RootNode { get; } = new SystemGatherNode();
    }
}
