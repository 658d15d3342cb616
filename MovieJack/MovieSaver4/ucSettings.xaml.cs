/*
 * Settings screen that mirrors preferences kept under the Settings registry key through AppHelper.
 * The constructor reads each flag, the quality and the parallel-download count into the controls,
 * and most handlers write a value back as soon as it changes; quality is saved only when the
 * screen closes. The parallel-download combo box shows a fixed 13-slot collection that mixes
 * localized group headings with the counts 1 to 10, and a language change refreshes it in place.
 * The initialized flag stops selection events raised during construction or refresh from saving
 * anything. Two background workers slide small flyouts open after a save.
 */
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using Ralbevel.ApplicationUtils;
using Ralbevel.Localization;
using System.Windows.Media.Animation;
using System.ComponentModel;
using System.Threading;
using System.Collections.ObjectModel;


namespace MovieSaver4
{
    /// <summary>
    /// Interaktionslogik für ucSettings.xaml
    /// </summary>
    public partial class ucSettings : UserControl
    {
        /// <summary>
        /// Used by btnClose_Click to slide back to the video list; the cast gives null if the
        /// application's main window is not a MainWindow.
        /// </summary>
        private MainWindow mFrm;
        /// <summary>
        /// Backing list for comboMaxParallelDownloads; updateItems overwrites its slots in place so
        /// the binding always keeps the same collection.
        /// </summary>
        private ObservableCollection<object> items;
        /// <summary>
        /// Animates the settings-saved flyout; a new worker is created each time the flyout opens
        /// from height zero.
        /// </summary>
        private BackgroundWorker worker;
        /// <summary>
        /// Animates the ffmpeg flyout, created the same way as worker.
        /// </summary>
        private BackgroundWorker workerFFmpeg;
        /// <summary>
        /// False while the constructor or a language refresh fills the controls, so those selection
        /// changes are not saved; it also keeps comboLanguage_SelectionChanged from running before
        /// items exists.
        /// </summary>
        private bool initialized = false;
        public ucSettings()
        {
            this.InitializeComponent();

            mFrm = System.Windows.Application.Current.MainWindow as MainWindow;

            this.DataContext = new LanguageViewModel();

            // A stored value of 1 means checked. AutoUpdate is the only flag read with an explicit
            // default of 1, so it starts checked when nothing is stored.
            if(AppHelper.Instance.GetRegistryInt("Settings", "AutoMaximize")==1)
            {
                checkAutoMaximize.IsChecked = true;
            }
            else
            {
                checkAutoMaximize.IsChecked = false;
            }
            if (AppHelper.Instance.GetRegistryInt("Settings", "MinimizeToTray") == 1)
            {
                checkMinimizeToTray.IsChecked = true;
            }
            else
            {
                checkMinimizeToTray.IsChecked = false;
            }

            if (AppHelper.Instance.GetRegistryInt("Settings", "AutoUpdate", 1) == 1)
            {
                checkAutoUpdate.IsChecked = true;
            }
            else
            {
                checkAutoUpdate.IsChecked = false;
            }

            if (AppHelper.Instance.GetRegistryInt("Settings", "AutoDownload") == 1)
            {
                checkAutoDownload.IsChecked = true;
            }
            else
            {
                checkAutoDownload.IsChecked = false;
            }

            if (AppHelper.Instance.GetRegistryInt("Settings", "AutoRemoveFromList")== 1)
            {
                checkAutoRemoveFromList.IsChecked = true;
            }
            else
            {
                checkAutoRemoveFromList.IsChecked = false;
            }

            // The converter's profile names, with the saved one (Medium by default) selected.
            comboBoxDesiredQuality.ItemsSource = new string[] { "Low", "Medium", "High" };
            comboBoxDesiredQuality.SelectedItem = AppHelper.Instance.GetRegistryString("Settings", "Quality", "Medium");

            // The text box is filled only when the stored file still exists; otherwise it keeps
            // the content the XAML gave it.
            string path = GetFFmpegPath();
            if(path!=null)
            {
                txtFFmpegPath.Text = path;
            }

            
            // Thirteen placeholders, one for each assignment in updateItems, which indexes into
            // them and so needs them to exist first.
            items = new ObservableCollection<object>();
            for (int i=0; i< 13; i++)
            {
                items.Add(string.Empty);
            }



            updateItems();
            comboMaxParallelDownloads.ItemsSource = items;
            // 3 is used when nothing is stored. Only int slots are matched, so 3 selects index 4,
            // while a stored number outside 1 to 10 leaves nothing selected.
            int maxParallels = AppHelper.Instance.GetRegistryInt("Settings", "MaxParallelDownloads", 3);
            for (int i=0; i< items.Count; i++)
            {
                if( items[i] is int && (int)items[i] == maxParallels )
                {
                    comboMaxParallelDownloads.SelectedIndex = i;
                    break;
                }
            }

            // Set last, so the selection made above is not written back to the registry.
            initialized = true;
        }
        private void checkAutoMaximize_Click(object sender, RoutedEventArgs e)
        {
            // Each checkbox handler stores 1 only for true and 0 otherwise, so an indeterminate
            // state is saved as unchecked.
            if (checkAutoMaximize.IsChecked == true)
            {

                AppHelper.Instance.SetRegistryInt("Settings", "AutoMaximize", 1);
            }
            else
            {
                AppHelper.Instance.SetRegistryInt("Settings", "AutoMaximize", 0);
            }
        }
        private void chkMinimizeToTray_Click(object sender, RoutedEventArgs e)
        {
            if (checkMinimizeToTray.IsChecked == true)
            {

                AppHelper.Instance.SetRegistryInt("Settings", "MinimizeToTray", 1);
            }
            else
            {
                AppHelper.Instance.SetRegistryInt("Settings", "MinimizeToTray", 0);
            }
        }
        private void checkAutoUpdate_Click(object sender, RoutedEventArgs e)
        {
            if (checkAutoUpdate.IsChecked == true)
            {

                AppHelper.Instance.SetRegistryInt("Settings", "AutoUpdate", 1);
            }
            else
            {
                AppHelper.Instance.SetRegistryInt("Settings", "AutoUpdate", 0);
            }
        }
       

        private void checkAutoDownload_Click(object sender, RoutedEventArgs e)
        {
            if (checkAutoDownload.IsChecked == true)
            {

                AppHelper.Instance.SetRegistryInt("Settings", "AutoDownload", 1);
            }
            else
            {
                AppHelper.Instance.SetRegistryInt("Settings", "AutoDownload", 0);
            }
        }
        private void checkAutoRemoveFromList_Click(object sender, RoutedEventArgs e)
        {
            if (checkAutoRemoveFromList.IsChecked == true)
            {

                AppHelper.Instance.SetRegistryInt("Settings", "AutoRemoveFromList", 1);
            }
            else
            {
                AppHelper.Instance.SetRegistryInt("Settings", "AutoRemoveFromList", 0);
            }
        }
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            // Quality is written only here, on leaving the screen, not on each combo change.
            AppHelper.Instance.SetRegistryString("Settings", "Quality", comboBoxDesiredQuality.SelectedItem.ToString());

            mFrm.SlideTo(mFrm.ctrlVideoList);
        }

        /// <summary>
        /// The chosen ffmpeg.exe, looked up in the current user's hive first, then the machine
        /// hive; null when none is stored or its file no longer exists. BatchEncoder hands it to
        /// the converter.
        /// </summary>
        public static string GetFFmpegPath()
        {
            string path = AppHelper.Instance.GetRegistryString("FFMPEGPATH", "PATH", null, new Microsoft.Win32.RegistryKey[] { Microsoft.Win32.Registry.CurrentUser, Microsoft.Win32.Registry.LocalMachine });
            return path != null && File.Exists(path) ? path : null;
        }

        private void txtFFmpegPath_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            // The hint shows only while the box is empty; Hidden keeps its layout space, so the
            // screen does not shift.
            if (txtFFmpegPath.Text == null || txtFFmpegPath.Text.Length <= 0)
            {
                txtFFmpegHint.Visibility = Visibility.Visible;
            }
            else
            {
                txtFFmpegHint.Visibility = Visibility.Hidden;
            }
        }

        private void btnChangeFFmpegPath_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FileDialog toOpen = new System.Windows.Forms.OpenFileDialog();

            toOpen.AddExtension = true;
            toOpen.CheckFileExists = true;
            toOpen.CheckPathExists = true;
            toOpen.DefaultExt = "";
            toOpen.DereferenceLinks = true;
            // The dialog lists only files named exactly ffmpeg.exe.
            toOpen.Filter = "ffmpeg.exe|ffmpeg.exe";
            toOpen.FilterIndex = 0;
            toOpen.SupportMultiDottedExtensions = false;
            toOpen.ValidateNames = true;
            toOpen.Title = "ffmpeg.exe suchen";

            // Browsing starts in the current file's folder, but only when that path points at an
            // existing file.
            if (File.Exists(txtFFmpegPath.Text))
            {
                toOpen.InitialDirectory = Path.GetDirectoryName(txtFFmpegPath.Text);
            }
            if (toOpen.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                txtFFmpegPath.Text = toOpen.FileName;
                // Saved at once, without waiting for btnClose_Click.
                AppHelper.Instance.SetRegistryString("FFMPEGPATH", "PATH", toOpen.FileName);
                // The flyout opens only once: after its first animation it is 21 high, so later
                // choices start no worker.
                if (flyoutFFMPEG.Height == 0)
                {
                    workerFFmpeg = new BackgroundWorker();
                    workerFFmpeg.WorkerReportsProgress = true;
                    workerFFmpeg.DoWork += worker_DoWorkFFmpeg;
                    workerFFmpeg.ProgressChanged += worker_ProgressChangedFFmpeg;
                    workerFFmpeg.RunWorkerCompleted += worker_RunWorkerCompletedFFmpeg;
                    workerFFmpeg.RunWorkerAsync();
                }


            }
        }

        /// <summary>
        /// Runs on a pool thread and only reports progress; ProgressChanged is raised on the UI
        /// thread, which started the worker. It reports 2 through 21 about 25 ms apart, roughly
        /// half a second in all.
        /// </summary>
        private void worker_DoWorkFFmpeg(object sender, DoWorkEventArgs e)
        {
            int i = 1;
            while (i <= 20)
            {
                i++;
                workerFFmpeg.ReportProgress(i);
                Thread.Sleep(25);
            }
        }

        /// <summary>
        /// The progress value becomes the height directly, so the flyout grows from 2 to 21
        /// device-independent pixels.
        /// </summary>
        private void worker_ProgressChangedFFmpeg(object sender, ProgressChangedEventArgs e)
        {
            flyoutFFMPEG.Height = e.ProgressPercentage;
            flyoutFFMPEG.BringIntoView();
        }

        /// <summary>
        /// Releases the finished worker; another is built only if the flyout is at height zero
        /// again.
        /// </summary>
        private void worker_RunWorkerCompletedFFmpeg(object sender, RunWorkerCompletedEventArgs e)
        {
            workerFFmpeg.Dispose();
        }

        /// <summary>
        /// Fills the 13 slots in place with a localized heading before 1–2, 3–5 and 6–10.
        /// Overwriting keeps indices stable, so comboLanguage_SelectionChanged can restore the
        /// selection by index.
        /// </summary>
        private void updateItems()
        {
            int i = 0;
            items[i++] = Ralbevel.Localization.TranslationManager.Instance.GetString("moesettingsfrm_readworker1");
            items[i++] = 1;
            items[i++] = 2;
            items[i++] = Ralbevel.Localization.TranslationManager.Instance.GetString("moesettingsfrm_readworker2");
            items[i++] = 3;
            items[i++] = 4;
            items[i++] = 5;
            items[i++] = Ralbevel.Localization.TranslationManager.Instance.GetString("moesettingsfrm_readworker3");
            items[i++] = 6;
            items[i++] = 7;
            items[i++] = 8;
            items[i++] = 9;
            items[i++] = 10;
        }
        private void comboLanguage_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The binding selects the current language while the screen is built, before items exists.
            if (!initialized) return;
            // Kept false while the slots are replaced, so the selection changes this causes are
            // not saved.
            initialized = false;
            // Replacing the selected slot clears the selection, so it is put back afterwards.
            int selected = comboMaxParallelDownloads.SelectedIndex;
            updateItems();
            comboMaxParallelDownloads.SelectedIndex = selected;
            initialized = true;
        }
        private void comboMaxParallelDownloads_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (initialized)
            {
                // Only int choices are saved; the first save also opens the confirmation flyout.
                if (comboMaxParallelDownloads.SelectedItem is int)
                {
                    AppHelper.Instance.SetRegistryInt("Settings", "MaxParallelDownloads", (int)comboMaxParallelDownloads.SelectedItem);
                }
                else if (comboMaxParallelDownloads.SelectedItem is string)
                {
                    // A heading was picked, and the next slot is always a number: heading 3 moves
                    // to index 4, which is 3. Setting the index raises this handler again, and
                    // that second call saves the number.
                    comboMaxParallelDownloads.SelectedIndex += 1;
                    return;
                }
                else
                {
                    // Nothing is selected, as while updateItems replaces the selected slot, so
                    // nothing is stored.
                    return;
                }


                if (flyout.Height == 0)
                {
                    worker = new BackgroundWorker();
                    worker.WorkerReportsProgress = true;
                    worker.DoWork += worker_DoWorkSettings;
                    worker.ProgressChanged += worker_ProgressChangedSettings;
                    worker.RunWorkerCompleted += worker_RunWorkerCompletedSettings;
                    worker.RunWorkerAsync();
                }
            }
        }

        /// <summary>
        /// Same timing as worker_DoWorkFFmpeg, driving the settings flyout up to height 21.
        /// </summary>
        private void worker_DoWorkSettings(object sender, DoWorkEventArgs e)
        {
            int i = 1;
            while (i <= 20)
            {
                i++;
                worker.ReportProgress(i);
                Thread.Sleep(25);
            }
        }

        private void worker_ProgressChangedSettings(object sender, ProgressChangedEventArgs e)
        {
            flyout.Height = e.ProgressPercentage;
        }

        private void worker_RunWorkerCompletedSettings(object sender, RunWorkerCompletedEventArgs e)
        {
            worker.Dispose();
        }
    }
}
