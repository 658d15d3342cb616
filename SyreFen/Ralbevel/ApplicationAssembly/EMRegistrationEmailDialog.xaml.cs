/*
 * Shows a WPF registration dialog that collects a first name, last name and email address and
 * sends them, with the current UI language, as a query string to a service address read from the
 * registry. The constructor picks the header and body text from the registry values Hostname and
 * RELEASE_TYPE or from the caller's message. Window_Loaded prefills the fields from saved registry
 * values. ApplyRegistration runs from the Apply button or from Return in the email box and sorts
 * the plain-text reply into error, no-license, rejected or serial; only a serial sets DialogResult
 * to true.
 */
#region System
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Cache;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media.Imaging;

using Ralbevel;
using Ralbevel.ApplicationUtils;
using Ralbevel.Localization;
#endregion

using Microsoft.Win32;

#region
using static Ralbevel.ApplicationAssembly.EMApplicationAssembly;
#endregion


namespace Ralbevel.ApplicationAssembly
{
public partial class EMRegistrationEmailDialog : System.Windows.Window
{
#region Init
#region Variables
/// <summary>
/// Set only by the IntPtr constructor, so ShowMessage can parent its message boxes to the native
/// owner handle.
/// </summary>
private WindowInteropHelper windowInteropHelper = null;
private EMREGSYSMODEL regSysModel;

/// <summary>
/// Filled only when the reply is taken as a serial, together with DialogResult true; otherwise it
/// stays null.
/// </summary>
public string SERIAL;

/// <summary>
/// The registry Hostname value is the prefix of the request URL. The query string is appended with
/// nothing in between, so this value must already end with whatever the service expects before the
/// parameters.
/// </summary>
private string serviceUrl = null;
#endregion

#region Constructor
#pragma warning disable 1591
/// <summary>
/// Chains to the Window-owner constructor with a null owner, then attaches the native window handle
/// as owner through WindowInteropHelper.
/// </summary>
[MethodImplAttribute(MethodImplOptions.NoInlining)]
public EMRegistrationEmailDialog(IntPtr owner, EMREGSYSMODEL emRegSysModel, string message, bool bForceMessage = false)
    : this((System.Windows.Window)null, emRegSysModel, message, bForceMessage)
{
    windowInteropHelper = new WindowInteropHelper(this) { Owner = owner };
}

[MethodImplAttribute(MethodImplOptions.NoInlining)]
public EMRegistrationEmailDialog(System.Windows.Window owner, EMREGSYSMODEL emRegSysModel, string message, bool bForceMessage = false)
{
    this.InitializeComponent();
    this.Owner = owner;
    regSysModel = emRegSysModel;

    // Set Header
    txtHeaderProduct.Text = AppHelper.Instance.ProductTitle;
    MessageBoxImage.Visibility = System.Windows.Visibility.Visible;
    MessageBoxImage.Source = new BitmapImage(new Uri(@"/SyreFen;component/Images/icon32x32.png", UriKind.Relative));

    serviceUrl = AppHelper.Instance.GetRegistryString(@"", "Hostname", null, Registry.LocalMachine, Registry.CurrentUser);
    string releaseType = AppHelper.Instance.GetRegistryString(@"", "RELEASE_TYPE", null, Registry.LocalMachine, Registry.CurrentUser);

    // With a Hostname, the text comes from translations chosen by RELEASE_TYPE, and any other
    // RELEASE_TYPE keeps the XAML defaults and ignores message. Without a Hostname, the caller's
    // message is shown.
    if (serviceUrl != null && serviceUrl.Length > 0)
    {
        if (releaseType == "RELEASE_CURRENT")
        {
            txtHeaderInformation.Text = TranslationManager.Instance.GetString("message.userinformation");

            // Content
            txtContent.Text = TranslationManager.Instance.GetString("message.userinformation.invalid");
        }
        else if (releaseType == "RELEASE_FUTURE")
        {
            txtHeaderInformation.Text = TranslationManager.Instance.GetString("message.userinformation.future.release");

            // Content
            txtContent.Text = TranslationManager.Instance.GetString("message.userinformation.invalid.future.release");
        }
    }
    else
    {
        // Content
        txtContent.Text = message;
    }

    // A forced message overrides the choice above only if it is longer than ten characters and
    // lacks the [NOFORCE] prefix. For example, "[NOFORCE] expired" is not forced. message must be
    // non-null when bForceMessage is true.
    if (bForceMessage && message.Length > 10 && !message.StartsWith("[NOFORCE]"))
    {
        // Content
        txtContent.Text = message;
    }
}
#pragma warning restore 1591
#endregion
#endregion

#region Event Handler
#region Border
[MethodImplAttribute(MethodImplOptions.NoInlining)]
private void gridHeader_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
{
    // Lets the custom header drag the window; DragMove needs the left button held, which this
    // event guarantees.
    this.DragMove();
}

[MethodImplAttribute(MethodImplOptions.NoInlining)]
private void btnMinimize_Click(object sender, RoutedEventArgs e)
{
    // Also minimizes a WPF owner; a native owner attached through windowInteropHelper leaves Owner
    // null and is not touched.
    this.WindowState = WindowState.Minimized;
    if (this.Owner != null)
    {
        this.Owner.WindowState = WindowState.Minimized;
    }
}

[MethodImplAttribute(MethodImplOptions.NoInlining)]
private void btnClose_Click(object sender, RoutedEventArgs e)
{
    // Setting DialogResult closes a window shown with ShowDialog.
    DialogResult = false;
}
#endregion

[MethodImplAttribute(MethodImplOptions.NoInlining)]
private void btnCancel_Click(object sender, RoutedEventArgs e)
{
    DialogResult = false;
}

[MethodImplAttribute(MethodImplOptions.NoInlining)]
private Boolean IsNetworkAvailable()
{
    // Treats a successful synchronous DNS lookup as network access; any exception counts as
    // offline, and the UI blocks during the lookup.
    try
    {
        // resolve a public host name
        System.Net.Dns.GetHostEntry("www.google.com");
        return true;
    }
    catch
    {
        return false;
    }
}

[MethodImplAttribute(MethodImplOptions.NoInlining)]
private void txtFirstname_KeyDown(object sender, KeyEventArgs e)
{
    // Return moves focus from first name to last name to email, with the caret at the start;
    // Return in the email box submits.
    if (e.Key == Key.Return)
    {
        txtLastname.Focus();
        txtLastname.Select(0, 0);
    }
}

[MethodImplAttribute(MethodImplOptions.NoInlining)]
private void txtLastname_KeyDown(object sender, KeyEventArgs e)
{
    if (e.Key == Key.Return)
    {
        txtEmail.Focus();
        txtEmail.Select(0, 0);
    }
}

[MethodImplAttribute(MethodImplOptions.NoInlining)]
private void txtEmail_KeyDown(object sender, KeyEventArgs e)
{
    if (e.Key == Key.Return)
    {
        ApplyRegistration();
    }
}
#endregion

#region Main Members
#region Private
[MethodImplAttribute(MethodImplOptions.NoInlining)]
private void btnApply_Click(object sender, RoutedEventArgs e)
{
    ApplyRegistration();
}

/// <summary>
/// Translates the key and shows a modal OK box, owned by the native handle when one was given, else
/// by Owner.
/// </summary>
private void ShowMessage(string key, EMMessageBoxImage image)
{
    EMMessageDialog messageDialog;
    // windowInteropHelper is set when the dialog was opened with a native owner handle.
    if (windowInteropHelper != null)
        messageDialog = new EMMessageDialog(windowInteropHelper.Handle, TranslationManager.Instance.Translate(key).ToString(), EMMessageDialogButtons.ButtonOk, image);
    else
        messageDialog = new EMMessageDialog(this.Owner, TranslationManager.Instance.Translate(key).ToString(), EMMessageDialogButtons.ButtonOk, image);
    messageDialog.ShowDialog();
}

[MethodImplAttribute(MethodImplOptions.NoInlining)]
private void ApplyRegistration()
{
    // The wait cursor is global, so every early return below clears OverrideCursor before showing
    // its message.
    System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;

    if (!IsNetworkAvailable())
    {
        Mouse.OverrideCursor = null;
        ShowMessage(@"message.userinformation.network", EMMessageBoxImage.Error);
        return;
    }

    string requestUrl = serviceUrl;

    if (txtEmail.Text == null || txtEmail.Text.Length == 0 ||
        !Regex.IsMatch(txtEmail.Text, @"\A(?:[a-z0-9!#$%&'*+/=?^_`{|}~-]+(?:\.[a-z0-9!#$%&'*+/=?^_`{|}~-]+)*@(?:[a-z0-9](?:[a-z0-9-]*[a-z0-9])?\.)+[a-z0-9](?:[a-z0-9-]*[a-z0-9])?)\Z", RegexOptions.IgnoreCase))
    {
        Mouse.OverrideCursor = null;
        ShowMessage(@"message.userinformation.email.notvalid", EMMessageBoxImage.Error);
        return;
    }

    // The names are not validated and may be empty. All three values go into the query as typed,
    // and the email goes in the LICCOMPANY parameter.
    string lastname = txtLastname.Text;
    string firstname = txtFirstname.Text;
    string email = txtEmail.Text;

    // Create Serial Request
    string serialRequest = string.Concat(new string[] { @"LICFIRSTNAME=", firstname, @"&LICLASTNAME=", lastname, @"&LICCOMPANY=", email });

    // Add Language
    if (TranslationManager.Instance.CurrentLanguage != null)
    {
        string language = TranslationManager.Instance.CurrentLanguage.Name;
        // For example, a language name "en US" is sent as "en-US".
        language = language.Replace(@" ", "-");
        serialRequest = serialRequest + @"&LANGUAGE=" + language;
    }
    requestUrl = requestUrl + serialRequest;

    string serial = "";
    try
    {
        System.Net.WebClient client = new System.Net.WebClient();
        // NoCacheNoStore makes each attempt fetch a fresh reply rather than reuse a cached one.
        client.CachePolicy = new System.Net.Cache.RequestCachePolicy(System.Net.Cache.RequestCacheLevel.NoCacheNoStore);
        client.Headers.Add("user-agent", "External VB application");
        client.Headers.Add("Accept-Encoding", "utf-8");
        Stream data = client.OpenRead(requestUrl);
        StreamReader reader = new StreamReader(data);
        // The whole response body becomes the serial or status string.
        serial = reader.ReadToEnd();
    }
    catch (Exception ex)
    {
        AppHelper.Instance.Tracer.TraceEvent(System.Diagnostics.TraceEventType.Critical, 0, ex.Message);

        // Any failure is mapped to the same text as a server reply of "ERROR 500.1", so both lead
        // to the same message.
        serial = @"ERROR 500.1";
    }
    Mouse.OverrideCursor = null;

    // Replies are compared exactly. "NO LICENSE RESPONSE" saves the user data without a serial,
    // and any other reply of five characters or fewer is rejected without a message. For example,
    // "OK" gives false.
    if (serial == @"ERROR 500.1")
    {
        ShowMessage(@"message.userinformation.future.release", EMMessageBoxImage.Error);
        DialogResult = false;
    }
    else if (serial == @"NO LICENSE RESPONSE")
    {
        AppHelper.Instance.SetRegistryString(@"", "EMail", email);
        AppHelper.Instance.SetRegistryString(@"", "Lastname", lastname);
        AppHelper.Instance.SetRegistryString(@"", "Firstname", firstname);

        ShowMessage(@"message.userinformation.complete", EMMessageBoxImage.Information);
        DialogResult = false;
    }
    else if (serial.Length <= 5)
    {
        DialogResult = false;
    }
    else
    {
        // The user data is saved before DialogResult is set, so it persists even if the caller
        // later rejects the serial.
        AppHelper.Instance.SetRegistryString(@"", "EMail", email);
        AppHelper.Instance.SetRegistryString(@"", "Lastname", lastname);
        AppHelper.Instance.SetRegistryString(@"", "Firstname", firstname);

        SERIAL = serial;
        DialogResult = true;
    }
}

[MethodImplAttribute(MethodImplOptions.NoInlining)]
private void Window_Loaded(object sender, RoutedEventArgs e)
{
    // Prefills only when an email is saved; names are restored only together with it, and an empty
    // saved name keeps the XAML text.
    string email = AppHelper.Instance.GetRegistryString(@"", "EMail", null, null);
    if (email != null && email.Length > 0)
    {
        txtEmail.Text = email;

        string lastname = AppHelper.Instance.GetRegistryString(@"", "Lastname", null, null);
        txtLastname.Text = (lastname != null && lastname.Length > 0) ? lastname : txtLastname.Text;

        string firstname = AppHelper.Instance.GetRegistryString(@"", "Firstname", null, null);
        txtFirstname.Text = (firstname != null && firstname.Length > 0) ? firstname : txtFirstname.Text;
    }
}
#endregion
#endregion
}
}
