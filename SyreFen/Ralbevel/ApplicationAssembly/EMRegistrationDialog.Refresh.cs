/*
 * Updates the registration dialog's cursor, status text, license type, expiry date and button
 * visibility from the current registration state. The regSysModel field picks which of two
 * registration singletons is read. The Version4 model reads RegSys4.Instance's AppState and its
 * end-date and remaining-day methods, and every other model reads RegSys.Instance's RegState and
 * day counts. If the chosen singleton is null, the method returns after clearing the cursor
 * override and showing the license type label. Each state case sets only the controls it names, so
 * all other controls keep whatever an earlier call or the XAML gave them.
 */
using System;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;
using EMApplication.Tools;
using Ralbevel.ApplicationUtils;
using ApplicationState = Ralbevel.Registration.RegSys4.RegSys4.ApplicationState;
using RegStates = Ralbevel.Registration.RegSys.RegSys.RegStates;
using RegSys = Ralbevel.Registration.RegSys.RegSys;
using RegSys4 = Ralbevel.Registration.RegSys4.RegSys4;

namespace Ralbevel.ApplicationAssembly
{
    /// <summary>
    /// Interaction logic for EMRegistrationDialog.xaml
    /// </summary>
    public partial class EMRegistrationDialog : Window
    {
        /// <summary>
        /// NoInlining keeps this method as its own call frame rather than letting the JIT merge it
        /// into callers.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void RefreshRegistrationDialog()
        {
            // Clearing the cursor override comes before the null guards, so the normal cursor
            // returns even when the method exits early.
            Mouse.OverrideCursor = null;
            // Reset on every refresh because the PREACTIVATED case is the only one that collapses
            // this label; without the reset it would stay hidden after leaving that state.
            txtLICENSETypeLabel.Visibility = Visibility.Visible;

            // Only the singleton for the active model is checked; a null instance leaves every
            // other control unchanged.
            if (regSysModel == EMREGSYSMODEL.EMRegSysModelVersion4)
            {
                if (RegSys4.Instance == null)
                    return;
            }
            else if (RegSys.Instance == null)
            {
                return;
            }

            // Only the serial-with-duration model shows the date panel here. The state cases below
            // can collapse it again but never make it visible.
            panelDate.Visibility = regSysModel == EMREGSYSMODEL.EMRegSysModelSerialWithDuration
                ? Visibility.Visible
                : Visibility.Collapsed;

            // Every model other than Version4 falls to the legacy branch below.
            if (regSysModel == EMREGSYSMODEL.EMRegSysModelVersion4 && RegSys4.Instance != null)
            {
                // The add-ons view's DataContext is the LicenseCommands it filled. The add-ons
                // button is shown only when that model holds at least one license.
                var addonsModel = (LicenseCommands)addonsView.DataContext;
                // A DataContext that is not a LicenseCommands throws InvalidCastException. A null
                // DataContext casts to null and fails on the Licenses access.
                btnEnterAddons.Visibility = addonsModel.Licenses.Count > 0 ? Visibility.Visible : Visibility.Collapsed;

                // This only ever shows the email field. A null or empty list leaves it as it was,
                // so once shown it stays shown across refreshes.
                if (ExistingSerials != null && ExistingSerials.Count > 0)
                    txtEmailForExistingSerial.Visibility = Visibility.Visible;

                // The instance is read once so every call in the switch works on the same object.
                var licenseBean = RegSys4.Instance;

                // An AppState with no case below changes none of these controls.
                switch (licenseBean.AppState)
                {
                    // The only state that hides the license type label and clears the header text.
                    case ApplicationState.PREACTIVATED:
                        txtLICENSEType.Text = "";
                        txtLICENSETypeLabel.Visibility = Visibility.Collapsed;
                        RegisterHeaderText.Text = "";
                        break;

                    case ApplicationState.UNREGISTERED:
                        txtRegisterStatus.Text = "";
                        txtLICENSEType.Text = "";
                        break;

                    case ApplicationState.FREE_DEMO:
                    {
                        // When the runtime day count is unknown, the format call gets an empty
                        // argument array instead of the count.
                        int? remainingDays = licenseBean.GetRemainingRuntimeDays();
                        if (remainingDays.HasValue)
                            txtRegisterStatus.Text = string.Format("", remainingDays);
                        else
                            txtRegisterStatus.Text = string.Format("", new object[0]);

                        txtLICENSEType.Text = "";

                        // With no end date, txtKeyExpireDate keeps its earlier text.
                        // ToShortDateString formats in the current culture.
                        DateTime? endDate = licenseBean.GetLicenseEndDate();
                        if (endDate.HasValue)
                            txtKeyExpireDate.Text = endDate.Value.ToShortDateString();

                        btnStartDemoVersion.Visibility = Visibility.Visible;
                        break;
                    }

                    case ApplicationState.FREE_DEMO_EXPIRED:
                        // Expired states pass a fixed 0 as the day count rather than asking the
                        // license.
                        txtRegisterStatus.Text = string.Format("", 0);
                        txtLICENSEType.Text = "";
                        break;

                    case ApplicationState.REGISTERED_DEMO:
                        // Unlike FREE_DEMO, the nullable count is passed as it is; a missing value
                        // becomes a null format argument.
                        txtRegisterStatus.Text = string.Format("", licenseBean.GetRemainingRuntimeDays());
                        txtLICENSEType.Text = "";
                        btnStartDemoVersion.Visibility = Visibility.Visible;
                        btnGetDemoLicense.Visibility = Visibility.Collapsed;
                        break;

                    case ApplicationState.REGISTERED_DEMO_EXPIRED:
                        txtRegisterStatus.Text = string.Format("", 0);
                        txtLICENSEType.Text = "";
                        btnGetFreeLicense.Visibility = Visibility.Collapsed;
                        btnGetDemoLicense.Visibility = Visibility.Collapsed;
                        break;

                    // Trial and expired trial share one path and both report 0 days.
                    case ApplicationState.FREE_TRIAL:
                    case ApplicationState.FREE_TRIAL_EXPIRED:
                        txtRegisterStatus.Text = string.Format("", 0);
                        txtLICENSEType.Text = "";
                        btnGetDemoLicense.Visibility = Visibility.Collapsed;
                        break;

                    case ApplicationState.FULL_EXPIRED:
                    case ApplicationState.PRESS_EXPIRED:
                    case ApplicationState.SUBSCRIPTION_EXPIRED:
                    {
                        txtRegisterStatus.Text = string.Format("", 0);
                        txtLICENSEType.Text = "";

                        // For expired paid licenses a known end date is still shown; without one
                        // the date panel is collapsed.
                        DateTime? endDate = licenseBean.GetLicenseEndDate();
                        if (endDate.HasValue)
                            txtKeyExpireDate.Text = endDate.Value.ToShortDateString();
                        else
                            panelDate.Visibility = Visibility.Collapsed;

                        btnStartDemoVersion.Visibility = Visibility.Collapsed;
                        btnGetDemoLicense.Visibility = Visibility.Collapsed;
                        btnGetFreeLicense.Visibility = Visibility.Collapsed;
                        // Expired paid states are the only Version4 states that explicitly hide
                        // the start-full-version button.
                        btnStartFullVersion.Visibility = Visibility.Collapsed;
                        break;
                    }

                    case ApplicationState.FULL:
                    case ApplicationState.PRESS:
                    case ApplicationState.SUBSCRIPTION:
                    {
                        int? remainingDays = licenseBean.GetRemainingRuntimeDays();
                        if (remainingDays.HasValue)
                            txtRegisterStatus.Text = string.Format("", remainingDays);
                        else
                            txtRegisterStatus.Text = string.Format("", new object[0]);

                        txtLICENSEType.Text = "";

                        // SUBSCRIPTION takes its date from GetSubscriptionEndDate; FULL and PRESS
                        // use GetLicenseEndDate.
                        DateTime? endDate = licenseBean.AppState == ApplicationState.SUBSCRIPTION
                            ? licenseBean.GetSubscriptionEndDate()
                            : licenseBean.GetLicenseEndDate();
                        if (endDate.HasValue)
                            txtKeyExpireDate.Text = endDate.Value.ToShortDateString();
                        else
                            panelDate.Visibility = Visibility.Collapsed;

                        btnStartDemoVersion.Visibility = Visibility.Collapsed;
                        btnGetDemoLicense.Visibility = Visibility.Collapsed;
                        btnBuyFullVersion.Visibility = Visibility.Collapsed;
                        btnGetFreeLicense.Visibility = Visibility.Collapsed;
                        // Active paid states are the only Version4 states that show the
                        // start-full-version button.
                        btnStartFullVersion.Visibility = Visibility.Visible;
                        break;
                    }
                }
            }
            else
            {
                // Legacy model: the state comes from RegState and the day counts from
                // RemainingDemoDays.
                var regSys = RegSys.Instance;

                // The legacy model has no preactivated state, and a RegState with no case leaves
                // the controls unchanged.
                switch (regSys.RegState)
                {
                    case RegStates.UNREGISTERED:
                        txtRegisterStatus.Text = "";
                        txtLICENSEType.Text = "";
                        break;

                    case RegStates.FREEDEMO:
                        txtRegisterStatus.Text = string.Format("", regSys.RemainingDemoDays);
                        txtLICENSEType.Text = "";
                        btnStartDemoVersion.Visibility = Visibility.Visible;
                        break;

                    case RegStates.FREEDEMO_EXPIRED:
                        txtRegisterStatus.Text = string.Format("", 0);
                        txtLICENSEType.Text = "";
                        break;

                    case RegStates.REGISTEREDDEMO:
                        txtRegisterStatus.Text = string.Format("", regSys.RemainingDemoDays);
                        txtLICENSEType.Text = "";
                        btnStartDemoVersion.Visibility = Visibility.Visible;
                        btnGetDemoLicense.Visibility = Visibility.Collapsed;
                        break;

                    case RegStates.REGISTEREDDEMO_EXPIRED:
                        txtRegisterStatus.Text = string.Format("", 0);
                        txtLICENSEType.Text = "";
                        btnGetDemoLicense.Visibility = Visibility.Collapsed;
                        break;

                    case RegStates.REGISTERED:
                    {
                        int licenseDays = regSys.RemainingUpdateDays;
                        // The expiry date is computed from the update days; for example, 30
                        // remaining days gives a date 30 days from now, and a negative count gives
                        // a past date. AddDays throws ArgumentOutOfRangeException if the result
                        // leaves the DateTime range.
                        DateTime validUntil = DateTime.Now.AddDays(licenseDays);

                        // Above 365 days (for example 400), the status text gets no date. At 365
                        // or less (for example 200), the computed date is passed to the format.
                        if (licenseDays > 365)
                            txtRegisterStatus.Text = "";
                        else
                            txtRegisterStatus.Text = string.Format("", validUntil.ToShortDateString());

                        txtLICENSEType.Text = "";
                        // The expiry box gets the computed date whichever status branch ran above.
                        txtKeyExpireDate.Text = validUntil.ToShortDateString();

                        btnStartDemoVersion.Visibility = Visibility.Collapsed;
                        btnGetDemoLicense.Visibility = Visibility.Collapsed;
                        btnBuyFullVersion.Visibility = Visibility.Collapsed;
                        btnGetFreeLicense.Visibility = Visibility.Collapsed;
                        btnStartFullVersion.Visibility = Visibility.Visible;
                        break;
                    }
                }
            }
        }
    }
}
