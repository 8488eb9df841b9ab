/*
 * Holds the texts for the not-supported page and the caller's close command.
 */
using System.ComponentModel.Composition;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;

namespace BootstrapperCommonUI.ViewModels
{
	public class NotSupportedVM : ViewModelBase
	{
		/// <summary>
		/// Starts as the silent-mode-unsupported text; the Message setter can replace it and
		/// notifies the view.
		/// </summary>
		private string _message;

		#region Bindings

		public string Message
		{
			get { return _message; }
			set { _message = value; RaisePropertyChanged(nameof(Message)); }
		}

		public string NotSupported { get; }

		public string Close { get; }

		public RelayCommand CloseCommand { get; }

		#endregion

		public NotSupportedVM(RelayCommand closeCommand)
		{
			CloseCommand = closeCommand;

			NotSupported = Resources.Resources.NotSupported;
			Close = Resources.Resources.Close;
			_message = Resources.Resources.SilentModeUnsupported;
		}
	}
}
