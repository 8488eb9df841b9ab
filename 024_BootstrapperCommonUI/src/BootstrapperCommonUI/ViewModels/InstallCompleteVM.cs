/*
 * Holds the fixed texts for the install-complete page and passes through the caller's close and
 * launch commands.
 */
using System.ComponentModel.Composition;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;


namespace BootstrapperCommonUI.ViewModels
{
	public class InstallCompleteVM : ViewModelBase
	{
		#region Bindings

		public RelayCommand CloseCommand { get; }

		public RelayCommand LaunchCommand { get; }

		public string InstallationComplete { get; }

		public string SuccessfullyInstalled { get; }

		public string Close { get; }

		public string Launch { get; }

		#endregion

		public InstallCompleteVM(RelayCommand closeCommand, RelayCommand launchCommand)
		{
			CloseCommand = closeCommand;
			LaunchCommand = launchCommand;

			// Texts are read once here; a UI culture change afterwards does not update them.
			InstallationComplete = Resources.Resources.InstallationComplete;
			SuccessfullyInstalled = Resources.Resources.SuccessfullyInstalled;
			Close = Resources.Resources.Close;
			Launch = Resources.Resources.Launch;
		}
	}
}
