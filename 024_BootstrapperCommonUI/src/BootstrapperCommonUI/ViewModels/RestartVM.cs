/*
 * Holds the texts for the restart-required page and the caller's restart command, which is its
 * only action.
 */
using System.ComponentModel.Composition;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;

namespace BootstrapperCommonUI.ViewModels
{
	public class RestartVM : ViewModelBase
	{
		#region Bindings
		public RelayCommand RestartCommand { get; }

		public string RestartRequired { get; }

		public string RestartRequiredDetail { get; }

		public string Restart { get; }

		#endregion

		public RestartVM(RelayCommand restartCommand)
		{
			RestartCommand = restartCommand;
			// Texts are resolved once at construction from the shared resource class.
			RestartRequired = Resources.Resources.RestartRequired;
			RestartRequiredDetail = Resources.Resources.RestartRequiredDetail;
			Restart = Resources.Resources.Restart;
		}

	}
}
