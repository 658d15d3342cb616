/*
 * A licence element that turns clicks on its two images into commands of the FeatureViewModel in
 * its DataContext: the info image runs BuyCommand and the feature image runs ManageCommand.
 */
using System.Windows.Controls;
using System.Windows.Input;

using EMApplication.ViewModel;

namespace EMApplication.EMAssemblyDialogs {
	/// <summary>
	/// Interaction logic for EMAddonsLicenseElement.xaml
	/// </summary>
	public partial class EMAddonsLicenseElement : UserControl {
		public EMAddonsLicenseElement() {
			this.InitializeComponent();
		}

		private void OnInfoImage_MouseDown(object sender, MouseButtonEventArgs e) {
			// EMAddonsView sets a FeatureViewModel as DataContext on each element it builds; any
			// other DataContext makes this cast throw.
			FeatureViewModel feature = (FeatureViewModel)this.DataContext;
			feature.BuyCommand.Execute(null);
		}

		private void OnFeatureImage_MouseDown(object sender, MouseButtonEventArgs e) {
			FeatureViewModel feature = (FeatureViewModel)this.DataContext;
			feature.ManageCommand.Execute(null);
		}
	}
}
