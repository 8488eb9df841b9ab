/*
 * Starts dxdiag so that it writes an XML DirectX report into the logging directory, and records
 * any failure through tracing and telemetry rather than letting it escape. StartDirectXReportAsync
 * builds the report path, has FileHelper check it, deletes any old report, then launches the
 * process.
 */
namespace BelleZo.Controllers.Computer
{
  using DSASharedCore;
  using DSASharedCore.Controllers;
  using DSASharedCore.Helpers;
  using DSASharedCore.Models;
  using System;
  using System.Collections.Generic;
  using System.Diagnostics;
  using System.IO;

  public class DirectXController : LoggingBaseClass
  {
    private const string DxDiagCommandLine = "dxdiag";
    private const string DxDiagCommandParameters = "/x";
    private const string DxReportName = "DXDiag.xml";

    public string DirectXVersion { get; set; }

    public void StartDirectXReportAsync(uint telemetrySessionId)
    {
      this.TraceMethodStart();
      try
      {
        string dxReportPath = DxReportPath();
        FileHelper fileHelper = new FileHelper();
        var reportSafety = fileHelper.IsFileSafe(dxReportPath);
        // Only a SafeFullFile verdict lets the launch go ahead. Any other verdict throws, and the
        // catch block relies on the "is not safe" text of that message to pick its telemetry kind.
        if (reportSafety != FileHelper.PathSafetyEnum.SafeFullFile)
        {
          throw new Exception(dxReportPath + " is not safe");
        }

        // Removes a report left by an earlier run before dxdiag is asked to write a new one.
        if (File.Exists(dxReportPath))
        {
          File.Delete(dxReportPath);
        }
        // Process.Start does not wait for dxdiag to exit, so this method can return while the
        // report is still being written.
        Process.Start(DxDiagCommandLine, DxInfoLaunchArguments(dxReportPath));
      }
      catch (Exception ex)
      {
        DsaSharedCore.Logging.TraceError(ex, this.GetType());

        // The match is on message text, so any caught exception whose message contains this phrase
        // is recorded as DSAPathUnsafe, not only the one thrown above.
        if (ex.Message.Contains("is not safe"))
        {
          // Record a specific telemetry event
          Dictionary<TelemetryEventDetail, BaseDetailValue> values = new Dictionary<TelemetryEventDetail, BaseDetailValue>
          {
            { TelemetryEventDetail.HandledExceptionKind, new TelemetryHandledExceptionKind(TelemetryHandledExceptionKindEnum.DSAPathUnsafe) }
          };
          DsaSharedCore.Telemetry.RecordEvent(telemetrySessionId, TelemetryEvent.HandledException, values);
        }
        else
        {
          // Record a generic handled exception
          Dictionary<TelemetryEventDetail, BaseDetailValue> values = new Dictionary<TelemetryEventDetail, BaseDetailValue>
          {
            { TelemetryEventDetail.HandledExceptionKind, new TelemetryHandledExceptionKind(TelemetryHandledExceptionKindEnum.CLR) },
            { TelemetryEventDetail.DetailExceptionType, new TelemetryStringValue(ex.GetType().ToString()) }
          };
          DsaSharedCore.Telemetry.RecordEvent(telemetrySessionId, TelemetryEvent.HandledException, values);
        }
      }

      this.TraceMethodEnd();
    }

    /// <summary>
    /// Get path to store Dx xml info.
    /// </summary>
    /// <returns>Path to store Dx xml info.</returns>
    private static string DxReportPath()
    {
      return Path.Combine(DsaSharedCore.Logging.LogDirectory, DxReportName);
    }

    /// <summary>
    /// Create arguments passed to DX to control behavior.
    /// </summary>
    /// <param name="dxReportPath">Path to create xml information from Dx.</param>
    /// <returns>Arguments passed to to DX to control behavior.</returns>
    private static string DxInfoLaunchArguments(string dxReportPath)
    {
      // With a log directory of C:\Logs this yields /x "C:\Logs\DXDiag.xml". The quotes keep a
      // path containing spaces as a single argument.
      return $"{DxDiagCommandParameters} \"{dxReportPath}\"";
    }
  }
}
