/*
 * Backs a consent dialog whose texts follow the current UI culture. The constructor maps that
 * culture to a language code and logs it through the bootstrapper engine. It then reads each text
 * by reflection from the consent dialog resource class, falling back to the unsuffixed English
 * property when a translation is missing. Two commands switch between a main panel and a details
 * panel by setting two visibility values to opposite states. The accept and decline actions come
 * from the caller.
 */
using System;
using System.ComponentModel.Composition;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Threading;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace BootstrapperCommonUI.ViewModels
{
	/// <summary>
	/// NonShared makes the MEF container build a new instance for each import instead of reusing
	/// one.
	/// </summary>
	[Export, PartCreationPolicy(CreationPolicy.NonShared)]
	public class IcipConsentVM : ViewModelBase
	{
		private Visibility _mainContentVisibility;
		private Visibility _detailsVisibility;
		/// <summary>
		/// Used only for logging through its Engine, during construction and when a translation
		/// falls back.
		/// </summary>
		private readonly BootstrapperApplication _bootstrapper;

		#region Bindings

		public RelayCommand AcceptCommand { get; }
        
		public RelayCommand DeclineCommand { get; }
        
		public RelayCommand SeeDetailsCommand { get; }
		public RelayCommand HideDetailsCommand { get; }

		public Visibility MainContentVisibility
		{
			get { return _mainContentVisibility; }
			set { _mainContentVisibility = value; RaisePropertyChanged(nameof(MainContentVisibility)); }
		}

		public Visibility DetailsVisibility
		{
			get { return _detailsVisibility; }
			set { _detailsVisibility = value; RaisePropertyChanged(nameof(DetailsVisibility)); }
		}

		public string ConsentCopy { get; }

		public string ExpandedConsentCopy { get; }

		public string WeInvite { get; }

		public string SeeDetails { get; }
		public string HideDetailsText { get; }

		public string Accept { get; }

		public string Decline { get; }

		public int InviteFontSize { get; }

		#endregion

		public IcipConsentVM(RelayCommand acceptCommand, RelayCommand declineCommand,
			BootstrapperApplication bootstrapper)
		{
			_bootstrapper = bootstrapper;
            
			// The dialog starts on the main panel, and details stay collapsed until
			// SeeDetailsCommand runs.
			_mainContentVisibility = Visibility.Visible;
			_detailsVisibility = Visibility.Collapsed;
            
			AcceptCommand = acceptCommand;
			DeclineCommand = declineCommand;

			// Both toggle commands can always execute, so their buttons are never disabled.
			SeeDetailsCommand = new RelayCommand(ShowDetails, () => true);
			HideDetailsCommand = new RelayCommand(HideDetails, () => true);

			var languageCode = GetLanguageCode();
			_bootstrapper.Engine.Log(LogLevel.Standard, $"languageCode={languageCode}");
			// Russian gets 14 and every other language gets 16; the comparison ignores case, so
			// "RU" also gives 14.
			InviteFontSize = languageCode.Equals("ru", StringComparison.OrdinalIgnoreCase) ? 14 : 16;
			
			ConsentCopy = GetIcipTranslation("consentBox_Text", languageCode);
			ExpandedConsentCopy = GetIcipTranslation("expandedConsentBox_Text", languageCode);
			WeInvite = GetIcipTranslation("headerLabel_Text", languageCode);
			SeeDetails = GetIcipTranslation("seeDetailsLink_Text", languageCode);
			HideDetailsText = GetIcipTranslation("hideDetailsLink_Text", languageCode);
			Accept = GetIcipTranslation("acceptButton_Text", languageCode);
			Decline = GetIcipTranslation("declineButton_Text", languageCode);
		}

		private void ShowDetails()
		{
			MainContentVisibility = Visibility.Collapsed;
			DetailsVisibility = Visibility.Visible;
		}

		private void HideDetails()
		{
			MainContentVisibility = Visibility.Visible;
			DetailsVisibility = Visibility.Collapsed;
		}

		/// <summary>
		/// Reads a static property by its exact name, passing null as the target, and casts it to
		/// string; returns null when no public property of that name exists, so callers can fall
		/// back.
		/// </summary>
		private string GetPropertyValue(Type type, string propertyName)
		{
			var translationProperty = type.GetProperty(propertyName);
			return translationProperty == null ? null : (string)translationProperty.GetValue(null);
		}

		/// <summary>
		/// For "en" the unsuffixed key is read directly; otherwise the key and code are joined with
		/// an underscore, e.g. "acceptButton_Text" and "zh_Hant" give "acceptButton_Text_zh_Hant",
		/// and if that property is missing the miss is logged and the unsuffixed text is returned.
		/// </summary>
		private string GetIcipTranslation(string key, string languageCode)
		{
			if (languageCode == "en")
			{
				return GetPropertyValue(typeof(BootstrapperCommonUI.Resources.DCAConsentDialog), key);
			}

			var fetchedTranslation = GetPropertyValue(typeof(BootstrapperCommonUI.Resources.DCAConsentDialog), key + "_" + languageCode);

			if (fetchedTranslation == null)
			{
				_bootstrapper.Engine.Log(LogLevel.Standard, "Falling back to en");
			}

			return fetchedTranslation ?? GetPropertyValue(typeof(BootstrapperCommonUI.Resources.DCAConsentDialog), key);
		}

		/// <summary>
		/// Returns the culture's two-letter ISO language name, except that Chinese and Portuguese
		/// are split by full culture name into the underscore suffixes GetIcipTranslation appends,
		/// e.g. "zh-TW" gives "zh_Hant" and "pt-PT" gives "pt_PT"; "fr-FR" just yields "fr".
		/// </summary>
		private string GetLanguageCode()
		{
			var languageCode = System.Threading.Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName;

			if (languageCode == "zh")
			{
				switch (System.Threading.Thread.CurrentThread.CurrentUICulture.Name)
				{
					case "zh-Hans":
					case "zh":
					case "zh-CN":
					case "zh-SG":
						languageCode = "zh_Hans";
						break;
					case "zh-Hant":
					case "zh-HK":
					case "zh-MO":
					case "zh-TW":
						languageCode = "zh_Hant";
						break;
					// Any Chinese culture name not listed above defaults to zh_Hans.
					default:
						languageCode = "zh_Hans";
						break;
				}
			}
			else if (languageCode == "pt")
			{
				switch (System.Threading.Thread.CurrentThread.CurrentUICulture.Name)
				{
					case "pt-PT":
					case "pt-CH":
					case "pt-LU":
						languageCode = "pt_PT";
						break;
					case "pt-BR":
						languageCode = "pt_BR";
						break;
					// Any other Portuguese culture, e.g. "pt-AO", falls to pt_BR.
					default:
						languageCode = "pt_BR";
						break;
				}
			}

			return languageCode;
		}
	}
}
