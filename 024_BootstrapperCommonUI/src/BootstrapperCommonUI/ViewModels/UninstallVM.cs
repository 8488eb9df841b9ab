/*
 * Holds the confirmation texts for the uninstall page and passes through the caller's close and
 * uninstall commands.
 */
using System.ComponentModel.Composition;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;

namespace BootstrapperCommonUI.ViewModels
{
	public class UninstallVM : ViewModelBase
	{
		#region Bindings

		public RelayCommand CloseCommand { get; }

		public RelayCommand UninstallCommand { get; }

		public string AreYouSure { get; }

		public string Close { get; }

		public string Uninstall { get; }

		#endregion

		public UninstallVM(RelayCommand closeCommand, RelayCommand uninstallCommand)
		{
			CloseCommand = closeCommand;
			UninstallCommand = uninstallCommand;

			// All three texts are read once here from the shared resource class.
			AreYouSure = Resources.Resources.AreYouSure;
			Close = Resources.Resources.Close;
			Uninstall = Resources.Resources.Uninstall;
		}

	}
}
