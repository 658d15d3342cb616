/*
 * Builds a dialog that shows the installed video-sites version next to the one VideoSitesVersion
 * reports, and offers that version's link. Both constructors end in the Window one, which builds
 * the UI, runs the version check once and fills the boxes from its result. Each button closes the
 * dialog by setting DialogResult; the update button first opens the link.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using Ralbevel.ApplicationUtils;

namespace Ralbevel.ApplicationAssembly
{
    /// <summary>
    /// Shows the installed video-sites version and the newer one VideoSitesVersion finds on the
    /// server; the update button opens that version's link.
    /// </summary>
    public partial class EMVideoSitesDialog : Window
    {
        /// <summary>
        /// Set only by the handle constructor, which uses it to attach a native owner window.
        /// </summary>
        private WindowInteropHelper helper;
        private VideoSitesVersion _videositesversion;

        public EMVideoSitesDialog(IntPtr owner, int demodays, int trialdays, HDX4VIDEOSITESVERSION eHDX4VideoSitesVersion)
            : this((Window)null, demodays, trialdays, eHDX4VideoSitesVersion)
        {
            // Runs after the chained constructor has built the window, so callers with only a
            // Win32 handle can still own the dialog.
            helper = new WindowInteropHelper(this) { Owner = owner };
        }

        public EMVideoSitesDialog(Window owner, int demodays, int trialdays, HDX4VIDEOSITESVERSION eHDX4VideoSitesVersion)
        {
            InitializeComponent();

            this.Owner = owner;
            txtHeaderProduct.Text = AppHelper.Instance.ProductTitle;

            _videositesversion = new VideoSitesVersion(eHDX4VideoSitesVersion);
            bool newVersionFound = _videositesversion.VersionCheck();

            txtCurrentVersion.Text = _videositesversion.sCurrentVersion;
            // When no newer version is found, the server box repeats the current version.
            txtServerVersion.Text = newVersionFound ? _videositesversion.sServerVersion : _videositesversion.sCurrentVersion;
            // Shown only for a newer version whose link passes IsValidUrl, so btnUpdate_Click can
            // only be reached with such a link.
            btnUpdate.Visibility = newVersionFound && StringExtensionsClass.IsValidUrl(_videositesversion.sUpdateUrl) ? Visibility.Visible : Visibility.Collapsed;
        }

        private void gridHeader_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        private void btnUpdate_Click(object sender, RoutedEventArgs e)
        {
            Process.Start(_videositesversion.sUpdateUrl);
            // For a window opened with ShowDialog, setting DialogResult closes it and becomes the
            // value ShowDialog returns.
            this.DialogResult = true;
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }
    }
}
