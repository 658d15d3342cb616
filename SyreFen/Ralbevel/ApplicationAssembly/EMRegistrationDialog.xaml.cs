/*
 * A WPF window for entering and reviewing a product licence key, whose Close result reflects the
 * licensing state. The constructor stores its options and wires the add-on view's buttons. When
 * the caller passes a hyphenated serial, the constructor also fills the five key boxes, runs the
 * key-entry handler and locks the boxes. On load the window resets and refreshes its panels, and
 * shows news when fetching messages succeeded at construction. It then may start a free-licence
 * request, and finally may open the licence overview.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Interop;
using System.Text.RegularExpressions;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Ink;
using System.Diagnostics;
using System.ComponentModel;
using Ralbevel;
using Ralbevel.ApplicationUtils;
using Ralbevel.Registration.RegSys4;
namespace Ralbevel.ApplicationAssembly
{
    public partial class EMRegistrationDialog : Window
    {
        WindowInteropHelper windowInteropHelper;
        bool newsAvailable;
        /// <summary>
        /// Both constructors assign these from their arguments, so the initial values of 2 and 5
        /// hold only until the constructor body runs.
        /// </summary>
        int demoDays = 2;
        int trialDays = 5;
        bool isCloseable;
        bool showLicenseOverviewOnLoad;
        string additionalMessage;
        string textValue1;
        string textValue2;
        string textValue3;
        string textValue4;
        string textValue5;
        string textValue6;
        RegistrationType registrationType = RegistrationType.e_NOT_DEFINED;
        EMREGSYSMODEL regSysModel;
        /// <summary>
        /// The news are shown once per run, in the first dialog that loads them.
        /// </summary>
        static bool newsShown;
        /// <summary>
        /// Serials the user already holds, handed in by the caller; when there are any, the key
        /// page asks for the e-mail they were bought with.
        /// </summary>
        public List<string> ExistingSerials { get; set; }
        /// <summary>
        /// For hosts without a WPF window: the owner is a native window handle.
        /// </summary>
        public EMRegistrationDialog(IntPtr owner, int demodays, int trialdays, EMREGSYSMODEL emRegSysModel, string serial = null, bool closeAble = true, bool showAsOverview = false, string additionalMessage = "")
            : this((Window)null, demodays, trialdays, emRegSysModel, serial, closeAble, showAsOverview, additionalMessage)
        {
            // The delegated constructor has already run with a null WPF owner, so the native
            // handle is attached afterwards through the interop helper. Owner therefore stays null
            // for this dialog.
            windowInteropHelper = new WindowInteropHelper(this) { Owner = owner };
        }
        public EMRegistrationDialog(
            Window owner,
            int demodays,
            int trialdays,
            EMREGSYSMODEL emRegSysModel,
            string serial = null,
            bool closeAble = true,
            bool showAsOverview = false,
            string additionalMessage = "")
        {
            InitializeComponent();
            showLicenseOverviewOnLoad = showAsOverview;
            this.additionalMessage = additionalMessage;
            isCloseable = closeAble;
            Owner = owner;
            demoDays = demodays;
            trialDays = trialdays;
            regSysModel = emRegSysModel;
            txtHeaderProduct.Text = AppHelper.Instance.ProductTitle;
            dockKeyInfo.Visibility = System.Windows.Visibility.Collapsed;
            // News availability is decided once, here; Window_Loaded only reads the stored flag.
            newsAvailable = IsNewsAvailable();
            addonsView.btnApply.Click += new RoutedEventHandler(UpdateAddOns_Click);
            addonsView.btnCloseLicense.Click += CloseLicense_Click;
            // A null or empty serial leaves the key boxes empty and editable.
            if (null == serial || (serial.Length < 1))
            {
                return;
            }
            // The pattern needs five groups of six digits, each later group optionally preceded
            // by a hyphen, so both hyphenated and unhyphenated serials match.
            String defKeyRegEx = @"^[0-9]{6}(\-?[0-9]{6}){4}$";
            // When the pattern does not match, Regex.Match returns an empty Value, which the next
            // check turns into an early return. For example, "12345-..." has a five-digit first
            // group and fails here.
            string newSerial = Regex.Match(serial, defKeyRegEx, RegexOptions.IgnoreCase).Value.Trim();
            if (string.IsNullOrEmpty(newSerial))
            {
                return;
            }
            // Only the hyphenated form passes: 5 groups of 6 digits plus 4 hyphens is 30 + 4 = 34
            // characters, while an unhyphenated serial is 30 and returns here.
            if (newSerial.Length != 34)
            {
                return;
            }
            // Example: "123456-234567-345678-456789-567890" is 34 characters long and splits into
            // five six-digit parts, one for each key box.
            string[] serialParts = newSerial.Split('-');
            if (5 != serialParts.Length)
            {
                return;
            }
            txtKey1.Text = serialParts[0];
            txtKey2.Text = serialParts[1];
            txtKey3.Text = serialParts[2];
            txtKey4.Text = serialParts[3];
            txtKey5.Text = serialParts[4];
            // The key-entry click handler is invoked directly with null event arguments. Only
            // after it runs are the header text, clipboard button and read-only boxes changed.
            btnEnterLicenseKey_Click(btnEnterLicenseKey, null);
            RegisterHeaderText.Text = Application.Current.FindResource("RegisterHeaderText").ToString();
            btnCopyFromClipboard.IsEnabled = false;
            txtKey1.IsReadOnly = true;
            txtKey2.IsReadOnly = true;
            txtKey3.IsReadOnly = true;
            txtKey4.IsReadOnly = true;
            txtKey5.IsReadOnly = true;
        }
        private void Window_Closing(object sender, CancelEventArgs e)
        {
        }
        /// <summary>
        /// DragMove throws when the left mouse button is no longer down. The empty catch keeps such
        /// a failure inside this handler.
        /// </summary>
        private void Header_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                this.DragMove();
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// The WPF owner is minimized together with the dialog. With a native owner, Owner is null
        /// and only the dialog minimizes.
        /// </summary>
        private void Minimize_Click(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
            if (Owner != null)
            {
                Owner.WindowState = WindowState.Minimized;
            }
        }
        private void Close_Click(object sender, RoutedEventArgs e)
        {
            // A dialog that is not closeable returns here without setting DialogResult.
            if (!isCloseable)
            {
                return;
            }
            // DialogResult is true only when the active registration system reports full
            // licensing, RegSys4 when that model is selected and present, otherwise RegSys in the
            // state CheckRegistration lets run.
            if (regSysModel == EMREGSYSMODEL.EMRegSysModelVersion4 && RegSys4.Instance != null)
            {
                if (RegSys4.Instance.GetApplicationState() == Ralbevel.Registration.RegSys4.RegSys4.ApplicationState.FULL)
                {
                    // On a dialog opened with ShowDialog, assigning DialogResult also closes the
                    // window.
                    DialogResult = true;
                }
                else
                {
                    DialogResult = false;
                }
            }
            else
            {
                if (IsRunAllowed())
                {
                    DialogResult = true;
                }
                else
                {
                    DialogResult = false;
                }
            }
        }
        /// <summary>
        /// The messages returned by getMessages are discarded. Only whether the call throws decides
        /// availability.
        /// </summary>
        private bool IsNewsAvailable()
        {
            try
            {
                getMessages();
                return true;
            }
            catch
            {
                return false;
            }
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Hidden rather than Collapsed, so these elements keep their layout space.
            btnMessage.Visibility = System.Windows.Visibility.Hidden;
            gridMessages.Visibility = System.Windows.Visibility.Hidden;
            if (!isCloseable)
            {
                // Without the close option, the whole button stack is hidden as well as the close
                // path being blocked.
                stackButtons.Visibility = System.Windows.Visibility.Hidden;
            }
            // Panels are reset before the registration view is refreshed, so the refresh starts
            // from the reset layout.
            ResetPanels();
            RefreshRegistrationDialog();
            if (newsAvailable)
            {
                try
                {
                    // ShowNews runs only while the static newsShown flag is false. A failure is
                    // traced and loading continues.
                    if (!newsShown)
                    {
                        ShowNews();
                    }
                }
                catch (Exception ex)
                {
                    Trace.WriteLine("ERROR" + ex.Message, "Ralbevel.ApplicationAssembly.EMRegistrationDialog");
                }
            }
            // The stored "Serial" value is read with null defaults. A null or empty result counts
            // as no stored serial.
            string val = Ralbevel.ApplicationUtils.AppHelper.Instance.GetRegistryString("", "Serial", null, null);
            if (String.IsNullOrEmpty(val))
            {
                // The free-licence request starts automatically only when three conditions hold:
                // its button is visible, the RegSys4 model is selected, and its instance exists.
                if (btnGetFreeLicense.IsVisible
                    && regSysModel == EMREGSYSMODEL.EMRegSysModelVersion4
                    && RegSys4.Instance != null)
                {
                    btnRequestLicense_Click(sender, e);
                }
            }
            // The licence overview opens last, after any news or automatic request.
            if (showLicenseOverviewOnLoad)
            {
                ShowLicenseOverview();
            }
        }
    }
}
