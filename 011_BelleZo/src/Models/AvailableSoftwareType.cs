namespace BelleZo.Models
{
    /// <summary>
    /// Possible types of a given AvailableSoftware
    /// </summary>
    public enum AvailableSoftwareType
    {
        /// <summary>
        /// Implicit values run 0 to 3, so reordering changes the underlying numbers.
        /// </summary>
        Driver,
        Software,
        Bios,
        CustomOptaneRst
    }
}
