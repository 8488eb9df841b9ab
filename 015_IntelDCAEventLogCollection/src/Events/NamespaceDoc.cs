namespace Intel.DCA.EventLogCollection.Events
{
    using System.Runtime.CompilerServices;

    /// <summary>
    /// Event log reading and analysis.
    /// </summary>
    [CompilerGenerated]
    class NamespaceDoc
    { }
}
