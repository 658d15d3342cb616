using System;
using System.Globalization;
using System.Reflection;
using System.Threading;
using System.Resources;

namespace Ralbevel.Localization
{
    /// <summary>
    /// Replaces the standard ResourceSet with an XMLResourceSet.
    /// </summary>
    public partial class XmlResourceSet : ResourceSet
    {
        public XmlResourceSet(CultureInfo culture) : base(new XmlResourceReader(culture))
        {
        }

        public override Type GetDefaultReader()
        {
            // Names XmlResourceReader as the reader type for this set's XML data.
            return typeof(XmlResourceReader);
        }
    }

    /// <summary>
    /// Replace the standard ResourceManager with one that uses our ResourceSet.
    /// Implements IDispose to be used in using statement.
    /// Raises ArgumentNullException when called with a null culture.
    /// </summary>
    public sealed partial class XmlResourceManager : ResourceManager, IDisposable
    {
        public XmlResourceManager(string baseName, Assembly assembly, Type usingResourceSet) : base(baseName, assembly, usingResourceSet)
        {
        }

        /// <summary>
        /// Return the ResourceSet for the given culture, which is looked up
        /// in the ResourceSets cache by the culture name. A culture without
        /// a name is replaced by the current UI culture. If the set isn't
        /// cached yet and may be created, a new XmlResourceSet is added.
        /// </summary>
        protected override ResourceSet InternalGetResourceSet(CultureInfo culture, bool createIfNotExists, bool tryParents)
        {
            if (culture == null)
                throw new ArgumentNullException();

            // The invariant culture has an empty name, so a request for it is served with the
            // current UI culture's set instead.
            if (string.IsNullOrEmpty(culture.Name))
                culture = Thread.CurrentThread.CurrentUICulture;

            // Only five-character names such as "en-US" get a set created; any other name is only
            // looked up, and one that is not cached yields null.
            if (culture.Name.Length == 5)
                if (!ResourceSets.Contains(culture.Name))
                    if (createIfNotExists)
                        ResourceSets.Add(culture.Name, new XmlResourceSet(culture));

            return (XmlResourceSet)ResourceSets[culture.Name];
        }

        /// <summary>
        /// Release all resources used by this object.
        /// </summary>
        public void Dispose()
        {
            this.ReleaseAllResources();
            GC.SuppressFinalize(this);
        }
    }
}
