/*
 * Queues page URLs as FlashVideo items and takes each through parsing, download and conversion to
 * mp4. VideositesParser resolves the page on a pool thread, a WebClient downloads the file into
 * the common video folder, and a BatchEncoder converts it on another pool thread. Every step hands
 * its result back to the UI thread, which owns m_Downloads and m_Encoders and sets the item's
 * status. StartDownloads caps how many items are in m_Downloads at once, and Downloaded starts
 * waiting items as slots free up. Each step checks the status again, so a cancel set meanwhile
 * stops the item there.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DownloadData;
using HDX4Videosites;
using Ralbevel.ApplicationUtils;

namespace MovieSaver4
{
    /// <summary>
    /// The download list: each added page URL is resolved by the video-sites parser, its video
    /// downloaded into the video folder and then converted by a BatchEncoder.
    /// </summary>
    public partial class ucVideoList : UserControl
    {
        #region definition

        /// <summary>
        /// Shown by the list through ItemsSource; AddDownloadURL adds items and Convert removes
        /// finished ones when AutoRemoveFromList is 1.
        /// </summary>
        private FlashVideoData m_Videos = new FlashVideoData();
        // Running downloads and conversions; touched on the UI thread only.
        private Dictionary<FlashVideo, WebClient> m_Downloads = new Dictionary<FlashVideo, WebClient>();
        private Dictionary<FlashVideo, BatchEncoder> m_Encoders = new Dictionary<FlashVideo, BatchEncoder>();

        #endregion

        #region public

        public ucVideoList()
        {
            InitializeComponent();
            listVideos.ItemsSource = m_Videos;
        }

        public void AddDownloadURL(string url)
        {
            FlashVideo video = new FlashVideo();
            video.InputUrl = url;
            // The row shows the URL as its name until the parser's file name replaces it in
            // Download.
            video.FileName = url;
            video.StatusEnum = ResultStatus.PENDING;
            m_Videos.Add(video);
            // Only once the window is up: URLs queued from the command line, while the window is
            // being built, wait for MainWindow's licence check, which then starts them.
            if (IsLoaded && AppHelper.Instance.GetRegistryInt("Settings", "AutoDownload") == 1)
                StartDownloads();
        }

        /// <summary>Adds the URL typed on the control; also reached from the tray balloon.</summary>
        public void ImageAdd_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            string url = txtURL.Text.Trim();
            if (url.StartsWith("http", StringComparison.OrdinalIgnoreCase))
            {
                AddDownloadURL(url);
                txtURL.Text = string.Empty;
            }
            else
            {
                txtURL.Focus();
            }
        }

        /// <summary>Stops every running download and conversion and marks them cancelled.</summary>
        public void btnCancelDownload_Click(object sender, RoutedEventArgs e)
        {
            foreach (KeyValuePair<FlashVideo, WebClient> download in m_Downloads.ToList())
            {
                // The status is set before CancelAsync, so Downloaded sees DOWNLOADCANCELED,
                // deletes any partial file and skips conversion; for an item still being parsed,
                // the status check in Download catches it.
                download.Key.StatusEnum = ResultStatus.DOWNLOADCANCELED;
                download.Value.CancelAsync();
            }
            foreach (KeyValuePair<FlashVideo, BatchEncoder> encoder in m_Encoders.ToList())
            {
                encoder.Key.StatusEnum = ResultStatus.CONVERSIONCANCELED;
                encoder.Value.Abort();
            }
        }

        #endregion

        #region private

        private void btnStartDownload_Click(object sender, RoutedEventArgs e)
        {
            StartDownloads();
        }

        /// <summary>Starts waiting items while fewer than MaxParallelDownloads are downloading.</summary>
        public void StartDownloads()
        {
            // Counts every entry in m_Downloads, including items still being parsed: with the
            // default 3, two running and five waiting, one more starts.
            int max = AppHelper.Instance.GetRegistryInt("Settings", "MaxParallelDownloads", 3);
            foreach (FlashVideo video in m_Videos.Where(v => v.StatusEnum == ResultStatus.PENDING).ToList())
            {
                if (m_Downloads.Count >= max)
                    break;
                Download(video);
            }
        }

        private void Download(FlashVideo video)
        {
            video.StatusEnum = ResultStatus.DOWNLOADING;
            WebClient client = new WebClient();
            // Registered before the work item is queued, so both handlers are in place when
            // DownloadFileAsync starts.
            m_Downloads[video] = client;
            client.DownloadProgressChanged += (s, e) => video.ProgressValue = e.ProgressPercentage;
            client.DownloadFileCompleted += (s, e) => Downloaded(video, e);
            ThreadPool.QueueUserWorkItem(delegate
            {
                try
                {
                    // The page is read off the UI thread; the UI changes below go through
                    // Dispatcher.Invoke.
                    IVideositesSearchResult result = new VideositesParser().Search(video.InputUrl);
                    Dispatcher.Invoke(new Action(() =>
                    {
                        // Cancelled while the page was read.
                        if (video.StatusEnum != ResultStatus.DOWNLOADING)
                        {
                            // Passing null is fine here because Downloaded returns before it reads
                            // e whenever the status is not DOWNLOADING.
                            Downloaded(video, null);
                            return;
                        }
                        string folder = AppHelper.Instance.GetCommonVideoFolder();
                        Directory.CreateDirectory(folder);
                        video.Result = result;
                        video.FileName = result.FileName;
                        video.PortalLogo = result.PortalLogo;
                        video.FilePathAndName = EMPath.GetUniqueFilePath(Path.Combine(folder, result.FileName));
                        // Started on the UI thread, so its events come back here.
                        client.DownloadFileAsync(new Uri(result.VideoUrl), video.FilePathAndName);
                    }));
                }
                catch (Exception ex)
                {
                    // A parse failure is reported as a completed download with an error, so
                    // Downloaded frees the slot and records DOWNLOADERROR.
                    Dispatcher.BeginInvoke(new Action(() => Downloaded(video, new AsyncCompletedEventArgs(ex, false, null))));
                }
            });
        }

        private void Downloaded(FlashVideo video, AsyncCompletedEventArgs e)
        {
            // Needs the entry Download added; it is removed before StartDownloads runs at the end,
            // so the slot counts as free.
            m_Downloads[video].Dispose();
            m_Downloads.Remove(video);
            // A cancelled download leaves no partial file behind.
            if (video.StatusEnum == ResultStatus.DOWNLOADCANCELED && video.FilePathAndName != null)
                File.Delete(video.FilePathAndName);
            // A cancelled item stops here, before conversion and before StartDownloads.
            if (video.StatusEnum != ResultStatus.DOWNLOADING)
                return;
            if (e.Error != null)
            {
                video.StatusEnum = ResultStatus.DOWNLOADERROR;
                AppHelper.Instance.Tracer.TraceEvent(TraceEventType.Error, 0, video.InputUrl + ": " + e.Error.Message);
            }
            else
            {
                video.StatusEnum = ResultStatus.DOWNLOADED;
                // Conversions are not counted in m_Downloads, so more items may start downloading
                // while this one converts.
                Convert(video);
            }
            StartDownloads();
        }

        private void Convert(FlashVideo video)
        {
            BatchEncoder encoder = new BatchEncoder();
            m_Encoders[video] = encoder;
            video.StatusEnum = ResultStatus.CONVERTING;
            // Output goes to the download's own folder under the same base name with the mp4
            // extension, at the registry Quality, Medium by default.
            encoder.AddVideoFile(this, video.FilePathAndName, Path.GetFileNameWithoutExtension(video.FilePathAndName),
                Path.GetDirectoryName(video.FilePathAndName) + Path.DirectorySeparatorChar, "mp4",
                AppHelper.Instance.GetRegistryString("Settings", "Quality", "Medium"), 0, -1);
            ThreadPool.QueueUserWorkItem(delegate
            {
                // A job the converter refused is not run, as Run would clear its error.
                if (!encoder.bErrorConvert)
                    encoder.Run();
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    m_Encoders.Remove(video);
                    // A conversion cancelled by btnCancelDownload_Click keeps CONVERSIONCANCELED
                    // instead of being overwritten.
                    if (video.StatusEnum != ResultStatus.CONVERTING)
                        return;
                    video.StatusEnum = encoder.bErrorConvert ? ResultStatus.CONVERSIONERROR : ResultStatus.FINISHED;
                    // Only items that finished are removed; items with errors stay listed.
                    if (video.StatusEnum == ResultStatus.FINISHED && AppHelper.Instance.GetRegistryInt("Settings", "AutoRemoveFromList") == 1)
                        m_Videos.Remove(video);
                }));
            });
        }

        #endregion
    }
}
