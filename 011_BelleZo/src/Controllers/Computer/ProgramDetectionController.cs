/*
 * Looks up installed program versions through the injected version detector by GUID and logs
 * whether each program was found. One overload tries a configuration's GUID components in order,
 * stops at the first that reports a version and also hands back that component. The other checks a
 * single SSD firmware tool by its GUID. Both return null when nothing is found.
 */
using BelleZo.Models;
using BelleZo.Models.CustomDetection;
using Intel.DSA.CommonCore.Controllers;
using Intel.DSA.CommonCore.Interfaces;
using System.Linq;

namespace BelleZo.Controllers.Computer;

public class ProgramDetectionController : LoggingBaseClass
{
    private readonly Interfaces.IVersionDetection _versionDetection;
    private readonly ILogging _logging;

    public ProgramDetectionController(Interfaces.IVersionDetection versionDetection, ILogging logging)
    {
        _versionDetection = versionDetection;
        _logging = logging;
    }

    public string DetectProgram(SoftwareConfiguration programConfiguration, out SoftwareConfigurationComponent matchedComponent)
    {
        // Assigned first so the out parameter is null on the not-found path, since C# requires it
        // to be set before every return.
        matchedComponent = null;

        // Components with any other detection type are skipped entirely.
        foreach (var component in programConfiguration.Components.Where(c => c.DetectionType == DetectionType.Guid))
        {
            // Only the first detection value is queried; an empty DetectionValues makes First
            // throw.
            var productVersion = _versionDetection.GetVersion(component.DetectionType, component.DetectionValues.First());

            // A null version is treated as not installed, so the next component is tried.
            if (productVersion == null) continue;

            matchedComponent = component;
            _logging.TraceInformation($"Found {programConfiguration.Id} with version {productVersion}", GetType(), nameof(DetectProgram));
            return productVersion;
        }

        _logging.TraceInformation($"{programConfiguration.Id} not installed", GetType(), nameof(DetectProgram));
        return null;
    }

    /// <summary>
    /// Detects the program information for the specified SSD Firmware tool (Custom Detection). Returns null if the tool is not installed
    /// </summary>
    /// <param name="ssdFirmwareTool">The SSD Firmware Tool to detect.</param>
    /// <returns>The program version if found, or null if not installed..</returns>
    public string DetectProgram(SsdFirmwareTool ssdFirmwareTool)
    {

        // The tool's Guid is passed as a string in the same form the configuration path uses.
        var productVersion = _versionDetection.GetVersion(DetectionType.Guid, ssdFirmwareTool.Guid.ToString());

        if (productVersion == null)
        {
            _logging.TraceInformation("Custom SSD Firmware: " +  ssdFirmwareTool.Name + " not installed", GetType(), nameof(DetectProgram));
            return null;
        }

        _logging.TraceInformation("Custom SSD Firmware: Found " + ssdFirmwareTool.Name + " with version " + productVersion, GetType(), nameof(DetectProgram));

        return productVersion;
    }
}
