using System;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Runtime.Remoting;
using System.Windows.Threading;
using System.Management;

namespace Ralbevel.ApplicationUtils
{
    /// <summary>
    /// Assembly-level markers; each stores the value passed in its constructor and exposes it
    /// read-only.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly)]
    public class EMApplicationFeatures : Attribute
    {
        public EMApplicationFeatures(Options options)
        {
            this.Options = options;
        }

        public Options Options { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Assembly)]
    public class AssemblyUseFeaturesAttribute : Attribute
    {
        /// <summary>
        /// Params lets the attribute list any number of features, including none, which yields an
        /// empty array.
        /// </summary>
        public AssemblyUseFeaturesAttribute(params USE_FEATURES[] list)
        {
            this.UseFeatures = list;
        }

        public USE_FEATURES[] UseFeatures { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Assembly)]
    public class AssemblyTranslationProvider : Attribute
    {
        public AssemblyTranslationProvider(TRANSLATION_PROVIDER translationProvider)
        {
            this.TranslationProvider = translationProvider;
        }

        public TRANSLATION_PROVIDER TranslationProvider { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Assembly)]
    public class AssemblyEMRegSysVersionAttribute : Attribute
    {
        public AssemblyEMRegSysVersionAttribute(EMREGSYSMODEL version)
        {
            this.EMRegSysVersion = version;
        }

        public EMREGSYSMODEL EMRegSysVersion { get; private set; }
    }
    [AttributeUsage(AttributeTargets.Assembly)]
    public class AssemblyHDX4VideoSitesVersionAttribute : Attribute
    {
        public AssemblyHDX4VideoSitesVersionAttribute(HDX4VIDEOSITESVERSION version)
        {
            this.HDX4VideoSitesVersion = version;
        }

        public HDX4VIDEOSITESVERSION HDX4VideoSitesVersion { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Assembly)]
    public class AssemblySearchForUpdateAttribute : Attribute
    {
        /// <summary>
        /// True means the application should look for updates.
        /// </summary>
        public AssemblySearchForUpdateAttribute(bool bSearchForUpdate)
        {
            this.SearchForUpdate = bSearchForUpdate;
        }

        public bool SearchForUpdate { get; private set; }
    }
}
