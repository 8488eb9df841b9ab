/*
 * Sets up the settings window: the constructor begins a telemetry session and keeps its id so the
 * Closing handler can end it. The title gains the assembly version and a build-stage suffix, and
 * two panels show only outside production builds.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using System.Windows;
using static Intel.DSA.CommonCore.Global;
using Intel.DSA.CommonCore.Helpers;
using Intel.DSA.CommonCore.Models;

namespace DSATray
{
    /// <summary>
    /// Interaction logic for SettingsScreen.xaml
    /// </summary>
    public partial class SettingsScreen : Window
    {
        private uint _sessionId;

        public SettingsScreen()
        {
            this.InitializeComponent();
            _sessionId = Telemetry.BeginSession(TelemetrySessionName.ShellOperations, TelemetrySessionDetail.Settings,
                new TelemetryUserActionValue(TelemetryUserActionValueEnum.OpenTrayContextMenu));
            this.Closing += SettingsScreen_Closing;

            String version = Assembly.GetExecutingAssembly().GetName().Version.ToString();
            String preReleaseSuffix = "";

            // Dev is checked before beta, so a build that reports both gets " ALPHA".
            if (Common.IsDevBuild())
                preReleaseSuffix = " ALPHA";
            else if (Common.IsBetaBuild())
                preReleaseSuffix = " BETA";

            Title = Title + " " + version + preReleaseSuffix;

            bool notProductionEnvironment = Common.IsProdBuild() == false;

            // Hidden still reserves the panels' layout space.
            this.SourceEnvironmentStackPanel.Visibility = notProductionEnvironment ? Visibility.Visible : Visibility.Hidden;
            this.OverrideIntelDetectionStackPanel.Visibility = notProductionEnvironment ? Visibility.Visible : Visibility.Hidden;
        }

        private void SettingsScreen_Closing(object sender, CancelEventArgs e)
        {
            Telemetry.EndSession(_sessionId);
        }
    }
}
