/*
 * Provides one process-wide translation service: the first read of Instance builds the manager,
 * picks a resx or XML provider from the entry assembly's attribute, and chooses a starting culture
 * from the registry, the neutral resources attribute or "en". The active language is held in the
 * current thread's UI and formatting cultures. Switching it stores the culture name in the
 * registry and raises LanguageChanged. GetString, FormatTranslation and Translate look keys up
 * through the provider and fall back to the key wrapped in angle brackets when nothing is found.
 */
using Ralbevel.ApplicationUtils;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Threading;

namespace Ralbevel.Localization
{
    public class TranslationManager
    {
        #region [ Singleton ]

        /// <summary>
        /// Volatile so that the unlocked null check in Instance reads the latest published
        /// reference rather than a cached one.
        /// </summary>
        private static volatile TranslationManager instance;
        private static object syncRoot = new Object();

        #endregion

        #region [ Properties ]

        /// <summary>
        /// Gets or sets if the insance is in designmode.
        /// </summary>
        public bool IsInDesignMode { get; set; }

        /// <summary>
        /// Retrieves an instance of TranslationManager; this property is thread-safe.
        /// </summary>
        public static TranslationManager Instance
        {
            get
            {
                // The instance is rebuilt whenever the provider is null, so setting
                // TranslationProvider to null forces a full reload on the next access. The check is
                // repeated inside the lock, so of two threads racing here only one builds it.
                if (instance == null || instance.TranslationProvider == null)
                {
                    lock (syncRoot)
                    {
                        if (instance != null && instance.TranslationProvider != null)
                            return instance;
                        instance = new TranslationManager();
                        // The entry assembly's AssemblyTranslationProvider attribute picks the provider, XML when it has none.
                        var providerAttribute = (AssemblyTranslationProvider)Attribute.GetCustomAttribute(Assembly.GetEntryAssembly(), typeof(AssemblyTranslationProvider));
                        if (providerAttribute != null && providerAttribute.TranslationProvider == TRANSLATION_PROVIDER.ResxTranslationProvider)
                            instance.TranslationProvider = new ResxTranslationProvider();
                        else
                            instance.TranslationProvider = new XMLTranslationProvider("Translations", Assembly.GetEntryAssembly());
                        if (instance.TranslationProvider == null) { throw new Exception("Could not load translations."); }

                        // Lade default culture aus der Registry oder den AssemblyAttributes
                        string culture = AppHelper.Instance.GetRegistryString("", "Language", null, new RegistryKey[] { Registry.CurrentUser, Registry.LocalMachine });

                        // A missing or empty registry value falls back to the entry assembly's
                        // NeutralResourcesLanguage culture, and to "en" when that attribute is
                        // absent.
                        if (String.IsNullOrEmpty(culture))
                        {
                            var attribute = (NeutralResourcesLanguageAttribute)Attribute.GetCustomAttribute(Assembly.GetEntryAssembly(), typeof(NeutralResourcesLanguageAttribute));
                            if (attribute != null)
                            {
                                culture = attribute.CultureName;
                            }
                            else
                            {
                                culture = "en";
                            }
                        }

                        if (!String.IsNullOrEmpty(culture))
                        {
                            IList<CultureInfo> languages = instance.TranslationProvider.Languages;
                            bool found = false;
                            foreach (CultureInfo info in languages)
                            {
                                // Case-insensitive match of the culture name against each provider
                                // language, so a stored "DE-de" still matches "de-DE".
                                if (String.Compare(info.ToString(), culture, true) != 0) { continue; }
                                // The setter returns early when the name equals the thread's
                                // current UI culture, so in that case nothing is written back to
                                // the registry and no event fires.
                                instance.CurrentLanguage = new CultureInfo(culture);
                                found = true;
                                break;
                            }

                            if (!found)
                            {
                                // When the preferred culture is not offered, the thread's own UI
                                // culture is tried first, then "en", then whichever language the
                                // provider lists first.
                                if (languages.Contains(Thread.CurrentThread.CurrentUICulture)) { instance.CurrentLanguage = Thread.CurrentThread.CurrentUICulture; } else
                                    if (languages.Contains(new CultureInfo("en"))) { instance.CurrentLanguage = new CultureInfo("en"); } else
                                        instance.CurrentLanguage = languages.FirstOrDefault();
                            }
                        }
                        else
                        {
                            throw new Exception("Invalid Language");
                        }
                    }
                }

                return instance;
            }
        }

        /// <summary>
        /// Gets or sets the TranslationProvider.
        /// </summary>
        public ITranslationProvider TranslationProvider { get; set; }

        #endregion

        #region [ Events ]

        private event EventHandler _languageChanged;
        public event EventHandler LanguageChanged
        {
            add
            {
                // Lock-free subscribe: the combined delegate is swapped in only if the field still
                // holds the value it was built from; if another thread changed it in between, the
                // loop rebuilds from the newer value and retries.
                EventHandler initialHandler;
                EventHandler currentHandler = _languageChanged;

                do
                {
                    initialHandler = currentHandler;
                    var newHandler = (EventHandler)Delegate.Combine(initialHandler, value);
                    currentHandler = Interlocked.CompareExchange(ref _languageChanged, newHandler, initialHandler);
                } while (currentHandler != initialHandler);
            }
            remove
            {
                // Same compare-and-swap retry as add, using Delegate.Remove so a concurrent
                // subscribe is not lost.
                EventHandler initialHandler;
                EventHandler currentHandler = _languageChanged;

                do
                {
                    initialHandler = currentHandler;
                    var newHandler = (EventHandler)Delegate.Remove(initialHandler, value);
                    currentHandler = Interlocked.CompareExchange(ref _languageChanged, newHandler, initialHandler);
                } while (currentHandler != initialHandler);
            }
        }

        #endregion

        #region [ Methods ]

        /// <summary>
        /// Gets or sets the CurrentLanguage.
        /// </summary>
        public CultureInfo CurrentLanguage
        {
            get
            {
                // Reports only the calling thread's UI culture, because the setter changes the
                // cultures of the thread that calls it and no other.
                return Thread.CurrentThread.CurrentUICulture;
            }
            set
            {
                // A null value or one whose name matches the current UI culture is ignored.
                if (value == null) { return; }
                if (value.Name == Thread.CurrentThread.CurrentUICulture.Name) { return; }
                // Reads the provider through the static singleton rather than this object.
                var languages = instance.TranslationProvider.Languages;
                if (!languages.Contains(value))
                {
                    Trace.TraceWarning(String.Format("TranslationManager was not able to switch to CultureInfo '{0}'.", value.NativeName));
                    // An unsupported culture is logged and replaced by "en", then "de", then the
                    // first listed language, each applied through this same setter.
                    if (languages.Contains(new CultureInfo("en"))) { instance.CurrentLanguage = new CultureInfo("en"); } else
                        if (languages.Contains(new CultureInfo("de"))) { instance.CurrentLanguage = new CultureInfo("de"); } else
                            instance.CurrentLanguage = instance.Languages.FirstOrDefault();
                    return;
                }

                // Both the UI culture used for lookups and the formatting culture are set, so
                // numbers and dates follow the chosen language too.
                Thread.CurrentThread.CurrentUICulture = value;
                Thread.CurrentThread.CurrentCulture = value;
                // The name is stored under the same "Language" value that Instance reads at
                // startup, so the choice is restored on the next launch.
                AppHelper.Instance.SetRegistryString("", "Language", value.Name);
                OnLanguageChanged();
            }
        }

        /// <summary>
        /// Gets the Languages from the translation provider.
        /// </summary>
        public IList<CultureInfo> Languages
        {
            get
            {
                // With no provider an empty list is returned instead of null.
                return TranslationProvider != null ? TranslationProvider.Languages : new List<CultureInfo>();
            }
        }

        #endregion

        #region [ Event - Handler ]

        private void OnLanguageChanged()
        {
            // Handlers receive this manager as sender and no event data.
            if (_languageChanged != null) { _languageChanged(this, EventArgs.Empty); }
        }

        #endregion

        #region [ Methods ]

        public string GetString(string key)
        {
            string translation = Translate(key) as string;
            // Every ampersand is stripped, so "&Open" becomes "Open"; a non-string result from
            // Translate becomes null here.
            if (translation != null && translation.Length > 0) { translation = translation.Replace("&", ""); }
            return translation;
        }

        public string FormatTranslation(string value, params object[] args)
        {
            string translation = GetString(value);
            // A missing key still formats: key "Greeting {0}" with no translation yields
            // "<Greeting {0}>" with the argument filled in.
            return String.Format(translation, args);
        }

        /// <summary>
        /// Translate a key to a value.
        /// </summary>
        /// <param name="key">Translation key</param>
        /// <returns>Translation or key surrounded brackets</returns>
        public object Translate(string key)
        {
            // Only in design mode is a missing provider replaced by the XML provider; at run time
            // the bracketed key is returned.
            if (TranslationProvider == null && TranslationManager.Instance.IsInDesignMode)
            {
                TranslationManager.Instance.TranslationProvider = new XMLTranslationProvider("Translations", Assembly.GetEntryAssembly());
            }

            if (TranslationProvider == null)
            {
                return String.Format("<{0}>", key);
            }

            // A null from the provider means the key is unknown; it is traced and shown as
            // "<key>", e.g. "Save" becomes "<Save>".
            var value = TranslationProvider.Translate(key);
            if (value != null) { return value; }

            Trace.WriteLine(String.Format("Missing translation for key '{0}'.", key));

            return String.Format("<{0}>", key);
        }

        public bool HasKey(string key, CultureInfo culture)
        {
            // Delegates to the provider for the given culture, independent of the current
            // language.
            return TranslationProvider.HasKey(key, culture);
        }

        #endregion
    }
}
