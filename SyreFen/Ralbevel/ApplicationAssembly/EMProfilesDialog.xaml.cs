/*
 * Sets up the dialog window: it takes the product title, then shows the given profiles text. Its
 * handlers drag the window by its title bar, minimize it along with its owner, or close it.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;

namespace Ralbevel.ApplicationAssembly
{
    public partial class EMProfilesDialog : Window
    {
        public EMProfilesDialog(Window owner, int demodays, int trialdays, string profiles = null)
        {
            // This runs before InitializeComponent, so any Title that the markup sets would
            // replace this one.
            PrepareDialog(this);
            InitializeComponent();
            // The location of the downloaded profile list, when the profiles check found one.
            txtUpdateStatus.Text = profiles;
        }

        private static void PrepareDialog(Window dialog)
        {
            dialog.Title = Ralbevel.ApplicationUtils.AppHelper.Instance.ProductTitle;
        }

        private void GridTitleBar_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        private void BtnMinimized_Click(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Minimized;
            // Owner stays null unless a caller sets it, so it is checked before minimizing.
            var owner = Owner;
            if (owner != null)
            {
                owner.WindowState = WindowState.Minimized;
            }
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
