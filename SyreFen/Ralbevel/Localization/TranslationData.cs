namespace Ralbevel.Localization
{
    using System;
    using System.ComponentModel;

    /// <summary>
    /// Binding source of the TranslateExtension: gives the translation of its key and tells the
    /// binding when the language changes.
    /// </summary>
    public class TranslationData : INotifyPropertyChanged
    {
        private readonly string key;

        public TranslationData(string key)
        {
            this.key = key;
            TranslationManager.Instance.LanguageChanged += this.OnLanguageChanged;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        // The extension binds to "CognitionCardSystem.Static.InterfaceLanguage.QuellText"; every
        // step of that path leads back to this object.
        public TranslationData CognitionCardSystem { get { return this; } }

        public TranslationData Static { get { return this; } }

        public TranslationData InterfaceLanguage { get { return this; } }

        public object QuellText
        {
            get { return TranslationManager.Instance.Translate(this.key); }
        }

        private void OnLanguageChanged(object sender, EventArgs e)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("QuellText"));
        }
    }
}
