/*
 * Holds a single shared object with two visibility settings, messages and header logo, both
 * Visible until set otherwise. Each setter stores the value and raises change notification under
 * the property's own name, so bound views update.
 */
using System.Windows;
using SyreFen.ViewModels;

namespace EMApplication.ViewModels
{
    /// <summary>
    /// The one view model the dialogs share (ViewModelLocator.MainViewModel). EMApplicationAssembly
    /// hides messages and the header logo when the entry assembly's Options ask for it.
    /// </summary>
    public class EMApplicationViewModel : BaseViewModel
    {
        #region Fields

        /// <summary>
        /// Static readonly, so Instance returns this same object for the whole run.
        /// </summary>
        private static readonly EMApplicationViewModel m_Instance = new EMApplicationViewModel();
        private Visibility m_MessagesVisibility = Visibility.Visible;
        private Visibility m_HeaderLogoVisibility = Visibility.Visible;

        #endregion Fields

        #region Properties

        public static EMApplicationViewModel Instance
        {
            get { return m_Instance; }
        }

        public Visibility MessagesVisibility
        {
            get { return m_MessagesVisibility; }
            set
            {
                m_MessagesVisibility = value;
                // Notification is raised even when the new value equals the old one.
                this.OnPropertyChanged("MessagesVisibility");
            }
        }

        public Visibility HeaderLogoVisibility
        {
            get { return m_HeaderLogoVisibility; }
            set
            {
                m_HeaderLogoVisibility = value;
                this.OnPropertyChanged("HeaderLogoVisibility");
            }
        }

        #endregion Properties
    }
}
