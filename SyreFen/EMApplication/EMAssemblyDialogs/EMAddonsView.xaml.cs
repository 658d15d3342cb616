using System;
using System.Collections.ObjectModel;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;

using EMApplication.Tools;
using EMApplication.ViewModel;
using Ralbevel.ApplicationUtils;
using EMApplication.ViewModels;

namespace EMApplication.EMAssemblyDialogs {
	/// <summary>
	/// Interaction logic for EMAddonsView.xaml
	/// </summary>
	public partial class EMAddonsView : UserControl {
		public EMAddonsView() {
			this.InitializeComponent();

			// The licences are read for the model the entry assembly declares, the attribute
			// EMApplicationAssembly picks its engine by; the registration dialog reads them back
			// from the DataContext.
			AssemblyEMRegSysVersionAttribute versionAttribute = Attribute.GetCustomAttribute(Assembly.GetEntryAssembly(), typeof(AssemblyEMRegSysVersionAttribute)) as AssemblyEMRegSysVersionAttribute;
			LicenseCommands licenseCommands = new LicenseCommands();
			licenseCommands.Licenses = new ObservableCollection<LicensePlateViewModel>();
			licenseCommands.Teasers = new ObservableCollection<LicensePlateViewModel>();
			// Refilled on every change, so a later InitLicenses (the dialog's update) shows too.
			licenseCommands.Licenses.CollectionChanged += (sender, e) => ShowLicenses(licenseCommands);
			licenseCommands.InitLicenses(versionAttribute != null ? versionAttribute.EMRegSysVersion : EMREGSYSMODEL.EMRegSysModelUnkown);
			this.DataContext = licenseCommands;
		}

		/// <summary>
		/// One element per licence that is to be shown.
		/// </summary>
		private void ShowLicenses(LicenseCommands licenseCommands) {
			panelLicenses.Children.Clear();
			foreach (LicensePlateViewModel plate in licenseCommands.Licenses) {
				if (plate.Visibilty)
					panelLicenses.Children.Add(new EMAddonsLicenseElement { DataContext = new FeatureViewModel(plate) });
			}
		}

		/// <summary>
		/// A null or empty header collapses the line, freeing its space, and leaves any earlier
		/// text in place.
		/// </summary>
		public void SetAdditionalHeader(string sHeaderText) {
			if (string.IsNullOrEmpty(sHeaderText)) {
				txtAdditionalHeader.Visibility = System.Windows.Visibility.Collapsed;
			} else {
				txtAdditionalHeader.Visibility = System.Windows.Visibility.Visible;
				txtAdditionalHeader.Text = sHeaderText;
			}
		}
	}
}
