/*
 * Produces a filtered sleep study XML report for the collector by running powercfg, checking the
 * report, trimming its latest scenario entries and applying the policy's privacy rules. Execute
 * drives the path. After the policy checks, GenerateSleepStudyFile writes sleepstudy-report.xml
 * into the collector data directory and the namespace is renamed. DetermineFilePrefix then picks
 * the output prefix, RemoveLastStateNode edits the file in place, and the policy's removal and
 * filter steps write the final file under a standard DCA name. Each helper reads or rewrites that
 * one raw file path, and the finally block in Execute deletes it whether or not the run succeeded.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Collections.Generic;
using System.Xml;
using AnalyzerTask;
using Intel.SUR.Common;

namespace SleepStudyAnalyzerTask {
  /// <summary>
  /// This task filters the powercfg - sleepstudy XML file by rules passed with policy
  /// and places the schema validated xml file to output directory
  /// </summary>
  public class SleepStudyAnalyzerTask : AnalyzerTaskBase {
    #region Constants
    public const string Id = "SleepStudyAnalyzerTask";
    /// <summary>
    /// Prefix chosen by DetermineFilePrefix when the report's ConnectedStandby text is anything
    /// other than "1".
    /// </summary>
    public const string SleepStudyFilePrefix = "V8_1_SLEEPSTUDY_REPORT_XML";
    /// <summary>
    /// Prefix chosen only when ConnectedStandby is exactly "1".
    /// </summary>
    public const string ModernStandbySleepStudyFilePrefix = "V8_1_MODS_SLEEPSTUDY_REPORT_XML";
    private const int PowerCfgTimeOutInMilliseconds = 60000; // 60 seconds
    private const string GeneratedSleepStudyXmlFileName = "sleepstudy-report.xml";
    #endregion

    /// <summary>
    /// Instance whose FilterXmlDoc writes the output file; content removal is done beforehand by
    /// the static PrivacyFilter.RemoveXmlContents on the raw file.
    /// </summary>
    private PrivacyFilter _filter;

    public SleepStudyAnalyzerTask(List<string> dependencies, string paramString = null) : base(Id, dependencies, paramString) {
      _filter = new PrivacyFilter();
    }

    public override void Execute(AnalyzerTaskExecutionOptions options) {
      // The task runs only when the policy supplies at least one SleepStudyXml entry, since those
      // entries drive FilterXmlDoc; otherwise it logs a warning and produces nothing.
      if (PolicyManager.Instance.Policy.SleepStudyConfig == null || PolicyManager.Instance.Policy.SleepStudyConfig.SleepStudyXml == null || PolicyManager.Instance.Policy.SleepStudyConfig.SleepStudyXml.Count == 0) {
        LogAtlMessage(SvcLogger.LogLevel.Warning, SvcLogger.AtlErrorCodes.Runtime, "Skip ATL - No mask info provided in policy.", "");
        return;
      }

      // When the policy sets IsIntelProcessorOnly, machines where CommonHelper.IsIntelProcessor
      // returns false are skipped before powercfg is started.
      if (PolicyManager.Instance.Policy.SleepStudyConfig != null && PolicyManager.Instance.Policy.SleepStudyConfig.SleepStudyXml != null && PolicyManager.Instance.Policy.SleepStudyConfig.IsIntelProcessorOnly && !CommonHelper.IsIntelProcessor()) {
        LogAtlMessage(SvcLogger.LogLevel.Warning, SvcLogger.AtlErrorCodes.Runtime, "Skip ATL - Not Intel processor machine.", "");
        return;
      }

      // Same path that GenerateSleepStudyFile writes to, computed before the try so the finally
      // block can remove the raw report even when generation or parsing throws.
      string fileToDeleteAtEnd = Path.Combine(options.CollectorDataLocation, GeneratedSleepStudyXmlFileName);

      try {
        var rawSleepStudyFile = GenerateSleepStudyFile(options.LastAnalysisTime, options.CollectorDataLocation);
        // Runs before DetermineFilePrefix, whose XPath queries use no namespace manager and so
        // match only elements that are in no namespace.
        CommonHelper.RenameNameSpaceInXmlFile(rawSleepStudyFile);
        #region Determine file version
        var filePrefix = DetermineFilePrefix(rawSleepStudyFile);
        // A null prefix means ReportVersion is not in the policy's ValidReportVersions; no output
        // file is written in that case.
        if (string.IsNullOrWhiteSpace(filePrefix)) {
          LogAtlMessage(SvcLogger.LogLevel.Warning, SvcLogger.AtlErrorCodes.Validation, "Report version does not match.", "");
          return;
        }
        #endregion

        RemoveLastStateNode(rawSleepStudyFile);

        #region File rename and creation
        var atlOutFilename = CommonHelper.GenerateDCAStandardFilename(filePrefix.ToUpper(), ".V8", "_");
        var atlOutFile = Path.Combine(options.CollectorDataLocation, atlOutFilename);
        #endregion

        #region Filter & save to file
        try {
          // Content removal edits the raw file first, then FilterXmlDoc reads that edited file
          // with the policy's SleepStudyXml rules and writes atlOutFile.
          PrivacyFilter.RemoveXmlContents(rawSleepStudyFile, PolicyManager.Instance.Policy.SleepStudyConfig.ContentsToRemove, Logger);
          _filter.FilterXmlDoc(PolicyManager.Instance.Policy.SleepStudyConfig.SleepStudyXml, rawSleepStudyFile, atlOutFile);
        } catch (Exception ex) {
          // Any failure in either privacy step deletes atlOutFile so a partly filtered report does
          // not stay in the collector directory; the exception is logged, not rethrown.
          LogAtlMessage(SvcLogger.LogLevel.Error, SvcLogger.AtlErrorCodes.Runtime, "PII information could not be removed from Sleep Study File. Deleting XML. " + ex.ToString(), filePrefix);
          CommonHelper.SafeDeleteFile(atlOutFile);
        }
        #endregion
      } catch (ApplicationException exc) {
        // ApplicationException, as thrown by GenerateSleepStudyFile for a nonzero exit code, is
        // logged as a validation warning; timeouts, a missing report file and XML errors fall to
        // the general catch below and are logged as errors.
        LogAtlMessage(SvcLogger.LogLevel.Warning, SvcLogger.AtlErrorCodes.Validation, exc.ToString() ?? "", "");
      } catch (Exception ex) {
        LogAtlMessage(SvcLogger.LogLevel.Error, SvcLogger.AtlErrorCodes.Runtime, "SleepStudyAnalyzerTask error: " + ex.ToString(), "");
      } finally {
        CommonHelper.SafeDeleteFile(fileToDeleteAtEnd);
      }
    }

    /// <summary>
    /// Uses the Raw Sleep Study file to determine the file prefix.
    /// The report version is read from /SleepStudy/ReportInformation/ReportVersion and must be a valid one.
    /// The connected standby status is read from /SleepStudy/SystemInformation/ConnectedStandby.
    /// </summary>
    private string DetermineFilePrefix(string rawSleepStudyFile) {
      var xmlDoc = new XmlDocument();
      xmlDoc.Load(rawSleepStudyFile);
      // If either node is missing, SelectSingleNode returns null and reading Value throws
      // NullReferenceException, which Execute's general catch logs.
      var reportVersion = xmlDoc.SelectSingleNode("/SleepStudy/ReportInformation/ReportVersion/text()").Value;
      var connectedStandbyStatus = xmlDoc.SelectSingleNode("/SleepStudy/SystemInformation/ConnectedStandby/text()").Value;
      #region if reportversion is not valid return
      if (!PolicyManager.Instance.Policy.SleepStudyConfig.ValidReportVersions.Contains(reportVersion)) {
        return null;
      }
      #endregion 
      #region return fileversion based on Modern standby status
      if (connectedStandbyStatus.Equals("1")) {
        return ModernStandbySleepStudyFilePrefix;
      }

      return SleepStudyFilePrefix;
      #endregion
    }

    #region Powercfg
    private string GenerateSleepStudyFile(DateTime lastAnalyzeTime, string workingDirectory) {
      // Path to sleep study xml file created by command
      string generatedSleepStudyFile = Path.Combine(workingDirectory, GeneratedSleepStudyXmlFileName);
      // Get the number of days for sleepstudy
      double daysSinceLastAnalysis = (DateTime.Now - lastAnalyzeTime).TotalDays;
      // Partial days are rounded up so the window reaches back to the last analysis: 2.3 days
      // since then gives a duration of 3.
      int daysForSleepStudy = (int)Math.Ceiling(daysSinceLastAnalysis);

      using (Process p = new Process()) {
        p.EnableRaisingEvents = true;
        p.StartInfo = new ProcessStartInfo {
          UseShellExecute = false, // false for redirect standard error
          FileName = "powercfg",
          CreateNoWindow = true,
          Arguments = String.Format("/sleepstudy /xml /output {0} /duration {1}", GeneratedSleepStudyXmlFileName, daysForSleepStudy),
          WorkingDirectory = workingDirectory,
          RedirectStandardError = true,
          RedirectStandardOutput = true,
        };
        p.Start();
        // Returns after at most 60 seconds; if powercfg is still running it is killed and a
        // TimeoutException is raised.
        p.WaitForExit(PowerCfgTimeOutInMilliseconds);
        if (!p.HasExited) {
          p.Kill();
          throw new TimeoutException(String.Format("GenerateSleepStudyFile: powercfg timed out: exceeded {0} ms", PowerCfgTimeOutInMilliseconds));
        }

        if (p.ExitCode != 0) {
          throw new ApplicationException(String.Format("GenerateSleepStudyFile: powercfg exit unsuccessfully with exit code: {0}. " , p.ExitCode));
        }
      }

      // Even after exit code 0 the report must exist at the expected path, otherwise
      // FileNotFoundException is thrown.
      if (!File.Exists(generatedSleepStudyFile)) {
        throw new FileNotFoundException("GenerateSleepStudyFile failed to generate file.");
      }

      return generatedSleepStudyFile;
    }
    #endregion

    #region XML
    /// <summary>
    /// This function would delete the last state node from within each Scenario instance that happended on the last day.
    /// Since the last state node represents data that hasn't been fully collected, we should exclude the entire
    /// ScenarioInstance from the Live Xml. Once we reach past midnight(next day), the whole ScenarioInstance would be
    /// included in the Live Xml file.
    /// </summary>
    /// <param name="sleepStudyFilename"></param>
    private void RemoveLastStateNode(string sleepStudyFilename) {
      XmlDocument xmlDoc = new XmlDocument();
      xmlDoc.Load(sleepStudyFilename);

      // Only the first ScenarioInstances element in document order is edited; with none, or with
      // no children, the method returns without saving.
      XmlNodeList scenarioInstances = xmlDoc.DocumentElement.GetElementsByTagName("ScenarioInstances");
      if (scenarioInstances.Count == 0) {
        return;
      }

      XmlNodeList scenarioInstanceItems = scenarioInstances[0].ChildNodes;
      if (scenarioInstanceItems.Count == 0) {
        return;
      }
      #region Delete last state of the first Scenario Instance
      // ChildNodes is a live list, so removing a child lowers Count at once.
      int lastIndex = scenarioInstanceItems.Count - 1;
      xmlDoc.DocumentElement.GetElementsByTagName("ScenarioInstances")[0].RemoveChild(scenarioInstanceItems[lastIndex]);
      #endregion

      #region Delete last state of the second Scenario Instance (if it exists as there was a scan since last analysis)
      // Count is already one smaller here, so this removes the new last child only if one remains:
      // with 5 children, index 4 and then index 3 go, leaving 3; with 1 child only that one is
      // removed.
      if (scenarioInstanceItems.Count >= 1) {
        lastIndex = scenarioInstanceItems.Count - 1;
        xmlDoc.DocumentElement.GetElementsByTagName("ScenarioInstances")[0].RemoveChild(scenarioInstanceItems[lastIndex]);
      }
      #endregion

      // Overwrites the raw file in place so the later privacy steps read the trimmed document.
      xmlDoc.Save(sleepStudyFilename);
    }
    #endregion
  }
}
