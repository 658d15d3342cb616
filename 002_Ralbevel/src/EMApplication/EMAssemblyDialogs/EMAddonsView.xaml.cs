using System.Windows;
using System.Windows.Controls;

namespace EMApplication.EMAssemblyDialogs {
	/// <summary>
	/// Interaction logic for EMAddonsView.xaml
	/// </summary>
	public partial class EMAddonsView : UserControl {
		public EMAddonsView() {
			this.InitializeComponent();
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
