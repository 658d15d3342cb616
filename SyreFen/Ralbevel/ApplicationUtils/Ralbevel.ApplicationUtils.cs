/*
 * Defines the assembly-level attributes and the enums they take. Each attribute copies its one
 * constructor argument into a property with a private setter, so the value is fixed when the
 * attribute is applied. AttributeUsage names only Assembly and leaves AllowMultiple at its default
 * of false, so each attribute can appear at most once per assembly.
 */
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
        /// <summary>
        /// Options is a flags enum, so one attribute can carry several options at once:
        /// HideMessages | HideCompanyLogoInDialogHeader gives 3, and None (0) sets none of them.
        /// </summary>
        public EMApplicationFeatures(Options options)
        {
            this.Options = options;
        }

        /// <summary>
        /// The private setter means only the constructor assigns this value.
        /// </summary>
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
            // The array is stored as received; an empty parameter list gives an empty array, not
            // null.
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

    #region Enums

    /// <summary>
    /// The licence engine model the entry assembly uses.
    /// </summary>
    public enum EMREGSYSMODEL
    {
        /// <summary>
        /// Zero makes this the default value, so an unset EMREGSYSMODEL reads as unknown; the next
        /// two members follow as 1 and 2.
        /// </summary>
        EMRegSysModelUnkown = 0,
        EMRegSysModelVersion4,
        EMRegSysModelSerialWithDuration
    }

    /// <summary>
    /// What the settings' registry path and data folder are made of.
    /// </summary>
    public enum USE_FEATURES
    {
        /// <summary>
        /// The members are numbered 0, 1 and 2 in order. The enum is not marked Flags, so each
        /// array entry names one choice, and combinations are expressed by listing several entries.
        /// </summary>
        USE_PRODUCTTITLE_FOR_SETTINGS = 0,
        USE_PRODUCTCODE_FOR_SETTINGS,
        USE_PRODUCTID_FOR_SETTINGS
    }

    /// <summary>
    /// Options of the application's dialogs.
    /// </summary>
    [Flags]
    public enum Options
    {
        None = 0,
        HideMessages = 1,
        HideCompanyLogoInDialogHeader = 2
    }

    public enum HDX4VIDEOSITESVERSION
    {
        /// <summary>
        /// Numbering starts at 1, so the default value 0 matches no named member; the next two
        /// members follow as 2 and 3.
        /// </summary>
        HDX4VideoSitesVersion1 = 1,
        HDX4VideoSitesVersion2,
        HDX4VideoSitesVersion3
    }

    /// <summary>
    /// The translation providers in Ralbevel.Localization.
    /// </summary>
    public enum TRANSLATION_PROVIDER
    {
        /// <summary>
        /// Zero makes the XML provider the default value of this enum.
        /// </summary>
        XMLTranslationProvider = 0,
        ResxTranslationProvider
    }

    #endregion

    [AttributeUsage(AttributeTargets.Assembly)]
    public class AssemblySetupUpgradeCode : Attribute
    {
        public AssemblySetupUpgradeCode(string setupUpgradeCode)
        {
            // The string is stored unchanged with no format check. Attribute arguments must be
            // compile-time constants, so the value is fixed at build.
            this.SetupUpgradeCode = setupUpgradeCode;
        }

        public string SetupUpgradeCode { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Assembly)]
    public class AssemblyEMRegSysFreeDemoDays : Attribute
    {
        public AssemblyEMRegSysFreeDemoDays(int days)
        {
            // No range check is made, so any int, including zero or a negative count, is stored
            // unchanged.
            this.EMRegSysFreeDemoDays = days;
        }

        public int EMRegSysFreeDemoDays { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Assembly)]
    public class AssemblyEMRegSysRegisteredDemoDays : Attribute
    {
        public AssemblyEMRegSysRegisteredDemoDays(int days)
        {
            // This has the same storage as the free demo days but is held in a separate attribute,
            // so the two counts can be set independently.
            this.EMRegSysRegisteredDemoDays = days;
        }

        public int EMRegSysRegisteredDemoDays { get; private set; }
    }
}
