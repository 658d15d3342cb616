/*
 * Lists the translation languages an application ships and answers translation lookups from XML
 * resources. The constructor builds the resource manager and then fills the language list once.
 * That list comes from one of two sources: the XML files in a Resources folder under the
 * application directory if it exists, and otherwise the entry assembly's embedded WPF resources. A
 * file's language is kept only when its xml:lang attribute names a known culture and matches the
 * code in its file name. Translate, TranslateDebug and HasKey all go to the resource manager; the
 * language list plays no part in them.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Windows;
using System.Xml;
using Ralbevel.Exceptions;

namespace Ralbevel.Localization
{
    /// <summary>
    /// This class provides all translation features to the framework.
    /// The available languages are determined when the class is instantiated.
    /// </summary>
    public class XMLTranslationProvider : ITranslationProvider
    {
        /// <summary>
        /// Serves every lookup; it is set once in the constructor and never replaced.
        /// </summary>
        private readonly XmlResourceManager _xmlResManager;
        /// <summary>
        /// Static, so language scans from all instances run one at a time, even though each
        /// instance has its own list.
        /// </summary>
        private static object _locker = new object();
        private List<System.Globalization.CultureInfo> _languages = new List<System.Globalization.CultureInfo>();

        /// <summary>
        /// The manager is created before the scan; if the scan throws, for example when the
        /// Resources folder holds no matching file, construction fails.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public XMLTranslationProvider(string baseName, Assembly assembly)
        {
            // Dynamically create a resource manager, with the XmlResourceSet over the XmlResourceReader
            _xmlResManager = new XmlResourceManager(baseName, assembly, typeof(XmlResourceSet));
            _InitializeLanguages();
        }

        /// <summary>
        /// Fill the locale list with cultures which should be represented within the languages supported by application.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void _InitializeLanguages()
        {
            lock (_locker)
            {
                // Clearing first means a repeated scan replaces the list rather than appending to
                // it.
                _languages.Clear();

                // The default metadata value of the design-mode property is true only inside a
                // designer, where no resource can be read, so a fixed en-US list is used there.
                if ((bool)(System.ComponentModel.DesignerProperties.IsInDesignModeProperty).GetMetadata(typeof(DependencyObject)).DefaultValue)
                {
                    //noway to get access to a resource.
                    _languages.Add(new System.Globalization.CultureInfo("en-US"));
                    return;
                }

                // When this folder exists, only the loose files are scanned and the embedded
                // resources are ignored.
                DirectoryInfo defLanguageDirectory = new DirectoryInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"Resources\"));
                if (!defLanguageDirectory.Exists)
                {
                    //load the languages from the resources
                    Assembly asm = Assembly.GetEntryAssembly();
                    string baseName = asm.GetName().Name + ".g.resources";
                    Stream resourceStream = asm.GetManifestResourceStream(baseName);
                    // The reader is disposed when the loop ends.
                    using (ResourceReader resourceReader = new ResourceReader(resourceStream))
                    foreach (var resource in resourceReader)
                    {
                        System.Collections.DictionaryEntry resourceEntry = (System.Collections.DictionaryEntry) resource;
                        string filename = (string) resourceEntry.Key;
                        // The pattern is not anchored, so any resource key that contains
                        // "resources/lang/" anywhere is treated as a translation file.
                        if (!Regex.IsMatch(filename, @"resources/lang/"))
                        {
                            continue;
                        }

                        Uri languageUri = new Uri(@"pack://application:,,,/" + filename);
                        Stream languageStream = Application.GetResourceStream(languageUri).Stream;
                        XmlDocument document = new XmlDocument();
                        // With no resolver, loading does not fetch external DTDs or entities that
                        // the file refers to.
                        document.XmlResolver = null;
                        document.Load(languageStream);
                        languageStream.Close();
                        // Embedded files without xml:lang are skipped silently.
                        if (!document.DocumentElement.HasAttribute(@"xml:lang"))
                        {
                            continue;
                        }

                        string xmlLanguage = document.DocumentElement.Attributes[@"xml:lang"].Value;
                        // Takes the five characters after the second-to-last dot as the language
                        // code, so "App.de-DE.xml" gives "de-DE".
                        string actLang = filename.Substring(filename.LastIndexOf(@".", filename.LastIndexOf(@".") - 1) + 1, 5);
                        // Name.Equals is case-sensitive, so xml:lang="de-de" is reported as
                        // invalid even though a culture "de-DE" exists.
                        if (!(System.Globalization.CultureInfo.GetCultures(System.Globalization.CultureTypes.AllCultures)).Any(c => c.Name.Equals(xmlLanguage)))
                        {
                            Trace.WriteLine(@"Language code " + xmlLanguage + @" is invalid when loading translation file " + filename);
                        }
                        else if (string.Compare(actLang, xmlLanguage, true) != 0)
                        {
                            Trace.WriteLine(@"Language code " + xmlLanguage + @" does not match the file name when loading translation file " + filename);
                        }
                        else
                        {
                            // There is no duplicate check, so two files that declare the same
                            // valid code add that culture twice.
                            _languages.Add(new System.Globalization.CultureInfo(xmlLanguage));
                        }
                    }
                }
                else
                {
                    //load the languages from app directories
                    FileInfo[] files = defLanguageDirectory.GetFiles(Assembly.GetEntryAssembly().GetName().Name + @".*.xml");

                    if (files.Length == 0)
                    {
                        // This overload treats its second argument as a category, so the base
                        // directory is written as the trace category.
                        Trace.WriteLine(@"XML language translation file could not be found! Path: ", AppDomain.CurrentDomain.BaseDirectory);
                        throw new MissingComponentException(@"A required language translation file is missing.", ActionType.OfferRepairAndOrUpdateFromBugreport);
                    }

                    foreach (var file in files)
                    {
                        XmlDocument document = new XmlDocument();
                        document.XmlResolver = null;

                        document.Load(file.FullName);

                        // This branch has no HasAttribute check before the attribute is read,
                        // unlike the embedded-resource branch.
                        string xmlLanguage = document.DocumentElement.Attributes[@"xml:lang"].Value;
                        string name = file.Name;
                        // Same five-character rule as for embedded files: "App.fr-FR.xml" gives
                        // "fr-FR".
                        string lang = name.Substring(name.LastIndexOf(@".", name.LastIndexOf(@".") - 1) + 1, 5);
                        if (!(System.Globalization.CultureInfo.GetCultures(System.Globalization.CultureTypes.AllCultures)).Any(c => c.Name.Equals(xmlLanguage)))
                        {
                            System.Diagnostics.Trace.WriteLine(@"Language code " + xmlLanguage + @" is invalid when loading translation file "
                                                               + file.FullName);
                        }
                        else if (string.Compare(lang, xmlLanguage, true) != 0)
                        {
                            System.Diagnostics.Trace.WriteLine(@"Language code " + xmlLanguage + @" does not match the file name when loading translation file " + file.FullName);
                        }
                        else
                        {
                            _languages.Add(new System.Globalization.CultureInfo(xmlLanguage));
                        }
                    }
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public object Translate(String key)
        {
            // Takes no culture argument, so the culture used is whatever the manager applies to a
            // lookup without one.
            return _xmlResManager.GetString(key);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public object TranslateDebug(String key)
        {
            // Performs exactly the same lookup as Translate.
            return _xmlResManager.GetString(key);
        }

        /// <summary>
        /// Returns the provider's own list rather than a copy, so changes made by callers show up
        /// in later reads.
        /// </summary>
        public IList<System.Globalization.CultureInfo> Languages
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _languages; }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool HasKey(string key, System.Globalization.CultureInfo culture)
        {
            // A key that maps to an empty string counts as missing, just like a key that is
            // absent.
            return !String.IsNullOrEmpty(_xmlResManager.GetString(key, culture));
        }
    }
}
