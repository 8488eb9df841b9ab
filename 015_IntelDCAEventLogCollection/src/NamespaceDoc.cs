namespace Intel.DCA.EventLogCollection
{
    using System.Runtime.CompilerServices;

    /// <summary>
    /// Root namespace for the module.
    /// </summary>
    [CompilerGenerated]
    class NamespaceDoc
    { }
}
