/*
 * Holds the texts for the uninstall-complete page and the caller's close command.
 */
using System.ComponentModel.Composition;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;

namespace BootstrapperCommonUI.ViewModels
{
	public class UninstallCompleteVM : ViewModelBase
	{
		#region Bindings
		public RelayCommand CloseCommand { get; }

		public string UninstallComplete { get; }

		public string SoftwareRemoved { get; }

		public string Close { get; }

		#endregion

		public UninstallCompleteVM(RelayCommand closeCommand)
		{
			CloseCommand = closeCommand;
			// Texts are read once at construction and never change.
			UninstallComplete = Resources.Resources.UninstallComplete;
			SoftwareRemoved = Resources.Resources.SoftwareRemoved;
			Close = Resources.Resources.Close;
		}
	}
}
