/*
 * Runs the main window of a WPF download tool and supplies a boolean-inverting binding converter.
 * The constructor sets up a tray icon, ensures a per-user registry key exists, creates the
 * registration and update object, blocks on a two-second splash screen, and queues any http
 * command-line arguments in the video list. Window_Loaded closes the window if the registration
 * check fails; otherwise it may start the queued downloads, maximize the window and start update
 * checks. The video list and the settings panel sit side by side in a horizontal scroller. SlideTo
 * fills the shared animation fields and starts a timer, and animTimer_Tick moves the offset on
 * each tick.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Ralbevel.ApplicationAssembly;
using Ralbevel.ApplicationUtils;

using System.Windows.Threading;
using System.Reflection;
using System.Drawing;
using Microsoft.Win32;

namespace MovieSaver4
{
    /// <summary>
    /// Interaktionslogik für MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        #region Instances
        /// <summary>
        /// Created in the constructor with the demo and trial day counts. Window_Loaded and the
        /// Register, Update and About buttons call into it.
        /// </summary>
        public EMApplicationAssembly appAssembly;
        public ucSettings ctrlSettings;
        public ucVideoList ctrlVideoList;

        #endregion
        #region Attributes

        /// <summary>
        /// Shown from construction onward. A click restores a window that OnStateChanged hid, and
        /// Window_Closing clears its image.
        /// </summary>
        private System.Windows.Forms.NotifyIcon notifyIcon;
        /// <summary>
        /// The timer and the fields below are shared state between SlideTo, which fills them, and
        /// animTimer_Tick, which consumes them.
        /// </summary>
        private DispatcherTimer animTimer;
        private double dbStartPosition;
        private double dbEndPosition;
        private double dbCurrentPos;
        private double dbStep;
        private int intTicks;
        /// <summary>
        /// Both day limits are fixed in the constructor and handed by value to the application
        /// assembly object.
        /// </summary>
        public int g_iMaxDemoDays;
        public int g_iMaxTrialDays;
        public int iUpdateDays;
        /// <summary>
        /// Holds the last http argument seen on the command line.
        /// </summary>
        private string urlStart;

        #endregion
        #region Dependency Property

        /// <summary>
        /// The default value is the empty string, so bindings show nothing until a status is set.
        /// </summary>
        public static readonly DependencyProperty StatusTextProperty = DependencyProperty.Register("StatusText", typeof(string), typeof(MainWindow), new UIPropertyMetadata(""));
        public string StatusText
        {
            get { return (string)GetValue(StatusTextProperty); }
            set
            {
                // Resetting to the empty string first makes WPF see a change even when the same
                // text is set twice, because a dependency property only notifies when its value
                // differs. This applies only to the CLR setter, not to direct SetValue calls.
                SetValue(StatusTextProperty, "");
                SetValue(StatusTextProperty, value);
            }
        }

        #endregion
      

        /// <summary>
        /// Constructor
        /// </summary>
        public MainWindow()
        {
            g_iMaxDemoDays = 2;
            g_iMaxTrialDays = 5;
            iUpdateDays = -1;

            InitializeComponent();

            // Lets the XAML bindings, such as StatusText, resolve against the window itself.
            DataContext = this;

            notifyIcon = new System.Windows.Forms.NotifyIcon();
            // The tray image is taken from the icon of the running executable file.
            notifyIcon.Icon = System.Drawing.Icon.ExtractAssociatedIcon(System.Reflection.Assembly.GetExecutingAssembly().Location);
            notifyIcon.Visible = true;
            notifyIcon.Click += new EventHandler(notifyIcon_Click);
            notifyIcon.BalloonTipClicked += new EventHandler(notifyIcon_BalloonTipClicked);
  
            // Set the application header
            imgHeader.Source = new BitmapImage(new Uri("/images/header.png", UriKind.Relative));

            // Create the last known registry skey (for versions 4 and greater)
            string strProduct = ((AssemblyTitleAttribute)Attribute.GetCustomAttribute(Assembly.GetExecutingAssembly(), typeof(AssemblyTitleAttribute))).Title;
            // Together with the product title, this builds a key path of the form
            // SOFTWARE\<company>\<title> under the current user hive.
            string strCompany = ((AssemblyCompanyAttribute)Attribute.GetCustomAttribute(Assembly.GetExecutingAssembly(), typeof(AssemblyCompanyAttribute))).Company;
            try
            {
                string strSubkeyName = String.Format(@"SOFTWARE\{0}\{1}", strCompany, strProduct);
                // CreateSubKey opens the key if it already exists, so this is repeatable on every
                // start; the returned handle is closed at once.
                Microsoft.Win32.Registry.CurrentUser.CreateSubKey(strSubkeyName).Close();
            }
            catch // for simplicity reason, do not process return code
            { }

            // Create Application Assembly
            appAssembly = new EMApplicationAssembly(this, g_iMaxDemoDays, g_iMaxTrialDays);

            // Fill window title
            this.Title = AppHelper.Instance.ProductTitle;

            // Create Animation Timer
            animTimer = new System.Windows.Threading.DispatcherTimer();
            // At 0.04 s per tick there are 25 ticks per second. The eleven ticks of one slide take
            // about 0.44 s.
            animTimer.Interval = TimeSpan.FromSeconds(0.04);
            animTimer.Tick += new EventHandler(animTimer_Tick);

            // Create Settings Control
            ctrlSettings = new ucSettings();
            // Both panels are created once and reused. SlideTo only moves them into the left or
            // right border.
            ctrlVideoList = new ucVideoList();

            // Startup shows the video list at offset 0, and the right border stays empty until the
            // settings panel is first requested.
            borderSlideLeft.Child = ctrlVideoList;
            borderSlideRight.Child = null;
            scrollMainMetro.ScrollToHorizontalOffset(0);

            ShowSplashScreen();

            // Must run after ctrlVideoList exists, because matching arguments are added to it
            // directly.
            checkDownloadWithURL();
        }

        #region Event Implementation

        private void ShowSplashScreen()
        {
            wndSplashScreen screen = new wndSplashScreen();
            screen.Show();
            // Waits two seconds inside the constructor while the dispatcher keeps pumping, so the
            // splash renders; the window appears only after the splash closes.
            DispatcherFrame frame = new DispatcherFrame();
            // This DispatcherTimer constructor starts the timer at once. Its callback stops it
            // after the first tick and ends the nested frame, so PushFrame returns after about two
            // seconds.
            new DispatcherTimer(TimeSpan.FromSeconds(2), DispatcherPriority.Normal, (s, e) => { ((DispatcherTimer)s).Stop(); frame.Continue = false; }, Dispatcher);
            Dispatcher.PushFrame(frame);
            screen.Close();
        }

        private void checkDownloadWithURL()
        {
            // Test whether an argument was passed
            if (System.Environment.GetCommandLineArgs().Length > 1)
            {
                // An exception from help, tracing or queueing jumps out of the whole loop, so any
                // later arguments are not processed. Matching is case-insensitive, e.g. "/TRACE=x"
                // counts as trace.
                try
                {
                    // The loop also visits argument 0; it is skipped only because it does not
                    // start with "/help", "/trace" or "http". Every http argument is queued, and
                    // urlStart keeps the last one.
                    foreach (string strArgument in System.Environment.GetCommandLineArgs())
                    {
                        // Check if args contain /help, /trace or an URL
                        if (strArgument.ToLower().StartsWith("/help"))
                        {
                            // Opening help does not stop startup; the window still loads
                            // afterwards.
                            AppHelper.Instance.CallHelp(null, AppHelper.c_strDefaultChm, false);
                        }
                        else if (strArgument.ToLower() == "/trace" || strArgument.ToLower().StartsWith("/trace="))
                        {
                            // Without a log file the library reads /trace and /tracing itself.
                            AppHelper.Instance.SetTracing(System.Diagnostics.SourceLevels.Error, null);
                        }
                        else if (strArgument.ToLower().StartsWith("http"))
                        {
                            urlStart = strArgument;

                            ctrlVideoList.AddDownloadURL(urlStart);
                        }
                    }
                }
                // For simplicity reasons, ignore all exceptions
                catch { }
            }
        }
        private void MainWindow_Initialized(object sender, EventArgs e)
        {
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Register
            if (!appAssembly.CheckRegistration())
            {
                // Closing from here still raises Window_Closing, which cancels downloads and
                // clears the tray image.
                Close();
                return;     // exit
            }

            // Links queued from the command line start only now, behind the licence check.
            if (AppHelper.Instance.GetRegistryInt("Settings", "AutoDownload") == 1)
                ctrlVideoList.StartDownloads();

            // Check for upgrade notifier
            appAssembly.CheckUpgradeNotifier();

            // Maximize if requested by settings
            if (ctrlSettings.checkAutoMaximize.IsChecked == true || ProcessInfo.NativeStartupInfo.StartupInfoHelper.GetWindowStyle() == System.Diagnostics.ProcessWindowStyle.Maximized)
            {
                // Reached either through the auto-maximize setting or when the launching process
                // asked for a maximized window in its startup information. The button swap matches
                // btnMaximize_Click.
                btnMaximize.Visibility = Visibility.Collapsed;
                btnNormalize.Visibility = Visibility.Visible;
                this.WindowState = WindowState.Maximized;
            }
            // Check for updates
            if (ctrlSettings.checkAutoUpdate.IsChecked == true)
            {
                // The update check and the site-extension check below are started only after the
                // registration check has passed.
                appAssembly.CheckUpdateAsync();
            }

            // Check for video site extensions
            appAssembly.CheckVideoSitesAsync();
        }

        /// <summary>
        /// Reuses the video list's cancel-button handler with null arguments to stop downloads. The
        /// close itself is never cancelled.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            ctrlVideoList.btnCancelDownload_Click(null, null);
            notifyIcon.Icon = null;
        }

        protected override void OnStateChanged(EventArgs e)
        {
            // Handle Notifiy Icon
            if (this.WindowState == WindowState.Minimized)
            {
                // Hiding to the tray happens only when the registry value is nonzero; a missing
                // value reads as 0, so the window then stays on the taskbar.
                if (AppHelper.Instance.GetRegistryInt(AppHelper.c_strRegKeyCommon, AppHelper.c_strRegValNotifyToTray, 0) != 0)
                {
                    this.Hide();
                }
            }
            base.OnStateChanged(e);
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            // F1 opens the same help file as the Help button and the /help argument.
            if (e.Key == Key.F1)   // Help
            {
                AppHelper.Instance.CallHelp(null, AppHelper.c_strDefaultChm, false);
            }
        }
        private void TopGrid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A double click toggles between maximized and normal and keeps the two caption
            // buttons in step. Any other click drags the window.
            if (e.ClickCount == 2)
            {
                if (WindowState == WindowState.Maximized)
                {
                    WindowState = WindowState.Normal;
                    btnMaximize.Visibility = Visibility.Visible;
                    btnNormalize.Visibility = Visibility.Collapsed;
                }
                else
                {
                    WindowState = WindowState.Maximized; 
                    btnMaximize.Visibility = Visibility.Collapsed;
                    btnNormalize.Visibility = Visibility.Visible;
                }
            }
            else
            {
                // DragMove throws when the left button is no longer pressed, and that exception is
                // ignored here.
                try
                {
                    this.DragMove();
                }
                catch (Exception)
                {
                }
            }
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Exactly one of btnNormalize and btnMaximize is visible at a time. Every handler that
        /// changes WindowState here swaps them together.
        /// </summary>
        private void btnNormalize_Click(object sender, RoutedEventArgs e)
        {
            btnNormalize.Visibility = Visibility.Collapsed;
            btnMaximize.Visibility = Visibility.Visible;
            this.WindowState = WindowState.Normal;
        }
        private void btnMaximize_Click(object sender, RoutedEventArgs e)
        {
            btnMaximize.Visibility = Visibility.Collapsed;
            btnNormalize.Visibility = Visibility.Visible;
            this.WindowState = WindowState.Maximized;
        }

        private void btnMinimize_Click(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }

        private void btnRegister_Click(object sender, RoutedEventArgs e)
        {
            appAssembly.ShowRegistrationDialog();
        }

        private void btnSettings_Click(object sender, RoutedEventArgs e)
        {
            SlideTo(ctrlSettings);
        }

        private void btnUpdate_Click(object sender, RoutedEventArgs e)
        {
            appAssembly.ShowUpdateDialog();
        }

        private void btnHelp_Click(object sender, RoutedEventArgs e)
        {
            AppHelper.Instance.CallHelp(null, AppHelper.c_strDefaultChm, false);
        }

        private void btnAbout_Click(object sender, RoutedEventArgs e)
        {
            appAssembly.ShowAboutDialog();
        }

        
        /// <summary>
        /// Each tick adds one step to the position and scrolls there. The timer stops once intTicks
        /// passes 10, so eleven steps are applied per slide.
        /// </summary>
        void animTimer_Tick(object sender, EventArgs e)
        {
            dbCurrentPos += dbStep;
            scrollMainMetro.ScrollToHorizontalOffset(dbCurrentPos);
            
            intTicks++;
            if (intTicks > 10)
                animTimer.Stop();
        }
        /// <summary>
        /// Only the exact types ucVideoList and ucSettings are handled, and any other control is
        /// ignored. The offset checks skip a slide toward the side already shown. For example, with
        /// ScrollableWidth 800 and offset 800, sliding to the list gives a step of −80, and ten
        /// ticks bring the position from 800 to 0.
        /// </summary>
        public void SlideTo(UserControl uc)
        {
            if (uc.GetType() == typeof(ucVideoList))
            {
                if (this.scrollMainMetro.HorizontalOffset > 0)
                {
                    try
                    {
                        borderSlideLeft.Child = uc;
                        dbStartPosition = scrollMainMetro.ScrollableWidth;
                        dbEndPosition = 0;
                        dbCurrentPos = this.scrollMainMetro.HorizontalOffset;
                        dbStep = (dbEndPosition - dbStartPosition) / 10;
                        intTicks = 0;
                        animTimer.Start();
                    }
                    catch { }
                }
            }
            else if (uc.GetType() == typeof(ucSettings))
            {
                // The settings slide starts only from offset 0, i.e. while the list is fully
                // shown.
                if (this.scrollMainMetro.HorizontalOffset == 0)
                {
                    try
                    {
                        borderSlideRight.Child = uc;
                        dbStartPosition = 0;
                        dbEndPosition = scrollMainMetro.ScrollableWidth;
                        dbCurrentPos = this.scrollMainMetro.HorizontalOffset;
                        // Step is positive here, e.g. ScrollableWidth 800 gives +80 per tick
                        // toward the right panel.
                        dbStep = (dbEndPosition - dbStartPosition) / 10;
                        intTicks = 0;
                        animTimer.Start();
                    }
                    catch { }
                }
            }
        }

        /// <summary>
        /// After a resize there is no animation. The view jumps to MainGrid.ActualWidth if it was
        /// on the right side, or to 0 otherwise.
        /// </summary>
        private void MainGrid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (this.scrollMainMetro.HorizontalOffset > 0)
            {
                this.scrollMainMetro.ScrollToHorizontalOffset(MainGrid.ActualWidth);
            }
            else
            {
                this.scrollMainMetro.ScrollToHorizontalOffset(0);
            }
        }
        #endregion

        /// <summary>
        /// Brings back a window that OnStateChanged hid on minimize.
        /// </summary>
        private void notifyIcon_Click(object sender, EventArgs e)
        {
            this.Show();
            this.WindowState = WindowState.Normal;
        }

        private void notifyIcon_BalloonTipClicked(object sender, EventArgs e)
        {
            // A balloon click runs the video list's add handler with null arguments, as if its add
            // image had been clicked.
            ctrlVideoList.ImageAdd_MouseLeftButtonUp(null, null);
        }
    }

    /// <summary>
    /// One-way converter: ConvertBack throws, so a two-way binding fails when it writes back.
    /// </summary>
    [ValueConversion(typeof(bool), typeof(bool))]
    public class InverseBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The target type must be bool exactly. A nullable bool target also throws here.
            if (targetType != typeof(bool))
                throw new InvalidOperationException("The target must be a boolean");

            // The unboxing throws if the value is null or not a bool.
            return !(bool)value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
