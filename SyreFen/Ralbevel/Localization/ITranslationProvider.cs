using System.Collections.Generic;
using System.Globalization;

namespace Ralbevel.Localization
{
    /// <summary>
    /// Source of translated texts for the TranslationManager.
    /// </summary>
    public interface ITranslationProvider
    {
        /// <summary>
        /// Returns the text of the key in the current UI culture, or null if there is none.
        /// </summary>
        object Translate(string key);

        /// <summary>
        /// The cultures this provider offers.
        /// </summary>
        IList<CultureInfo> Languages { get; }

        bool HasKey(string key, CultureInfo culture);
    }
}
