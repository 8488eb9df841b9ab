using BelleZo.Models;

namespace BelleZo.Interfaces
{
    /// <summary>
    /// Finds the installed version of a program.
    /// </summary>
    public interface IVersionDetection
    {
        /// <summary>
        /// Gets the installed version of the program that the detection value names, or null if it is not installed.
        /// </summary>
        /// <param name="detectionType">How the value names the program</param>
        /// <param name="detectionValue">The value, e.g. the installer GUID</param>
        string GetVersion(DetectionType detectionType, string detectionValue);
    }
}
