/*
 * Fetches registration notifier URLs off the calling thread and opens each one in an HtmlLight
 * window. Callers first store the registration model through SetLight, then call one of the
 * Get*Notifier methods, which pass a notifier type to QueueRequest. The single BackgroundWorker
 * handles one request at a time: DoWork reads the URL from RegSys4 or RegSys according to the
 * stored model, and RunWorkerCompleted opens the result and then starts the next queued type. The
 * model field is read both when a request is queued and when DoWork runs, so changing it while a
 * request waits changes how that request is cast and read.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Forms;
using System.Collections;
using System.ComponentModel;
using Ralbevel.ApplicationUtils;
using Ralbevel.Registration.RegSys;
using Ralbevel.Registration.RegSys4;

namespace Ralbevel.ApplicationUtils
{
    class AsyncRegSys
	{
        /// <summary>
        /// Selects the RegSys4 path in every request method and in DoWork; any value other than
        /// EMRegSysModelVersion4 takes the RegSys path.
        /// </summary>
        public EMREGSYSMODEL EMRegSysModel;
		readonly BackgroundWorker backgroundWorker = new BackgroundWorker();
		/// <summary>
		/// Holds boxed notifier types that wait while the worker is busy. A type already waiting is
		/// not added again, so three UPGRADE calls during a busy period leave one UPGRADE queued.
		/// </summary>
		readonly Queue requestQueue = new Queue();
		private int lightWidth;
		private int lightHeight;
		/// <summary>
		/// Created once by the static constructor and typed as object, so callers cast it to
		/// AsyncRegSys to reach its members.
		/// </summary>
		public static readonly object Instance;

		[MethodImplAttribute(MethodImplOptions.NoInlining)]
        private AsyncRegSys()
		{
			// Both handlers are attached once here, so every RunWorkerAsync call, from
			// QueueRequest or from the completed handler, goes through the same pair.
			this.backgroundWorker.DoWork += new DoWorkEventHandler(bgWorker_DoWork);
			this.backgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bgWorker_RunWorkerCompleted);
		}

		[MethodImplAttribute(MethodImplOptions.NoInlining)]
		static AsyncRegSys()
		{
			Instance = new AsyncRegSys();
		}

		[MethodImplAttribute(MethodImplOptions.NoInlining)]
        public bool SetLight(int width, int height, EMREGSYSMODEL EMRegSysModel)
		{
			// Only stores the values; it always returns true and starts no work.
			this.EMRegSysModel = EMRegSysModel;
			this.lightWidth = width;
			this.lightHeight = height;    
			return true;
		}

		[MethodImplAttribute(MethodImplOptions.NoInlining)]
		public void GetServiceNotifier()
		{
			if (this.EMRegSysModel == EMREGSYSMODEL.EMRegSysModelVersion4)
				this.QueueRequest(RegSys4.NotifierType.SERVICE);
			else
				this.QueueRequest(RegSys.NotifierType.SERVICE);
		}

        [MethodImplAttribute(MethodImplOptions.NoInlining)]
		public void GetUpgradeNotifier()
		{
			if (this.EMRegSysModel == EMREGSYSMODEL.EMRegSysModelVersion4)
				this.QueueRequest(RegSys4.NotifierType.UPGRADE);
			else
                this.QueueRequest(RegSys.NotifierType.UPGRADE);
		}

		[MethodImplAttribute(MethodImplOptions.NoInlining)]
        public void GetPluginNotifier()
		{
            if (this.EMRegSysModel == EMREGSYSMODEL.EMRegSysModelVersion4)
				this.QueueRequest(RegSys4.NotifierType.PLUGIN);
			else
				this.QueueRequest(RegSys.NotifierType.PLUGIN);
		}

		[MethodImplAttribute(MethodImplOptions.NoInlining)]
        public void QueueRequest(RegSys.NotifierType notifierType)
		{
			// Runs at once when the worker is idle; otherwise the type waits until
			// RunWorkerCompleted dequeues it. Contains compares boxed enum values by value, which
			// is how duplicates are detected.
			if (!this.backgroundWorker.IsBusy)
				this.backgroundWorker.RunWorkerAsync(notifierType);
			else if (!this.requestQueue.Contains(notifierType))
				this.requestQueue.Enqueue(notifierType);
		}
		[MethodImplAttribute(MethodImplOptions.NoInlining)]

        public void QueueRequest(RegSys4.NotifierType notifierType)
		{
			if (!this.backgroundWorker.IsBusy)
				this.backgroundWorker.RunWorkerAsync(notifierType);
			else if (!this.requestQueue.Contains(notifierType))
				this.requestQueue.Enqueue(notifierType);
		}

		[MethodImplAttribute(MethodImplOptions.NoInlining)]
        #region bgWorker_DoWork
        private void bgWorker_DoWork(object sender, DoWorkEventArgs e)
		{
            if (this.EMRegSysModel == EMREGSYSMODEL.EMRegSysModelVersion4)
            {
                try
                {
                    RegSys4.NotifierType notifierType = (RegSys4.NotifierType)e.Argument;
                    switch (notifierType)
                    {
                        case RegSys4.NotifierType.SERVICE:
                            // An argument that matches no case leaves e.Result null, which the
                            // completed handler skips like an empty string.
                            e.Result = RegSys4.Instance.GetServiceNotifier();
                            break;
                        case RegSys4.NotifierType.UPGRADE:
                            e.Result = RegSys4.Instance.GetUpgradeNotifier();
                            break;
                        case RegSys4.NotifierType.PLUGIN:
                            e.Result = RegSys4.Instance.GetPluginNotifier();
                            break;
                    }
                }
                catch (RegSys4Exception ex)
                {
                    Trace.WriteLine(ex.Message);
                    // An empty result makes the completed handler skip navigation.
                    e.Result = "";
                }
            }
            else
            {
                try
                {
                    RegSys.NotifierType notifierType = (RegSys.NotifierType)e.Argument;
                    switch (notifierType)
                    {
                        case RegSys.NotifierType.SERVICE:
                            // This path reads URL properties where the RegSys4 path calls methods,
                            // but both put a string into e.Result.
                            e.Result = RegSys.Instance.ServiceNotifierUrl;
                            break;
                        case RegSys.NotifierType.UPGRADE:
                            e.Result = RegSys.Instance.UpgradeNotifierUrl;
                            break;
                        case RegSys.NotifierType.PLUGIN:
                            e.Result = RegSys.Instance.PluginNotifierUrl;
                            break;
                    }
                }
                catch (Exception ex)
                {
                    Trace.WriteLine(ex.Message);
                    e.Result = "";
                }
            }            
        }
		#endregion
		[MethodImplAttribute(MethodImplOptions.NoInlining)]

        #region bgWorker_RunWorkerCompleted
        private void bgWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
		    String url;
		    if (e == null)
			    return;
		    // Errors from DoWork are only logged; control still falls through so the next queued
		    // request starts.
		    if (e.Error != null)
		    {
			    Trace.WriteLine(e.Error.Message);
		    }
            else
		    {
			    // A non-string result becomes null here and is skipped.
			    url = e.Result as string;
                if (!String.IsNullOrEmpty(url))
                {
                    // Only URLs with one of these two prefixes are opened; anything else is logged
                    // under the error category.
                    if (url.StartsWith("http://") || url.StartsWith("UNREADABLE_PREFIX"))
                    {
                        HtmlLight l = new HtmlLight();
                        l.Navigate(url);
                    }
                    else
                        Trace.WriteLine(string.Format("Unknown notifier url: {0}", url), "error");
                }                    
		    }
            

			// Dequeuing one item per completion keeps at most one request running. The worker is
			// no longer busy when this handler runs, so restarting it here is allowed.
			if (this.requestQueue.Count > 0)
				this.backgroundWorker.RunWorkerAsync(this.requestQueue.Dequeue());
		}
		#endregion
	}
}
