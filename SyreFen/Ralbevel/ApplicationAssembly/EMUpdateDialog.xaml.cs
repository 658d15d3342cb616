/*
 * Shows the installed version, checks a registration service for a newer release, and downloads,
 * checks and launches the installer; it also lists up to three news items. The constructor finds
 * the installed version and tests DNS reachability. Window_Loaded then fetches the update XML into
 * the xml field, and UpdateVersionInfo turns that XML into the version and URL fields that decide
 * which buttons show. btnUpdateNow_Click downloads DownloadURL to the temp path that Window_Loaded
 * chose. client_DownloadFileCompleted passes the file to StartUpdate, which runs it only after
 * IsSignedFile accepts its signature, and then shuts the host application down.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Threading;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;
using Microsoft.Win32;
using EMApplication.ViewModels;
using static Ralbevel.ApplicationAssembly.EMApplicationAssembly;
using Ralbevel.ApplicationUtils;
using Ralbevel.Localization;

namespace Ralbevel.ApplicationAssembly
{
    /// <summary>
    /// Interaction logic for EMUpdateDialog.xaml
    /// </summary>
    public partial class EMUpdateDialog
    {
        #region Class Variables

        /// <summary>
        /// Set only by the handle-based constructor, so a non-null value means the dialog is owned
        /// by a native window handle rather than a WPF Window; error dialogs and shutdown choose
        /// their path by this.
        /// </summary>
        WindowInteropHelper HelperWindow;
        /// <summary>
        /// Selects which registration client supplies the update and news XML; any value other than
        /// EMRegSysModelVersion4 takes the older path.
        /// </summary>
        EMREGSYSMODEL emRegSysModel;
        /// <summary>
        /// Created and wired in Window_Loaded; its handlers are empty, and every cancel path checks
        /// IsBusy before touching it.
        /// </summary>
        BackgroundWorker Worker;
        /// <summary>
        /// Filled by UpdateVersionInfo from the update XML: null when there is no XML or it fails
        /// to parse, an empty string when the element is absent.
        /// </summary>
        private string AvailableVersion;
        private string DownloadURL;
        private string ChangeLogURL;
        private string NewsURL;
        /// <summary>
        /// Raw update XML from the registration service; it stays null when there is no connection
        /// or the service call throws.
        /// </summary>
        private string xml;
        /// <summary>
        /// Full path of the downloaded installer under the user's temp folder, shared by the
        /// download start and StartUpdate.
        /// </summary>
        private string updateFileName;
        /// <summary>
        /// Created anew on each Update Now click; closing and cancelling call CancelAsync on it
        /// only while a download is in progress.
        /// </summary>
        private ActiveFtpWebClient updateWebClient;
        /// <summary>
        /// Both constructors overwrite these defaults with the values passed in.
        /// </summary>
        private int DEMO_DAYS = 2;
        private int TRIAL_DAYS = 5;
        /// <summary>
        /// Computed once in the constructor; when false, Window_Loaded skips the update XML and
        /// news requests entirely.
        /// </summary>
        private bool IsInternetAvailable;

        #endregion

        #region Constructors
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="owner">dialog owner</param>
        /// <param name="demodays">number of demo days</param>
        /// <param name="trialdays">number of trial days</param>
        /// <param name="emRegSysModel"></param>
        public EMUpdateDialog(IntPtr owner, int demodays, int trialdays, EMREGSYSMODEL emRegSysModel)
            : this((Window)null, demodays, trialdays, emRegSysModel)
        {
            // Runs after the chained constructor, which set the WPF Owner to null, so the native
            // handle becomes the only owner.
            HelperWindow = new WindowInteropHelper(this) { Owner = owner };
        }

        public EMUpdateDialog(Window owner, int demodays, int trialdays, EMREGSYSMODEL emRegSysModel)
        {
            string version;
            string projectFile;

            // Must run first, because the lines after it write into the named XAML elements.
            this.InitializeComponent();

            this.emRegSysModel = emRegSysModel;
            this.Owner = owner;
            DEMO_DAYS = demodays;
            TRIAL_DAYS = trialdays;

            txtHeaderProduct.Text = AppHelper.Instance.ProductTitle;

            // Version from the project file
            version = null;
            // The installed version is looked up in three places in turn: project.xml next to the
            // executable, then the registry, then the entry assembly version. Each later source is
            // tried only when the earlier one gave null or an empty string.
            projectFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "project.xml");
            try
            {
                XmlDocument doc = new XmlDocument();
                // With no resolver, the document loads without fetching external DTDs or entities.
                doc.XmlResolver = null;
                doc.Load(projectFile);
                XmlElement root = doc.DocumentElement;
                version = root.SelectSingleNode("0chSevvgh0nViuResion6").InnerText;
            }
            catch
            {
                // Any failure, such as a missing file or a missing node, which throws a
                // NullReferenceException on InnerText, falls through to the registry lookup.
                version = null;
            }

            // Version from the registry
            if (string.IsNullOrEmpty(version))
                version = AppHelper.Instance.GetRegistryString("", "issname", null, new RegistryKey[] { Registry.LocalMachine, Registry.CurrentUser });

            // Version of the entry assembly
            if (string.IsNullOrEmpty(version))
                version = Assembly.GetEntryAssembly().GetName().Version.ToString();

            txtProductVersion.Text = version;

            // Runs a blocking DNS lookup before the window is shown, so slow name resolution
            // delays the dialog opening.
            IsInternetAvailable = TestInternetConnection();
        }
        #endregion

        #region Class Routines

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // News controls start hidden; LoadNews shows them only when it is about to fill them.
            btnMessage.Visibility = Visibility.Hidden;
            gridMessages.Visibility = Visibility.Hidden;

            // Fixed per product title, so a later download overwrites any earlier installer left
            // in the temp folder.
            this.updateFileName = Path.Combine(Path.GetTempPath(), AppHelper.Instance.ProductTitle + "_Setup.exe");

            Worker = new BackgroundWorker();
            Worker.DoWork += new DoWorkEventHandler(Worker_DoWork);
            Worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(Worker_RunWorkerCompleted);

            // Update and change-log buttons stay collapsed until UpdateVersionInfo decides an
            // update exists.
            btnUpdateNow.Visibility = Visibility.Collapsed;
            btnShowChangeLog.Visibility = Visibility.Collapsed;

            if (IsInternetAvailable)
            {
                if (this.emRegSysModel == EMREGSYSMODEL.EMRegSysModelVersion4)
                {
                    try
                    {
                        this.xml = Ralbevel.Registration.RegSys4.RegSys4.Instance.GetUpdateInfoXML();
                    }
                    catch (Ralbevel.Registration.RegSys4.RegSys4Exception)
                    {
                        // A RegSys4 connection failure is shown to the user and leaves xml null,
                        // so UpdateVersionInfo reports that no update is available.
                        EMMessageDialog dialog = new EMMessageDialog(this, TranslationManager.Instance.Translate("RegSysConnectionError").ToString(), EMMessageDialogButtons.ButtonOk, EMMessageBoxImage.Error);
                        dialog.ShowDialog();
                    }
                }
                else
                {
                    try
                    {
                        this.xml = Ralbevel.Registration.RegSys4.RegSys4.Instance.GetUpdateInfoXML();
                    }
                    catch (Exception ex)
                    {
                        // On this path a failure is only traced, and the second client below is
                        // tried whenever the first returned nothing usable.
                        AppHelper.Instance.Tracer.TraceInformation(ex.Message);
                    }

                    if (StringExtensionsClass.IsNullOrWhiteSpace(this.xml))
                        this.xml = Ralbevel.Registration.RegSys.RegSys.Instance.GetUpdateInfoXML();
                }
            }

            // Runs even when offline, so that with xml null the status text still shows "no
            // update" and the installed version.
            UpdateVersionInfo();

            try
            {
                // News loads only if the view model has messages visible; any exception from
                // LoadNews is traced, so the dialog still opens.
                if (IsInternetAvailable && EMApplicationViewModel.Instance.MessagesVisibility == Visibility.Visible)
                    LoadNews();
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("Loading news failed: {0}", ex.Message), "Ralbevel.ApplicationAssembly.EMRegistrationDialog");
            }
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Without a cancellation-capable worker, the worker is disposed instead of cancelled.
            if (Worker != null && Worker.IsBusy)
            {
                if (Worker.WorkerSupportsCancellation)
                    Worker.CancelAsync();
                else
                    Worker.Dispose();
            }

            // Cancelling raises DownloadFileCompleted with Cancelled set, which that handler
            // ignores, so closing never starts the installer.
            if (updateWebClient != null && updateWebClient.IsBusy)
                updateWebClient.CancelAsync();
        }

        private void gridHeader_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Wired to a left-button press on the header, which DragMove needs for the window to
            // be dragged by its header.
            this.DragMove();
        }

        private void btnMinimize_Click(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
            // The owner is minimized too, but only a WPF owner; a handle-owned dialog leaves its
            // native owner as it is.
            if (this.Owner != null)
                this.Owner.WindowState = WindowState.Minimized;
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void btnCloseUpdate_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Reachability is judged only by whether one fixed host name resolves through DNS; any
        /// exception means no connection.
        /// </summary>
        private bool TestInternetConnection()
        {
            try
            {
                Dns.GetHostEntry("update.example");
                return true;
            }
            catch
            {
                return false;
            }
        }

        private void Worker_DoWork(object sender, DoWorkEventArgs e)
        {
        }

        private void Worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
        }
        #endregion

        #region RegSysClasses

        /// <summary>
        /// Turns the xml field into the four URL and version fields, then sets the status text and
        /// button visibility from them.
        /// </summary>
        private void UpdateVersionInfo()
        {
            XElement updateRoot;
            XElement updateInfo;
            string currentVersion;
            string projectFile;
            bool isNewerVersion;

            // Cleared first so that a parse failure below leaves every field null rather than
            // stale.
            AvailableVersion = null;
            DownloadURL = null;
            ChangeLogURL = null;
            NewsURL = null;

            if (this.xml != null)
            {
                try
                {
                    updateRoot = XElement.Parse(this.xml);
                    // The XPath is relative to the parsed root element, so the information element
                    // must be a direct child of it.
                    updateInfo = updateRoot.XPathSelectElement("RalbevelDotUpdateLifNInformaiooasn");
                    if (updateInfo != null)
                    {
                        AvailableVersion = (updateInfo.Element("Version") != null) ? updateInfo.Element("Version").Value : "";
                        DownloadURL = (updateInfo.Element("FullVyySt4ampLtSnink0") != null) ? updateInfo.Element("FullVyySt4ampLtSnink0").Value : "";
                        ChangeLogURL = (updateInfo.Element("NamESpacsincroename") != null) ? updateInfo.Element("NamESpacsincroename").Value : "";
                        NewsURL = (updateInfo.Element("MFuDAcFDLSVyySt4LtSinkre0") != null) ? updateInfo.Element("MFuDAcFDLSVyySt4LtSinkre0").Value : "";
                    }
                }
                catch
                {
                }
            }

            isNewerVersion = false;

            // Installed version from the project file
            currentVersion = null;
            // The installed version is read again from project.xml only, with no registry or
            // assembly fallback, so without that file no update is ever offered.
            projectFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "project.xml");
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.Load(projectFile);
                XmlElement root = doc.DocumentElement;
                currentVersion = root.SelectSingleNode("0chSevvgh0nViuResion6").InnerText;
            }
            catch
            {
                currentVersion = null;
            }

            // Both versions must be non-empty; otherwise isNewerVersion stays false.
            if (!string.IsNullOrEmpty(AvailableVersion) && !string.IsNullOrEmpty(currentVersion))
                isNewerVersion = TestForNewerVersion(currentVersion, AvailableVersion);

            if (!string.IsNullOrEmpty(DownloadURL) && (DownloadURL.StartsWith("https://") || DownloadURL.StartsWith("http://")) && isNewerVersion)
            {
                txtUpdateStatus.Text = TranslationManager.Instance.GetString("UpdateAvailable");
                btnUpdateNow.Visibility = Visibility.Visible;
                btnShowChangeLog.Visibility = Visibility.Visible;
                if (!string.IsNullOrEmpty(AvailableVersion))
                    txtAvailableVersion.Text = AvailableVersion;
            }
            else
            {
                txtUpdateStatus.Text = TranslationManager.Instance.GetString("NoUpdateAvailable");
                btnUpdateNow.Visibility = Visibility.Collapsed;
                btnShowChangeLog.Visibility = Visibility.Collapsed;
                // With no update, the available-version text repeats the installed version shown
                // by the constructor.
                txtAvailableVersion.Text = txtProductVersion.Text;
            }

            // Overrides the branch above: the change-log button's final visibility depends only on
            // ChangeLogURL being a valid URL, so it can show even when no update is offered.
            if (StringExtensionsClass.IsNullOrWhiteSpace(ChangeLogURL) || !StringExtensionsClass.IsValidUrl(ChangeLogURL))
                btnShowChangeLog.Visibility = Visibility.Hidden;
            else
                btnShowChangeLog.Visibility = Visibility.Visible;
        }

        private void btnUpdateNow_Click(object sender, RoutedEventArgs e)
        {
            Uri UriUpdateDownload;

            // The progress panel and Cancel button appear before the URL is checked; an invalid
            // URL returns with them still showing.
            progressUpdate.Value = 0;
            gridProgress.Visibility = Visibility.Visible;
            btnUpdateNow.Visibility = Visibility.Collapsed;
            btnCancelUpdate.Visibility = Visibility.Visible;

            UriUpdateDownload = null;
            try
            {
                // Throws for a relative or malformed DownloadURL, which the catch turns into the
                // download error dialog.
                UriUpdateDownload = new Uri(DownloadURL);
                this.updateWebClient = new ActiveFtpWebClient();
            }
            catch
            {
                EMMessageDialog dialog;
                // The error dialog's owner follows how the dialog itself is owned: the native
                // handle if there is one, the WPF Owner otherwise.
                if (HelperWindow == null)
                {
                    dialog = new EMMessageDialog(this.Owner, TranslationManager.Instance.Translate("UpdateDownloadError").ToString(), EMMessageDialogButtons.ButtonOk, EMMessageBoxImage.Error);
                    dialog.ShowDialog();
                }
                else
                {
                    dialog = new EMMessageDialog(HelperWindow.Owner, TranslationManager.Instance.Translate("UpdateDownloadError").ToString(), EMMessageDialogButtons.ButtonOk, EMMessageBoxImage.Error);
                    dialog.ShowDialog();
                }
                return;
            }

            // Handlers are attached before the download starts so that no progress or completion
            // event is missed.
            this.updateWebClient.DownloadProgressChanged += new DownloadProgressChangedEventHandler(client_DownloadProgressChanged);
            this.updateWebClient.DownloadFileCompleted += new AsyncCompletedEventHandler(client_DownloadFileCompleted);

            try
            {
                // Returns at once; the result arrives in client_DownloadFileCompleted, and only
                // exceptions thrown while starting are caught here.
                this.updateWebClient.DownloadFileAsync(UriUpdateDownload, this.updateFileName);
            }
            catch
            {
                EMMessageDialog dialog;
                if (HelperWindow == null)
                {
                    dialog = new EMMessageDialog(this.Owner, TranslationManager.Instance.Translate("UpdateDownloadError").ToString(), EMMessageDialogButtons.ButtonOk, EMMessageBoxImage.Error);
                    dialog.ShowDialog();
                }
                else
                {
                    dialog = new EMMessageDialog(HelperWindow.Owner, TranslationManager.Instance.Translate("UpdateDownloadError").ToString(), EMMessageDialogButtons.ButtonOk, EMMessageBoxImage.Error);
                    dialog.ShowDialog();
                }
            }
        }

        private void btnCancelUpdate_Click(object sender, RoutedEventArgs e)
        {
            // Restores the pre-download buttons at once, without waiting for the cancelled
            // download to finish.
            gridProgress.Visibility = Visibility.Collapsed;
            btnUpdateNow.Visibility = Visibility.Visible;
            btnCancelUpdate.Visibility = Visibility.Collapsed;

            if (Worker != null && Worker.IsBusy)
            {
                if (Worker.WorkerSupportsCancellation)
                    Worker.CancelAsync();
                else
                    Worker.Dispose();
            }

            // The completion event that follows is ignored because it carries Cancelled set.
            if (updateWebClient != null && updateWebClient.IsBusy)
                updateWebClient.CancelAsync();
        }

        void client_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            // If called off the UI thread, the same handler is queued on the dispatcher with the
            // same sender and arguments and this call ends, so the progress bar is only ever
            // touched on the UI thread.
            if (this.CheckAccess() == false)
            {
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new DownloadProgressChangedEventHandler(client_DownloadProgressChanged), sender, new object[] { e });
                return;
            }

            progressUpdate.Minimum = 0;
            // The range is reset on every event to the total reported by the server; for example,
            // 300 of 1200 bytes puts the bar at one quarter.
            progressUpdate.Maximum = e.TotalBytesToReceive;
            progressUpdate.Value = e.BytesReceived;
        }

        void client_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            EMMessageDialog dialog;

            // Cancellation comes from the Cancel button or from closing, and both have already
            // dealt with the UI.
            if (e.Cancelled)
                return;

            // A failed download, or an installer that is unsigned or does not start, shows the
            // error and leaves the application running.
            if (e.Error != null || !StartUpdate())
            {
                if (HelperWindow != null)
                {
                    dialog = new EMMessageDialog(HelperWindow.Owner, TranslationManager.Instance.Translate("UpdateDownloadError").ToString(), EMMessageDialogButtons.ButtonOk, EMMessageBoxImage.Error);
                    dialog.ShowDialog();
                }
                else
                {
                    dialog = new EMMessageDialog(this.Owner, TranslationManager.Instance.Translate("UpdateDownloadError").ToString(), EMMessageDialogButtons.ButtonOk, EMMessageBoxImage.Error);
                    dialog.ShowDialog();
                }

                // Puts the buttons back so the user can try the download again.
                gridProgress.Visibility = Visibility.Collapsed;
                btnUpdateNow.Visibility = Visibility.Visible;
                btnCancelUpdate.Visibility = Visibility.Collapsed;

                if (Worker != null && Worker.IsBusy)
                {
                    if (Worker.WorkerSupportsCancellation)
                        Worker.CancelAsync();
                    else
                        Worker.Dispose();
                }

                if (updateWebClient != null && updateWebClient.IsBusy)
                    updateWebClient.CancelAsync();
                return;
            }

            // After the installer starts, the host application is ended: a WPF shutdown for a WPF
            // owner, the Windows Forms message loops when owned by a native handle.
            if (HelperWindow == null)
                Application.Current.Shutdown();
            else
                System.Windows.Forms.Application.Exit();

            this.Close();
        }

        /// <summary>
        /// Returns true only when the downloaded file passes the signature check and its process
        /// starts; any false makes the caller show the download error.
        /// </summary>
        private bool StartUpdate()
        {
            // updateFileName is the downloaded file; it runs only with a valid Authenticode signature
            if (!IsSignedFile(this.updateFileName))
                return false;

            // FileName is the installer itself, so it starts as its own process with default start
            // settings.
            Process updateProcess = new Process();
            updateProcess.StartInfo.FileName = this.updateFileName;
            try
            {
                updateProcess.Start();
            }
            catch
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// The GUID argument is marshalled as a pointer to the GUID, which is what the native
        /// function expects.
        /// </summary>
        [DllImport("wintrust.dll", CharSet = CharSet.Unicode)]
        private static extern int WinVerifyTrust(IntPtr hwnd, [MarshalAs(UnmanagedType.LPStruct)] Guid pgActionID, ref WINTRUST_DATA pWVTData);

        /// <summary>
        /// Field order and Unicode marshalling follow the native WINTRUST_FILE_INFO layout; the
        /// path is marshalled as a wide string when the struct is copied to native memory.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct WINTRUST_FILE_INFO
        {
            public int cbStruct;
            public string pcwszFilePath;
            public IntPtr hFile;
            public IntPtr pgKnownSubject;
        }

        /// <summary>
        /// Fields follow the native WINTRUST_DATA layout in order; IsSignedFile fills only the
        /// size, the UI choice, the union choice and the file pointer, leaving every other field
        /// zero.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct WINTRUST_DATA
        {
            public int cbStruct;
            public IntPtr pPolicyCallbackData;
            public IntPtr pSIPClientData;
            public int dwUIChoice;
            public int fdwRevocationChecks;
            public int dwUnionChoice;
            public IntPtr pFile;
            public int dwStateAction;
            public IntPtr hWVTStateData;
            public IntPtr pwszURLReference;
            public int dwProvFlags;
            public int dwUIContext;
            public IntPtr pSignatureSettings;
        }

        // WINTRUST_ACTION_GENERIC_VERIFY_V2, checked without UI (2) for a file (1)
        private static bool IsSignedFile(string fileName)
        {
            // cbStruct must hold the marshalled size, because the native side uses it to identify
            // the struct.
            WINTRUST_FILE_INFO fileInfo = new WINTRUST_FILE_INFO { cbStruct = Marshal.SizeOf(typeof(WINTRUST_FILE_INFO)), pcwszFilePath = fileName };
            // The file info has to live in unmanaged memory, because WINTRUST_DATA carries it only
            // as a raw pointer.
            IntPtr pFile = Marshal.AllocHGlobal(fileInfo.cbStruct);
            try
            {
                // The buffer is freshly allocated, so there is no old content to free, hence
                // false.
                Marshal.StructureToPtr(fileInfo, pFile, false);
                WINTRUST_DATA data = new WINTRUST_DATA { cbStruct = Marshal.SizeOf(typeof(WINTRUST_DATA)), dwUIChoice = 2, dwUnionChoice = 1, pFile = pFile };
                // WinVerifyTrust returns zero only when the file's signature is trusted; any other
                // code, including the one for an unsigned file, makes this false.
                return WinVerifyTrust(IntPtr.Zero, new Guid("00AAC56B-CD44-11d0-8CC2-00C04FC295EE"), ref data) == 0;
            }
            catch
            {
                return false;
            }
            finally
            {
                // DestroyStructure frees the unmanaged copy of the path string created by
                // StructureToPtr, before the buffer itself is freed.
                Marshal.DestroyStructure(pFile, typeof(WINTRUST_FILE_INFO));
                Marshal.FreeHGlobal(pFile);
            }
        }
        #endregion

        #region EMRegSysClasses

        /// <summary>
        /// Fetches the news XML and writes up to three message texts and links into the news text
        /// blocks and button tags.
        /// </summary>
        private void LoadNews()
        {
            string newsXml;
            XmlTextReader reader;
            int newsCounter;
            string message;
            string link;

            // Shown first, then hidden again below when there is no news or no XML.
            btnMessage.Visibility = Visibility.Visible;
            gridMessages.Visibility = Visibility.Visible;

            newsXml = null;
            if (this.emRegSysModel == EMREGSYSMODEL.EMRegSysModelVersion4)
            {
                try
                {
                    newsXml = Ralbevel.Registration.RegSys4.RegSys4.Instance.GetNewsXML();
                }
                catch (Ralbevel.Registration.RegSys4.RegSys4Exception)
                {
                    // After this error newsXml stays null, so the null check below hides the news
                    // panel and returns.
                    EMMessageDialog dialog = new EMMessageDialog(this, TranslationManager.Instance.Translate("RegSysConnectionError").ToString(), EMMessageDialogButtons.ButtonOk, EMMessageBoxImage.Error);
                    dialog.ShowDialog();
                }
            }
            else
            {
                newsXml = Ralbevel.Registration.RegSys.RegSys.Instance.GetNewsXML();
            }

            // A "NoNews" marker hides the panel, but parsing still continues below, because only a
            // null newsXml returns early.
            if (!StringExtensionsClass.IsNullOrWhiteSpace(newsXml) && newsXml.Contains("NoNews"))
            {
                btnMessage.Visibility = Visibility.Hidden;
                gridMessages.Visibility = Visibility.Hidden;
            }

            if (newsXml == null)
            {
                btnMessage.Visibility = Visibility.Hidden;
                gridMessages.Visibility = Visibility.Hidden;
                return;
            }

            reader = new XmlTextReader(new StringReader(newsXml));
            // No resolver, so external DTDs or entities in the service's XML are not fetched.
            reader.XmlResolver = null;

            newsCounter = 0;
            message = null;
            link = null;
            // newsCounter counts News elements seen so far; on every node read, the latest message
            // and link are copied into the slot for the current count. A News element that lacks
            // MessageEnglish or LinkEnglish therefore keeps the values of the one before it, and a
            // fourth or later News element is counted but written nowhere.
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element && reader.Name == "News")
                    newsCounter++;

                if (reader.NodeType == XmlNodeType.Element && reader.Name == "MessageEnglish")
                    message = reader.ReadElementContentAsString();

                if (reader.NodeType == XmlNodeType.Element && reader.Name == "LinkEnglish")
                    link = reader.ReadElementContentAsString();

                if (newsCounter == 1)
                {
                    txtNews1.Text = message;
                    btnNews1.Tag = link;
                }
                else if (newsCounter == 2)
                {
                    txtNews2.Text = message;
                    btnNews2.Tag = link;
                }
                else if (newsCounter == 3)
                {
                    txtNews3.Text = message;
                    btnNews3.Tag = link;
                }
            }
            reader.Close();
        }

        /// <summary>
        /// Opens the change log only when ChangeLogURL is an absolute http or https link.
        /// </summary>
        private void btnShowChangeLog_Click(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrEmpty(this.ChangeLogURL) && IsWebLink(this.ChangeLogURL))
                Process.Start(this.ChangeLogURL);
        }

        private bool TestForNewerVersion(string currentVersion, string updatedVersion)
        {
            int currentMajorVersion;
            int currentMinorVersion;
            int currentRevisionVersion;
            int currentBuildVersion;
            int updatedMajorVersion;
            int updatedMinorVersion;
            int updatedRevisionVersion;
            int updatedBuildVersion;

            if (currentVersion == null || updatedVersion == null)
                return (false);

            // Get current version
            ParseVersion(currentVersion, out currentMajorVersion, out currentMinorVersion, out currentRevisionVersion, out currentBuildVersion);

            // Get updated version
            ParseVersion(updatedVersion, out updatedMajorVersion, out updatedMinorVersion, out updatedRevisionVersion, out updatedBuildVersion);

            if (updatedMajorVersion > currentMajorVersion)
                return (true);

            else if (updatedMajorVersion == currentMajorVersion)
            {
                if (updatedMinorVersion > currentMinorVersion)
                    return (true);

                else if (updatedMinorVersion == currentMinorVersion)
                {
                    if (updatedRevisionVersion > currentRevisionVersion)
                        return (true);
                    else if (updatedRevisionVersion == currentRevisionVersion)
                    {
                        if (updatedBuildVersion > currentBuildVersion)
                            return (true);
                    }

                }
            }
            return (false);
        }

        /// <summary>
        /// Splits on '.' or ',' into up to four numeric parts, skipping every other character. For
        /// example, "2.10.3b" gives major 2, minor 10, revision 3 and build 0: the digits "1" and
        /// "0" build the string "10", and the "b" is skipped. Parts after the fourth are ignored,
        /// and an empty string yields all zeros.
        /// </summary>
        private void ParseVersion(string version, out int major, out int minor, out int revision, out int build)
        {
            int part;
            string number;

            major = 0;
            minor = 0;
            revision = 0;
            build = 0;

            part = 1;
            number = null;
            for (int i = 0; i < version.Length; i++)
            {
                // '.' and ',' separate the version parts
                if (version[i] == ',' || version[i] == '.')
                {
                    part++;
                    // Resetting the digit string starts the next part fresh, so digits never carry
                    // across a separator.
                    number = null;
                    continue;
                }

                // other characters, such as a suffix letter, are skipped
                if (!char.IsDigit(version[i]))
                    continue;

                if (part == 1)
                {
                    number = number + version[i];
                    // The running part is re-parsed after each digit, so the value is always the
                    // number built from all digits seen so far in that part.
                    major = Convert.ToInt32(number, 10);
                }
                if (part == 2)
                {
                    number = number + version[i];
                    minor = Convert.ToInt32(number, 10);
                }
                if (part == 3)
                {
                    number = number + version[i];
                    revision = Convert.ToInt32(number, 10);
                }
                if (part == 4)
                {
                    number = number + version[i];
                    build = Convert.ToInt32(number, 10);
                }
            }
        }

        private static bool IsWebLink(string link)
        {
            Uri uri;
            return Uri.TryCreate(link, UriKind.Absolute, out uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);
        }

        private void btnNews1_Click(object sender, RoutedEventArgs e)
        {
            // The tag is null when LoadNews found no news for this slot, and then the click does
            // nothing.
            if (string.IsNullOrEmpty((string)btnNews1.Tag) || !IsWebLink((string)btnNews1.Tag))
                return;

            Process.Start((string)btnNews1.Tag);
        }

        private void btnNews2_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty((string)btnNews2.Tag) || !IsWebLink((string)btnNews2.Tag))
                return;

            Process.Start((string)btnNews2.Tag);
        }

        private void btnNews3_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty((string)btnNews3.Tag) || !IsWebLink((string)btnNews3.Tag))
                return;

            Process.Start((string)btnNews3.Tag);
        }

        #endregion
    }
}
