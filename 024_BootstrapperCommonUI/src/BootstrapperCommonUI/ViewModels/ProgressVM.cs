/*
 * Feeds the progress page from bootstrapper engine events and subscribes to different events
 * depending on whether the bundle has several packages. With several packages, overall progress
 * drives the bar, MSI messages set the title for each package, and cancel is disabled near the end
 * of one package. With a single package, execute progress drives the bar directly.
 */
using System;
using System.ComponentModel.Composition;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace BootstrapperCommonUI.ViewModels
{
	public class ProgressVM : ViewModelBase
	{
		private int _progress;
		private string _message;
		/// <summary>
		/// Cancel starts enabled, and only OnExecuteProgress turns it off.
		/// </summary>
		private bool _cancelEnabled = true;
		private readonly bool _hasMultiplePackages;

		#region Bindings

		public int Progress
		{
			get { return _progress; }
			set { _progress = value; RaisePropertyChanged(nameof(Progress)); }
		}

		public string Message
		{
			get { return _message; }
			set { _message = value; RaisePropertyChanged(nameof(Message)); }
		}

		public bool CancelEnabled
		{
			get { return _cancelEnabled; }
			set { _cancelEnabled = value; RaisePropertyChanged(nameof(CancelEnabled)); }
		}

		public string SetupProgress { get; }

		public string Processing { get; }

		public string Cancel { get; }

		public RelayCommand CancelCommand { get; }

		#endregion

		public ProgressVM(BootstrapperApplication bootstrapper, RelayCommand cancelCommand, bool hasMultiplePackages)
		{
			_hasMultiplePackages = hasMultiplePackages;
			// Only the multi-package case listens to overall progress and MSI messages; its title
			// shows the initializing text until a known package reports.
			if (hasMultiplePackages)
			{
				bootstrapper.ExecuteMsiMessage += OnExecuteMsiMessage;
				bootstrapper.Progress += OnProgress;
				_message = Resources.Resources.Initializing;
			}
			else
			{
				_message = Resources.Resources.ProgramName;
			}
			bootstrapper.ExecuteProgress += OnExecuteProgress;
			CancelCommand = cancelCommand;
			SetupProgress = Resources.Resources.SetupProgress;
			Processing = Resources.Resources.Processing;
			Cancel = Resources.Resources.Cancel;
		}

		private void OnExecuteProgress(object sender, ExecuteProgressEventArgs e)
		{
			if (_hasMultiplePackages)
			{
				// Once package "DCAInstaller" reports 98 percent or more, cancel is disabled, and
				// nothing here enables it again.
				if (e.PackageId == "DCAInstaller" && e.ProgressPercentage >= 98)
				{
					CancelEnabled = false;
				}
			}
			else
			{
				Progress = e.ProgressPercentage;
			}
		}

		private void OnExecuteMsiMessage(object sender, ExecuteMsiMessageEventArgs e)
		{
			// Any other package id leaves the current message unchanged; "DCAInstaller" gets a
			// fixed English title, not a resource string.
			if (e.PackageId == "DriverSupportAssistantInstaller")
			{
				Message = Resources.Resources.ProgramName;
			}
			else if (e.PackageId == "DCAInstaller")
			{
				Message = @"Intel® Computing Improvement Program";
			}
		}

		private void OnProgress(object sender, ProgressEventArgs e)
		{
			Progress = e.OverallPercentage;
		}
	}
}
