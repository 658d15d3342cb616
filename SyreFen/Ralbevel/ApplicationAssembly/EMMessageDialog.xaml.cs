/*
 * Shows a modal message dialog whose visible buttons, icon and header caption come from a
 * button-flag value and an image kind given to the constructor. The native-handle constructor
 * chains to the WPF-owner constructor with no owner, then attaches the handle through an interop
 * helper. Each button click ends the dialog by setting DialogResult, so a caller using ShowDialog
 * gets back only a boolean.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using Ralbevel.Localization;
using Ralbevel.ApplicationUtils;

namespace Ralbevel.ApplicationAssembly
{
	using static Ralbevel.ApplicationAssembly.EMApplicationAssembly;

	/// <summary>
	/// Interaction logic for EMMessageDialog.xaml
	/// </summary>
	public partial class EMMessageDialog : Window
	{
		/// <summary>
		/// Kept only by the native-handle constructor, which uses it to set the dialog's owner.
		/// </summary>
		private System.Windows.Interop.WindowInteropHelper helper;

		/// <summary>
		/// For hosts without a WPF window: the owner is a native window handle.
		/// </summary>
		public EMMessageDialog(IntPtr owner, string message, EMMessageDialogButtons buttonflags, EMMessageBoxImage messageBoxImage)
			: this((Window)null, message, buttonflags, messageBoxImage)
		{
			// Runs after the chained constructor, so the WPF Owner stays null and the native
			// handle is the only owner.
			helper = new System.Windows.Interop.WindowInteropHelper(this) { Owner = owner };
		}

		public EMMessageDialog(Window owner, string message, EMMessageDialogButtons buttonflags, EMMessageBoxImage messageBoxImage)
		{
			InitializeComponent();
			
			this.Owner = owner;

			// The flags can be combined, so several buttons may show at once; Collapsed buttons
			// take no layout space, so the visible ones close up.
			if (!buttonflags.HasFlag(EMMessageDialogButtons.ButtonOk))
				btnOk.Visibility = Visibility.Collapsed;
			else
				btnOk.Visibility = Visibility.Visible;
			
			if (buttonflags.HasFlag(EMMessageDialogButtons.ButtonYes))
				btnYes.Visibility = Visibility.Visible;
			else 
				btnYes.Visibility = Visibility.Collapsed;

			if (!buttonflags.HasFlag(EMMessageDialogButtons.ButtonNo))
				btnNo.Visibility = Visibility.Collapsed;
			else
				btnNo.Visibility = Visibility.Visible;

			if (!buttonflags.HasFlag(EMMessageDialogButtons.ButtonCancel))
				btnCancel.Visibility = Visibility.Collapsed;
			else
				btnCancel.Visibility = Visibility.Visible;

			if (!buttonflags.HasFlag(EMMessageDialogButtons.ButtonApply))
				btnApply.Visibility = Visibility.Collapsed;
			else
				btnApply.Visibility = Visibility.Visible;

			// The message text is shown as given, while the product title comes from the
			// application helper.
			txtHeaderProduct.Text = AppHelper.Instance.ProductTitle;
			txtMessage.Text = message;

			// Image kinds not listed here keep the icon and header text from the XAML.
			switch (messageBoxImage)
			{
				case EMMessageBoxImage.Error:
					MessageBoxImage.Visibility = Visibility.Visible;
					MessageBoxImage.Source = new BitmapImage(new Uri(@"pack://application:,,,/SyreFen;component/Images/Error.png"));
					txtHeaderInformation.Text = TranslationManager.Instance.GetString("Errormessage");
					break;
				
				case EMMessageBoxImage.Exclamation:
					MessageBoxImage.Visibility = Visibility.Visible;
					MessageBoxImage.Source = new BitmapImage(new Uri(@"pack://application:,,,/SyreFen;component/Images/Exclamation.png"));
					txtHeaderInformation.Text = TranslationManager.Instance.GetString("Warning");
					break;
				
				case EMMessageBoxImage.Information:
					MessageBoxImage.Visibility = Visibility.Visible;
					MessageBoxImage.Source = new BitmapImage(new Uri(@"pack://application:,,,/SyreFen;component/Images/Information.png"));
					txtHeaderInformation.Text = TranslationManager.Instance.GetString("Information");
					break;
				
				case EMMessageBoxImage.Question:
					MessageBoxImage.Visibility = Visibility.Visible;
					MessageBoxImage.Source = new BitmapImage(new Uri(@"pack://application:,,,/SyreFen;component/Images/Question.png"));
					txtHeaderInformation.Text = TranslationManager.Instance.GetString("Question");
					break;
				
				case EMMessageBoxImage.None:
					// Hidden rather than Collapsed, so the icon and caption keep their layout
					// space.
					MessageBoxImage.Visibility = Visibility.Hidden;
					txtHeaderInformation.Visibility = Visibility.Hidden;
					break;
			}
		}

		private void gridHeader_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			Window.DragMove();
		}

		private void btnMinimize_Click(object sender, RoutedEventArgs e)
		{
			// With the native-handle constructor Owner is null, so only the dialog is minimized.
			this.WindowState = WindowState.Minimized;
			if (this.Owner != null)
				this.Owner.WindowState = WindowState.Minimized;
		}

		private void btnClose_Click(object sender, RoutedEventArgs e)
		{
			// Closing with the window button gives the same false result as No and Cancel.
			this.DialogResult = false;
		}

		private void btnYes_Click(object sender, RoutedEventArgs e)
		{
			// OK, Apply and Yes all give true, so the caller cannot tell which of them was
			// pressed.
			this.DialogResult = true;
		}

		private void btnOk_Click(object sender, RoutedEventArgs e)
		{
			this.DialogResult = true;
		}

		private void btnApply_Click(object sender, RoutedEventArgs e)
		{
			this.DialogResult = true;
		}

		private void btnNo_Click(object sender, RoutedEventArgs e)
		{
			this.DialogResult = false;
		}

		private void btnCancel_Click(object sender, RoutedEventArgs e)
		{
			this.DialogResult = false;
		}
	}
}
