// Stands in for the HDX4MediaConverter2 COM interop (the licensed HDX4 media converter): the
// converter that runs the queued jobs. Each job is handed to ffmpeg: the file given in FFmpegPath,
// else `ffmpeg` from the PATH (Debian's `ffmpeg`).
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;

namespace HDX4MediaConverter2
{
    public delegate void EncStartEventHandler();
    public delegate void EncErrorEventHandler(int hrCode, string strDescription);

    public interface CHDX4MediaConverterImpl
    {
        event EncStartEventHandler OnEncStart;
        event EncErrorEventHandler OnEncError;
        string FFmpegPath { get; set; }
        void AddJob(CHDX4MediaConverterJobImpl job);
        void EncRun();
        void EncStop();
    }

    public class CHDX4MediaConverterImplClass : CHDX4MediaConverterImpl
    {
        private readonly Queue<CHDX4MediaConverterJobImplClass> m_Jobs = new Queue<CHDX4MediaConverterJobImplClass>();
        private Process m_Running;
        private bool m_bStopped;

        public event EncStartEventHandler OnEncStart;
        public event EncErrorEventHandler OnEncError;

        /// <summary>The ffmpeg executable to start; null or empty takes `ffmpeg` from the PATH.</summary>
        public string FFmpegPath { get; set; }

        public void AddJob(CHDX4MediaConverterJobImpl job)
        {
            lock (m_Jobs)
                m_Jobs.Enqueue((CHDX4MediaConverterJobImplClass)job);
        }

        /// <summary>
        /// Runs the queued jobs one after another and returns when all are done or EncStop is
        /// called. A failing ffmpeg raises OnEncError with its exit code and message.
        /// </summary>
        public void EncRun()
        {
            m_bStopped = false;
            OnEncStart?.Invoke();
            while (true)
            {
                Process process;
                lock (m_Jobs)
                {
                    if (m_bStopped || m_Jobs.Count == 0)
                        return;
                    ProcessStartInfo start = new ProcessStartInfo(string.IsNullOrEmpty(FFmpegPath) ? "ffmpeg" : FFmpegPath, m_Jobs.Dequeue().Arguments());
                    start.UseShellExecute = false;
                    start.RedirectStandardError = true;
                    start.CreateNoWindow = true;
                    try
                    {
                        process = m_Running = Process.Start(start);
                    }
                    catch (Win32Exception e)
                    {
                        OnEncError?.Invoke(e.NativeErrorCode, "ffmpeg: " + e.Message);
                        continue;
                    }
                }
                string message = process.StandardError.ReadToEnd().Trim();
                process.WaitForExit();
                lock (m_Jobs)
                    m_Running = null;
                if (process.ExitCode != 0 && !m_bStopped)
                    OnEncError?.Invoke(process.ExitCode, message);
                process.Dispose();
            }
        }

        /// <summary>Stops the running job and drops the ones still queued.</summary>
        public void EncStop()
        {
            lock (m_Jobs)
            {
                m_bStopped = true;
                m_Jobs.Clear();
                try
                {
                    m_Running?.Kill();
                }
                catch (System.InvalidOperationException)
                {
                    // It has just exited.
                }
            }
        }
    }
}
