/*
 * Shows a modal upgrade prompt with a warning image, the product title and translated text, and
 * opens an upgrade address when the user confirms. The handle-based constructor chains to the
 * Window one with no owner, then sets a native owner. Close, Cancel and Apply each set
 * DialogResult, which closes a window opened with ShowDialog.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using Ralbevel.ApplicationUtils;
using Ralbevel.Localization;

namespace Ralbevel.ApplicationAssembly
{
	public partial class EMUpgradeDialog : Window
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		public EMUpgradeDialog(IntPtr owner) : this((Window)null)
		{
			// Lets a non-WPF host window own the dialog, since the WPF Owner stays null on this
			// path.
			new System.Windows.Interop.WindowInteropHelper(this).Owner = owner;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public EMUpgradeDialog(Window owner)
		{
			InitializeComponent();
			Owner = owner;
			txtHeaderProduct.Text = AppHelper.Instance.ProductTitle;
			MessageBoxImage.Visibility = Visibility.Visible;
			// The pack URI needs the component assembly named SyreFen, or loading the image
			// fails.
			MessageBoxImage.Source = new BitmapImage(new Uri("pack://application:,,,/SyreFen;component/images/warningSymbolMedium.png"));
			txtHeaderInformation.Text = TranslationManager.Instance.GetString("UpgradeDialogInformation");
			txtContent.Text = txtContent.Text + TranslationManager.Instance.GetString("UpgradeDialogContent");
			// Each '[' in the combined text becomes a line break, so "A[B" shows A and B on two
			// lines.
			txtContent.Text = txtContent.Text.Replace("[", Environment.NewLine);
			txtContent.Visibility = Visibility.Visible;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void HeaderMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			DragMove();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void btnMinimize_Click(object sender, RoutedEventArgs e)
		{
			WindowState = WindowState.Minimized;
			// Minimizes the owner too; skipped when the dialog was built from a native handle,
			// where Owner is null.
			if (Owner != null)
			{
				Owner.WindowState = WindowState.Minimized;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void btnClose_Click(object sender, RoutedEventArgs e)
		{
			DialogResult = false;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void btnCancel_Click(object sender, RoutedEventArgs e)
		{
			DialogResult = false;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void btnApply_Click(object sender, RoutedEventArgs e)
		{
			// Opens the address looked up under UpgradeUrl through the shell before reporting
			// success.
			Process.Start(StringExtensionsClass.ResolveParameter("UpgradeUrl"));
			DialogResult = true;
		}
	}
}
