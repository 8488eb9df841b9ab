namespace Intel.DSA.CommonCore.Models.ManifestTypes
{
    /// <summary>
    /// The kind of a download center component, where its devices need a rule of their own.
    /// </summary>
    public enum ComponentType
    {
        Default = 0,
        GenericGraphics = 1,
        GenericHdAudio = 2
    }
}
