/*
 * Loads rule sets from an assembly supplied as raw bytes and passes each hook of the IRules
 * contract on to all of them in ascending Order. The controller implements IRules itself, so
 * callers can treat the whole set as one rule. The host sets Logging, Telemetry, Localization,
 * Translations and ConfigurationFiles, then calls Initialize, which copies them into each rule set
 * before calling that rule set's own Initialize. Every hook loops over the rule sets, logs a false
 * return as "not implemented", and catches each rule set's exception so the remaining rule sets
 * still run. Results are combined in one of three ways: any rule set returning true makes the
 * result true, the first rule set returning true decides an out value, or the outputs of all rule
 * sets are concatenated.
 */
using Intel.DSA.CommonCore.Interfaces;
using Intel.DSA.CommonCore.Models;
using Intel.DSA.CommonCore.Models.Telemetry;
using Intel.DSA.CommonCore.Rules.Interfaces;
using Intel.DSA.CommonCore.Rules.Models;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Composition.Registration;
using System.Linq;
using System.Reflection;
using DSACustomDetection.Models;
using BelleZo.Helpers.Presentation.Utility;
using BelleZo.Models;
using Driver = BelleZo.Models.Driver;

namespace BelleZo.Controllers.Rules
{
    public class RulesEngineController: IRules
    {
        /// <summary>
        /// Filled once by the constructor and never changed afterwards. Its order is the order in
        /// which every hook calls the rule sets, so lower Order values run first and win in the
        /// first-wins hooks.
        /// </summary>
        private readonly List<IRules> _rules;
        public string Name => "";
        public int Order => 0;

        /// <summary>
        /// Must be set before Initialize or any hook runs, because every catch block calls Logging
        /// and Telemetry. If either is null, the catch block itself throws, and that exception
        /// escapes the method and stops the loop.
        /// </summary>
        public ILogging Logging { get; set; }
        public ITelemetry Telemetry { get; set; }
        public ILocalization Localization { get; set; }
        public Dictionary<string, string> Translations { get; set; }

        /// <summary>
        /// Keyed by name. CommonInitialize assigns it to each rule set's ConfigurationFiles, and
        /// AddConfigurationFile later writes new entries both here and into each rule set's
        /// dictionary.
        /// </summary>
        public Dictionary<string, byte[]> ConfigurationFiles { get; set; }

        public RulesEngineController(byte[] rulesBytes)
        {
            // Exports every type in the loaded assembly that derives from IRules under the IRules
            // contract, so the rule classes need no Export attributes of their own.
            var rulesBuilder = new RegistrationBuilder();
            rulesBuilder.ForTypesDerivedFrom<IRules>().Export<IRules>();
            AggregateCatalog catalog = new AggregateCatalog();
            // Assembly.Load reads the image from the byte array rather than from a file. A bad
            // image or a composition error throws out of the constructor, since nothing here
            // catches it.
            catalog.Catalogs.Add(new AssemblyCatalog(Assembly.Load(rulesBytes), rulesBuilder));
            var container = new CompositionContainer(catalog);
            // Registers the container as an export of its own, so rule classes that import a
            // CompositionContainer can be satisfied.
            container.ComposeExportedValue(container);
            // OrderBy is stable, so rule sets with equal Order keep the order in which the catalog
            // yields them. Example: Orders 5, 1, 5 become 1 first, then the two 5s in discovery
            // order.
            _rules = container.GetExportedValues<IRules>().OrderBy(r => r.Order).ToList();
        }

        #region Initialization

        /// <summary>
        /// Call once, after the host properties are set. A rule set whose Initialize throws is
        /// logged and passed over, but it stays in _rules and still receives every later hook.
        /// </summary>
        public void Initialize()
        {
            foreach (var ruleSet in _rules)
            {
                // Runs before the rule set's own Initialize, so that method can already log,
                // record telemetry and read configuration files.
                CommonInitialize(ruleSet);
                try
                {
                    ruleSet.Initialize();
                }
                catch (Exception e)
                {
                    // The trace keeps the full exception, while the telemetry record carries only
                    // the rule set name and e.Message. Every hook below follows this same pattern.
                    Logging.TraceError("RE.Initialize " + ruleSet.Name + " failed", e, GetType(), "Initialize");
                    Telemetry.RecordException(new RulesEngineInitalizeException(ruleSet.Name + ": " + e.Message), GetType());
                }
            }
        }

        #endregion

        #region Rule Engine Hooks

        #region Before Component Scan

        #region Awaiting New DCM Data Support

        /// <summary>
        /// Every rule set receives the same mutable list, so each one sees the changes made by
        /// those before it. Returns true if at least one rule set handled the hook, and false when
        /// there are no rule sets.
        /// </summary>
        public bool AfterDeviceScan(List<MutableDevice> devices)
        {
            var result = false;
            foreach (var ruleSet in _rules)
            {
                try
                {
                    if (ruleSet.AfterDeviceScan(devices))
                    {
                        result = true;
                    }
                    else
                    {
                        // A false return means the rule set does not handle this hook, so it is
                        // traced at information level rather than as an error.
                        Logging.TraceInformation("RE.AfterDeviceScan " + ruleSet.Name + " not implemented", GetType(),
                            "AfterDeviceScan");
                    }
                }
                catch (Exception e)
                {
                    Logging.TraceError("RE.AfterDeviceScan " + ruleSet.Name + " failed", e, GetType(), "AfterDeviceScan");
                    Telemetry.RecordException(new RulesEngineAfterDeviceScanException(ruleSet.Name + ": " + e.Message),
                        GetType());
                }
            }

            return result;
        }

        #endregion

        #endregion

        #region After Component Scan

        #region Driver Assignment

        #region Custom Driver-Config Matching (CDF)

        /// <summary>
        /// Returns true if any rule set handled the match, and skipDevice becomes true if any
        /// handling rule set asked to skip. Example: A returns (true, skip false), B returns
        /// (false, skip true), C returns (true, skip true); the result is true and the skip comes
        /// from C, while B's skip is ignored because B returned false.
        /// </summary>
        public bool AfterFindMatchingDriverConfiguration(Models.Device matchedDevice, IReadOnlyCollection<Models.Device> devices,
            SoftwareConfiguration matchedSoftwareConfiguration, SoftwareConfigurationComponent matchedComponent, out bool skipDevice)
        {
            var result = false;
            skipDevice = false;
            foreach (var ruleSet in _rules)
            {
                try
                {
                    if (ruleSet.AfterFindMatchingDriverConfiguration(matchedDevice, devices, matchedSoftwareConfiguration, matchedComponent,
                        out var skipDev))
                    {
                        result = true;
                        // skipDevice is only ever set to true, so one skip vote is enough and
                        // later rule sets cannot clear it.
                        if (skipDev) skipDevice = true;
                    }
                    else
                    {
                        Logging.TraceInformation(
                            "RE.AfterFindMatchingDriverConfiguration " + ruleSet.Name + " not implemented", GetType(),
                            "AfterFindMatchingDriverConfiguration");
                    }
                }
                catch (Exception e)
                {
                    Logging.TraceError("RE.AfterFindMatchingDriverConfiguration " + ruleSet.Name + " failed", e,
                        GetType(), "AfterFindMatchingDriverConfiguration");
                    Telemetry.RecordException(
                        new RulesEngineAfterFindMatchingDriverConfigurationException(ruleSet.Name + ": " + e.Message),
                        GetType());
                }
            }

            return result;
        }

        #endregion

        #region Custom Driver Determination (CDD)

        /// <summary>
        /// The first rule set in Order that returns true picks the driver. Later rule sets that
        /// also return true are still called, but their choice is only logged. With no taker, the
        /// method returns false and mostRecentDriver stays null.
        /// </summary>
        public bool AfterGetMostRecentDriver(Models.Device device, out Driver mostRecentDriver)
        {
            var result = false;
            mostRecentDriver = null;
            string firstChoiceIsUsedChecker = null;
            foreach (var ruleSet in _rules)
            {
                try
                {
                    if (ruleSet.AfterGetMostRecentDriver(device, out var recentDriver))
                    {
                        // result also serves as the flag that records whether a choice has already
                        // been taken.
                        if (!result)
                        {
                            result = true;
                            mostRecentDriver = recentDriver;
                            // Kept only so the warning below can name the rule set whose choice
                            // won.
                            firstChoiceIsUsedChecker = ruleSet.Name;
                        }
                        else
                        {
                            Logging.TraceWarning(@"RE.AfterGetMostRecentDriver " + ruleSet.Name +
                                " chose a driver after " + firstChoiceIsUsedChecker +
                                " already chose a driver. " + ruleSet.Name +
                                " driver choice is NOT used.",
                                GetType(), "AfterGetMostRecentDriver");
                        }
                    }
                    else
                    {
                        Logging.TraceInformation(
                            "RE.AfterGetMostRecentDriver " + ruleSet.Name + " not implemented", GetType(),
                            "AfterGetMostRecentDriver");
                    }
                }
                catch (Exception e)
                {
                    Logging.TraceError("RE.AfterGetMostRecentDriver " + ruleSet.Name + " failed", e, GetType(),
                        "AfterGetMostRecentDriver");
                    Telemetry.RecordException(
                        new RulesEngineAfterGetMostRecentDriverException(ruleSet.Name + ": " + e.Message),
                        GetType());
                }
            }

            return result;
        }

        #endregion

        #region OEM Customized Driver (GET_OEM_CUSTOMIZED_DRIVER)

        /// <summary>
        /// Uses the same first-wins rule as AfterGetMostRecentDriver: the first rule set returning
        /// true fixes getOemCustomized, which otherwise stays false. A rule set that throws counts
        /// as not answering, so the next rule set can still decide.
        /// </summary>
        public bool NeedToGetOemCustomized(SoftwareConfigurationComponent matchedComponent, out bool getOemCustomized)
        {
            var result = false;
            getOemCustomized = false;
            string firstChoiceIsUsedChecker = null;
            foreach (var ruleSet in _rules)
            {
                try
                {
                    if (ruleSet.NeedToGetOemCustomized(matchedComponent, out var useOemCustomized))
                    {
                        if (!result)
                        {
                            result = true;
                            getOemCustomized = useOemCustomized;
                            firstChoiceIsUsedChecker = ruleSet.Name;
                        }
                        else
                        {
                            Logging.TraceWarning(@"RE.NeedToGetOemCustomized " + ruleSet.Name +
                                " set getOemCustomized after " + firstChoiceIsUsedChecker +
                                " already set getOemCustomized. " + ruleSet.Name +
                                " getOemCustomized is NOT used.",
                                GetType(), "NeedToGetOemCustomized");
                        }
                    }
                    else
                    {
                        Logging.TraceInformation(
                            "RE.NeedToGetOemCustomized " + ruleSet.Name + " not implemented", GetType(),
                            "NeedToGetOemCustomized");
                    }
                }
                catch (Exception e)
                {
                    Logging.TraceError("RE.NeedToGetOemCustomized " + ruleSet.Name + " failed", e, GetType(),
                        "NeedToGetOemCustomized");
                    Telemetry.RecordException(
                        new RulesEngineNeedToGetOemCustomizedException(ruleSet.Name + ": " + e.Message),
                        GetType());
                }
            }

            return result;
        }

        #endregion

        #region Any Applicable Software Override

        /// <summary>
        /// The out value starts at true and can only be lowered: a handling rule set may set it to
        /// false, while a true from a rule set is rejected with a warning. Example: A returns
        /// (true, true) and B returns (true, false), giving result true and anyApplicableSoftware
        /// false; A alone would give result true with anyApplicableSoftware still true.
        /// </summary>
        public bool DeviceAnyApplicableSoftwareOverride(List<DeviceDriverConfigurationPair> matchedDriverConfigPairs, bool isIntelSystem, bool isGraphicsDch, out bool anyApplicableSoftware)
        {
            var result = false;
            anyApplicableSoftware = true;
            foreach (var ruleSet in _rules)
            {
                try
                {
                    if (ruleSet.DeviceAnyApplicableSoftwareOverride(matchedDriverConfigPairs, isIntelSystem, isGraphicsDch, out var anySoft))
                    {
                        result = true;
                        // Once a rule set has lowered the value, a later true cannot raise it
                        // again, because this branch never assigns.
                        if (anySoft)
                        {
                            Logging.TraceWarning(
                                "RE.DeviceAnyApplicableSoftwareOverride " + ruleSet.Name +
                                " returned anyApplicableSoftware==true which is not allowed", GetType(),
                                "DeviceAnyApplicableSoftwareOverride");
                        }
                        else
                        {
                            anyApplicableSoftware = anySoft;
                        }
                    }
                    else
                    {
                        Logging.TraceInformation(
                            "RE.DeviceAnyApplicableSoftwareOverride " + ruleSet.Name + " not implemented", GetType(),
                            "DeviceAnyApplicableSoftwareOverride");
                    }
                }
                catch (Exception e)
                {
                    Logging.TraceError("RE.DeviceAnyApplicableSoftwareOverride " + ruleSet.Name + " failed", e,
                        GetType(), "DeviceAnyApplicableSoftwareOverride");
                    Telemetry.RecordException(
                        new RulesEngineDeviceAnyApplicableSoftwareOverrideException(ruleSet.Name + ": " + e.Message),
                        GetType());
                }
            }

            return result;
        }

        #endregion

        #region Driver/Config State

        /// <summary>
        /// Uses the same first-wins rule as AfterGetMostRecentDriver, and isUpdate stays false
        /// unless a rule set returns true. matchedDriverConfigPair and its Configuration must not
        /// be null, because every log line here, including the one in the catch, reads
        /// Configuration.Id.
        /// </summary>
        public bool AfterIsDriverUpdate(DeviceDriverConfigurationPair matchedDriverConfigPair, bool isIntelSystem, bool isGraphicsDch, out bool isUpdate)
        {
            var result = false;
            isUpdate = false;
            string firstChoiceIsUsedChecker = null;
            foreach (var ruleSet in _rules)
            {
                try
                {
                    if (ruleSet.AfterIsDriverUpdate(matchedDriverConfigPair, isIntelSystem, isGraphicsDch,
                        out var update))
                    {
                        if (!result)
                        {
                            result = true;
                            isUpdate = update;
                            firstChoiceIsUsedChecker = ruleSet.Name;
                            // Only the winning rule set's choice is traced here, together with the
                            // configuration id and the value it chose.
                            Logging.TraceInformation(@"RE.AfterIsDriverUpdate for " + matchedDriverConfigPair.Configuration.Id + ", " + ruleSet.Name +
                                " set isUpdate to " + update, GetType(), "AfterIsDriverUpdate");
                        }
                        else
                        {
                            Logging.TraceWarning(@"RE.AfterIsDriverUpdate for " + matchedDriverConfigPair.Configuration.Id + ", " + ruleSet.Name +
                                " set isUpdate after " + firstChoiceIsUsedChecker +
                                " already set isUpdate. " + ruleSet.Name +
                                " isUpdate is NOT used.",
                                GetType(), "AfterIsDriverUpdate");
                        }
                    }
                    else
                    {
                        Logging.TraceInformation(
                            "RE.AfterIsDriverUpdate for " + matchedDriverConfigPair.Configuration.Id + ", " + ruleSet.Name + " not implemented",
                            GetType(), "AfterIsDriverUpdate");
                    }
                }
                catch (Exception e)
                {
                    Logging.TraceError("RE.AfterIsDriverUpdate for " + matchedDriverConfigPair.Configuration.Id + ", " + ruleSet.Name + " failed", e,
                        GetType(), "AfterIsDriverUpdate");
                    Telemetry.RecordException(
                        new RulesEngineAfterIsDriverUpdateException(ruleSet.Name + ": " + e.Message), GetType());
                }
            }

            return result;
        }

        #endregion

        #region Update Creation

        /// <summary>
        /// Every rule set may edit the same update in turn, so later edits land on top of earlier
        /// ones. The warning only flags that more than one rule set handled the update. Returns
        /// true if any rule set did.
        /// </summary>
        public bool AfterUpdateCreation(MutableUpdate update, DeviceDriverConfigurationPair matchedDriverConfigPair, bool isIntelSystem, bool isGraphicsDch)
        {
            var result = false;
            string firstChoiceIsUsedChecker = null;
            foreach (var ruleSet in _rules)
            {
                try
                {
                    if (ruleSet.AfterUpdateCreation(update, matchedDriverConfigPair, isIntelSystem, isGraphicsDch))
                    {
                        if (!result)
                        {
                            result = true;
                            firstChoiceIsUsedChecker = ruleSet.Name;
                        }
                        else
                        {
                            Logging.TraceWarning(@"RE.AfterUpdateCreation " + ruleSet.Name +
                                " processed update after " + firstChoiceIsUsedChecker +
                                " already processed update. Possible conflicting changes to update.",
                                GetType(), "AfterUpdateCreation");
                        }
                    }
                    else
                    {
                        Logging.TraceInformation(
                            "RE.AfterUpdateCreation " + ruleSet.Name + " not implemented", GetType(),
                            "AfterUpdateCreation");
                    }
                }
                catch (Exception e)
                {
                    Logging.TraceError("RE.AfterUpdateCreation " + ruleSet.Name + " failed", e, GetType(),
                        "AfterUpdateCreation");
                    Telemetry.RecordException(new RulesEngineAfterUpdateCreationException(ruleSet.Name + ": " + e.Message),
                        GetType());
                }
            }

            return result;
        }

        #endregion

        #region Driver Updates Collection

        /// <summary>
        /// Returns true if any rule set handled the hook. Rule sets may change the shared updates
        /// list in place, and each sees the list as left by the rule sets before it.
        /// </summary>
        public bool AfterGetDriverUpdates(List<MutableUpdate> updates,
            List<DeviceDriverConfigurationPair> matchedDriverConfigPairs)
        {
            var result = false;
            foreach (var ruleSet in _rules)
            {
                try
                {
                    if (ruleSet.AfterGetDriverUpdates(updates, matchedDriverConfigPairs))
                    {
                        result = true;
                    }
                    else
                    {
                        Logging.TraceInformation(
                            "RE.AfterGetDriverUpdates " + ruleSet.Name + " not implemented", GetType(),
                            "AfterGetDriverUpdates");
                    }
                }
                catch (Exception e)
                {
                    Logging.TraceError("RE.AfterGetDriverUpdates " + ruleSet.Name + " failed", e,
                        GetType(), "AfterGetDriverUpdates");
                    Telemetry.RecordException(
                        new RulesEngineAfterGetDriverUpdatesException(ruleSet.Name + ": " + e.Message), GetType());
                }
            }

            return result;
        }

        #endregion

        #endregion

        #region DeviceComponent
        #region After Device Component Creation - used for virtual devices

        /// <summary>
        /// Follows the same pattern as AfterUpdateCreation, applied to a device component.
        /// deviceComponent must not be null, since its Name is read in every log line, including
        /// the one in the catch.
        /// </summary>
        public bool AfterDeviceComponentCreation(MutableDeviceComponent deviceComponent, List<DeviceDriverConfigurationPair> matchedDriverConfigPairs, bool isIntelSystem, bool isGraphicsDch)
        {
            var result = false;
            string firstChoiceIsUsedChecker = null;
            foreach (var ruleSet in _rules)
            {
                try
                {
                    if (ruleSet.AfterDeviceComponentCreation(deviceComponent, matchedDriverConfigPairs, isIntelSystem, isGraphicsDch))
                    {
                        if (!result)
                        {
                            result = true;
                            firstChoiceIsUsedChecker = ruleSet.Name;
                            Logging.TraceInformation(
                                "RE.AfterDeviceComponentCreation " + ruleSet.Name + @" for " + deviceComponent.Name +
                                " implemented", GetType(),
                                "AfterDeviceComponentCreation");
                        }
                        else
                        {
                            Logging.TraceWarning(@"RE.AfterDeviceComponentCreation " + ruleSet.Name +
                                " processed device component for " + deviceComponent.Name +
                                " after " + firstChoiceIsUsedChecker +
                                " already processed device component (" + deviceComponent.ResourceKey + @"/" + deviceComponent.SystemInventoryDeviceId + @")" +
                                ". Possible conflicting changes to device component.",
                                GetType(), "AfterDeviceComponentCreation");
                        }
                    }
                    else
                    {
                        Logging.TraceInformation(
                            "RE.AfterDeviceComponentCreation " + ruleSet.Name + @" for " + deviceComponent.Name + @" not implemented", GetType(),
                            "AfterDeviceComponentCreation");
                    }
                }
                catch (Exception e)
                {
                    Logging.TraceError(
                        "RE.AfterDeviceComponentCreation " + ruleSet.Name + @" for " + deviceComponent.Name + @" failed", e, GetType(),
                        "AfterDeviceComponentCreation");
                    Telemetry.RecordException(
                        new RulesEngineAfterDeviceComponentCreationException(ruleSet.Name + ": " + e.Message), GetType());
                }
            }

            return result;
        }

        #endregion

        #region After Device Components Collection - used to gather virtual devices

        /// <summary>
        /// Returns true if any rule set handled the hook. Rule sets can change the shared component
        /// list in place, and each sees what the earlier ones did.
        /// </summary>
        public bool AfterGetDeviceComponents(List<MutableDeviceComponent> deviceComponents)
        {
            var result = false;
            foreach (var ruleSet in _rules)
            {
                try
                {
                    if (ruleSet.AfterGetDeviceComponents(deviceComponents))
                    {
                        result = true;
                    }
                    else
                    {
                        Logging.TraceInformation(
                            "RE.AfterGetDeviceComponents " + ruleSet.Name + " not implemented", GetType(),
                            "AfterGetDeviceComponents");
                    }
                }
                catch (Exception e)
                {
                    Logging.TraceError("RE.AfterGetDeviceComponents " + ruleSet.Name + " failed", e,
                        GetType(), "AfterGetDeviceComponents");
                    Telemetry.RecordException(
                        new RulesEngineAfterGetDeviceComponentsException(ruleSet.Name + ": " + e.Message), GetType());
                }
            }

            return result;
        }
        #endregion
        #endregion
        #endregion

        #region Custom Update Determination

        /// <summary>
        /// Merges the custom detection output of every rule set that returns true: updates, program
        /// components and telemetry applications are appended in Order, and the applicable-software
        /// flag is OR-ed. The three lists are always non-null, even with no rule sets. logFiles is
        /// left null, because each rule set's log files are saved right away through SaveLogFiles.
        /// </summary>
        public bool CustomUpdateDetermination(UserLanguage userLanguage, SystemInventory systemInventory,
            ReadOnlyCollection<Models.Device> devices, ReadOnlyCollection<Models.Device> storageDevices,
            ReadOnlyCollection<SoftwareConfiguration> customConfigurations, string operatingSystemId,
            out List<Application> customDetectionApplicationsForTelemetrySnapshot, out List<UpdateInstall> customDetectionUpdates, out List<SystemComponent> customDetectionProgramComponents,
            out bool anyApplicableSoftwareFromCustomDetection, out Dictionary<string, string> logFiles)
        {
            var result = false;
            customDetectionUpdates = new List<UpdateInstall>();
            customDetectionProgramComponents = new List<SystemComponent>();
            customDetectionApplicationsForTelemetrySnapshot = new List<Application>();
            anyApplicableSoftwareFromCustomDetection = false;
            logFiles = null;
            foreach (var ruleSet in _rules)
            {
                try
                {
                    // These starting lists are replaced by the out arguments. The null checks
                    // below cover rule sets that hand back null.
                    var customUpdates = new List<UpdateInstall>();
                    var customProgramComponents = new List<SystemComponent>();
                    var customApplicationsForTelemetrySnapshot = new List<Application>();
                    var logFs = new Dictionary<string, string>();
                    // If this call throws, nothing from this rule set is merged, because all the
                    // appends come after the call.
                    if (ruleSet.CustomUpdateDetermination(userLanguage, systemInventory, devices, storageDevices,
                        customConfigurations, operatingSystemId, out customApplicationsForTelemetrySnapshot,
                        out customUpdates, out customProgramComponents, out var anySoft, out logFs))
                    {
                        result = true;
                        if (customUpdates != null)
                        {
                            customDetectionUpdates.AddRange(customUpdates);
                        }

                        if (customProgramComponents != null)
                        {
                            customDetectionProgramComponents.AddRange(
                                customProgramComponents);
                        }

                        if (customApplicationsForTelemetrySnapshot != null)
                        {
                            customDetectionApplicationsForTelemetrySnapshot.AddRange(customApplicationsForTelemetrySnapshot);
                        }

                        // OR-ed, so one rule set finding applicable software makes the combined
                        // flag true, and no later rule set can reset it.
                        anyApplicableSoftwareFromCustomDetection |= anySoft;
                        // Saving inside the loop means a later rule set's failure does not lose
                        // log files that earlier rule sets already produced.
                        SaveLogFiles(logFs);
                    }
                    else
                    {
                        Logging.TraceInformation(
                            "RE.CustomUpdateDetermination " + ruleSet.Name + " not implemented", GetType(),
                            "CustomUpdateDetermination");
                    }
                }
                catch (Exception e)
                {
                    Logging.TraceError("RE.CustomUpdateDetermination " + ruleSet.Name + " failed", e,
                        GetType(), "CustomUpdateDetermination");
                    Telemetry.RecordException(
                        new RulesEngineCustomUpdateDeterminationException(ruleSet.Name + ": " + e.Message),
                        GetType());
                }
            }

            return result;
        }

        #region Custom Messaging

        /// <summary>
        /// Concatenates, in Order, the messages of every rule set that returns true. messages is
        /// never null, and an exception from one rule set drops only that rule set's messages.
        /// </summary>
        public bool GetMessages(string manufacturerName, string manufacturerUri, out List<Message> messages)
        {
            var result = false;
            messages = new List<Message>();
            foreach (var ruleSet in _rules)
            {
                try
                {
                    var ruleSetMessages = new List<Message>();
                    if (ruleSet.GetMessages(manufacturerName, manufacturerUri, out ruleSetMessages))
                    {
                        result = true;
                        if (ruleSetMessages != null)
                        {
                            messages.AddRange(ruleSetMessages);
                        }
                    }
                    else
                    {
                        Logging.TraceInformation(
                            "RE.GetMessages " + ruleSet.Name + " not implemented", GetType(),
                            "GetMessages");
                    }
                }
                catch (Exception e)
                {
                    Logging.TraceError("RE.GetMessages " + ruleSet.Name + " failed", e,
                        GetType(), "GetMessages");
                    Telemetry.RecordException(
                        new RulesEngineGetMessagesException(ruleSet.Name + ": " + e.Message),
                        GetType());
                }
            }

            return result;
        }

        /// <summary>
        /// Works like GetMessages, but for notifications. Every rule set receives the same messages
        /// list, and the results of the rule sets returning true are appended in Order.
        /// </summary>
        public bool GetNotifications(List<Message> messages, out List<Notification> notifications)
        {
            var result = false;
            notifications = new List<Notification>();
            foreach (var ruleSet in _rules)
            {
                try
                {
                    var ruleSetNotifications = new List<Notification>();
                    if (ruleSet.GetNotifications(messages, out ruleSetNotifications))
                    {
                        result = true;
                        if (ruleSetNotifications != null)
                        {
                            notifications.AddRange(ruleSetNotifications);
                        }
                    }
                    else
                    {
                        Logging.TraceInformation(
                            "RE.GetNotifications " + ruleSet.Name + " not implemented", GetType(),
                            "GetNotifications");
                    }
                }
                catch (Exception e)
                {
                    Logging.TraceError("RE.GetNotifications " + ruleSet.Name + " failed", e,
                        GetType(), "GetNotifications");
                    Telemetry.RecordException(
                        new RulesEngineGetNotificationsException(ruleSet.Name + ": " + e.Message), GetType());
                }
            }

            return result;
        }

        #endregion

        #endregion
        #endregion

        #region Helper Functions

        /// <summary>
        /// Copies the controller's host-provided values into one rule set. Values changed on the
        /// controller after Initialize are not pushed again, except configuration files added
        /// through AddConfigurationFile.
        /// </summary>
        private void CommonInitialize(IRules ruleSet)
        {
            ruleSet.Logging = Logging;
            ruleSet.Telemetry = Telemetry;
            ruleSet.Localization = Localization;
            ruleSet.Translations = Translations;
            ruleSet.ConfigurationFiles = ConfigurationFiles;
        }

        /// <summary>
        /// A null dictionary does nothing. Each entry is passed to SaveLogFile with its value first
        /// and its key second; a failed save is logged and the remaining entries are still tried.
        /// </summary>
        internal void SaveLogFiles(Dictionary<string, string> logFiles)
        {
            if (logFiles == null)
            {
                return;
            }

            foreach (var logFile in logFiles)
            {
                try
                {
                    Logging.SaveLogFile(logFile.Value, logFile.Key);
                }
                catch (Exception e)
                {
                    Logging.TraceError("RE.SaveLogFiles failed to save " + logFile.Key, e, GetType(), "SaveLogFiles");
                }
            }
        }

        /// <summary>
        /// Overwrites an existing key instead of calling Add, which would throw on a duplicate. A
        /// null dictionary or a null key throws back to the caller.
        /// </summary>
        private static void AddOrUpdateConfigurationFile(string key, byte[] content, Dictionary<string, byte[]> configurationFiles)
        {
            if (configurationFiles.ContainsKey(key))
            {
                configurationFiles[key] = content;
            }
            else
            {
                configurationFiles.Add(key, content);
            }
        }

        /// <summary>
        /// Writes the file into the controller's dictionary first, then into each rule set's, so
        /// rule sets that are already initialized see files added later. If a rule set holds the
        /// same dictionary instance, its write takes the update branch and stores the same content
        /// again.
        /// </summary>
        public void AddConfigurationFile(string key, byte[] content)
        {
            try
            {
                // A failure here, such as a null ConfigurationFiles, goes to the outer catch and
                // skips every rule set.
                AddOrUpdateConfigurationFile(key, content, ConfigurationFiles);
                foreach (var ruleSet in _rules)
                {
                    try
                    {
                        // A failure for one rule set, such as its dictionary being null, is logged
                        // and the loop moves on to the next.
                        AddOrUpdateConfigurationFile(key, content, ruleSet.ConfigurationFiles);
                    }
                    catch (Exception e)
                    {
                        Logging.TraceError("RE.AddConfigurationFile for " + ruleSet.Name + " failed to add configuration file " + key, e, GetType(), "AddConfigurationFile");
                    }
                }
            }
            catch (Exception e)
            {
                Logging.TraceError("RE.AddConfigurationFile failed to add configuration file " + key, e, GetType(), "AddConfigurationFile");
            }
        }

        #endregion
    }
}
