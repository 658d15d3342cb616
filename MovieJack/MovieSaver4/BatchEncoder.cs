using System;
using System.Text;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.IO;
using Ralbevel.ApplicationUtils;
using Ralbevel.Localization;

namespace MovieSaver4
{
	public partial class BatchEncoder
	{
		#region definition

		private ucVideoList m_ucVideoctrl;
		private HDX4MediaConverter2.CHDX4MediaConverterImpl m_Convert = null;
		public bool bAbortConvert = false;
		public bool bErrorConvert = false;
    public string sCurrentInputFile;
    public int iCurrentConvertIndex;

    #endregion

    #region public

    public BatchEncoder()
		{
			Init();
		}


		/// <summary>
		/// Queues a video and audio job; a taken name gets a counter, e.g. "clip.mp4" then
		/// "clip(1).mp4", "clip(2).mp4".
		/// </summary>
		public void AddVideoFile(ucVideoList ctrl, string inputfile, string filename, string outputpath, string fileextension, string profilestring, double cutstart, double cutstop)
		{
			// Only the most recent control is kept; every add overwrites it.
			m_ucVideoctrl = ctrl;
			// Create full filename
			string outputfile = outputpath + filename + "." + fileextension;

			FileInfo fi = new FileInfo(outputfile);
			int i = 0;
			// The name is only checked against files on disk now, so two jobs queued before either
			// writes can get the same name.
			while (fi.Exists == true)
			{
				i++;
				outputfile = outputpath + filename + "(" + i.ToString() + ")" + "." + fileextension;
				fi = new FileInfo(outputfile);
			}
            
            // Create HDX4MediaConverter job we add to the conversion list.
            HDX4MediaConverter2.CHDX4MediaConverterJobImpl job = new HDX4MediaConverter2.CHDX4MediaConverterJobImplClass();
            // Define the profile
            job.SetProfile(profilestring);
            // Set start and end time
            double dCutStart = 0.0;
            // -1 means convert to the end; a cut range is used only when stop is positive and
            // after start, e.g. 10 to 25 keeps 15 seconds, while 25 to 10 converts the whole file.
            double dCutStop  = -1; // End of file
            if (cutstop > 0 && (cutstop - cutstart)>0)
            {
                dCutStart = cutstart;
                dCutStop = cutstop;
            }

            // Create file-to-file job: Let the Decode module to auto-detect source plugin
            job.CreateFileJob(outputfile, inputfile, dCutStart, dCutStop);

            // Select the stream we wish to encode.
            job.AddVideoStream(0, 0);
            // Both streams use index 0, so only the first video and first audio stream of the
            // source go into the output.
            job.AddAudioStream(0, 0);

            // We are ready. Add the job to the HDX4MediaConverter component.
            try
            {
                m_Convert.AddJob(job);
            }
            catch (Exception e)
            {
				// Logged as in the audio path; the flag tells the caller nothing was queued.
				AppHelper.Instance.Tracer.TraceEvent(TraceEventType.Error, 3000, string.Format(TranslationManager.Instance.GetString("edmConvertingError"), inputfile, outputfile, e.Message));
				bErrorConvert = true;
            }
		}


		/// <summary>
		/// Same as AddVideoFile but queues only the first audio stream; Path.Combine means
		/// outputpath needs no trailing separator here.
		/// </summary>
		public void AddAudioFile(ucVideoList ctrl, string inputfile, string filename, string outputpath, string fileextension, string profilestring, double cutstart, double cutstop)
		{
			m_ucVideoctrl = ctrl;
			// Create full filename
			string outputfile = filename + "." + fileextension;
			// Uniqueness is left to EMPath.GetUniqueFilePath instead of the counter loop used for
			// video.
			outputfile = EMPath.GetUniqueFilePath(Path.Combine(outputpath, outputfile));

            // Create HDX4MediaConverter job we add to the conversion list.
            HDX4MediaConverter2.CHDX4MediaConverterJobImpl job = new HDX4MediaConverter2.CHDX4MediaConverterJobImplClass();
            // Define the profile
            job.SetProfile(profilestring);
            // Set start and end time
            double dCutStart = 0.0;
            double dCutStop  = -1; // End of file
            if (cutstop > 0 && (cutstop - cutstart)>0)
            {
                dCutStart = cutstart;
                dCutStop = cutstop;
            }
                      
            // Create file-to-file job: Let the Decode module to auto-detect source plugin
            job.CreateFileJob(outputfile, inputfile, dCutStart, dCutStop);

            // Select the stream we wish to encode.
            job.AddAudioStream(0, 0);

            // We are ready. Add the job to the HDX4MediaConverter component.
            try
            {
                m_Convert.AddJob(job);
            }
            catch (Exception e)
            {
				AppHelper.Instance.Tracer.TraceEvent(TraceEventType.Error, 3000, string.Format(TranslationManager.Instance.GetString("edmConvertingError"), inputfile, outputfile, e.Message));
            }
		}


		public void Run()
		{
			// Both flags are reset for each run, so they only describe the current batch.
			bAbortConvert = false;
			bErrorConvert = false;
            try
            {
                // Failures in starting the queue are logged, not rethrown, so callers see no
                // exception.
                m_Convert.EncRun();
            }
            catch (Exception e)
            {
				AppHelper.Instance.Tracer.TraceEvent(TraceEventType.Error, 3000, string.Format(TranslationManager.Instance.GetString("edmErrorAddToConvertList"), e.Message));
            }
    
		}

		public void Abort()
		{
			// The flag is set before the stop request, so it stays true even when EncStop fails.
			bAbortConvert = true;
            // Signal the HDX4MediaConverter component to stop the encoding process.
            try
            {
                // Any error from stopping is swallowed; Abort never throws.
                m_Convert.EncStop();
            }
            catch
            {
            }
		}

		#endregion

        public void OnBatchEncoderError(int hrCode, string strDescription)
        {
            bErrorConvert = true;
            AppHelper.Instance.Tracer.TraceEvent(TraceEventType.Error, 3000, hrCode + ": " + strDescription);
        }

        public void OnBatchEncoderStart()
        {
        }

        #region private

        private void Init()
        {
            m_Convert = new HDX4MediaConverter2.CHDX4MediaConverterImplClass();
            m_Convert.OnEncStart += OnBatchEncoderStart;
            m_Convert.OnEncError += OnBatchEncoderError;
            // The ffmpeg.exe chosen on the settings screen; without one the converter takes ffmpeg
            // from the PATH.
            m_Convert.FFmpegPath = ucSettings.GetFFmpegPath();
        }

        // CLSCTX flags.
        [Flags]
        private enum ClassContext : uint
        {
            INPROC_SERVER = 0x1,
            INPROC_HANDLER = 0x2,
            LOCAL_SERVER = 0x4,
            REMOTE_SERVER = 0x10
        }

        // Creates any type of COM server.
        [DllImport("ole32.dll", CharSet = CharSet.Unicode, ExactSpelling = true, PreserveSig = false)]
        [return: MarshalAs(UnmanagedType.Interface)]
        private static extern object CoGetClassObject([In, MarshalAs(UnmanagedType.LPStruct)] Guid rclsid,
                                                      ClassContext dwClsContext,
                                                      IntPtr pvReserved,
                                                      [In, MarshalAs(UnmanagedType.LPStruct)] Guid riid);

        // Definition of the IClassFactory2 interface.
        [ComImport]
        [Guid("B196B28F-BAB4-101A-B69C-00AA00341D07")]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface IClassFactory2
        {
            /// <summary>
            /// Member order must follow the COM vtable of IClassFactory2, so entries must not be
            /// reordered or removed.
            /// </summary>
            [return: MarshalAs(UnmanagedType.Interface)]
            object CreateInstance([In, MarshalAs(UnmanagedType.Interface)] object unused,
                                  [In, MarshalAs(UnmanagedType.LPStruct)] Guid iid);
            void LockServer([In] Int32 fLock);
            IntPtr GetLicInfo();
            [return: MarshalAs(UnmanagedType.BStr)]
            string RequestLicKey([In, MarshalAs(UnmanagedType.U4)] Int32 reserved);
            [return: MarshalAs(UnmanagedType.Interface)]
            object CreateInstanceLic([In, MarshalAs(UnmanagedType.Interface)] object pUnkOuter,
                                     [In, MarshalAs(UnmanagedType.Interface)] object pUnkReserved,
                                     [In, MarshalAs(UnmanagedType.LPStruct)] Guid iid,
                                     [In, MarshalAs(UnmanagedType.BStr)] string bstrKey);
        }

        #endregion


    }
}
