/*
 * Drives ProgressVM by calling the IBootstrapperApplication callbacks of a minimal
 * BootstrapperApplication directly, then checks Progress, Message and CancelEnabled after each
 * step. The third constructor argument picks the percentage: with true, Progress follows the
 * overall value, and with false it follows the package value of OnExecuteProgress.
 */
using BootstrapperCommonUI.ViewModels;
using GalaSoft.MvvmLight.Command;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using Xunit;

namespace Tests
{
    public class BootstrapperCommonUITests
    {
        // The bundle's BA; the test plays the Burn engine through IBootstrapperApplication, as Burn calls it.
        private class Bundle : BootstrapperApplication
        {
            protected override void Run() { }
        }

        /// <summary>
        /// A no-op cancel command; the tests read CancelEnabled, not what cancelling does.
        /// </summary>
        private static readonly RelayCommand Cancel = new RelayCommand(() => { });

        [Fact]
        public void ProgressFollowsOverallProgressAndCancelTurnsOffNearTheEndOfTheDcaPackage()
        {
            IBootstrapperApplication engine = new Bundle();
            var vm = new ProgressVM((BootstrapperApplication)engine, Cancel, true);

            engine.OnExecuteMsiMessage("DriverSupportAssistantInstaller", InstallMessage.ActionStart, 0, "", 0, new string[0], 0);
            engine.OnProgress(60, 30);
            Assert.Equal(30, vm.Progress);
            Assert.Equal("Intel® Driver & Support Assistant", vm.Message);

            // After this ActionStart the message switches to the text for the DCAInstaller
            // package. Cancel is still on after the 97/90 call and off after the 98/99 call.
            engine.OnExecuteMsiMessage("DCAInstaller", InstallMessage.ActionStart, 0, "", 0, new string[0], 0);
            engine.OnExecuteProgress("DCAInstaller", 97, 90);
            Assert.True(vm.CancelEnabled);
            engine.OnExecuteProgress("DCAInstaller", 98, 99);
            Assert.False(vm.CancelEnabled);
            Assert.Equal("Intel® Computing Improvement Program", vm.Message);
        }

        [Fact]
        public void ProgressOfOnePackageFollowsThePackageAndKeepsCancel()
        {
            IBootstrapperApplication engine = new Bundle();
            var vm = new ProgressVM((BootstrapperApplication)engine, Cancel, false);

            engine.OnProgress(10, 5);
            // No ActionStart is sent in this test, yet the message equals the one the first test
            // shows for DriverSupportAssistantInstaller, and cancel stays on at 99.
            engine.OnExecuteProgress("DCAInstaller", 99, 50);

            Assert.Equal(99, vm.Progress);
            Assert.True(vm.CancelEnabled);
            Assert.Equal("Intel® Driver & Support Assistant", vm.Message);
        }
    }
}
