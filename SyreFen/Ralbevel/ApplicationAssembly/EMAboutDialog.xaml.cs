/*
 * Builds the About window and fills every field once, in the constructor. It reads the version
 * text from an appSettings entry in a config file beside the executable, falls back to a registry
 * value and then to the entry assembly version, and looks up the installed version of the
 * video-sites assembly. It then picks the license text and the end date from either the older
 * RegSys singleton or the RegSys4 singleton, according to the registration model passed in. The
 * EULA and privacy buttons are shown or hidden from registry values at construction, and their
 * click handlers read those values again.
 */
using Ralbevel.ApplicationUtils;
using Ralbevel.Localization;
using Ralbevel.Registration.RegSys;
using Ralbevel.Registration.RegSys4;
using static Ralbevel.ApplicationAssembly.EMApplicationAssembly;
using System;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Shapes;
using System.Windows.Interop;
using System.Reflection;
using Microsoft.Win32;
using System.IO;
using System.Xml;

namespace Ralbevel.ApplicationAssembly
{
    /// <summary>
    /// Interaction logic for EMAboutDialog.xaml
    /// </summary>
    public partial class EMAboutDialog : Window
    {
        /// <summary>
        /// Set only by the native-owner constructor; its Owner makes a Win32 window handle the
        /// owner of this WPF window, which the Window-typed Owner property cannot hold.
        /// </summary>
        WindowInteropHelper helper;
        /// <summary>
        /// Wraps the video-sites enum value; only its Assemblyname is read, to look up the
        /// installed assembly version.
        /// </summary>
        VideoSitesVersion _videositesversion;
        /// <summary>
        /// Copy of the registration model, read again when the registered branch decides whether
        /// the date panel stays visible.
        /// </summary>
        EMREGSYSMODEL emRegSysModelUsed;
        /// <summary>
        /// For hosts that only have a native handle: it chains to the Window constructor with a
        /// null owner, so all content is filled first, and then attaches the handle through
        /// WindowInteropHelper.
        /// </summary>
        public EMAboutDialog(IntPtr owner, int demodays, int trialdays, EMREGSYSMODEL emRegSysModel, HDX4VIDEOSITESVERSION eHDX4VideoSitesVersion)
            : this((Window)null, demodays, trialdays, emRegSysModel, eHDX4VideoSitesVersion)
        {
            helper = new WindowInteropHelper(this) { Owner = owner };
        }

        /// <summary>
        /// Owner may be null; in that case the message dialog raised for a missing license file
        /// also gets a null owner.
        /// </summary>
        public EMAboutDialog(Window owner, int demodays, int trialdays, EMREGSYSMODEL emRegSysModel, HDX4VIDEOSITESVERSION eHDX4VideoSitesVersion)
        {
            InitializeComponent();

            this.Owner = owner;

            emRegSysModelUsed = emRegSysModel;

            // Translate the product name onto the About dlg and title text
            txtHeaderProduct.Text = Ralbevel.ApplicationUtils.AppHelper.Instance.ProductTitle;
            txtAboutProduct.Text = Ralbevel.ApplicationUtils.AppHelper.Instance.ProductTitle;

            _videositesversion = new VideoSitesVersion(eHDX4VideoSitesVersion);

            // Stays null until a source yields text; the config lookup and the registry lookup can
            // each leave it null or empty.
            string versiontext = null;

            string systemPath = AppDomain.CurrentDomain.BaseDirectory;
            // Built from the AppDomain base directory, not the working directory, so the file is
            // found wherever the process was started from.
            string filepath = System.IO.Path.Combine(systemPath, "EXPresentationManager.exe.config");

            //Read the version text from the config file
            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                // With no resolver, the load does not fetch external DTDs or entities that the
                // file refers to.
                xmlDoc.XmlResolver = null;
                xmlDoc.Load(filepath);
                XmlElement element = xmlDoc.DocumentElement;
                // The XPath matches the first add element under any appSettings element whose key
                // attribute is ApplicationConfigFilepath; its value attribute becomes the version
                // text.
                XmlNode node = element.SelectSingleNode("//appSettings/add[@key='ApplicationConfigFilepath']");
                // A missing node makes this line throw, and the catch below turns that into a null
                // version, as it does for a missing or malformed file.
                versiontext = ((XmlElement)node).GetAttribute("value");
            }
            catch
            {
                versiontext = null;
            }

            // Empty counts as missing, so an entry with an empty value still falls through to the
            // LICENSEKEY value looked up in the LocalMachine and CurrentUser hives.
            if (string.IsNullOrEmpty(versiontext))
                versiontext = Ralbevel.ApplicationUtils.AppHelper.Instance.GetRegistryString("", "LICENSEKEY", null, new RegistryKey[] { Registry.LocalMachine, Registry.CurrentUser });

            if (!string.IsNullOrEmpty(versiontext))
            {
                txtProductVersion.Text = versiontext;
            }
            else
            {
                // Last fallback: the entry assembly's version, with every defined component
                // separated by dots.
                txtProductVersion.Text = Assembly.GetEntryAssembly().GetName().Version.ToString();
            }

            try
            {
                // A failure only writes a trace line under this class's category and leaves this
                // text block unchanged.
                txtPortalParserVersion.Text = AppHelper.GetGACVersion(_videositesversion.Assemblyname).ToString();
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("error :- {0} ", ex.Message), "Ralbevel.ApplicationAssembly.EMAboutDialog");
            }

            // Every model other than Version4 uses RegSys; its switch maps the six listed states
            // onto three texts (never registered, free, full), and any other state leaves the
            // license text as it was.
            if (emRegSysModel != EMREGSYSMODEL.EMRegSysModelVersion4)

                switch (RegSys.Instance.RegState)
                {
                    case RegSys.RegStates.UNREGISTERED:
                        txtLICENSEType.Text = TranslationManager.Instance.GetString("NEVERREGISTERED");
                        break;
                    case RegSys.RegStates.FREEDEMO:
                        txtLICENSEType.Text = TranslationManager.Instance.GetString("REG_FREE");
                        break;
                    case RegSys.RegStates.FREEDEMO_EXPIRED:
                        txtLICENSEType.Text = TranslationManager.Instance.GetString("REG_FREE");
                        break;
                    case RegSys.RegStates.REGISTEREDDEMO:
                        txtLICENSEType.Text = TranslationManager.Instance.GetString("REG_FREE");
                        break;
                    case RegSys.RegStates.REGISTEREDDEMO_EXPIRED:
                        txtLICENSEType.Text = TranslationManager.Instance.GetString("REG_FREE");
                        break;
                    case RegSys.RegStates.REGISTERED:
                        txtLICENSEType.Text = TranslationManager.Instance.GetString("REG_FULL");
                        break;
                    default:
                        break;
                }
            else
            {
                // Version4 states map to free, full, subscription or never-registered text. The
                // trial, beta and pure-feature states, expired or not, set nothing. Expired states
                // share the text of their active form, so the license type alone does not show
                // expiry.
                RegSys4.ApplicationState reg4State = RegSys4.Instance.AppState;
                switch (reg4State)
                {
                    case RegSys4.ApplicationState.REGISTERED_DEMO:
                        txtLICENSEType.Text = TranslationManager.Instance.GetString("REG_FREE");
                        break;
                    case RegSys4.ApplicationState.FREE_DEMO:
                        txtLICENSEType.Text = TranslationManager.Instance.GetString("REG_FREE");
                        break;
                    case RegSys4.ApplicationState.PRESS:
                        txtLICENSEType.Text = TranslationManager.Instance.GetString("REG_FULL");
                        break;
                    case RegSys4.ApplicationState.FULL:
                        txtLICENSEType.Text = TranslationManager.Instance.GetString("REG_FULL");
                        break;
                    case RegSys4.ApplicationState.FULL_EXPIRED:
                        txtLICENSEType.Text = TranslationManager.Instance.GetString("REG_FULL");
                        break;
                    case RegSys4.ApplicationState.FREE_DEMO_EXPIRED:
                        txtLICENSEType.Text = TranslationManager.Instance.GetString("REG_FREE");
                        break;
                    case RegSys4.ApplicationState.REGISTERED_TRIAL:
                        break;
                    case RegSys4.ApplicationState.REGISTERED_TRIAL_EXPIRED:
                        break;
                    case RegSys4.ApplicationState.BETA:
                        break;
                    case RegSys4.ApplicationState.BETA_EXPIRED:
                        break;
                    case RegSys4.ApplicationState.PURE_FEATURE:
                        break;
                    case RegSys4.ApplicationState.PURE_FEATURE_EXPIRED:
                        break;
                    case RegSys4.ApplicationState.REGISTERED_DEMO_EXPIRED:
                        txtLICENSEType.Text = TranslationManager.Instance.GetString("REG_FREE");
                        break;
                    case RegSys4.ApplicationState.FREE_TRIAL_EXPIRED:
                        txtLICENSEType.Text = TranslationManager.Instance.GetString("REG_FREE");
                        break;
                    case RegSys4.ApplicationState.SUBSCRIPTION_EXPIRED:
                        txtLICENSEType.Text = TranslationManager.Instance.GetString("REG_SUBSCRIPTION");
                        break;
                    case RegSys4.ApplicationState.FREE_TRIAL:
                        txtLICENSEType.Text = TranslationManager.Instance.GetString("REG_FREE");
                        break;
                    case RegSys4.ApplicationState.UNREGISTERED:
                        txtLICENSEType.Text = TranslationManager.Instance.GetString("NEVERREGISTERED");
                        break;
                    case RegSys4.ApplicationState.SUBSCRIPTION:
                        txtLICENSEType.Text = TranslationManager.Instance.GetString("REG_SUBSCRIPTION");
                        break;
                    case RegSys4.ApplicationState.PRESS_EXPIRED:
                        txtLICENSEType.Text = TranslationManager.Instance.GetString("REG_FULL");
                        break;
                    default:
                        break;
                }
            }

            txtAboutCopyright.Text = Ralbevel.ApplicationUtils.AppHelper.Instance.ProductCopyright;
            txtAboutCompany.Text = Ralbevel.ApplicationUtils.AppHelper.Instance.ProductTrademark;

            // The end date also splits on the model: Version4 asks the license for an explicit end
            // date, while the other models add remaining days to today.
            if (emRegSysModel == EMREGSYSMODEL.EMRegSysModelVersion4)
            {
                try
                {
                    // A failure here shows a message and the dialog still goes on to read
                    // the end date.
                    RegSys4.Instance.GetLicenseInfoXML();
                }
                catch (RegSys4Exception)
                {
                    // This dialog is not shown yet and cannot own another window, so the message
                    // belongs to this dialog's owner.
                    EMMessageDialog dlg = new EMMessageDialog(this.Owner, TranslationManager.Instance.Translate("LICENSE_FILE_NOT_FOUND").ToString(), EMMessageDialogButtons.ButtonOk, EMMessageBoxImage.Error);
                    dlg.ShowDialog();
                }

                // A null result is treated as a perpetual license.
                System.DateTime? date = ((RegSys4)RegSys4.Instance).GetLicenseEndDate();

                // Check for non-perpetual license end date.
                if (date.HasValue)
                {
                    txtKeyExpireDate.Text = date.Value.ToShortDateString();
                }
                else
                {
                    txtKeyExpireDate.Text = TranslationManager.Instance.GetString("REG_PERPETUAL");
                    // The panel is collapsed, so the perpetual text is set but not visible.
                    panelDate.Visibility = System.Windows.Visibility.Collapsed;
                }
            }
            else if (RegSys.Instance.RegState != RegSys.RegStates.REGISTERED)
            {
                // For any state other than registered, the date shown is now plus the remaining
                // demo days; with 12 remaining days it is the date 12 days from now, in the
                // current culture's short date format.
                DateTime dt = DateTime.Now;
                dt = dt.AddDays(RegSys.Instance.RemainingDemoDays);
                txtKeyExpireDate.Text = dt.ToShortDateString();
            }
            else
            {
                DateTime dt = DateTime.Now;
                // A registered license shows now plus the remaining update days, but the panel
                // holding it stays visible only for the serial-with-duration model.
                dt = dt.AddDays(RegSys.Instance.RemainingUpdateDays);
                txtKeyExpireDate.Text = dt.ToShortDateString();

                if (emRegSysModelUsed != EMREGSYSMODEL.EMRegSysModelSerialWithDuration)
                {
                    panelDate.Visibility = System.Windows.Visibility.Collapsed;
                }
                else
                {
                    panelDate.Visibility = System.Windows.Visibility.Visible;
                }
            }

            // A null or empty value hides the button; the click handlers do not reuse these
            // strings.
            string eulalink = Ralbevel.ApplicationUtils.AppHelper.Instance.GetRegistryString("", "EULA", null, new RegistryKey[] { Registry.LocalMachine, Registry.CurrentUser });
            if (string.IsNullOrEmpty(eulalink))
                btnEula.Visibility = System.Windows.Visibility.Collapsed;

            string privacylink = Ralbevel.ApplicationUtils.AppHelper.Instance.GetRegistryString("", "PrivacyPolicy", null, new RegistryKey[] { Registry.LocalMachine, Registry.CurrentUser });
            if (string.IsNullOrEmpty(privacylink))
                btnPrivacyPolicy.Visibility = System.Windows.Visibility.Collapsed;
        }

        /// <summary>
        /// Lets the user drag the borderless window. DragMove throws when the left button is no
        /// longer down, and any exception is discarded, so a failed drag leaves the window where it
        /// was.
        /// </summary>
        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Move the Window when the user drags the header area.
            try
            {
                this.DragMove();
            }
            catch (Exception)
            {

            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes a window shown with ShowDialog; it is set only when no
            // result exists yet, so a result chosen earlier is kept.
            if( this.DialogResult == null)
            {
                this.DialogResult = false;
            }
        }

        private void btnMinimize_Click(object sender, RoutedEventArgs e)
        {
            // Minimizes the owner with this window. With a native owner attached through the
            // helper, Owner is null and only this window minimizes.
            this.WindowState = WindowState.Minimized;
            if (this.Owner != null)
            {
                this.Owner.WindowState = WindowState.Minimized;
            }
        }

        private void btnEula_Click(object sender, RoutedEventArgs e)
        {
            string linktoclick = Ralbevel.ApplicationUtils.AppHelper.Instance.GetRegistryString("", "EULA", null, new RegistryKey[] { Registry.LocalMachine, Registry.CurrentUser });
            // Only null stops here; an empty value still reaches Process.Start, though in that
            // case the button was hidden at construction.
            if (linktoclick == null)
                return;
            Process.Start(linktoclick);
        }

        private void btnPrivacyPolicy_Click(object sender, RoutedEventArgs e)
        {
            // Same flow as the EULA handler, using the PrivacyPolicy value read again at click
            // time.
            string linktoclick = Ralbevel.ApplicationUtils.AppHelper.Instance.GetRegistryString("", "PrivacyPolicy", null, new RegistryKey[] { Registry.LocalMachine, Registry.CurrentUser });
            if (linktoclick == null)
                return;
            Process.Start(linktoclick);
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            // Closing without setting DialogResult makes ShowDialog return false.
            Close();
        }

        private void btnCompanyLink_Click(object sender, MouseButtonEventArgs e)
        {
            // The trademark text itself is the target to start, so nothing happens when it is null
            // or empty.
            string txt = AppHelper.Instance.ProductTrademark;
            if (txt != null && txt.Length > 0)
            {
                Process.Start(txt);
            }
        }

    }
}
