using DSACustomDetection.Models;
using BelleZo.Models;
using BelleZo.Providers.CustomDetection;
using System;

namespace BelleZo.Interfaces
{
    /// <summary>
    /// Interface to control handling of a specific find "advisory"
    /// </summary>
    public interface IResizableBarMessage
    {
        /// <summary>
        /// Gets the result message for resizable bar
        /// </summary>
        /// <param name="manufacturerName"></param>
        /// <param name="manufacturerUri"></param>
        /// <returns></returns>
        Message GetMessage(string manufacturerName, Uri manufacturerUri);
    }
}
