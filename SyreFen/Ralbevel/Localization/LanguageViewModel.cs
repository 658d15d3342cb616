/*
 * Exposes the translation manager's language list as a WPF collection view that a selector can
 * bind to, and writes each new selection back as the manager's current language.
 */
using Ralbevel.Mvvm;
using System;
using System.Globalization;

namespace Ralbevel.Localization
{
    public class LanguageViewModel: ViewModelBase
    {
        // https://stackoverflow.com/questions/10137658/cultureinfo-and-language-list
        public System.ComponentModel.ICollectionView Languages { get;  private set; }

        public LanguageViewModel()
        {
            Languages = System.Windows.Data.CollectionViewSource.GetDefaultView(TranslationManager.Instance.Languages);
            // Positioning happens before subscribing, so selecting the starting language does not
            // write back to the manager.
            Languages.MoveCurrentTo(TranslationManager.Instance.CurrentLanguage);
            Languages.CurrentChanged += CurrentLanguageChanged;
        }
        
        private void CurrentLanguageChanged(object sender, EventArgs e)
        {
            // Runs on every current-item change, including ones made by bound controls.
            TranslationManager.Instance.CurrentLanguage = (System.Globalization.CultureInfo)Languages.CurrentItem;
        }
    
    }
}
