/*
 * Holds one video's search result, file name, input URL, logo, output path, status and progress,
 * and raises PropertyChanged with the property's name from each setter so bound views refresh.
 * Status is localized text derived from the stored enum, so both the StatusEnum setter and a
 * language change announce "Status". FlashVideoData is an observable list of these items.
 */
using System;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Windows;
using Ralbevel.Localization;

namespace DownloadData
{
  /// <summary>
  /// Bindable item for one video in the list; each setter raises PropertyChanged so bound views
  /// refresh.
  /// </summary>
  public class FlashVideo :  INotifyPropertyChanged
  {
    #region definition

    private HDX4Videosites.IVideositesSearchResult m_Result;
    private string m_FileName;
    private string m_InputUrl;
    private string m_PortalLogo;
    private string m_FilePathAndName;
    private ResultStatus m_Status;
    private double m_nProgressValue;

		#endregion

		/// <summary>
		/// The Status text is the only value here that is looked up through TranslationManager, so
		/// re-announcing it lets views re-read it in the new language.
		/// </summary>
		private void OnLanguageChanged(object sender, EventArgs e)
		{
			OnPropertyChanged("Status");
		}

    #region

    public FlashVideo()
		{
			// Both constructors subscribe to language changes, weakly, so the singleton does not
			// keep items alive after they are removed from the list.
			WeakEventManager<TranslationManager, EventArgs>.AddHandler(TranslationManager.Instance, "LanguageChanged", OnLanguageChanged);
		}



		/// <summary>
		/// Chains to the parameterless constructor so the language subscription happens here too;
		/// fields are set directly, so no PropertyChanged is raised during construction.
		/// </summary>
		public FlashVideo(string name, string url) : this()
		{
			m_FileName = name;
			m_InputUrl = url;
		}

		#endregion

	
		#region Properties

		public HDX4Videosites.IVideositesSearchResult Result
		{
			get { return m_Result; }
			set { m_Result = value; OnPropertyChanged("Result"); }
		}

		public string FileName
		{
			get { return m_FileName; }
			set { m_FileName = value; OnPropertyChanged("FileName"); }
		}
				
		public string InputUrl
		{
			get { return m_InputUrl; }
			set { m_InputUrl = value; OnPropertyChanged("InputUrl"); }
		}

		public string PortalLogo
		{
			get { return m_PortalLogo; }
			set { m_PortalLogo = value; OnPropertyChanged("PortalLogo"); }
		}

		public string FilePathAndName
		{
			get { return m_FilePathAndName; }
			set { m_FilePathAndName = value; OnPropertyChanged("FilePathAndName"); }
		}

    public string Status
    {
      get 
      {
        string sStatus = string.Empty;
        // Both error values map to the same "im_error" text, so CONVERSIONERROR and DOWNLOADERROR
        // look alike; any value not listed falls to the wait text.
        switch (m_Status)
        {
          case ResultStatus.DOWNLOADING:
            sStatus = TranslationManager.Instance.GetString("im_downloaded");
			break;
          case ResultStatus.CONVERTING:
			sStatus = TranslationManager.Instance.GetString("im_converted");
			break;
          case ResultStatus.FINISHED:
			sStatus = TranslationManager.Instance.GetString("im_finished");
			break;          
          case ResultStatus.DOWNLOADERROR:
          case ResultStatus.CONVERSIONERROR:
			sStatus = TranslationManager.Instance.GetString("im_error");
			break;          
          default:
			sStatus = TranslationManager.Instance.GetString("im_wait_for_conversion");
			break;
        }
        return sStatus;
       }
    }

		public ResultStatus StatusEnum
		{

			get { return m_Status; }
			// Raises "Status" rather than "StatusEnum" because views read the text; a binding on
			// StatusEnum itself gets no notification.
			set { m_Status = value; OnPropertyChanged("Status"); }
		}

		

		public double ProgressValue
		{
			get { return m_nProgressValue; }
			set { m_nProgressValue = value; OnPropertyChanged("ProgressValue"); }
		}
		#endregion



		
		#region Public INotifyPropertyChanged Implementation
		public event PropertyChangedEventHandler PropertyChanged;

		protected void OnPropertyChanged(string info)
		{
			// Copying the handler to a local keeps it from turning null between the check and the
			// call if the last subscriber leaves on another thread.
			PropertyChangedEventHandler handler = PropertyChanged;
			if (handler != null)
				handler(this, new PropertyChangedEventArgs(info));
		}


		#endregion

		public override string ToString()
		{
			// Empty text while no file name has been set.
			return m_FileName ?? string.Empty;
		}
	}



	public class FlashVideoData : ObservableCollection<FlashVideo>
	{
		#region definition

		#endregion

		#region public

		public FlashVideoData()
		{
		}
	}
	#endregion
}
