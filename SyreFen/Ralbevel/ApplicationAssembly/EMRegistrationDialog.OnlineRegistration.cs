/*
 * Handles the registration dialog's buttons: online registration, opening license information,
 * confirming, pasting a license key and requesting a registration code over the web. Online
 * registration and clipboard pasting both turn a string into five key fields by the same steps:
 * regex match, upper-casing, a 34-character length check and a five-way split on dashes. Every
 * message dialog is owned by the interop helper's owner when that helper exists, and by this
 * window's Owner otherwise. Paths and addresses come from the shared textValue fields.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Interop;
using System.Windows.Automation;

using System.IO;
using System.Net;
using System.Net.NetworkInformation;
using System.Text.RegularExpressions;

using Ralbevel.ApplicationUtils;
using Ralbevel.Localization;
using Ralbevel.Registration.RegSys4;
using static Ralbevel.ApplicationAssembly.EMApplicationAssembly;

namespace Ralbevel.ApplicationAssembly
{
    /// <summary>
    /// Interaction logic for EMRegistrationDialog.xaml
    /// </summary>
    public partial class EMRegistrationDialog : Window
    {
        /// <summary>
        /// Online registration runs only under model version 4 with a live RegSys4 and an
        /// existing file at the configured path; otherwise a local file is opened, then a web
        /// address, and failing both the missing file path is reported.
        /// </summary>
        private void btnRegisterOnline_Click(object sender, RoutedEventArgs e)
        {
            // Online registration needs all four conditions; otherwise the handler falls through
            // to opening textValue2, then textValue1, and finally reports textValue2 as missing.
            if (regSysModel == EMREGSYSMODEL.EMRegSysModelVersion4 &&
                RegSys4.Instance != null &&
                textValue3 != null &&
                File.Exists(textValue3))
            {
                // GetIsNetworkAvailable only checks that some network interface is up, not that a
                // server can be reached; with none up, an error is shown and nothing else happens.
                if (!NetworkInterface.GetIsNetworkAvailable())
                {
                    if (windowInteropHelper == null)
                    {
                        EMMessageDialog Dlg = new EMMessageDialog(Owner, "", EMMessageDialogButtons.ButtonOk, EMMessageBoxImage.Error);
                        Dlg.ShowDialog();
                        return;
                    }
                    else
                    {
                        EMMessageDialog Dlg = new EMMessageDialog(windowInteropHelper.Owner, "", EMMessageDialogButtons.ButtonOk, EMMessageBoxImage.Error);
                        Dlg.ShowDialog();
                        return;
                    }
                }

                EMRegistrationEmailDialog DlgRegEmail = null;
                bool? DlgRes = null;

                String stInfo = "";

                // Repeats the model check from the outer condition; the alternative text is used
                // only while GetApplicationState() is 0.
                if (regSysModel == EMREGSYSMODEL.EMRegSysModelVersion4 &&
                    RegSys4.Instance.GetApplicationState() == 0)
                    stInfo = "";

                // The text is passed through the translation manager before the email dialog shows
                // it.
                stInfo = TranslationManager.Instance.Translate(stInfo).ToString();

                DlgRegEmail = (windowInteropHelper == null)?new EMRegistrationEmailDialog(Owner, regSysModel, stInfo, false)
                                                                           :new EMRegistrationEmailDialog(windowInteropHelper.Owner, regSysModel, stInfo, false);

                DlgRes = DlgRegEmail.ShowDialog();

                // ShowDialog returns a nullable bool, so both null and false count as cancel and
                // end the handler without changing any fields.
                if (DlgRes.HasValue == false || DlgRes.Value == false)
                    return;

                string Request = DlgRegEmail.SERIAL;

                if (Request == null || Request.Length <= 0)
                    return;

                // IgnoreCase lets lower-case input match, and ToUpper normalizes the result, so
                // the key fields always receive upper-case text.
                string RegExpStr = Regex.Match(Request, "", RegexOptions.IgnoreCase).Value.ToUpper();

                // Exactly 34 characters is required, for example five six-character groups joined
                // by four dashes (5 × 6 + 4 = 34); any other length ends the handler silently.
                if (string.IsNullOrEmpty(RegExpStr) || RegExpStr.Length != 34)
                    return;

                string[] trimstring;
                trimstring = RegExpStr.Split('-');

                // The length check alone does not fix the number of dashes, so a match that does
                // not split into exactly five parts is dropped too.
                if (trimstring.Length != 5)
                    return;

                txtKey1.Text = trimstring[0];
                txtKey2.Text = trimstring[1];
                txtKey3.Text = trimstring[2];
                txtKey4.Text = trimstring[3];
                txtKey5.Text = trimstring[4];

                // The filled fields go through the same handler as a manually entered key, called
                // with null event arguments.
                btnEnterLicenseKey_Click(btnEnterLicenseKey, null);

                RegisterHeaderText.Text = "";

                // After submission the paste button stays disabled while all five key fields
                // remain editable.
                btnCopyFromClipboard.IsEnabled = false;

                txtKey1.IsEnabled = true;
                txtKey2.IsEnabled = true;
                txtKey3.IsEnabled = true;
                txtKey4.IsEnabled = true;
                txtKey5.IsEnabled = true;
            }
            else if (File.Exists(textValue2))
            {
                // This branch is reached when online registration is unavailable but the local
                // file exists; Process.Start opens it.
                Process.Start(textValue2);
            }
            else if (!string.IsNullOrEmpty(textValue1))
            {
                Process.Start(textValue1);
            }
            else
            {
                MessageBox.Show("" + textValue2, "Ralbevel.ApplicationAssembly.EMRegistrationDialog");
            }
        }

        private void btnOpenLicenseInfo_Click(object sender, RoutedEventArgs e)
        {
            // Same fallback order as online registration: local file first, then the address in
            // textValue1, then a message naming the missing path.
            if (File.Exists(textValue6))
            {
                Process.Start(textValue6);
            }
            else if (!string.IsNullOrEmpty(textValue1))
            {
                Process.Start(textValue1);
            }
            else
            {
                MessageBox.Show("" + textValue6, "Ralbevel.ApplicationAssembly.EMRegistrationDialog");
            }
        }

        /// <summary>
        /// Start demo and start full version: the dialog returns true only in a state in which
        /// CheckRegistration lets the program run.
        /// </summary>
        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            // DialogResult is left unset when running is not allowed, so the window stays open.
            if (IsRunAllowed())
                DialogResult = true;
        }

        private void PopulateLicenseEntryFields(object sender, RoutedEventArgs e)
        {
            // Only text clipboard content is read; anything else leaves the key fields unchanged.
            if (System.Windows.Clipboard.GetDataObject().GetDataPresent(System.Windows.DataFormats.Text))
            {
                // Get the text.
                string CRKString = System.Windows.Clipboard.GetDataObject().GetData(System.Windows.DataFormats.Text).ToString();
                string matches = Regex.Match(CRKString, "", RegexOptions.IgnoreCase).Value.ToUpper();
                // Same length and five-part checks as online registration, but a failing string
                // leaves the fields unchanged without any message.
                if (!string.IsNullOrEmpty(matches) && matches.Length == 34)
                {
                    string[] trimstring = matches.Split('-');
                    if (trimstring.Length == 5)
                    {
                        txtKey1.Text = trimstring[0];
                        txtKey2.Text = trimstring[1];
                        txtKey3.Text = trimstring[2];
                        txtKey4.Text = trimstring[3];
                        txtKey5.Text = trimstring[4];
                    }
                }
            }
        }

        private void RequestRegCode(string MachineCode, string SyncCode)
        {
            string RegCode = null;
            string urlreq = textValue4;

            // The formatted query, built from the sync code and the machine code, is appended
            // directly to the base address from textValue4.
            string Query = string.Format("", SyncCode, "", MachineCode);

            urlreq = urlreq + Query;
            RegCode = "";

            try
            {
                WebClient client = new WebClient();
                client.Headers.Add("", "");
                Stream objStream = client.OpenRead(urlreq);

                StreamReader objReader = new StreamReader(objStream);

                // Only the first line of the response is used as the registration code.
                RegCode = objReader.ReadLine();
            }
            catch (Exception Ex)
            {
                // Any failure while connecting or reading is traced as Critical and the code is
                // reset, so the outcome check below still runs.
                AppHelper.Instance.Tracer.TraceEvent(TraceEventType.Critical, 0, Ex.ToString());
                RegCode = "";
            }

            // Clearing the override cursor restores normal mouse cursors before any message dialog
            // appears.
            Mouse.OverrideCursor = null;

            if (string.Equals(RegCode, ""))
            {
                if (windowInteropHelper == null)
                {
                    EMMessageDialog Dlg = new EMMessageDialog(Owner, "", EMMessageDialogButtons.ButtonOk, EMMessageBoxImage.Error);
                    Dlg.ShowDialog();
                }
                else
                {
                    EMMessageDialog Dlg = new EMMessageDialog(windowInteropHelper.Owner, "", EMMessageDialogButtons.ButtonOk, EMMessageBoxImage.Error);
                    Dlg.ShowDialog();
                }
            }
            else if (string.Equals(RegCode, ""))
            {
                if (windowInteropHelper == null)
                {
                    EMMessageDialog dialog = new EMMessageDialog(Owner, "", EMMessageDialogButtons.ButtonOk, EMMessageBoxImage.Information);
                    dialog.ShowDialog();
                }
                else
                {
                    EMMessageDialog dialog = new EMMessageDialog(windowInteropHelper.Owner, "", EMMessageDialogButtons.ButtonOk, EMMessageBoxImage.Information);
                    dialog.ShowDialog();
                }
            }

            // This runs on every path through the method; setting DialogResult closes a window
            // that was shown modally, whatever the server returned.
            DialogResult = false;
        }
    }
}
