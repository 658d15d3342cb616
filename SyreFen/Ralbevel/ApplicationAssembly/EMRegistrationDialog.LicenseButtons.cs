/*
 * Sets up the registration dialog's license buttons and handles two of its button clicks.
 * InitializeLicenseButtons reads several registry values into fields and derives a
 * registrationType from them, which decides which buttons are shown. btnRequestLicense_Click then
 * uses those same fields. Under the RegSys4 model with an existing file path, it asks for an
 * email, takes a serial back and loads it into the five key boxes. Otherwise it opens a file or
 * folder path with the shell. btnEnterLicenseKey_Click reveals the key-entry panel and is also
 * called from that request flow.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows.Interop;
using Microsoft.Win32;
using System.Net.NetworkInformation;
using Ralbevel.ApplicationUtils;
using Ralbevel.Localization;
using Ralbevel.Registration.RegSys4;
using static Ralbevel.ApplicationAssembly.EMApplicationAssembly;

namespace Ralbevel.ApplicationAssembly
{
	public partial class EMRegistrationDialog : System.Windows.Window
	{
		//********************************************************************************
		// Logic for licenses and registration dialog initialization
		//********************************************************************************
		private void InitializeLicenseButtons()
		{
			// Enter License Key is the only button visible by default, so if no registration type
			// matches below, it is the only choice offered.
			btnEnterLicenseKey.Visibility = System.Windows.Visibility.Visible;
			btnStartDemoVersion.Visibility = System.Windows.Visibility.Collapsed;
			btnGetDemoLicense.Visibility = System.Windows.Visibility.Collapsed;
			btnBuyFullVersion.Visibility = System.Windows.Visibility.Collapsed;
			btnGetFreeLicense.Visibility = System.Windows.Visibility.Collapsed;
			btnStartFullVersion.Visibility = System.Windows.Visibility.Collapsed;

			// Each value is looked up under both HKLM and HKCU; a null result is treated as "not
			// configured" by the checks that follow.
			textValue1 = AppHelper.Instance.GetRegistryString("", "", null, new RegistryKey[] { Registry.LocalMachine, Registry.CurrentUser });
			textValue2 = AppHelper.Instance.GetRegistryString("", "", null, new RegistryKey[] { Registry.LocalMachine, Registry.CurrentUser });
			textValue3 = AppHelper.Instance.GetRegistryString("", "", null, new RegistryKey[] { Registry.LocalMachine, Registry.CurrentUser });

			// textValue4 to textValue6 are only refreshed under the RegSys4 model with a live
			// instance; otherwise these fields keep their earlier values.
			if (regSysModel == EMREGSYSMODEL.EMRegSysModelVersion4 && RegSys4.Instance != null)
			{
				if (RegSys4.Instance.GetApplicationState() == default(RegSys4.ApplicationState) ||
						RegSys4.Instance.GetApplicationState() == RegSys4.ApplicationState.PREACTIVATED)
				{
					textValue4 = AppHelper.Instance.GetRegistryString("", "", null, new RegistryKey[] { Registry.LocalMachine, Registry.CurrentUser });
				}

				textValue5 = AppHelper.Instance.GetRegistryString("", "", null, new RegistryKey[] { Registry.LocalMachine, Registry.CurrentUser });
				textValue6 = AppHelper.Instance.GetRegistryString("", "", null, new RegistryKey[] { Registry.LocalMachine, Registry.CurrentUser });
			}

			if (textValue1 != null)
			{
				registrationType = RegistrationType.e_FREE_VERSION;
			}

			// The order of these checks sets precedence, because a later match overwrites an
			// earlier one. A full version with demo beats a full version without demo, which beats
			// the free version. The block below can still override all three.
			if (textValue6 != null)
			{
				registrationType = RegistrationType.e_FULL_WITHOUT_DEMO;
			}

			if (textValue2 != null)
			{
				registrationType = RegistrationType.e_FULL_WITH_DEMO;
			}

			// A non-empty textValue3 lets textValue5 pick the registration type, overriding every
			// earlier assignment.
			if (textValue3 != null && textValue3.Length > 0)
			{
				if (textValue5 != null && textValue5 == "")
				{
					registrationType = RegistrationType.e_FULL_WITH_DEMO;
				}
				else if (textValue5 != null && textValue5 == "")
				{
					registrationType = RegistrationType.e_FREE_VERSION;
				}
				else if (textValue5 != null && textValue5 == "")
				{
					registrationType = RegistrationType.e_FULL_WITHOUT_DEMO;
				}
			}

			// For the full version with demo, two buttons are shown, demo license and buy. The
			// other types show one button each.
			if (registrationType == RegistrationType.e_FREE_VERSION)
			{
				btnGetFreeLicense.Visibility = System.Windows.Visibility.Visible;
			}
			else if (registrationType == RegistrationType.e_FULL_WITHOUT_DEMO)
			{
				btnBuyFullVersion.Visibility = System.Windows.Visibility.Visible;
			}
			else if (registrationType == RegistrationType.e_FULL_WITH_DEMO)
			{
				btnGetDemoLicense.Visibility = System.Windows.Visibility.Visible;
				btnBuyFullVersion.Visibility = System.Windows.Visibility.Visible;
			}
		}

		private void btnEnterLicenseKey_Click(object sender, RoutedEventArgs e)
		{
			// Shows the key-entry panel and disables the start area, so the user cannot launch the
			// application while entering a key.
			borderLicense.Visibility = System.Windows.Visibility.Visible;
			borderStart.IsEnabled = false;
			btnMessage.Visibility = System.Windows.Visibility.Collapsed;
		}

		private void btnRequestLicense_Click(object sender, RoutedEventArgs e)
		{
			EMRegistrationEmailDialog oEMRegistrationEmailDialog = null;
			System.Nullable<bool> bDialogResult = null;

			// The RegSys4 flow requires textValue3 to name an existing file. If it does not,
			// control falls through to the textValue1 handling at the end.
			if (regSysModel == EMREGSYSMODEL.EMRegSysModelVersion4 &&
					RegSys4.Instance != null &&
					textValue3 != null &&
					File.Exists(textValue3))
			{
				// An unactivated (default-state) application with no network cannot request a
				// license, so an error message is shown and the handler stops.
				if (!NetworkInterface.GetIsNetworkAvailable() && RegSys4.Instance.GetApplicationState() == default(RegSys4.ApplicationState))
				{
					EMMessageDialog oEMMessage;

					if (windowInteropHelper != null)
					{
						oEMMessage = new EMMessageDialog(windowInteropHelper.Owner, Application.Current.FindResource("").ToString(), EMMessageDialogButtons.ButtonOk, EMMessageBoxImage.Error);
					}
					else
					{
						oEMMessage = new EMMessageDialog(this.Owner, Application.Current.FindResource("").ToString(), EMMessageDialogButtons.ButtonOk, EMMessageBoxImage.Error);
					}
					oEMMessage.ShowDialog();
					return;
				}

				// The email text is chosen from a resource, replaced for the unactivated state,
				// then passed through the translation manager.
				string szEmail = (string)Application.Current.TryFindResource("");

				if (regSysModel == EMREGSYSMODEL.EMRegSysModelVersion4 &&
						RegSys4.Instance.GetApplicationState() == default(RegSys4.ApplicationState))
				{
					szEmail = (string)Application.Current.TryFindResource("");
				}

				szEmail = TranslationManager.Instance.Translate(szEmail).ToString();

				if (windowInteropHelper != null)
				{
					oEMRegistrationEmailDialog = new EMRegistrationEmailDialog(windowInteropHelper.Handle, regSysModel, szEmail, false);
				}
				else
				{
					oEMRegistrationEmailDialog = new EMRegistrationEmailDialog(this.Owner, regSysModel, szEmail, false);
				}

				bDialogResult = oEMRegistrationEmailDialog.ShowDialog();

				// A cancelled or closed email dialog gives a null or false result, and nothing is
				// changed.
				if (bDialogResult.HasValue == false || bDialogResult.Value == false)
				{
					return;
				}

				string szSerial = oEMRegistrationEmailDialog.SERIAL;

				if (szSerial == null || szSerial.Length <= 0)
				{
					return;
				}

				string szSerialMatch = Regex.Match(szSerial, "", RegexOptions.IgnoreCase).Value;

				if (string.IsNullOrEmpty(szSerialMatch))
				{
					return;
				}

				// The serial must be 34 characters and split into exactly five hyphen-separated
				// parts. For example, five groups of six characters joined by four hyphens give 30
				// + 4 = 34.
				if (szSerialMatch.Length != 34)
				{
					return;
				}

				string[] aszSerialParts = szSerialMatch.Split('-');

				if (aszSerialParts.Length != 5)
				{
					return;
				}

				txtKey1.Text = aszSerialParts[0];
				txtKey2.Text = aszSerialParts[1];
				txtKey3.Text = aszSerialParts[2];
				txtKey4.Text = aszSerialParts[3];
				txtKey5.Text = aszSerialParts[4];

				// Calls the click handler directly, with a null event argument, to open the
				// key-entry panel the same way a button press would.
				btnEnterLicenseKey_Click(btnEnterLicenseKey, null);

				RegisterHeaderText.Text = Application.Current.FindResource("").ToString();
				// Clipboard paste is disabled and the boxes are made read-only, so the serial
				// received from the request cannot be altered before registering.
				btnCopyFromClipboard.IsEnabled = false;

				txtKey1.IsReadOnly = true;
				txtKey2.IsReadOnly = true;
				txtKey3.IsReadOnly = true;
				txtKey4.IsReadOnly = true;
				txtKey5.IsReadOnly = true;
				return;
			}

			// Outside the RegSys4 flow, textValue1 is opened if it is an existing file or a rooted
			// existing directory. A null textValue1 fails both checks and is only traced.
			if (File.Exists(textValue1))
			{
				Process.Start(textValue1);
				return;
			}

			if (System.IO.Path.IsPathRooted(textValue1) && Directory.Exists(textValue1))
			{
				Process.Start(textValue1);
				return;
			}

			Trace.WriteLine("" + textValue1, "Ralbevel.ApplicationAssembly.EMRegistrationDialog");
		}
	}
}
