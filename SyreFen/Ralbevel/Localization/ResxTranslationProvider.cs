using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Text.RegularExpressions;
using System.Windows;

namespace Ralbevel.Localization
{
    /// <summary>
    /// Translation provider based on the <see cref="ResourceManager"/>.
    /// </summary>
    public class ResxTranslationProvider : ITranslationProvider
    {
        private readonly ResourceManager resourceManager;
        private readonly List<CultureInfo> languages;
        private static object syncRoot;

        /// <summary>
        /// Initializes a new instance of the <see cref="ResxTranslationProvider"/> class.
        /// Creates a ResourceManager using the resources embedded within the entry assembly.
        /// </summary>
        public ResxTranslationProvider()
        {
            Assembly assembly = Assembly.GetEntryAssembly();
            var baseName =
            assembly.GetName().Name + ".Properties.Resources";
            // Reads the compiled Properties.Resources of the entry assembly, named after that
            // assembly.
            this.resourceManager = new ResXResourceManager(baseName, assembly, typeof(ResourceSet));
            this.languages = new List<CultureInfo>();
            this.LoadLanguages();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ResxTranslationProvider"/> class with the specified <see cref="ResourceManager"/>.
        /// </summary>
        /// <param name="resourceManager">The resource manager to use for translation.</param>
        public ResxTranslationProvider(ResourceManager resourceManager)
        {
            this.resourceManager = resourceManager;
            this.languages = new List<CultureInfo>();
            this.LoadLanguages();
        }


        /// <summary>
        /// Initializes a new instance of the <see cref="ResxTranslationProvider"/> class with the specified resource parameters.
        /// </summary>
        /// <param name="baseName">Base name for the resources.</param>
        /// <param name="assembly">Assembly to load resources from.</param>
        public ResxTranslationProvider(string baseName, Assembly assembly)
        {
            this.resourceManager = new ResourceManager(baseName, assembly);
            this.languages = new List<CultureInfo>();
            this.LoadLanguages();
        }

        private void LoadLanguages()
        {
            string resourceKey = null;
            // Every instance shares one static lock, so language scans from several providers run
            // one at a time.
            lock (syncRoot)
            {
                // Clearing first keeps a repeated scan from leaving entries of an earlier one.
                this.languages.Clear();

                // Reads the default of the design-mode property, which is only true under a
                // designer; there the entry assembly and its resources are not used, so a single
                // fixed sample culture is listed instead.
                if ((bool)DesignerProperties.IsInDesignModeProperty.GetMetadata(typeof(DependencyObject)).DefaultValue)
                {
                    this.languages.Add(new CultureInfo("de-DE"));
                }
                else
                {
                    var neutralLanguageAttributes = (NeutralResourcesLanguageAttribute[])
                        Assembly.GetEntryAssembly().GetCustomAttributes(
                        typeof(NeutralResourcesLanguageAttribute),
                         false);

					// Assumes the entry assembly declares exactly one
					// NeutralResourcesLanguageAttribute; with none, indexing the empty array
					// throws.
					var neutralLanguageAttribute = neutralLanguageAttributes[0];

					// Turns a neutral name like "de" into a specific culture like "de-DE", so the
					// default language sits first in the list in the same shape as the folder
					// cultures.
					var neutralCulture = CultureInfo.CreateSpecificCulture(neutralLanguageAttribute.CultureName);

					this.languages.Add(neutralCulture);

                    var assemblyManifestStream = Assembly.GetEntryAssembly().GetManifestResourceStream(

                        Assembly.GetEntryAssembly().GetName().Name+ @".g.resources");

                    using (var resourceReader = new ResourceReader(assemblyManifestStream))
                    foreach (System.Collections.DictionaryEntry resource in resourceReader)
                    {
                        resourceKey = (string)resource.Key;
                        // Matches a two-letter, dash, two-letter segment followed by a backslash
                        // inside the resource key, so a satellite folder key such as "fr-FR\..."
                        // yields "fr-FR"; the first five characters drop the backslash. Each culture
                        // is added once, however many resources its folder holds.
                        var match = Regex.Match(resourceKey, @"\w\w-\w\w\\", RegexOptions.IgnoreCase);
                        if (match.Success)
                        {
                            var culture = new CultureInfo(match.Value.Substring(0, 5));
                            if (!this.languages.Contains(culture))
                                this.languages.Add(culture);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Return the specified key resource value in the current culture.
        /// </summary>
        /// <param name="key">Key to translate.</param>
        /// <returns>Translation, or null if the key is not found.</returns>
        public object Translate(string key)
        {
            return this.resourceManager.GetString(key);
        }

        /// <summary>
        /// Return the specified key resource value in the current culture.
        /// </summary>
        /// <param name="key">Key to translate.</param>
        /// <returns>Translation, or null if the key is not found.</returns>
        public object TranslateDebug(string key)
        {
            return this.resourceManager.GetString(key);
        }

        public bool HasKey(string key, CultureInfo culture)
        {
            // An empty string counts as missing, just like an absent key.
            return !string.IsNullOrEmpty(this.resourceManager.GetString(key, culture));
        }

        /// <summary>
        /// Returns the live list, so callers see later rescans and may change it.
        /// </summary>
        public IList<CultureInfo> Languages
        {
            get
            {
                return this.languages;
            }
        }

        /// <summary>
        /// Creates the lock before any constructor can call LoadLanguages.
        /// </summary>
        static ResxTranslationProvider()
        {
            syncRoot = new object();
        }
    }
}
