using System;
using System.Xml;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;


using Ralbevel.Registration.RegSys4;
using Ralbevel.ApplicationAssembly;
using Ralbevel.ApplicationUtils;
using Ralbevel.Localization;

using EMApplication.EMAssemblyDialogs;
using EMApplication.Tools;

namespace Ralbevel.ApplicationAssembly
{
    /// <summary>
    /// Interaction logic for EMRegistrationDialog.xaml.
    /// </summary>
    public partial class EMRegistrationDialog : Window
    {
        #region Delegates and events
        /// <summary>
        /// Called from 'btnNews1_Click'.
        /// </summary>
        /// <param name="sender">Reference to the control/object raised this event.</param>
        /// <param name="e">Event arguments.</param>
        private void btnNews1_Click(Object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty((string)btnNews1.Tag))
                return;

            // Show link in browser.
            openNewsLink((string)btnNews1.Tag);
        }

        /// <summary>
        /// Called from 'btnNews2_Click'.
        /// </summary>
        /// <param name="sender">Reference to the control/object raised this event.</param>
        /// <param name="e">Event arguments.</param>
        private void btnNews2_Click(Object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty((string)btnNews2.Tag))
                return;

            // Show link in browser.
            openNewsLink((string)btnNews2.Tag);
        }

        /// <summary>
        /// Called from 'btnNews3_Click'.
        /// </summary>
        /// <param name="sender">Reference to the control/object raised this event.</param>
        /// <param name="e">Event arguments.</param>
        private void btnNews3_Click(Object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty((string)btnNews3.Tag))
                return;

            // Show link in browser.
            openNewsLink((string)btnNews3.Tag);
        }

        /// <summary>
        /// Opens a news link in the browser if it is an absolute web address.
        /// </summary>
        /// <param name="link">Link of the news message.</param>
        private static void openNewsLink(string link)
        {
            Uri uri;

            if (!Uri.TryCreate(link, UriKind.Absolute, out uri))
                return;

            if ((uri.Scheme != Uri.UriSchemeHttp) && (uri.Scheme != Uri.UriSchemeHttps))
                return;

            // Only absolute http or https addresses reach Process.Start; relative links, file
            // paths and other schemes such as file: or mailto: return silently, so a
            // server-supplied link cannot launch a local program.
            System.Diagnostics.Process.Start(uri.AbsoluteUri);
        }

        /// <summary>
        /// Called from 'textBox_PreviewKeyDown'.
        /// </summary>
        /// <param name="sender">Reference to the control/object raised this event.</param>
        /// <param name="e">Event arguments.</param>
        private void textBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Ctrl+V fills the key boxes from the clipboard before the text box pastes. Only the
            // left Ctrl key is checked, so right Ctrl+V pastes normally.
            if (Keyboard.IsKeyDown(Key.LeftCtrl) && (e.Key == Key.V))
                PopulateLicenseEntryFields(this, new RoutedEventArgs());
        }

        /// <summary>
        /// Called from 'textBox_KeyDown'.
        /// </summary>
        /// <param name="sender">Reference to the control/object raised this event.</param>
        /// <param name="e">Event arguments.</param>
        private void textBox_KeyDown(object sender, KeyEventArgs e)
        {
            TextBox t = null;
            TextBox next = null;

            t = (TextBox)sender;

            switch (e.Key)
            {
                case Key.Back:
                {
                    // Jump back to the previous key field if the caret is at the start.
                    if (t == txtKey5)
                        next = txtKey4;
                    else if (t == txtKey4)
                        next = txtKey3;
                    else if (t == txtKey3)
                        next = txtKey2;
                    else if (t == txtKey2)
                        next = txtKey1;

                    // Backspace moves back only when the caret is already at position 0. The key
                    // still reaches the current box, where there is nothing to delete, and the
                    // caret is placed at the end of the previous block.
                    if ((next == null) || (t.CaretIndex != 0))
                        break;

                    next.Focus();
                    next.Select(next.Text.Length, 0);
                    break;
                }
                case Key.Return:
                {
                    // Return registers only from the last key block or from the email field of an
                    // existing serial; from the other blocks it does nothing.
                    if ((t == txtKey5) || (t == txtEmailForExistingSerialText))
                        btnRegister_Click(sender, e);

                    break;
                }
                default:
                {
                    // Jump to the next key field if the caret is at the end of the block.
                    if (t == txtKey4)
                        next = txtKey5;
                    else if (t == txtKey3)
                        next = txtKey4;
                    else if (t == txtKey2)
                        next = txtKey3;
                    else if (t == txtKey1)
                        next = txtKey2;

                    // The value 6 is taken as the length of one key block, so the jump happens
                    // once the caret has reached the sixth position. Changing the block length
                    // needs this value changed too.
                    if ((next == null) || (t.CaretIndex != 6))
                        break;

                    next.Focus();
                    // Placing the caret at index 0 of the next block means the following keystroke
                    // types into that block.
                    next.Select(0, 0);
                    break;
                }
            }
        }

        /// <summary>
        /// Switches to the addons overview.
        /// </summary>
        public void ShowLicenseOverview()
        {
            // This reuses the Add-ons button's handler.
            btnEnterAddons_Click(this, new RoutedEventArgs());
        }

        /// <summary>
        /// Called from 'btnEnterAddons_Click'.
        /// </summary>
        /// <param name="sender">Reference to the control/object raised this event.</param>
        /// <param name="e">Event arguments.</param>
        private void btnEnterAddons_Click(Object sender, RoutedEventArgs e)
        {
            btnMessage.Visibility = Visibility.Collapsed;
            btnKey.Visibility = Visibility.Collapsed;
            borderStart.Visibility = Visibility.Collapsed;
            btnKeyAddons.Visibility = Visibility.Visible;

            borderAddons.Visibility = Visibility.Visible;

            // Show the caller's additional message above the add-ons.
            if (!string.IsNullOrEmpty(additionalMessage))
                addonsView.SetAdditionalHeader(additionalMessage);

            txtHeaderInformation.Text = TranslationManager.Instance.Translate("StartInformationWithSerialKey").ToString();

            if (showLicenseOverviewOnLoad)
                btnCloseLicenseText.Text = TranslationManager.Instance.Translate("ShowAddonsText").ToString();
        }

        /// <summary>
        /// Called from 'btnKeyAddons_Click'.
        /// </summary>
        /// <param name="sender">Reference to the control/object raised this event.</param>
        /// <param name="e">Event arguments.</param>
        private void btnKeyAddons_Click(Object sender, RoutedEventArgs e)
        {
            // When both flags are set, the window closes instead of returning to the start view.
            if (showLicenseOverviewOnLoad && isCloseable)
            {
                Close();
                return;
            }

            // Restore to message info text.
            txtHeaderInformation.Text = TranslationManager.Instance.Translate("StartInformationNoSerialKey").ToString();

            btnMessage.Visibility = Visibility.Visible;

            btnKey.Visibility = Visibility.Visible;
            borderStart.Visibility = Visibility.Visible;
            btnKeyAddons.Visibility = Visibility.Collapsed;

            borderAddons.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Called from 'btnStart_OnClick'.
        /// </summary>
        /// <param name="sender">Reference to the control/object raised this event.</param>
        /// <param name="e">Event arguments.</param>
        private void btnStart_OnClick(object sender, RoutedEventArgs e)
        {
            // Restore to message info text.
            txtHeaderInformation.Text = TranslationManager.Instance.Translate("StartInformationNoSerialKey").ToString();

            // Restore to start info view.
            borderAddons.Visibility = Visibility.Collapsed;
            btnMessage.Visibility = Visibility.Visible;
            btnKeyAddons.Visibility = Visibility.Collapsed;
            btnKey.Visibility = Visibility.Visible;
            borderStart.Visibility = Visibility.Visible;

            // After restoring the start view, the messages view is opened on top of it.
            btnMessage_OnClick(sender, e);
        }

        /// <summary>
        /// Called from 'btnMessage_OnClick': opens the news view when the engine has news.
        /// </summary>
        /// <param name="sender">Reference to the control/object raised this event.</param>
        /// <param name="e">Event arguments.</param>
        private void btnMessage_OnClick(object sender, RoutedEventArgs e)
        {
            if (newsAvailable)
                getMessages();
        }

        /// <summary>
        /// Called from 'btnRegister_Click' (also by Return in the last key block): registers the
        /// serial of the five key blocks with the engine of the model in use, shows the engine's
        /// answer and then the state the engine reports. With the e-mail box for an existing
        /// serial shown and filled, the version 4 engine pre-registers the serial with it.
        /// </summary>
        /// <param name="sender">Reference to the control/object raised this event.</param>
        /// <param name="e">Event arguments.</param>
        private void btnRegister_Click(object sender, RoutedEventArgs e)
        {
            string serial = string.Join("-", txtKey1.Text, txtKey2.Text, txtKey3.Text, txtKey4.Text, txtKey5.Text);
            object answer;

            // RefreshRegistrationDialog clears the wait cursor again.
            Mouse.OverrideCursor = Cursors.Wait;
            try
            {
                if ((regSysModel == EMREGSYSMODEL.EMRegSysModelVersion4) && (RegSys4.Instance != null))
                    answer = txtEmailForExistingSerial.Visibility == Visibility.Visible && !string.IsNullOrWhiteSpace(txtEmailForExistingSerialText.Text)
                        ? RegSys4.Instance.PreRegisterSerial(serial, txtEmailForExistingSerialText.Text.Trim())
                        : RegSys4.Instance.RegisterSerial(serial);
                else
                    answer = Ralbevel.Registration.RegSys.RegSys.Instance.registerSerial(serial);
            }
            catch (RegSys4Exception ex)
            {
                answer = ex.Error;
            }

            txtKeyInfo.Text = Convert.ToString(answer);
            dockKeyInfo.Visibility = Visibility.Visible;
            RefreshRegistrationDialog();
        }

        /// <summary>
        /// Called from 'btnCloseLicense' on the key page and in the add-ons view: closes the key
        /// page and leaves the add-ons view as 'btnKeyAddons_Click' does.
        /// </summary>
        /// <param name="sender">Reference to the control/object raised this event.</param>
        /// <param name="e">Event arguments.</param>
        private void CloseLicense_Click(object sender, RoutedEventArgs e)
        {
            borderLicense.Visibility = Visibility.Collapsed;
            borderStart.IsEnabled = true;
            btnKeyAddons_Click(sender, e);
        }

        /// <summary>
        /// Called from the add-ons view's apply button: reads the licenses from the engine again.
        /// </summary>
        /// <param name="sender">Reference to the control/object raised this event.</param>
        /// <param name="e">Event arguments.</param>
        private void UpdateAddOns_Click(object sender, RoutedEventArgs e)
        {
            ((LicenseCommands)addonsView.DataContext).InitLicenses(regSysModel);
            RefreshRegistrationDialog();
        }
        #endregion

        #region Methods

        /// <summary>
        /// Shows the start page with its buttons set from the license settings and closes the
        /// add-ons view; a key page opened by the constructor stays open.
        /// </summary>
        private void ResetPanels()
        {
            borderStart.Visibility = Visibility.Visible;
            borderAddons.Visibility = Visibility.Collapsed;
            btnKeyAddons.Visibility = Visibility.Collapsed;
            btnKey.Visibility = Visibility.Visible;
            InitializeLicenseButtons();
        }

        /// <summary>
        /// Shows the news and remembers that they were shown in this run.
        /// </summary>
        private void ShowNews()
        {
            getMessages();
            newsShown = true;
        }

        /// <summary>
        /// True only in the states in which CheckRegistration lets the program run without this
        /// dialog: FULL, PRESS or an active SUBSCRIPTION, or the legacy REGISTERED state with
        /// update days left.
        /// </summary>
        private bool IsRunAllowed()
        {
            if (regSysModel == EMREGSYSMODEL.EMRegSysModelVersion4)
            {
                RegSys4.ApplicationState state = RegSys4.Instance.GetApplicationState();

                return (state == RegSys4.ApplicationState.FULL) || (state == RegSys4.ApplicationState.PRESS) ||
                       ((state == RegSys4.ApplicationState.SUBSCRIPTION) && RegSys4.Instance.IsSubscriptionActive());
            }

            return (Ralbevel.Registration.RegSys.RegSys.Instance.RegState == Ralbevel.Registration.RegSys.RegSys.RegStates.REGISTERED) &&
                   (Ralbevel.Registration.RegSys.RegSys.Instance.RemainingUpdateDays != 0);
        }

        /// <summary>
        /// Get news messages from serial key pool and show them.
        /// </summary>
        private void getMessages()
        {
            int counter = 0;
            string news = null;
            string comment = null;
            string urlLink = null;

            btnMessage.Visibility = Visibility.Visible;
            gridMessages.Visibility = Visibility.Visible;

            // The version 4 registry is used only when the model is version 4 and its instance
            // exists; otherwise the older registry is asked.
            if ((regSysModel == EMREGSYSMODEL.EMRegSysModelVersion4) && (RegSys4.Instance != null))
            {
                try
                {
                    // Get log history from serialkeypool.
                    news = RegSys4.Instance.GetNewsXML();
                }
                catch (RegSys4Exception)
                {
                    EMMessageDialog messageDialog = new EMMessageDialog(this, 
                                                                        TranslationManager.Instance.Translate("RegSysConnectionError").ToString(), 
                                                                        EMApplicationAssembly.EMMessageDialogButtons.ButtonOk, 
                                                                        EMApplicationAssembly.EMMessageBoxImage.Error);
                    messageDialog.ShowDialog();
                }
            }
            else
            {
                news = Ralbevel.Registration.RegSys.RegSys.Instance.GetNewsXML();
            }

            // If the news contain the NoNews node, both the button and the grid are hidden, but
            // parsing still runs afterwards and fills the news fields.
            if (!string.IsNullOrWhiteSpace(news) && news.Contains("NoNews"))
            {
                btnMessage.Visibility = Visibility.Hidden;
                gridMessages.Visibility = Visibility.Hidden;
            }

            // If nothing to show exit.
            if (news == null)
            {
                btnMessage.Visibility = Visibility.Hidden;
                gridMessages.Visibility = Visibility.Hidden;
                return;
            }

            // Read xml messages.
            XmlTextReader reader = new XmlTextReader(new System.IO.StringReader(news));
            // Setting XmlResolver to null keeps the reader from resolving external DTDs or
            // entities named in the server text.
            reader.XmlResolver = null;

            while (reader.Read())
            {
                // Fetch message.
                if (reader.NodeType == XmlNodeType.Element && reader.Name == "News")
                    counter++;

                // ReadString leaves the reader on the element's end tag, so the next Read moves
                // past it. Comment and link are kept across iterations, so a news entry without its
                // own comment or url shows the values of the previous entry.
                if (reader.NodeType == XmlNodeType.Element && reader.Name == "MessageEnglish")
                    comment = reader.ReadString();

                if (reader.NodeType == XmlNodeType.Element && reader.Name == "LinkEnglish")
                    urlLink = reader.ReadString();

                // The news fields are assigned on every Read while counter is 1 to 3, so each box
                // ends up with the last comment and url seen before the next News element opens.
                // Entries after the third are counted but never shown.
                if (counter == 1)
                {
                    txtNews1.Text = comment;
                    btnNews1.Tag = urlLink;
                }
                else if (counter == 2)
                {
                    txtNews2.Text = comment;
                    btnNews2.Tag = urlLink;
                }
                else if (counter == 3)
                {
                    txtNews3.Text = comment;
                    btnNews3.Tag = urlLink;
                }
            }

            reader.Close();
        }
        #endregion
    }
}
