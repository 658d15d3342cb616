/*
 * Central entry point for licensing, updates and the related dialogs of the host WPF program. The
 * constructor reads attributes on the entry assembly to choose the registration engine: RegSys4
 * for model version 4 and RegSys for any other model. It also reads the day counts, the
 * video-sites version and the UI options, and it makes the first constructed object the shared
 * instance. Feature and subscription calls pass straight to the chosen engine, and the dialog
 * methods give each dialog the owner window or, when that is null, the native handle. Two
 * background workers fetch a video-sites version and a profiles path, and their completion
 * handlers open dialogs.
 */
using System;
using System.Net;
using System.ComponentModel;
using System.IO;
using System.Windows;
using Microsoft.Win32;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Reflection;
using Ralbevel.ApplicationUtils;
using EMApplication.ViewModels;

namespace Ralbevel.ApplicationAssembly
{
    #region classes

    public sealed class EMApplicationAssembly
    {
        #region enums

        /// <summary>
        /// Stop and Error are other names for Hand (0x10), Warning for Exclamation (0x30) and
        /// Information for Asterisk (0x40). The value 0x30 is 0x10 | 0x20, so Hand combined with
        /// Question gives the same value as Exclamation.
        /// </summary>
        [Flags]
        public enum EMMessageBoxImage
        {
            None = 0,
            Hand = 0x10,
            Stop = Hand,
            Error = Hand,

            Question = 0x20,

            Exclamation = 0x30,
            Warning = Exclamation,

            Asterisk = 0x40,
            Information = Asterisk
        }

        /// <summary>
        /// Each button has its own bit, so buttons combine. For example, ButtonYes | ButtonNo is
        /// 0x3 and ButtonOk | ButtonCancel is 0xC.
        /// </summary>
        [Flags]
        public enum EMMessageDialogButtons
        {
            None = 0,
            ButtonYes = 0x1,
            ButtonNo = 0x2,
            ButtonOk = 0x4,
            ButtonCancel = 0x8,
            ButtonApply = 0x10
        }

        #endregion

        #region variables

        /// <summary>
        /// Picture the subscription dialog shows; an absolute pack URI into this library.
        /// </summary>
        public const string RESWBUY = "pack://application:,,,/SyreFen;component/Images/buy.png";

        /// <summary>
        /// Flags taken from the EMApplicationFeatures attribute. When that attribute is absent, the
        /// field keeps the enum's default value.
        /// </summary>
        private Options _options;
        /// <summary>
        /// When this is null, dialogs are given _calledFrom as their owner.
        /// </summary>
        private Window _owner;
        /// <summary>
        /// Native owner handle used by every dialog method whose _owner check finds null.
        /// </summary>
        private IntPtr _calledFrom;
        /// <summary>
        /// The constructor sets only one of these two engine fields, depending on emRegSysModel.
        /// The other stays null.
        /// </summary>
        private Ralbevel.Registration.RegSys.RegSys _regSys;
        private Ralbevel.Registration.RegSys4.RegSys4 _regSys4;
        /// <summary>
        /// The defaults 2 and 5 remain for model 4. Any other model overwrites both from required
        /// assembly attributes.
        /// </summary>
        private int _daysFree = 2;
        private int _daysDemo = 5;
        /// <summary>
        /// -1 means "not read". Only non-4 models load it from the engine. The update, video-sites
        /// and profiles checks are blocked only by 0, so -1 and every other value let them run.
        /// </summary>
        private int _remainingUpdateDays = -1;
        /// <summary>
        /// Stays Version1 unless the entry assembly carries AssemblyHDX4VideoSitesVersionAttribute.
        /// </summary>
        private HDX4VIDEOSITESVERSION _HDX4VideoSitesVersion = HDX4VIDEOSITESVERSION.HDX4VideoSitesVersion1;
        #endregion

        #region public methods

        public Ralbevel.Registration.RegSys.RegSys GetRegSys()
        {
            return _regSys;
        }

        public Ralbevel.Registration.RegSys4.RegSys4 GetRegSys4()
        {
            return _regSys4;
        }

        public HDX4VIDEOSITESVERSION HDX4VideoSitesVersion
        {
            get { return _HDX4VideoSitesVersion; }
        }

        #endregion

        #region events

        /// <summary>
        /// Raised after the registration, overview, subscription and email dialogs, and after
        /// CheckRegistration when it showed a dialog.
        /// </summary>
        public delegate void RegistrationClosedEvent();
        public event RegistrationClosedEvent RegistrationClosed;

        /// <summary>
        /// Invoked through ExecuteSubscriptionOpenProject and ExecuteSubscriptionCreateProject with
        /// the number as given.
        /// </summary>
        public delegate void SubscriptionOpenProjectEvent(string number);
        public event SubscriptionOpenProjectEvent SubscriptionOpenProject;

        public delegate void SubscriptionCreateProjectEvent(string number);
        public event SubscriptionCreateProjectEvent SubscriptionCreateProject;

        #endregion

        #region members

        /// <summary>
        /// Chooses which engine every delegating method uses. It is set from
        /// AssemblyEMRegSysVersionAttribute in the constructor.
        /// </summary>
        public EMREGSYSMODEL emRegSysModel;
        private BackgroundWorker bwCurrentVersion;
        private string sUpdateInfoXml;

        /// <summary>
        /// DoWork stores its outcome in the string field below rather than in e.Result, and the
        /// completion handler reads that field.
        /// </summary>
        private BackgroundWorker bwVideoSites;
        private string sVideoSitesVersion;

        /// <summary>
        /// sProfiles first holds the raw FTP download. The completion handler then rewrites it into
        /// a full path.
        /// </summary>
        private BackgroundWorker bwProfiles;
        private string sProfiles;

        /// <summary>
        /// This list is an instance field, and the constructor adds only this object, so the notify
        /// loops reach this object's RegistrationClosed handlers.
        /// </summary>
        private IList<EMApplicationAssembly> lEMApplicationAssemblies = new List<EMApplicationAssembly>();
        #endregion

        #region singleton

        /// <summary>
        /// The first constructor call fills this field, whether it comes from Instance or from the
        /// host.
        /// </summary>
        private static EMApplicationAssembly _EMApplicationAssembly;

        /// <summary>
        /// Non-null while a registration or licence-overview dialog is open. Its Closed handler
        /// sets it back to null.
        /// </summary>
        private EMRegistrationDialog _registrationDialog;

        public static EMApplicationAssembly Instance
        {
            get
            {
                // If the host has not constructed the object first, this builds one with no owner
                // window, so its dialogs are owned through _calledFrom.
                if (_EMApplicationAssembly == null)
                {
                    _EMApplicationAssembly = new EMApplicationAssembly(null, 0, 0);
                }
                return _EMApplicationAssembly;
            }
        }

        #endregion

        #region constructor
        public EMApplicationAssembly(Window owner, int demoDays, int trialDays)
        {
            // The first object built becomes the shared instance. Building a second one asks the
            // WPF application to shut down.
            if (_EMApplicationAssembly == null)
                _EMApplicationAssembly = this;
            else
                Application.Current.Shutdown();

            _owner = owner;

            // Every attribute below is read from the program's entry assembly, not from this
            // library.
            Assembly entryAssembly = Assembly.GetEntryAssembly();

            // Options
            EMApplicationFeatures emApplicationFeatures = Attribute.GetCustomAttribute(entryAssembly, typeof(EMApplicationFeatures)) as EMApplicationFeatures;

            // Without EMApplicationFeatures, both visibility settings on the view model are left
            // as they are.
            if (emApplicationFeatures != null)
            {
                _options = emApplicationFeatures.Options;

                if (_options.HasFlag(Options.HideMessages))
                {
                    EMApplicationViewModel.Instance.MessagesVisibility = Visibility.Hidden;
                }

                if (_options.HasFlag(Options.HideCompanyLogoInDialogHeader))
                {
                    EMApplicationViewModel.Instance.HeaderLogoVisibility = Visibility.Hidden;
                }
            }

            AssemblyEMRegSysVersionAttribute versionAttribute = Attribute.GetCustomAttribute(entryAssembly, typeof(AssemblyEMRegSysVersionAttribute)) as AssemblyEMRegSysVersionAttribute;

            // A missing version attribute shows an error box and requests shutdown. The rest of
            // the constructor still runs with the enum's default model.
            if (versionAttribute == null)
            {
                MessageBox.Show("No valid EMRegSys enabled assembly. Set AssemblyEMRegSysVersionAttribute to either EMRegSysModelVersion4 or EMRegSysModelVersion5", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                Application.Current.Shutdown();
            }
            else
            {
                emRegSysModel = versionAttribute.EMRegSysVersion;
            }

            switch (emRegSysModel)
            {
                // Model 4 keeps the default day counts. It also leaves _remainingUpdateDays at -1,
                // so the update checks stay enabled.
                case EMREGSYSMODEL.EMRegSysModelVersion4:
                    {
                        _regSys4 = Ralbevel.Registration.RegSys4.RegSys4.Instance;
                        break;
                    }
                // Every model other than version 4 lands here. Both day-count attributes are
                // required, and a missing one throws, so construction fails.
                default:
                    {
                        _regSys = Ralbevel.Registration.RegSys.RegSys.Instance;
                        _remainingUpdateDays = _regSys.RemainingUpdateDays;

                        AssemblyEMRegSysFreeDemoDays DaysFreeAttribute = Attribute.GetCustomAttribute(entryAssembly, typeof(AssemblyEMRegSysFreeDemoDays)) as AssemblyEMRegSysFreeDemoDays;
                        if (DaysFreeAttribute == null)
                            throw new Exception("No AssemblyEMRegSysFreeDemoDays attribute set.");
                        _daysFree = DaysFreeAttribute.EMRegSysFreeDemoDays;

                        AssemblyEMRegSysRegisteredDemoDays DaysDemoAttribute = Attribute.GetCustomAttribute(entryAssembly, typeof(AssemblyEMRegSysRegisteredDemoDays)) as AssemblyEMRegSysRegisteredDemoDays;
                        if (DaysDemoAttribute == null)
                            throw new Exception("No AssemblyEMRegSysRegisteredDemoDays attribute set.");
                        _daysDemo = DaysDemoAttribute.EMRegSysRegisteredDemoDays;
                        break;
                    }
            }

            // Optional attribute. Without it, the Version1 default stays.
            AssemblyHDX4VideoSitesVersionAttribute HDX4VideoSitesVersionAttribute = Attribute.GetCustomAttribute(entryAssembly, typeof(AssemblyHDX4VideoSitesVersionAttribute)) as AssemblyHDX4VideoSitesVersionAttribute;

            if (HDX4VideoSitesVersionAttribute != null)
                _HDX4VideoSitesVersion = HDX4VideoSitesVersionAttribute.HDX4VideoSitesVersion;

            bwCurrentVersion = new BackgroundWorker();
            bwCurrentVersion.DoWork += new DoWorkEventHandler(bw_DoWork);
            bwCurrentVersion.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bw_RunWorkerCompleted);

            // The workers are wired once here. CheckVideoSitesAsync and CheckProfilesAsync start
            // them later.
            bwVideoSites = new BackgroundWorker();
            bwVideoSites.DoWork += new DoWorkEventHandler(bw_CheckVideoSites_DoWork);
            bwVideoSites.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bw_CheckVideoSites_RunWorkerCompleted);

            bwProfiles = new BackgroundWorker();
            bwProfiles.DoWork += new DoWorkEventHandler(bw_CheckProfiles_DoWork);
            bwProfiles.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bw_CheckProfiles_RunWorkerCompleted);

            if (!lEMApplicationAssemblies.Contains(this))
                lEMApplicationAssemblies.Add(this);
        }

        #endregion

        #region public methods

        /// <summary>
        /// Does nothing when no handler is attached.
        /// </summary>
        public void ExecuteSubscriptionOpenProject(string number)
        {
            if(SubscriptionOpenProject != null)
                SubscriptionOpenProject(number);
        }

        public void ExecuteSubscriptionCreateProject(string number)
        {
            if (SubscriptionCreateProject != null)
                SubscriptionCreateProject(number);
        }

        /// <summary>
        /// This method and the following feature methods return false, 0 or an empty string without
        /// touching an engine unless the model is version 4, because only then is _regSys4 set.
        /// </summary>
        public bool IsFeatureAvailable(string sFeature)
        {
            if (emRegSysModel != EMREGSYSMODEL.EMRegSysModelVersion4)
                return false;
            return _regSys4.IsFeatureAvailable(sFeature);
        }

        public int GetFeatureInfo(string sFeature)
        {
            if (emRegSysModel != EMREGSYSMODEL.EMRegSysModelVersion4)
                return 0;
            return _regSys4.GetFeatureInfo(sFeature);
        }

        public bool IsFeatureUIDRegistered(string sFeatureName, string sFeatureUID)
        {
            if (emRegSysModel != EMREGSYSMODEL.EMRegSysModelVersion4)
                return false;
            return _regSys4.IsFeatureUIDRegistered(sFeatureName, sFeatureUID);
        }

        public bool RegisterFeatureUID(string sFeatureName, string sFeatureUID)
        {
            if (emRegSysModel != EMREGSYSMODEL.EMRegSysModelVersion4)
                return false;
            return _regSys4.RegisterFeatureUID(sFeatureName, sFeatureUID);
        }

        public int GetNamedFeaturesAvailable(string sFeatureName)
        {
            if (emRegSysModel != EMREGSYSMODEL.EMRegSysModelVersion4)
                return 0;
            return _regSys4.GetNamedFeaturesAvailable(sFeatureName);
        }

        public string GetNamedFeatureValues(string sFeatureName, string sTagValue)
        {
            if (emRegSysModel != EMREGSYSMODEL.EMRegSysModelVersion4)
                return "";
            return _regSys4.GetNamedFeatureValues(sFeatureName, sTagValue);
        }

        public int GetNamedFeaturesTotal(string sFeatureName)
        {
            if (emRegSysModel != EMREGSYSMODEL.EMRegSysModelVersion4)
                return 0;
            return _regSys4.GetNamedFeaturesTotal(sFeatureName);
        }

        public int GetFeatureCountTotal(string feature)
        {
            if (emRegSysModel != EMREGSYSMODEL.EMRegSysModelVersion4)
                return 0;
            return _regSys4.GetFeatureCountTotal(feature);
        }

        public int GetFeatureCountAvailable(string feature)
        {
            if (emRegSysModel != EMREGSYSMODEL.EMRegSysModelVersion4)
                return 0;
            return _regSys4.GetFeatureCountAvailable(feature);
        }


        /// <summary>
        /// The count is passed unchanged to the engine, and the engine's return value comes back as
        /// is.
        /// </summary>
        public int DecrementFeatureCount(string feature, int count)
        {
            if (emRegSysModel != EMREGSYSMODEL.EMRegSysModelVersion4)
                return 0;
            return _regSys4.DecrementFeatureCount(feature, count);
        }

        public int GetFeatureRunsTotal(string feature)
        {
            if (emRegSysModel != EMREGSYSMODEL.EMRegSysModelVersion4)
                return 0;
            return _regSys4.GetFeatureRunsTotal(feature);
        }

        public int GetFeatureRunsAvailable(string feature)
        {
            if (emRegSysModel != EMREGSYSMODEL.EMRegSysModelVersion4)
                return 0;
            return _regSys4.GetFeatureRunsAvailable(feature);
        }

        public int DecrementFeatureRuns(string feature, int count)
        {
            if (emRegSysModel != EMREGSYSMODEL.EMRegSysModelVersion4)
                return 0;
            return _regSys4.DecrementFeatureRuns(feature, count);
        }

        /// <summary>
        /// Returns true when the program may run. The states FULL, PRESS and an active SUBSCRIPTION
        /// return at once, without a dialog and without raising RegistrationClosed. Every path that
        /// shows a dialog reaches the notify loop at the end.
        /// </summary>
        public bool CheckRegistration()
        {
            bool dialogResult = false;

            if (emRegSysModel == EMREGSYSMODEL.EMRegSysModelVersion4)
            {
                if (_regSys4.GetApplicationState() == Ralbevel.Registration.RegSys4.RegSys4.ApplicationState.SUBSCRIPTION && !_regSys4.IsSubscriptionActive())
                {
                    // subscription is over
                    EMSubscriptionDialog subscriptionDialog;

                    // The null last argument means this dialog gets no EMApplicationAssembly,
                    // unlike the one ShowSubscriptionDialog passes.
                    if (_owner == null)
                        subscriptionDialog = new EMSubscriptionDialog(_calledFrom, _daysFree, _daysDemo, emRegSysModel, null);
                    else
                        subscriptionDialog = new EMSubscriptionDialog(_owner, _daysFree, _daysDemo, emRegSysModel, null);

                    // ShowDialog returns bool?. Comparing with true treats both false and null
                    // (closed without a result) as a refusal.
                    // The dialog also closes with true after opening or creating a project, so the
                    // engine must report an active subscription again before the program may run.
                    if (true == subscriptionDialog.ShowDialog() && _regSys4.IsSubscriptionActive())
                        dialogResult = true;
                }
                else if (_regSys4.GetApplicationState() == Ralbevel.Registration.RegSys4.RegSys4.ApplicationState.FULL ||
                         _regSys4.GetApplicationState() == Ralbevel.Registration.RegSys4.RegSys4.ApplicationState.PRESS ||
                         _regSys4.GetApplicationState() == Ralbevel.Registration.RegSys4.RegSys4.ApplicationState.SUBSCRIPTION)
                {
                    return true;
                }
                else
                {
                    // Any other version 4 state, such as UNREGISTERED, shows the registration
                    // dialog. The check passes only if the dialog closes with true.
                    EMRegistrationDialog registrationDialog;
                    if (_owner == null)
                        registrationDialog = new EMRegistrationDialog(_calledFrom, _daysFree, _daysDemo, emRegSysModel);
                    else
                        registrationDialog = new EMRegistrationDialog(_owner, _daysFree, _daysDemo, emRegSysModel);

                    if (true == registrationDialog.ShowDialog())
                        dialogResult = true;
                }
            }
            else  // emRegSysModel != EMREGSYSMODEL.EMRegSysModelVersion4
            {
                // For the older engine, a state value of 0 together with a remaining-update-days
                // value other than 0 passes without a dialog. Otherwise the registration dialog
                // decides.
                if ((int)_regSys.RegState == 0 && _regSys.RemainingUpdateDays != 0)
                    return true;

                EMRegistrationDialog registrationDialog;
                if (_owner == null)
                    registrationDialog = new EMRegistrationDialog(_calledFrom, _daysFree, _daysDemo, emRegSysModel);
                else
                    registrationDialog = new EMRegistrationDialog(_owner, _daysFree, _daysDemo, emRegSysModel);

                if (true == registrationDialog.ShowDialog())
                    dialogResult = true;
            }

            // Runs after either dialog path, whether the user accepted or cancelled.
            foreach (EMApplicationAssembly emApplicationAssembly in lEMApplicationAssemblies)
            {
                if (emApplicationAssembly.RegistrationClosed != null)
                    emApplicationAssembly.RegistrationClosed();
            }

            return dialogResult;
        }

        /// <summary>
        /// SetLight runs before every check, so the notifier always sees this object's current
        /// day counts and model.
        /// </summary>
        public void CheckUpgradeNotifier()
        {
            ((AsyncRegSys)AsyncRegSys.Instance).SetLight(_daysFree, _daysDemo, emRegSysModel);
            ((AsyncRegSys)AsyncRegSys.Instance).GetUpgradeNotifier();
        }

        /// <summary>
        /// Like the upgrade notifier, this hands the current day counts and model to the shared
        /// AsyncRegSys before asking it.
        /// </summary>
        public void CheckServiceNotifier()
        {
            ((AsyncRegSys)AsyncRegSys.Instance).SetLight(_daysFree, _daysDemo, emRegSysModel);
            ((AsyncRegSys)AsyncRegSys.Instance).GetServiceNotifier();
        }

        public void CheckPluginNotifier()
        {
            ((AsyncRegSys)AsyncRegSys.Instance).SetLight(_daysFree, _daysDemo, emRegSysModel);
            ((AsyncRegSys)AsyncRegSys.Instance).GetPluginNotifier();
        }

        /// <summary>
        /// Returns an empty list when there are no teasers. Otherwise it returns exactly two items,
        /// the name and then the buy link of one teaser picked at random.
        /// </summary>
        public IList<string> GetTeaserData()
        {
            var licenseCommands = new EMApplication.Tools.LicenseCommands { Licenses = new(), Teasers = new() };
            licenseCommands.InitLicenses(emRegSysModel);

            IList<string> result = new List<string>();
            if (licenseCommands.Teasers != null && licenseCommands.Teasers.Count > 0)
            {
                // A new Random is created on every call, so each call can pick a different teaser.
                Random random = new Random();
                var teaser = licenseCommands.Teasers[random.Next(licenseCommands.Teasers.Count)];
                result.Add(teaser.Name);
                result.Add(teaser.BuyLink);
            }

            return result;
        }

        /// <summary>
        /// A value of 0 returns false at once. Otherwise the whole check, including any dialog,
        /// runs on the calling thread before this returns.
        /// </summary>
        public bool CheckUpdateAsync()
        {
            return _remainingUpdateDays != 0 && CheckUpdateAsync_Result();
        }

        public void CheckVideoSitesAsync()
        {
            // The IsBusy test makes a call ignored while an earlier check is still running. The
            // version is boxed as the worker argument.
            if (_remainingUpdateDays != 0 && bwVideoSites != null && !bwVideoSites.IsBusy)
                bwVideoSites.RunWorkerAsync(HDX4VideoSitesVersion);
        }

        public void CheckProfilesAsync()
        {
            if (_remainingUpdateDays != 0 && bwProfiles != null && !bwProfiles.IsBusy)
                bwProfiles.RunWorkerAsync();
        }

        /// <summary>
        /// The subscription methods call _regSys4 without checking the model. With any model other
        /// than 4 that field is null, and these calls throw NullReferenceException.
        /// </summary>
        public int GetSubscriptionQuantityAvailable()
        {
            return _regSys4.GetSubscriptionQuantityAvailable();
        }

        public int GetSubscriptionQuantityTotal()
        {
            return _regSys4.GetSubscriptionQuantityTotal();
        }

        /// <summary>
        /// Forwards to the engine's RegisterSubscriptionQuantity with the same two arguments.
        /// </summary>
        public bool RegisterSubscriptionFeature(string number, string name)
        {
            return _regSys4.RegisterSubscriptionQuantity(number, name);
        }

        public bool IsSubscriptionQuantityRemovable(string number)
        {
            return _regSys4.IsSubscriptionQuantityRemovable(number);
        }

        public bool IsSubscriptionQuantityExisting(string number)
        {
            return _regSys4.IsSubscriptionQuantityExisting(number);
        }

        public string GetSubscriptionQuantityFeatures()
        {
            return _regSys4.GetSubscriptionQuantityFeatures();
        }

        public string GetSubscriptionQuantityFeatureNumbers()
        {
            return _regSys4.GetSubscriptionQuantityNumbers();
        }

        #endregion

        #region private methods

        private void bw_DoWork(object sender, DoWorkEventArgs e)
        { }

        private void bw_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        { }

        /// <summary>
        /// Returns true only if the update dialog was shown and closed with true. Every check that
        /// fails returns false with no dialog.
        /// </summary>
        private bool CheckUpdateAsync_Result()
        {
            string sLatestVersion;
            string sMessage;
            string sInstalledVersion;
            bool newerVersion;

            if (emRegSysModel == EMREGSYSMODEL.EMRegSysModelVersion4)
                sUpdateInfoXml = _regSys4.GetUpdateInfoXML();
            else
                sUpdateInfoXml = _regSys.GetUpdateInfoXML();

            sLatestVersion = null;
            sMessage = null;

            // latest version and message from the update info
            try
            {
                // A parse error, or a null XML string, is swallowed by the catch and leaves both
                // the version and the message null.
                XElement updateRoot = XElement.Parse(sUpdateInfoXml);
                // "//UpdateInfo" finds the first UpdateInfo element at any depth. A missing
                // Version or Message child gives "" instead of null.
                XElement updateInfo = updateRoot.XPathSelectElement("//UpdateInfo");

                if (updateInfo != null)
                {
                    sLatestVersion = updateInfo.Element("Version") != null ? updateInfo.Element("Version").Value : "";
                    sMessage = updateInfo.Element("Message") != null ? updateInfo.Element("Message").Value : "";
                }
            }
            catch { }

            // installed version
            sInstalledVersion = null;
            // Reads the installed version from the Version child of the root of Version.xml in the
            // program's base directory.
            string sFilePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Version.xml");

            try
            {
                XmlDocument xmlDocument = new XmlDocument();
                // With no resolver, external DTDs and entities in the file are not fetched.
                xmlDocument.XmlResolver = null;
                xmlDocument.Load(sFilePath);
                XmlElement Root = xmlDocument.DocumentElement;
                sInstalledVersion = Root.SelectSingleNode("Version").InnerText;
            }
            catch
            {
                // A missing file, malformed XML or a missing Version node all end here.
                // newerVersion then stays false.
                sInstalledVersion = null;
            }

            newerVersion = false;

            // Both versions must be present before they are compared. If either is missing, no
            // dialog is shown.
            if (!string.IsNullOrEmpty(sLatestVersion) && !string.IsNullOrEmpty(sInstalledVersion))
                newerVersion = IsNewerVersion(sInstalledVersion, sLatestVersion);

            if (string.IsNullOrEmpty(sMessage))
                return false;

            // The message must begin with "Update" or "Upgrade", and the test is case-sensitive.
            // For example, "Update available" passes but "update available" does not.
            if (!sMessage.StartsWith("Update") && !sMessage.StartsWith("Upgrade"))
                return false;

            if (!newerVersion)
                return false;

            // ShowDialog blocks until the dialog closes, so the result below is final.
            bool? result;
            if (_owner == null)
            {
                EMUpdateDialog updateDialog = new EMUpdateDialog(_calledFrom, _daysFree, _daysDemo, emRegSysModel);
                result = updateDialog.ShowDialog();
            }
            else
            {
                EMUpdateDialog updateDialog = new EMUpdateDialog(_owner, _daysFree, _daysDemo, emRegSysModel);
                result = updateDialog.ShowDialog();
            }

            // A dialog closed without a result (null) counts as false.
            return result.HasValue && result.Value;
        }

        // true if the version "right" is newer than the version "left"
        private bool IsNewerVersion(string left, string right)
        {
            int mayor0, minor0, build0, revision0;
            int mayor1, minor1, build1, revision1;

            // Compares major, then minor, then build, then revision, and stops at the first part
            // that differs. "1.2.10" against "1.3" gives true because 2 < 3. "2.0" against "1.9.9"
            // gives false because 2 > 1. Equal versions give false.
            if (left == null || right == null)
                return false;

            ParseVersion(left, out mayor0, out minor0, out build0, out revision0);
            ParseVersion(right, out mayor1, out minor1, out build1, out revision1);

            if (mayor0 < mayor1)
                return true;
            if (mayor0 != mayor1)
                return false;

            if (minor0 < minor1)
                return true;
            if (minor0 != minor1)
                return false;

            if (build0 < build1)
                return true;
            if (build0 != build1)
                return false;

            return revision0 < revision1;
        }

        /// <summary>
        /// Splits on '.' or ',' into up to four numeric parts. Missing parts stay 0 and parts after
        /// the fourth are ignored. For example, "2,5.17" gives 2, 5, 17, 0. Other characters, such
        /// as a suffix letter, are skipped.
        /// </summary>
        private void ParseVersion(string version, out int mayor, out int minor, out int build, out int revision)
        {
            mayor = 0;
            minor = 0;
            build = 0;
            revision = 0;

            // part counts separators seen so far, plus one. Digits go into the part it names, and
            // once part passes 4 they are dropped.
            int part = 1;
            string str = null;

            for (int i = 0; i < version.Length; i++)
            {
                if (version[i] == ',' || version[i] == '.')
                {
                    part++;
                    // Clearing the buffer makes each part start a fresh number.
                    str = null;
                    continue;
                }
                // Only separators reset the buffer, so digits on both sides of a skipped character
                // join. For example, "1.4b2" gives a minor of 42.
                if (!char.IsDigit(version[i]))
                    continue;

                // Each new digit reconverts the whole buffer. A digit run longer than an int can
                // hold makes Convert.ToInt32 throw OverflowException, and no try block here
                // catches it.
                str += version[i];

                if (part == 1)
                    mayor = Convert.ToInt32(str, 10);
                if (part == 2)
                    minor = Convert.ToInt32(str, 10);
                if (part == 3)
                    build = Convert.ToInt32(str, 10);
                if (part == 4)
                    revision = Convert.ToInt32(str, 10);
            }
        }

        #region VideoSites

        /// <summary>
        /// Runs on a worker thread. A null argument falls back to Version1.
        /// </summary>
        private void bw_CheckVideoSites_DoWork(object sender, DoWorkEventArgs e)
        {
            HDX4VIDEOSITESVERSION videoSitesVersion = HDX4VIDEOSITESVERSION.HDX4VideoSitesVersion1;

            if (e.Argument != null)
                videoSitesVersion = (HDX4VIDEOSITESVERSION)e.Argument;

            VideoSitesVersion versionCheck = new VideoSitesVersion(videoSitesVersion);

            // A failed check stores null, and the completion handler then shows no dialog.
            if (versionCheck.VersionCheck())
                sVideoSitesVersion = versionCheck.sServerVersion;
            else
                sVideoSitesVersion = null;
        }

        /// <summary>
        /// BackgroundWorker raises this on the thread that started it, which is the UI thread for a
        /// WPF caller, so a dialog can be opened here.
        /// </summary>
        private void bw_CheckVideoSites_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Cancelled)
                return;

            ShowVideoSitesUpdate();
        }

        private void ShowVideoSitesUpdate()
        {
            if (sVideoSitesVersion != null)
            {
                EMVideoSitesDialog videoSitesDialog = new EMVideoSitesDialog(_owner, _daysFree, _daysDemo, _HDX4VideoSitesVersion);
                videoSitesDialog.ShowDialog();
            }
        }

        #endregion

        #region LoadFeatures

        /// <summary>
        /// Reads the feature address and the live-server user and password through AppHelper,
        /// passing both the local-machine and the current-user registry hives. It then downloads
        /// the file at that address over FTP.
        /// </summary>
        private void bw_CheckProfiles_DoWork(object sender, DoWorkEventArgs e)
        {
            string FTP_Address = Ralbevel.ApplicationUtils.AppHelper.Instance.GetRegistryString("", "EMRegSysFeatures", null, Registry.LocalMachine, Registry.CurrentUser);
            string FTP_UserName = Ralbevel.ApplicationUtils.AppHelper.Instance.GetRegistryString("", "LiveServerUser", null, Registry.LocalMachine, Registry.CurrentUser);
            string FTP_Password = Ralbevel.ApplicationUtils.AppHelper.Instance.GetRegistryString("", "LiveServerPassword", null, Registry.LocalMachine, Registry.CurrentUser);

            string FTP_Url = FTP_Address;
            string sBinRead = null;

            // remove trailing slashes
            while (FTP_Url.EndsWith(@"/"))
                FTP_Url = FTP_Url.Remove(FTP_Url.LastIndexOf(@"/"));

            // WebRequest.Create sits outside the try, so an address that is not a valid URI throws
            // on the worker thread.
            FtpWebRequest request = (FtpWebRequest)WebRequest.Create(FTP_Url);

            request.Credentials = new NetworkCredential(FTP_UserName, FTP_Password);
            request.Method = WebRequestMethods.Ftp.DownloadFile;

            FtpWebResponse response = null;

            // Any network or login failure is swallowed, and sProfiles ends up null.
            try
            {
                response = (FtpWebResponse)request.GetResponse();
                StreamReader sourceStream = new StreamReader(response.GetResponseStream());
                sBinRead = sourceStream.ReadToEnd();
            }
            catch { }
            finally
            {
                // closing the response closes the stream that the reader reads
                if (response != null)
                    response.Close();
            }

            sProfiles = sBinRead;
        }

        /// <summary>
        /// Does nothing for a null or empty download. Otherwise it turns the downloaded name into a
        /// full path under the feature address.
        /// </summary>
        private void bw_CheckProfiles_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (sProfiles == null || sProfiles.Length < 1)
                return;

            // Strips one leading and one trailing "##" marker. For example, "##file.xml##" becomes
            // "file.xml".
            if (sProfiles.StartsWith("##"))
                sProfiles = sProfiles.Remove(0, 2);

            if (sProfiles.EndsWith("##"))
                sProfiles = sProfiles.Remove(sProfiles.LastIndexOf("##"), 2);

            string FTP_Address = Ralbevel.ApplicationUtils.AppHelper.Instance.GetRegistryString("", "EMRegSysFeatures", null, Registry.LocalMachine, Registry.CurrentUser);
            string FTP_UserName = Ralbevel.ApplicationUtils.AppHelper.Instance.GetRegistryString("", "LiveServerUser", null, Registry.LocalMachine, Registry.CurrentUser);
            string FTP_Password = Ralbevel.ApplicationUtils.AppHelper.Instance.GetRegistryString("", "LiveServerPassword", null, Registry.LocalMachine, Registry.CurrentUser);

            // All three values are decrypted before any is assigned. If any decryption throws, all
            // three keep their registry values.
            try
            {
                string sAddress = Encryption.DecryptString(FTP_Address, "DECRYPTION_KEY_PLACEHOLDER");
                string sUserName = Encryption.DecryptString(FTP_UserName, "DECRYPTION_KEY_PLACEHOLDER");
                string sPassword = Encryption.DecryptString(FTP_Password, "DECRYPTION_KEY_PLACEHOLDER");

                FTP_Address = sAddress;
                FTP_UserName = sUserName;
                FTP_Password = sPassword;
            }
            catch { }

            string sBasePath = FTP_Address;

            if (!FTP_Address.EndsWith(@"/"))
                sBasePath = FTP_Address + @"/";

            sProfiles = sBasePath + sProfiles;

            ShowProfilesDialogIfAvailable();
        }

        /// <summary>
        /// Opens the profiles dialog with the finished path, passing _owner even when it is null.
        /// </summary>
        private void ShowProfilesDialogIfAvailable()
        {
            if (sProfiles != null)
            {
                EMProfilesDialog profilesDialog = new EMProfilesDialog(_owner, _daysFree, _daysDemo, sProfiles);
                profilesDialog.ShowDialog();
            }
        }

        #endregion

        #endregion

        #region dialogs

        public void ShowUpgradeDialog()
        {
            if (_owner == null)
            {
                EMUpgradeDialog upgradeDialog = new EMUpgradeDialog(_calledFrom);
                upgradeDialog.ShowDialog();
            }
            else
            {
                EMUpgradeDialog upgradeDialog = new EMUpgradeDialog(_owner);
                upgradeDialog.ShowDialog();
            }
        }

        /// <summary>
        /// The guard on _registrationDialog keeps a second call from opening another dialog while
        /// one is open.
        /// </summary>
        public void ShowRegistrationDialog()
        {
            // only one registration dialog at a time
            if (_registrationDialog != null)
                return;

            if (_owner == null)
                _registrationDialog = new EMRegistrationDialog(_calledFrom, _daysFree, _daysDemo, emRegSysModel);
            else
                _registrationDialog = new EMRegistrationDialog(_owner, _daysFree, _daysDemo, emRegSysModel);

            // The handler is attached before ShowDialog, which blocks until the window closes. The
            // field is therefore null again by the time the notify loop runs.
            _registrationDialog.Closed += new EventHandler(delegate(object sender, EventArgs e)
            {
                _registrationDialog = null;
            });

            _registrationDialog.ShowDialog();

            foreach (EMApplicationAssembly emApplicationAssembly in lEMApplicationAssemblies)
            {
                if (emApplicationAssembly.RegistrationClosed != null)
                    emApplicationAssembly.RegistrationClosed();
            }
        }

        /// <summary>
        /// Same flow as ShowRegistrationDialog, but it opens the dialog in overview mode with the
        /// optional extra message. It shares the same guard field, so the two dialogs never open
        /// together.
        /// </summary>
        public void ShowLicenseOverview(string sAdditionalMessage = null)
        {
            // only one registration dialog at a time
            if (_registrationDialog != null)
                return;

            if (_owner == null)
                _registrationDialog = new EMRegistrationDialog(_calledFrom, _daysFree, _daysDemo, emRegSysModel, showAsOverview: true, additionalMessage: sAdditionalMessage);
            else
                _registrationDialog = new EMRegistrationDialog(_owner, _daysFree, _daysDemo, emRegSysModel, showAsOverview: true, additionalMessage: sAdditionalMessage);

            _registrationDialog.Closed += new EventHandler(delegate(object sender, EventArgs e)
            {
                _registrationDialog = null;
            });

            _registrationDialog.ShowDialog();

            foreach (EMApplicationAssembly emApplicationAssembly in lEMApplicationAssemblies)
            {
                if (emApplicationAssembly.RegistrationClosed != null)
                    emApplicationAssembly.RegistrationClosed();
            }
        }

        /// <summary>
        /// Passes this object to the dialog, unlike CheckRegistration, which passes null.
        /// </summary>
        public void ShowSubscriptionDialog()
        {
            if (_owner == null)
            {
                EMSubscriptionDialog subscriptionDialog = new EMSubscriptionDialog(_calledFrom, _daysFree, _daysDemo, emRegSysModel,this);
                subscriptionDialog.ShowDialog();
            }
            else
            {
                EMSubscriptionDialog subscriptionDialog = new EMSubscriptionDialog(_owner, _daysFree, _daysDemo, emRegSysModel,this);
                subscriptionDialog.ShowDialog();
            }

            foreach (EMApplicationAssembly emApplicationAssembly in lEMApplicationAssemblies)
            {
                if (emApplicationAssembly.RegistrationClosed != null)
                    emApplicationAssembly.RegistrationClosed();
            }
        }

        /// <summary>
        /// The registration dialog opens only when the email dialog closes with true. It receives
        /// the serial from that dialog.
        /// </summary>
        public void ShowEmailRegistrationDialog(string message)
        {
            // EmailRegistrationDialog is shown before the registration dialog
            // After dialog is finished, redirect to registration dialog
            if (_owner == null)
            {
                EMRegistrationEmailDialog reg = new EMRegistrationEmailDialog(_calledFrom, emRegSysModel, message, true);
                bool? result_Email = reg.ShowDialog();
                if (result_Email == true)
                {
                    EMRegistrationDialog registerDialog = new EMRegistrationDialog(_calledFrom, _daysFree, _daysDemo, emRegSysModel, reg.SERIAL, true);
                    registerDialog.ShowDialog();
                }
            }
            else
            {
                EMRegistrationEmailDialog reg = new EMRegistrationEmailDialog(_owner, emRegSysModel, message, true);
                bool? result_Email = reg.ShowDialog();
                if (result_Email == true)
                {
                    EMRegistrationDialog registerDialog = new EMRegistrationDialog(_owner, _daysFree, _daysDemo, emRegSysModel, reg.SERIAL, true);
                    registerDialog.ShowDialog();
                }
            }

            foreach (EMApplicationAssembly emApplicationAssembly in lEMApplicationAssemblies)
            {
                if (emApplicationAssembly.RegistrationClosed != null)
                    emApplicationAssembly.RegistrationClosed();
            }
        }

        /// <summary>
        /// Replaces each "%Method(arg)%" token with the result of calling that public method on the
        /// active engine, with a single string argument. For example, "%GetX( a, b )%" calls
        /// GetX("a,b"), because every space and parenthesis is removed. A token that names no
        /// public method, or whose result is null, stays in the text.
        /// </summary>
        public object CallEmRegSysReflection(string value)
        {
            // A null input is returned unchanged.
            if (value == null)
                return value;

            string sNewValue = value;

            // The lazy pattern pairs each % with the next one. For example, "%A(x)% and %B%"
            // yields two tokens, and "%%" yields an empty token whose empty command name finds no
            // method.
            MatchCollection objMatchCollection = Regex.Matches(sNewValue, @"%.*?%");

            for (int iCount = 0; iCount < objMatchCollection.Count; iCount++)
            {
                string replValue = objMatchCollection[iCount].Value;
                replValue = replValue.Replace("%%", "");
                replValue = replValue.Replace("%", "");

                // The command is the text before the first "(" with spaces removed. The parameter
                // is the text from the first "(" to the last ")".
                string sCommand = Regex.Match(replValue, @"^[^(]+").Value.Replace(" ", "");
                string sParameter = Regex.Match(replValue, @"\(.*\)").Value.Replace(" ", "").Replace("(", "").Replace(")", "");

                MethodInfo methodInfo;
                object methodResult;

                // A public method with that name but a different parameter count makes Invoke
                // throw. A name with several overloads makes GetMethod throw.
                if (emRegSysModel == EMREGSYSMODEL.EMRegSysModelVersion4)
                {
                    methodInfo = _regSys4.GetType().GetMethod(sCommand);
                    methodResult = methodInfo != null ? methodInfo.Invoke(_regSys4, new object[] { sParameter }) : null;
                }
                else
                {
                    methodInfo = _regSys.GetType().GetMethod(sCommand);
                    methodResult = methodInfo != null ? methodInfo.Invoke(_regSys, new object[] { sParameter }) : null;
                }

                // Replace swaps every copy of the token text at once. A repeated token is filled
                // on its first match, and later matches find nothing left to change.
                if (methodResult != null)
                    sNewValue = sNewValue.Replace(objMatchCollection[iCount].Value, methodResult.ToString());
            }

            return sNewValue;
        }

        public void ShowUpdateDialog()
        {
            if (_owner == null)
            {
                EMUpdateDialog updateDialog = new EMUpdateDialog(_calledFrom, _daysFree, _daysDemo, emRegSysModel);
                updateDialog.ShowDialog();
            }
            else
            {
                EMUpdateDialog updateDialog = new EMUpdateDialog(_owner, _daysFree, _daysDemo, emRegSysModel);
                updateDialog.ShowDialog();
            }
        }


        public void ShowAboutDialog()
        {
            if (_owner == null)
            {
                EMAboutDialog aboutDialog = new EMAboutDialog(_calledFrom, _daysFree, _daysDemo, emRegSysModel, _HDX4VideoSitesVersion);
                aboutDialog.ShowDialog();
            }
            else
            {
                EMAboutDialog aboutDialog = new EMAboutDialog(_owner, _daysFree, _daysDemo, emRegSysModel, _HDX4VideoSitesVersion);
                aboutDialog.ShowDialog();
            }
        }

        public void ShowAboutDialogEx(bool showPortalParser, bool showLICENSEKey, bool showLICENSEDate)
        {
            if (_owner == null)
            {
                EMAboutDialog aboutDialog = new EMAboutDialog(_calledFrom, _daysFree, _daysDemo, emRegSysModel, _HDX4VideoSitesVersion);
                if (false == showPortalParser)
                {
                    aboutDialog.panelParser.Visibility = System.Windows.Visibility.Collapsed;
                }
                if (false == showLICENSEKey)
                {
                    aboutDialog.panelSerial.Visibility = System.Windows.Visibility.Collapsed;
                }
                if (false == showLICENSEDate)
                {
                    aboutDialog.panelDate.Visibility = System.Windows.Visibility.Collapsed;
                }
                aboutDialog.ShowDialog();
            }
            else
            {
                EMAboutDialog aboutDialog = new EMAboutDialog(_owner, _daysFree, _daysDemo, emRegSysModel, _HDX4VideoSitesVersion);
                if (false == showPortalParser)
                {
                    aboutDialog.panelParser.Visibility = System.Windows.Visibility.Collapsed;
                }
                if (false == showLICENSEKey)
                {
                    aboutDialog.panelSerial.Visibility = System.Windows.Visibility.Collapsed;
                }
                if (false == showLICENSEDate)
                {
                    aboutDialog.panelDate.Visibility = System.Windows.Visibility.Collapsed;
                }
                aboutDialog.ShowDialog();
            }
        }

        /// <summary>
        /// Uses the same owner fallback as the other dialogs, passing the configured video-sites
        /// version.
        /// </summary>
        public void ShowVideoSitesDialog()
        {
            if (_owner == null)
            {
                EMVideoSitesDialog videoSitesDialog = new EMVideoSitesDialog(_calledFrom, _daysFree, _daysDemo, HDX4VideoSitesVersion);
                videoSitesDialog.ShowDialog();
            }
            else
            {
                EMVideoSitesDialog videoSitesDialog = new EMVideoSitesDialog(_owner, _daysFree, _daysDemo, HDX4VideoSitesVersion);
                videoSitesDialog.ShowDialog();
            }
        }

        /// <summary>
        /// Passes sProfiles as it stands. That is null before any profiles check, the raw download
        /// while a check is in progress, and the full path after one finishes.
        /// </summary>
        public void ShowProfilesDialog()
        {
            EMProfilesDialog profilesDialog = new EMProfilesDialog(_owner, _daysFree, _daysDemo, sProfiles);
            profilesDialog.ShowDialog();
        }

        /// <summary>
        /// Returns the dialog's own result. That result is null when the dialog closes without one.
        /// </summary>
        public bool? ShowMessageDialog(string message, EMMessageDialogButtons buttonflags, EMMessageBoxImage messageBoxImage = EMMessageBoxImage.Information)
        {
            if (_owner == null)
            {
                EMMessageDialog messageBox = new EMMessageDialog(_calledFrom, message, buttonflags, messageBoxImage);
                return messageBox.ShowDialog();
            }
            else
            {
                EMMessageDialog messageBox = new EMMessageDialog(_owner, message, buttonflags, messageBoxImage);
                return messageBox.ShowDialog();
            }

        }

        #endregion

        #region registration state

        /// <summary>
        /// Checks the engine field instead of the model and returns the engine's integer as a
        /// double. It returns 0 when the version 4 engine is absent.
        /// </summary>
        public double GetFeature(string feature)
        {
            if (_regSys4 == null)
            {
                return 0;
            }
            return _regSys4.GetFeatureInfo(feature);
        }

        /// <summary>
        /// Returns 0 when the older engine is absent, which is the case for model 4.
        /// </summary>
        public double GetFeatureFlags()
        {
            if (_regSys == null)
            {
                return 0;
            }
            return _regSys.FeatureFlags;
        }

        /// <summary>
        /// When the older engine is absent, this reports UNREGISTERED.
        /// </summary>
        public Ralbevel.Registration.RegSys.RegSys.RegStates GetRegistrationState()
        {
            if (_regSys == null)
            {
                return Ralbevel.Registration.RegSys.RegSys.RegStates.UNREGISTERED;
            }
            return _regSys.RegState;
        }

        /// <summary>
        /// When the version 4 engine is absent, this reports UNREGISTERED.
        /// </summary>
        public Ralbevel.Registration.RegSys4.RegSys4.ApplicationState GetRegistrationAppState()
        {
            if (_regSys4 == null)
            {
                return Ralbevel.Registration.RegSys4.RegSys4.ApplicationState.UNREGISTERED;
            }
            return _regSys4.GetApplicationState();
        }

        #endregion
    }

    #endregion
}
