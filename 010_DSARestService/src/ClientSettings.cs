/*
 * Reads and writes the client's user settings for the REST layer and runs the folder and
 * consent-dialog actions that go through helper processes. GetAllSettings reports each setting
 * with its current value, a translation and, for some settings, the list of allowed choices, built
 * by BuildSettingsObject. SetSetting checks a name and value pair and writes it through the
 * settings interface. Like the Open methods, it returns a SettingsResult whose ErrorCode gives the
 * reason for a failure. Actions that start external processes are delegates that the constructor
 * fills with defaults and that setters can replace. OpenIcipResult does its waiting on a
 * background task and reports its outcome over a web socket rather than through a return value.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using BelleZo.Controllers.Computer;
using BelleZo.Controllers.DsaWebClient;
using static BelleZo.DsaApp;
using BelleZo.Models;
using Intel.DSA.CommonCore;
using Intel.DSA.CommonCore.Controllers.Computer;
using Intel.DSA.CommonCore.Enums;
using Intel.DSA.CommonCore.Helpers;
using Intel.DSA.CommonCore.Interfaces;
using Intel.DSA.CommonCore.Models.Telemetry;
using Intel.DSA.CrossCommonCore.Rules.Enums;
using Microsoft.Win32;

namespace DSARestService
{
    #region ClientSettingsController

    /// <summary>
    /// Each public operation catches its own exceptions and reports them through telemetry or an
    /// error code, so callers get a null list or a failed SettingsResult rather than an exception.
    /// </summary>
    public class ClientSettingsController : IClientSettings
    {
        private readonly BelleZo.Interfaces.ISettings _settings;
        /// <summary>
        /// Used by OpenFolder; GetAllSettings builds its own controller instead.
        /// </summary>
        private readonly Intel.DSA.CommonCore.Interfaces.ISettingsRead _cachedSettings;
        private readonly ILogging _logging;
        private readonly ITelemetry _telemetry;
        private const string ICIP_OPT_IN_SETTING_NAME = "IcipOptIn";
        /// <summary>
        /// The public setters let callers swap the default actions chosen in the constructor, while
        /// the getters stay private, so only this class invokes them.
        /// </summary>
        public Func<string, int> OpenTargetFolder { private get; set; }
        public Action OpenIcipDialog { private get; set; }
        public Action<bool> IcipHandler { private get; set; }
        /// <summary>
        /// Receives true when the system default language is chosen; that value makes the call wait
        /// and return a language number, or -1 when it fails.
        /// </summary>
        private Func<bool, int> _updateTrayLanguage;
        private Action _openFolderDialogViaTray;

        public void SetOpenFolderDialogViaTray(Action openFolderDialogViaTray)
        {
            _openFolderDialogViaTray = openFolderDialogViaTray;
        }

        public void SetUpdateTrayLanguage(Func<bool, int> updateTrayLanguage)
        {
            _updateTrayLanguage = updateTrayLanguage;
        }

        public ClientSettingsController(BelleZo.Interfaces.ISettings settings)
        {
            _settings = settings;
            _cachedSettings = new Intel.DSA.CommonCore.Controllers.Computer.CachedSettingsController(settings);
            _logging = global::Intel.DSA.CommonCore.Global.Logging;
            _telemetry = global::Intel.DSA.CommonCore.Global.Telemetry;
            OpenTargetFolder = ServiceHelperController.GetInstance().OpenFolder;
            OpenIcipDialog = OpenIcipResult;
            IcipHandler = HandleIcipOpt;
            _updateTrayLanguage = UpdateTrayLanguageViaHelper;
            _openFolderDialogViaTray = OpenFolderDialogViaTray;
        }

        public List<object> GetAllSettings(UserLanguage userLanguage)
        {
            try
            {
                // This local is a new controller created for each call, and it hides the field of
                // the same name within this method.
                var _cachedSettings = new Intel.DSA.CommonCore.Controllers.Computer.CachedSettingsController(_settings);
                // The culture is set first so that the resource strings read below come out in the
                // requested language.
                global::Intel.DSA.CommonCore.Global.Localization.SetThreadCulture(userLanguage);

                var notificationFrequency = _cachedSettings.GetNotificationFrequency().ToString();
                var translatedNotificationFrequency = notificationFrequency;

                // Enum names that are not listed keep their raw name as the translation.
                switch (notificationFrequency)
                {
                    case "Never":
                        translatedNotificationFrequency =
                            DSARestService.Resources.Resources.NotificationFrequency_Never;
                        break;
                    case "Immediate":
                        translatedNotificationFrequency =
                            DSARestService.Resources.Resources.NotificationFrequency_Immediate;
                        break;
                    case "Daily":
                        translatedNotificationFrequency =
                            DSARestService.Resources.Resources.NotificationFrequency_Daily;
                        break;
                    case "Weekly":
                        translatedNotificationFrequency =
                            DSARestService.Resources.Resources.NotificationFrequency_Weekly;
                        break;
                }

                var dsaVersion = Common.DsaVersionString;
                // Production builds show the plain version; other builds add " BETA" or " DEV",
                // and a build that is neither gets no suffix.
                if (!Common.IsProdBuild())
                {
                    if (Common.IsBetaBuild())
                    {
                        dsaVersion += " BETA";
                    }
                    else if (Common.IsDevBuild())
                    {
                        dsaVersion += " DEV";
                    }
                }

                var allSettings = new List<object>
                {
                    BuildSettingsObject("InstalledVersion", dsaVersion),
                    BuildSettingsObject("NotificationFrequency", notificationFrequency,
                        translatedNotificationFrequency),
                    BuildSettingsObject("AutoDownload", _cachedSettings.GetAutoDownload().ToString()),
                    BuildSettingsObject("BetaOptIn", _cachedSettings.GetBetaOptIn().ToString()),
                    BuildSettingsObject("DownloadsDirectory", _cachedSettings.GetDownloadsDirectory()),
                    BuildSettingsObject("LanguageSetting",
                        _cachedSettings.GetLanguageSetting().ToString())
                };

                // When DcaHelper reports that the component is not available, the setting is still
                // listed, with the fixed value "Uninstalled" instead of a telemetry opt-in state.
                if (DcaHelper.IsDcaAvailable())
                {
                    allSettings.Add(
                        BuildSettingsObject(ICIP_OPT_IN_SETTING_NAME, _telemetry.GetOptIn().ToString()));
                }
                else
                {
                    allSettings.Add(
                        BuildSettingsObject(ICIP_OPT_IN_SETTING_NAME, "Uninstalled"));
                }

                // The three environment-related settings are only reported when the data
                // environment flag is set.
                if (_cachedSettings.GetDataEnvironmentFlag())
                {
                    allSettings.Add(
                        BuildSettingsObject("SourceEnvironment",
                            _cachedSettings.GetSourceEnvironment().ToString()));

                    allSettings.Add(
                        BuildSettingsObject("DisableAutoSelfUpdate",
                            _cachedSettings.GetDisableAutoSelfUpdate().ToString()));

                    allSettings.Add(
                        BuildSettingsObject("OverrideIntelDetection",
                            _cachedSettings.GetOverrideIntelDetection().ToString()));
                }

                return allSettings;
            }
            catch (Exception ex)
            {
                global::Intel.DSA.CommonCore.Global.Telemetry.RecordException(ex, GetType(), false);
                // Any failure discards the whole list rather than returning a partial one.
                return null;
            }
        }

        /// <summary>
        /// ErrorCode values: 0 success, 1 unknown setting name, 2 value of the wrong type or
        /// outside the enum, 3 data environment flag not set, 4 exception while applying. Names
        /// that GetAllSettings reports but that are not listed here, such as InstalledVersion,
        /// DownloadsDirectory and DisableAutoSelfUpdate, fall to default and get code 1.
        /// </summary>
        public object SetSetting(string settingName, string settingValue)
        {
            var result = new SettingsResult
            {
                Success = true,
                ErrorCode = 0
            };

            // Each case sets at most one of these flags, and they are turned into a result after
            // the switch so that telemetry is recorded in one place.
            var setTypeError = false;
            var setFlagError = false;

            try
            {
                switch (settingName)
                {
                    case "NotificationFrequency":
                        // Enum.TryParse also accepts numeric text, so "99" parses but fails
                        // IsDefined and ends as code 2; name matching is case-sensitive.
                        if (Enum.TryParse(settingValue, out NotificationFrequencyEnum notificationFrequency))
                        {
                            if (Enum.IsDefined(typeof(NotificationFrequencyEnum), notificationFrequency))
                            {
                                _settings.SetNotificationFrequency(notificationFrequency);
                            }
                            else
                            {
                                setTypeError = true;
                            }
                        }
                        else
                        {
                            setTypeError = true;
                        }

                        break;
                    case "AutoDownload":
                        // bool.TryParse ignores case, so "True" and "true" both work; "1" or "yes"
                        // give code 2.
                        if (bool.TryParse(settingValue, out bool autoDownload))
                        {
                            _settings.SetAutoDownload(autoDownload);
                        }
                        else
                        {
                            setTypeError = true;
                        }

                        break;
                    case "BetaOptIn":
                        if (bool.TryParse(settingValue, out bool betaOptIn))
                        {
                            _settings.SetBetaOptIn(betaOptIn);
                        }
                        else
                        {
                            setTypeError = true;
                        }

                        break;
                    case "LanguageSetting":
                        if (Enum.TryParse(settingValue, out LanguageSetting language))
                        {
                            if (Enum.IsDefined(typeof(LanguageSetting), language) && !setTypeError)
                            {
                                _settings.SetLanguageSetting(language);

                                // For the system default, the tray update is waited on and its
                                // result is read as the language number; for an explicit language,
                                // the update is started without waiting and its 0 is ignored.
                                var useSystemDefault = language == LanguageSetting.SystemDefault;
                                var trayLanguage = _updateTrayLanguage(useSystemDefault);

                                var userLanguage = UserLanguage.En;
                                if (useSystemDefault)
                                {
                                    // -1 means the helper failed, so the thread culture falls back
                                    // to English.
                                    if (trayLanguage != -1)
                                    {
                                        userLanguage = (UserLanguage)trayLanguage;
                                    }
                                }
                                else
                                {
                                    // An explicit choice is mapped to a UserLanguage here, given
                                    // the system default language as well.
                                    userLanguage =
                                        global::Intel.DSA.CommonCore.Global.Localization
                                            .GetUserLanguageFromLanguageSetting(language,
                                                _settings.GetSystemDefaultLanguage());
                                }

                                // The thread culture is changed before DsaUrl is read, so the URL
                                // resource lookup uses the newly chosen language.
                                global::Intel.DSA.CommonCore.Global.Localization.SetThreadCulture(userLanguage);

                                // Only the language case fills DsaUrl; other settings leave it
                                // unset.
                                result.DsaUrl = Common.IsProdBuild()
                                    ? global::Intel.DSA.CommonCore.Resources.Resources.DsaUrl
                                    : global::Intel.DSA.CommonCore.Resources.Resources.DsaBetaUrl;
                            }
                            else
                            {
                                setTypeError = true;
                            }
                        }
                        else
                        {
                            setTypeError = true;
                        }

                        break;
                    case ICIP_OPT_IN_SETTING_NAME:
                        if (bool.TryParse(settingValue, out bool icipOpt))
                        {
                            // The value goes to the replaceable handler, by default HandleIcipOpt,
                            // and not to the settings interface.
                            IcipHandler(icipOpt);
                        }
                        else
                        {
                            setTypeError = true;
                        }

                        break;
                    case "SourceEnvironment":
                        // Both parsing and the IsDefined check must pass before the flag is looked
                        // at, so a bad value gives code 2 even when the flag is off.
                        if (Enum.TryParse(settingValue, out SourceEnvironment source) &&
                            Enum.IsDefined(typeof(SourceEnvironment), source))
                        {
                            // The value is parsed first and only then written, and only if the
                            // data environment flag is on; otherwise the result is code 3 and
                            // nothing changes.
                            if (_settings.GetDataEnvironmentFlag())
                            {
                                _settings.SetSourceEnvironment(source);
                            }
                            else
                            {
                                setFlagError = true;
                            }
                        }
                        else
                        {
                            setTypeError = true;
                        }

                        break;
                    case "OverrideIntelDetection":
                        if (bool.TryParse(settingValue, out bool intelDetection))
                        {
                            if (_settings.GetDataEnvironmentFlag())
                            {
                                _settings.SetOverrideIntelDetection(intelDetection);
                            }
                            else
                            {
                                setFlagError = true;
                            }
                        }
                        else
                        {
                            setTypeError = true;
                        }

                        break;
                    default:
                        result.Success = false;
                        result.ErrorCode = 1;
                        break;
                }

                // The flags come from separate cases, so at most one of these two blocks runs; the
                // recorded exception carries the value and the name.
                if (setFlagError)
                {
                    result.Success = false;
                    result.ErrorCode = 3;

                    global::Intel.DSA.CommonCore.Global.Telemetry.RecordException(
                        new SettingsNoFlagException($"{settingValue} {settingName}"), GetType(), false);
                }

                if (setTypeError)
                {
                    result.Success = false;
                    result.ErrorCode = 2;

                    global::Intel.DSA.CommonCore.Global.Telemetry.RecordException(
                        new SettingsWrongTypeException($"{settingValue} {settingName}"), GetType(), false);
                }
            }
            catch (Exception ex)
            {
                // Code 4 also covers failures inside the delegates, such as the tray language
                // update; a setting written before the failure stays written.
                result.Success = false;
                result.ErrorCode = 4;

                global::Intel.DSA.CommonCore.Global.Telemetry.RecordException(
                    new SettingsSetFailedException($"{settingValue} {settingName} {ex.GetType()}"), GetType(), false);
            }

            return result;
        }

        /// <summary>
        /// Opens the downloads directory from the field's settings controller. Code 1 means the
        /// path is empty or null and no folder is opened; code 2 means an exception was thrown
        /// while opening.
        /// </summary>
        public object OpenFolder()
        {
            var result = new SettingsResult
            {
                Success = true,
                ErrorCode = 0
            };

            try
            {
                var folderPath = _cachedSettings.GetDownloadsDirectory();

                if (!string.IsNullOrEmpty(folderPath))
                {
                    // The delegate's int result is not checked, so success here only means no
                    // exception was thrown.
                    OpenTargetFolder(folderPath);
                }
                else
                {
                    result.Success = false;
                    result.ErrorCode = 1;

                    global::Intel.DSA.CommonCore.Global.Telemetry.RecordException(
                        new SettingsFolderPathNullOrEmptyException(), GetType(), false);
                }
            }
            catch (Exception ex)
            {
                result.Success = false;
                result.ErrorCode = 2;

                global::Intel.DSA.CommonCore.Global.Telemetry.RecordException(
                    new SettingsOpenFolderFailedException($"{ex.GetType()}"), GetType(), false);
            }

            return result;
        }

        /// <summary>
        /// Error codes are ordered differently from OpenFolder: 2 means DcaHelper reports the
        /// component unavailable, and 1 means an exception.
        /// </summary>
        public object OpenIcip()
        {
            var result = new SettingsResult
            {
                Success = true,
                ErrorCode = 0
            };

            try
            {
                if (DcaHelper.IsDcaAvailable())
                {
                    // By default this is OpenIcipResult, which returns right away, so success
                    // means only that the launch was started.
                    OpenIcipDialog();
                }
                else
                {
                    result.Success = false;
                    result.ErrorCode = 2;

                    global::Intel.DSA.CommonCore.Global.Telemetry.RecordException(
                        new IcipNotInstalledException(), GetType(), false);
                }
            }
            catch (Exception ex)
            {
                result.Success = false;
                result.ErrorCode = 1;
                
                global::Intel.DSA.CommonCore.Global.Telemetry.RecordException(
                    new IcipOpenDialogFailedException(ex.GetType().ToString()), GetType(), false);
            }

            return result;
        }

        /// <summary>
        /// Any exception gives code 1, with no telemetry record, unlike the other actions.
        /// </summary>
        public object OpenFolderDialog()
        {
            var result = new SettingsResult
            {
                Success = true,
                ErrorCode = 0
            };

            try
            {
                _openFolderDialogViaTray();
            }
            catch
            {
                result.Success = false;
                result.ErrorCode = 1;
            }

            return result;
        }

        /// <summary>
        /// Returns without doing anything, and sends no web socket message, when a process with the
        /// executable's file name is already running. Otherwise it returns right away while a
        /// background task launches the dialog through the service helper, waits for it to close
        /// and then sends the current opt-in state over the web socket.
        /// </summary>
        public void OpenIcipResult()
        {
            // Confirm SurConsent.exe isn't already running first and exit
            var processName = Path.GetFileNameWithoutExtension(DcaHelper.DcaExecutablePath());
            // Process names are compared ignoring case against the file name without extension,
            // which is how Process.ProcessName reports them.
            if (Process.GetProcesses().Where(p => p.ProcessName.Equals(processName, StringComparison.OrdinalIgnoreCase)).Any())
            {
                // If SurConsent.exe is already running, do not open it again
                return;
            }
            Task.Run(async () =>
            {
                // One controller is created per run and is used both for the result and for every
                // error report from this task.
                var webSocketController = new WebSocketController();

                try
                {
                    // Open SurConsent.exe via DSAServiceHelper.exe
                    var taskId = ServiceHelperController.GetInstance().OpenIcip();
                    // Wait for DSAServiceHelper.exe to finish
                    var dsaServiceHelperResult = ProcessController.GetInstance().WaitForProcess(taskId);
                    // The helper's result is treated as the process id of the launched program, so
                    // it is passed straight to the next wait; -1 means the helper failed.
                    if (dsaServiceHelperResult == -1)
                    {
                        _logging.TraceError("Unelevated ServiceHelper returned error", GetType(), "OpenIcipResult");

                        await webSocketController.SendIcipDialogResult(WebSocketErrorCode.TrayMessageBoxException,
                            "Unelevated ServiceHelper returned error");
                        return;
                    }

                    var surConsentResult = ProcessController.GetInstance().WaitForProcess(dsaServiceHelperResult);
                    if (surConsentResult == -1)
                    {
                        _logging.TraceError("SurConsent returned error", GetType(), "OpenIcipResult");

                        await webSocketController.SendIcipDialogResult(WebSocketErrorCode.TrayMessageBoxException,
                            "SurConsent returned error");
                        return;
                    }

                    // After the waited process ends, any process with the same name is looked up
                    // again and waited on in a loop. The final opt-in is sent only once no
                    // instance with that name remains.
                    var surConsentProcess = Process.GetProcesses().FirstOrDefault(p => p.ProcessName.Equals(processName, StringComparison.OrdinalIgnoreCase));

                    while (surConsentProcess != null)
                    {
                        ProcessController.GetInstance().WaitForProcess(surConsentProcess.Id);
                        surConsentProcess = Process.GetProcesses().FirstOrDefault(p => p.ProcessName.Equals(processName, StringComparison.OrdinalIgnoreCase));
                    }

                    // The opt-in state is read after the dialog is gone, so it reflects what the
                    // user chose in it.
                    await webSocketController.SendIcipDialogResult(_telemetry.GetOptIn().ToString());
                }
                catch (Exception ex)
                {
                    // Exceptions are caught inside the task because nothing awaits it, and the
                    // client still gets an error message.
                    _logging.TraceError(ex, GetType(), "OpenIcipResult");

                    await webSocketController.SendIcipDialogResult(WebSocketErrorCode.TrayMessageBoxException,
                        "Exception");
                }
            });
        }

        #region Private Methods

        /// <summary>
        /// With waitForProcess true, the result of WaitForProcess is returned to SetSetting, which
        /// reads -1 as failure and any other number as a language. With false, the update is only
        /// started and 0 is returned.
        /// </summary>
        private int UpdateTrayLanguageViaHelper(bool waitForProcess)
        {
            if (waitForProcess)
            {
                // Open TrayMessageBox.exe via DSAServiceHelper.exe
                var taskId = ServiceHelperController.GetInstance().UpdateTrayLanguage();
                // Wait for DSAServiceHelper.exe to finish
                return ProcessController.GetInstance().WaitForProcess(taskId);
            }
            else
            {
                ServiceHelperController.GetInstance().UpdateTrayLanguage();
                return 0;
            }
        }

        /// <summary>
        /// Writes the Consent value under the local-machine registry key as 1 for opt-in and 0 for
        /// opt-out.
        /// </summary>
        private void HandleIcipOpt(bool opt)
        {
            if (opt)
            {
                global::Intel.DSA.CommonCore.Global.Registry.SetIntvalue(RegistryHive.LocalMachine, "SOFTWARE\\Intel\\SUR\\ICIP", "Consent", 1);
            }
            else
            {
                global::Intel.DSA.CommonCore.Global.Registry.SetIntvalue(RegistryHive.LocalMachine, "SOFTWARE\\Intel\\SUR\\ICIP", "Consent", 0);
            }
        }

        private void OpenFolderDialogViaTray()
        {
            ServiceHelperController.GetInstance().OpenFolderDialog();
        }

        /// <summary>
        /// Builds one reported setting. translatedValue falls back to the raw value, and Values
        /// stays null for settings other than the three that have fixed choices.
        /// </summary>
        private ClientSetting BuildSettingsObject(string settingName, string settingValue, string translatedValue = null)
        {
            List<ClientSetting> settingValues = null;

            translatedValue = translatedValue ?? settingValue;

            try
            {
                switch (settingName)
                {
                    case "NotificationFrequency":
                        // Option values are the enum names that SetSetting parses, and each
                        // translation comes from the resources under the current thread culture.
                        settingValues = new List<ClientSetting>
                        {
                            new ClientSetting()
                            {
                                Value = "Never",
                                TranslatedValue = DSARestService.Resources.Resources.NotificationFrequency_Never
                            },
                            new ClientSetting()
                            {
                                Value = "Immediate",
                                TranslatedValue = DSARestService.Resources.Resources.NotificationFrequency_Immediate
                            },
                            new ClientSetting()
                            {
                                Value = "Daily",
                                TranslatedValue = DSARestService.Resources.Resources.NotificationFrequency_Daily
                            },
                            new ClientSetting()
                            {
                                Value = "Weekly",
                                TranslatedValue = DSARestService.Resources.Resources.NotificationFrequency_Weekly
                            }
                        };

                        break;
                    case "LanguageSetting":
                        // Value no need to be translated since we are going to get the local language without using the translated values in the UI.
                        settingValues = new List<ClientSetting>
                        {
                            new ClientSetting()
                            {
                                // Except for SystemDefault, each language is shown in its own
                                // language, so the list reads the same whatever the UI culture.
                                // Values must match LanguageSetting names exactly, because
                                // SetSetting parses them case-sensitively.
                                Value = "SystemDefault",
                                TranslatedValue = DSARestService.Resources.Resources.Settings_DefaultLanguageText
                            },
                            new ClientSetting()
                            {
                                Value = "En",
                                TranslatedValue = "English"
                            },
                            new ClientSetting()
                            {
                                Value = "Fr",
                                TranslatedValue = "Français"
                            },
                            new ClientSetting()
                            {
                                Value = "De",
                                TranslatedValue = "Deutsch"
                            },
                            new ClientSetting()
                            {
                                Value = "Es",
                                TranslatedValue = "Español"
                            },
                            new ClientSetting()
                            {
                                Value = "Id",
                                TranslatedValue = "Bahasa Indonesia"
                            },
                            new ClientSetting()
                            {
                                Value = "PtBr",
                                TranslatedValue = "Português (Brasil)"
                            },
                            new ClientSetting()
                            {
                                Value = "Ja",
                                TranslatedValue = "日本語"
                            },
                            new ClientSetting()
                            {
                                Value = "Th",
                                TranslatedValue = "ภาษาไทย"
                            },
                            new ClientSetting()
                            {
                                Value = "Vi",
                                TranslatedValue = "Tiếng Việt"
                            },
                            new ClientSetting()
                            {
                                Value = "Ko",
                                TranslatedValue = "한국어"
                            },
                            new ClientSetting()
                            {
                                Value = "ZhCn",
                                TranslatedValue = "简体中文"
                            },
                            new ClientSetting()
                            {
                                Value = "ZhTw",
                                TranslatedValue = "繁體中文"
                            },
                        };

                        break;
                    case "SourceEnvironment":

                        var sourceEnvironments = new List<ClientSetting>();

                        // Choices come from the enum's own names, so they always match what
                        // SetSetting accepts, and they are not translated.
                        foreach (var source in Enum.GetNames(typeof(SourceEnvironment)))
                        {
                            sourceEnvironments.Add(new ClientSetting
                            {
                                Value = source,
                                TranslatedValue = source
                            });
                        }

                        settingValues = sourceEnvironments;

                        break;
                }

                return new ClientSetting
                {
                    Name = settingName,
                    Value = settingValue,
                    TranslatedValue = translatedValue,
                    Values = settingValues
                };
            }
            catch (Exception ex)
            {
                // A failure yields a null entry in the list GetAllSettings builds, not an
                // exception.
                global::Intel.DSA.CommonCore.Global.Telemetry.RecordException(
                    new SettingsSetFailedException($"{settingValue} {settingName} {ex.GetType()}"), GetType(), false);
                return null;
            }
        }

        #endregion
    }

    /// <summary>
    /// Serialized form of one setting: Values holds the allowed choices as nested ClientSetting
    /// objects with only Value and TranslatedValue set, or null when there is no fixed choice list.
    /// </summary>
    public class ClientSetting
    {
        public string Name;
        public string Value;
        public string TranslatedValue;
        public List<ClientSetting> Values;
    }

    #endregion
}
