// --------------------------------------------------------------------------------------
// AppHelper.cs
// --------------------------------------------------------------------------------------
#region NameSpace using
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Windows;
using Microsoft.Win32;
using Ralbevel.TraceListener;
using System.Xml;
using Ralbevel.Commandline;
using Ralbevel.Exceptions;
#endregion
// --------------------------------------------------------------------------------------
namespace Ralbevel.ApplicationUtils
{
    /// <summary>
    ///   Helper class for an EMApplication
    /// </summary>
    public class AppHelper
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AppHelper"/> class.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private AppHelper()
        {
            // The constructor fills every product field from attributes on the entry assembly. A
            // setup info file beside the executable can then replace the version data and upgrade
            // code. Next it derives the registry path and the application-data folder from the
            // feature flags, and finally opens or creates the per-user registry key. It runs once,
            // when the static Instance field is initialised. Any exception it throws, including
            // MissingComponentException, therefore reaches callers wrapped in a
            // TypeInitializationException on their first use of AppHelper.
            Assembly _entryAssembly;
            AssemblyCompanyAttribute _entryCompanyAttribute;
            AssemblyTitleAttribute _entryTitleAttribute;
            AssemblyDescriptionAttribute _entryDescriptionAttribute;
            AssemblyCopyrightAttribute _entryCopyrightAttribute;
            AssemblyTrademarkAttribute _entryTrademarkAttribute;
            AssemblySetupUpgradeCode _entrySetupUpgradeCodeAttribute;
            string _sSetupInfoFile;
            XmlDocument _setupInfoDocument;
            XmlElement _setupInfoRoot;
            // Holds the title with dashes removed, for use as a path segment. It is separate from
            // m_sProductTitle, which keeps the title unchanged.
            string _sProductTitle = null;
            AssemblyEMRegSysVersionAttribute _productEMRegSysVersionAttribute;
            AssemblyUseFeaturesAttribute _productFeaturesAttribute;

            // All attribute lookups below read this assembly, so the values describe the hosting
            // executable and not the library that contains AppHelper.
            _entryAssembly = Assembly.GetEntryAssembly();

            // Attribute.GetCustomAttribute returns null when the attribute is absent. Each lookup
            // is guarded, so a missing attribute leaves its field null.
            _entryCompanyAttribute = (AssemblyCompanyAttribute)Attribute.GetCustomAttribute(_entryAssembly, typeof(AssemblyCompanyAttribute));
            if (_entryCompanyAttribute != null)
            {
                m_sProductManufacturer = _entryCompanyAttribute.Company;
                // Two fixed substrings are removed and the rest is trimmed. The result is the
                // first segment of the registry path and of every data folder derived below.
                m_sManufacturerFolder = _entryCompanyAttribute.Company.Replace("<CompanySuffix1>", "").Replace("<CompanySuffix2>", "").Trim();
            }

            // The title names the trace source, the Run entry and the default log file, and it is
            // a segment of the settings paths. When it is null, the path building below fails.
            _entryTitleAttribute = (AssemblyTitleAttribute)Attribute.GetCustomAttribute(_entryAssembly, typeof(AssemblyTitleAttribute));
            if (_entryTitleAttribute != null)
                m_sProductTitle = _entryTitleAttribute.Title;

            // The description attribute, not a version or GUID, becomes the product ID. With
            // USE_PRODUCTID_FOR_SETTINGS it is used as a path segment.
            _entryDescriptionAttribute = (AssemblyDescriptionAttribute)Attribute.GetCustomAttribute(_entryAssembly, typeof(AssemblyDescriptionAttribute));
            if (_entryDescriptionAttribute != null)
                m_sProductID = _entryDescriptionAttribute.Description;

            _entryCopyrightAttribute = (AssemblyCopyrightAttribute)Attribute.GetCustomAttribute(_entryAssembly, typeof(AssemblyCopyrightAttribute));
            if (_entryCopyrightAttribute != null)
                m_sProductCopyright = _entryCopyrightAttribute.Copyright;
            else
            {
                if (!string.IsNullOrWhiteSpace(m_sManufacturerFolder))
                    m_sProductCopyright = string.Format("Copyright © {0} {1}", DateTime.Now.Year.ToString(), m_sManufacturerFolder);
            }

            _entryTrademarkAttribute = (AssemblyTrademarkAttribute)Attribute.GetCustomAttribute(_entryAssembly, typeof(AssemblyTrademarkAttribute));
            if (_entryTrademarkAttribute != null)
                m_sProductTrademark = _entryTrademarkAttribute.Trademark;

            // This value is only a first choice. A SetupUpgradeCode element in the setup info file
            // read below replaces it.
            _entrySetupUpgradeCodeAttribute = (AssemblySetupUpgradeCode)Attribute.GetCustomAttribute(_entryAssembly, typeof(AssemblySetupUpgradeCode));
            if (_entrySetupUpgradeCodeAttribute != null)
                m_sSetupUpgradeCode = _entrySetupUpgradeCodeAttribute.SetupUpgradeCode;

            // The file has no extension and is parsed as XML from the application base directory.
            _sSetupInfoFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "AssemblySetupUpgradeCode");
            if (File.Exists(_sSetupInfoFile))
            {
                // The outer try catches unreadable or malformed files. Each element read has its
                // own try, because SelectSingleNode returns null for a missing element and
                // InnerText then throws. A missing element therefore only leaves its own field
                // unchanged.
                try
                {
                    _setupInfoDocument = new XmlDocument();
                    _setupInfoDocument.Load(_sSetupInfoFile);
                    _setupInfoRoot = _setupInfoDocument.DocumentElement;
                    if (_setupInfoRoot != null)
                    {
                        try
                        {
                            // The XPath is relative to the root, so it matches a direct child
                            // element named ProductVersion.
                            m_sProductVersion = _setupInfoRoot.SelectSingleNode("ProductVersion").InnerText;
                        }
                        catch (Exception _exception)
                        {
                            Trace.WriteLine(string.Format("SelectSingleNode('ProductVersion') -> {0}", _exception.Message), "AppHelper");
                        }
                        try
                        {
                            m_sSetupVersion = _setupInfoRoot.SelectSingleNode("SetupVersion").InnerText;
                        }
                        catch (Exception _exception)
                        {
                            Trace.WriteLine(string.Format("SelectSingleNode('SetupVersion') -> {0}", _exception.Message), "AppHelper");
                        }
                        try
                        {
                            // When present, this value replaces the one taken from
                            // AssemblySetupUpgradeCode above.
                            m_sSetupUpgradeCode = _setupInfoRoot.SelectSingleNode("SetupUpgradeCode").InnerText;
                        }
                        catch (Exception _exception)
                        {
                            Trace.WriteLine(string.Format("SelectSingleNode('SetupUpgradeCode') -> {0}", _exception.Message), "AppHelper");
                        }
                    }
                }
                catch (Exception _exception)
                {
                    Trace.WriteLine(string.Format("XmlDocument.Load -> {0}", _exception.Message), "AppHelper");
                }
            }
            else
            {
                // The exception is raised only when the default metadata of IsInDesignModeProperty
                // is false. A designer host that changes that default to true can therefore build
                // the type without the file.
                if (!(bool)DesignerProperties.IsInDesignModeProperty.GetMetadata(typeof(DependencyObject)).DefaultValue)
                {
                    _productEMRegSysVersionAttribute = (AssemblyEMRegSysVersionAttribute)Attribute.GetCustomAttribute(_entryAssembly, typeof(AssemblyEMRegSysVersionAttribute));
                    // The setup info file is required only when the entry assembly declares
                    // registration model version 4. Other products go on with the attribute
                    // values.
                    if ((_productEMRegSysVersionAttribute != null) && (_productEMRegSysVersionAttribute.EMRegSysVersion == EMREGSYSMODEL.EMRegSysModelVersion4))
                    {
                        throw new MissingComponentException(
                            "AssemblySetupUpgradeCode",
                            ActionType.OfferRepairAndOrUpdateFromBugreport
                            );
                    }
                }
            }

            _productFeaturesAttribute = (AssemblyUseFeaturesAttribute)Attribute.GetCustomAttribute(_entryAssembly, typeof(AssemblyUseFeaturesAttribute));

            // A null or empty feature list falls through to the plain title-based paths below.
            if ((_productFeaturesAttribute != null) && (_productFeaturesAttribute.UseFeatures != null) && (_productFeaturesAttribute.UseFeatures.Length > 0))
            {
                _sProductTitle = null;
                // Each feature overwrites both the registry path and the data folder, so with
                // several features the last one in the array decides. For example,
                // {USE_PRODUCTID_FOR_SETTINGS, USE_PRODUCTCODE_FOR_SETTINGS} ends with the
                // upgrade-code paths.
                foreach (USE_FEATURES item in _productFeaturesAttribute.UseFeatures)
                {
                    switch (item)
                    {
                        case USE_FEATURES.USE_PRODUCTCODE_FOR_SETTINGS:
                            _sProductTitle = ProductTitle.Replace("-", String.Empty);
                            // This feature cannot work without an upgrade code, so a blank code
                            // stops construction here.
                            if (string.IsNullOrWhiteSpace(SetupUpgradeCode))
                            {
                                throw new MissingComponentException(
                                    "AssemblySetupUpgradeCode",
                                    ActionType.OfferRepairAndOrUpdateFromBugreport
                                    );
                            }
                            // Example: manufacturer folder "Maker", title "My-App", upgrade code
                            // "U1" give "SOFTWARE\Maker\MyApp\U1" and the relative data folder
                            // "Maker\MyApp\U1".
                            m_sRegistryPath = string.Format("SOFTWARE\\{0}\\{1}\\{2}", m_sManufacturerFolder, _sProductTitle, SetupUpgradeCode);
                            m_sApplicationDataFolder = Path.Combine(m_sManufacturerFolder, string.Format("{0}\\{1}", _sProductTitle, SetupUpgradeCode));
                            break;
                        case USE_FEATURES.USE_PRODUCTID_FOR_SETTINGS:
                            _sProductTitle = ProductTitle.Replace("-", String.Empty);
                            // Unlike the upgrade-code case, a blank ProductID is not checked here
                            // and is used as the last segment as it is.
                            m_sRegistryPath = string.Format("SOFTWARE\\{0}\\{1}\\{2}", m_sManufacturerFolder, _sProductTitle, ProductID);
                            m_sApplicationDataFolder = Path.Combine(m_sManufacturerFolder, string.Format("{0}\\{1}", _sProductTitle, ProductID));
                            break;
                        // An unrecognised feature uses the title with its dashes kept, the same as
                        // having no features.
                        default:
                            m_sRegistryPath = string.Format("SOFTWARE\\{0}\\{1}", m_sManufacturerFolder, ProductTitle);
                            m_sApplicationDataFolder = Path.Combine(m_sManufacturerFolder, ProductTitle);
                            break;
                    }
                }
            }
            else
            {
                // Example: "Maker" and "My-App" give "SOFTWARE\Maker\My-App" and "Maker\My-App".
                m_sRegistryPath = string.Format("SOFTWARE\\{0}\\{1}", m_sManufacturerFolder, ProductTitle);
                m_sApplicationDataFolder = Path.Combine(m_sManufacturerFolder, ProductTitle);
            }

            // The key is opened writable under HKEY_CURRENT_USER and created if missing. It stays
            // open for the object's lifetime because SetRegistry writes through it.
            m_registryRoot = Registry.CurrentUser.OpenSubKey(RegistryPath, true);
            if (m_registryRoot == null)
                m_registryRoot = Registry.CurrentUser.CreateSubKey(RegistryPath);
            if (m_registryRoot == null)
                m_registryRoot = Registry.CurrentUser.CreateSubKey(RegistryPath);
        }

        /// <summary>
        /// Gets the product title.
        /// </summary>
        public string ProductTitle {
            // Null when the entry assembly has no AssemblyTitleAttribute.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return m_sProductTitle; } 
        }

        /// <summary>
        /// Gets the product ID.
        /// </summary>
        public string ProductID {
            // Comes from the assembly description attribute.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return m_sProductID; } 
        }

        /// <summary>
        /// Gets the product manufacturer.
        /// </summary>
        public string ProductManufacturer {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return m_sProductManufacturer; } 
        }

        /// <summary>
        /// Gets the product copyright.
        /// </summary>
        public string ProductCopyright {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return m_sProductCopyright; } 
        }

        /// <summary>
        /// Gets the product trademark.
        /// </summary>
        public string ProductTrademark {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return m_sProductTrademark; } 
        }

        /// <summary>
        /// Gets the product version.
        /// </summary>
        public string ProductVersion {
            // Set only from the setup info file; otherwise null.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return m_sProductVersion; } 
        }

        /// <summary>
        /// Gets the setup version.
        /// </summary>
        public string SetupVersion {
            // Set only from the setup info file; otherwise null.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return m_sSetupVersion; } 
        }

        /// <summary>
        /// Gets the setup upgrade code.
        /// </summary>
        public string SetupUpgradeCode {
            // A value in the setup info file wins over the assembly attribute.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return m_sSetupUpgradeCode; } 
        }

        /// <summary>
        /// Gets the registry path.
        /// </summary>
        public string RegistryPath {
            // Relative to a hive. SetRegistry always writes under HKEY_CURRENT_USER, while
            // GetRegistry applies it under each root it is given.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return m_sRegistryPath; } 
        }

        /// <summary>
        /// Gets the application data path.
        /// </summary>
        public string ApplicationDataPath {
            // Recomputed on each call from the per-user roaming folder and the relative folder
            // built in the constructor. The directory is not created.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), m_sApplicationDataFolder); }
        }

        /// <summary>
        /// Gets the common application data path.
        /// </summary>
        public string CommonApplicationDataPath {
            // Same as ApplicationDataPath but under the machine-wide application data folder.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), m_sApplicationDataFolder); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [run at windows startup].
        /// </summary>
        /// <value><c>true</c> if [run at windows startup]; otherwise, <c>false</c>.</value>
        public bool RunAtWindowsStartup
        {
            // True when the current user's Run key holds any value named after ProductTitle,
            // whatever path it points to. If the key cannot be opened, the result is false.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                RegistryKey _registry = null;

                _registry = Registry.CurrentUser.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run", true);
                if (_registry != null)
                    using (_registry)
                        return (_registry.GetValue(this.ProductTitle) != null);
                else
                    return false;
            }
            // True writes the entry assembly's location under the product title. False deletes
            // that value and does not throw when it is already absent. If the Run key cannot be
            // opened, nothing happens.
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                RegistryKey _registry = null;

                _registry = Registry.CurrentUser.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run", true);
                if (_registry != null)
                    using (_registry)
                        if (value)
                            _registry.SetValue(this.ProductTitle, Assembly.GetEntryAssembly().Location);
                        else
                            _registry.DeleteValue(this.ProductTitle, false);
                return;
            }
        }

        /// <summary>
        /// Sets the tracing.
        /// </summary>
        /// <param name="LogLevel">The log level.</param>
        /// <param name="sLogFile">The log file.</param>
        /// <param name="traceOptions">The trace options.</param>
        /// <param name="nFileSizeInBytes">The nFile size in bytes.</param>
        /// <returns><c>true</c> if tracing was set up, <c>false</c> otherwise</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool SetTracing(SourceLevels LogLevel, string sLogFile, TraceOptions traceOptions = TraceOptions.None, long nFileSizeInBytes = 0L)
        {
            // Each call builds a new TraceSource named after the product and replaces the previous
            // one, so earlier listeners are not carried over. When the caller gives no log file,
            // the command line and then the registry choose the file and level. Any exception
            // resets the tracer to null and returns false, which lets Tracer try its second
            // location.
            ParametersParser _commandLineParser;
            string _sTracingSwitch, _sTracingParameter;
            int _nTracingSwitch;
            FileStreamWithBackup _pFileStreamWithBackup;
            TextWriterTraceListenerWithTime _pTextWriterTraceListenerWithTime;
            string _sTracingInfo;
            SourceLevels _activeSourceLevel;

            try
            {
                m_pTracer = new TraceSource(ProductTitle, LogLevel);

                // The command line and the registry are consulted only when no log file was passed
                // in. The 'tracing' level switch is also read only in that case.
                if (StringExtensionsClass.IsNullOrWhiteSpace(sLogFile))
                {
                    _commandLineParser = new ParametersParser(null, false, '=');

                    if (_commandLineParser.HasKey("trace"))
                    {
                        if (_commandLineParser.HasKeyAndValue("trace"))
                        {
                            // A value that passes IsValidPath is used as the log file. Any other
                            // value falls back to the default file under the common "log" folder.
                            _sTracingParameter = _commandLineParser.GetFirstParameterOrDefault("trace").Value;
                            if (StringExtensionsClass.IsValidPath(_sTracingParameter))
                                sLogFile = _sTracingParameter;
                            else
                                sLogFile = Path.Combine(GetCommonProgramDataFolder("log", true), Path.ChangeExtension(this.ProductTitle, ".log"));
                        }
                        else
                            sLogFile = Path.Combine(GetCommonProgramDataFolder("log", true), Path.ChangeExtension(this.ProductTitle, ".log"));
                    }
                    else
                        sLogFile = GetRegistryString("LogFile", "log_file", null, new RegistryKey[] { Registry.LocalMachine, Registry.CurrentUser });

                    // Level: a number or A(ll), C(ritical), E(rror), W(arning), I(nformation); anything else is Verbose
                    if (_commandLineParser.HasKeyAndValue("tracing"))
                    {
                        // Numbers are cast straight to SourceLevels, so "15" gives Information and
                        // "-1" gives All. Letters compare the whole string case-insensitively: "e"
                        // gives Error, but "All" matches nothing and becomes Verbose.
                        _sTracingSwitch = _commandLineParser.GetFirstParameterOrDefault("tracing").Value;

                        _nTracingSwitch = -1;
                        if (int.TryParse(_sTracingSwitch, out _nTracingSwitch))
                            m_pTracer.Switch.Level = (SourceLevels)_nTracingSwitch;
                        else if (_sTracingSwitch.ToUpper() == "A")
                            m_pTracer.Switch.Level = SourceLevels.All;
                        else if (_sTracingSwitch.ToUpper() == "C")
                            m_pTracer.Switch.Level = SourceLevels.Critical;
                        else if (_sTracingSwitch.ToUpper() == "E")
                            m_pTracer.Switch.Level = SourceLevels.Error;
                        else if (_sTracingSwitch.ToUpper() == "W")
                            m_pTracer.Switch.Level = SourceLevels.Warning;
                        else if (_sTracingSwitch.ToUpper() == "I")
                            m_pTracer.Switch.Level = SourceLevels.Information;
                        else
                            m_pTracer.Switch.Level = SourceLevels.Verbose;
                    }
                }

                if (!StringExtensionsClass.IsNullOrWhiteSpace(sLogFile))
                {
                    // Expands %VAR% references, for example ones pointing at the user profile,
                    // only when a percent sign is present.
                    if (sLogFile.Contains("%"))
                        sLogFile = Environment.ExpandEnvironmentVariables(sLogFile);
                    // A bare file name without a directory makes GetDirectoryName return an empty
                    // string. CreateDirectory then throws, and the method returns false.
                    if (!Directory.Exists(Path.GetDirectoryName(sLogFile)))
                        Directory.CreateDirectory(Path.GetDirectoryName(sLogFile));
                    // Zero means no size was given. The max_log_size DWORD is then read, with a
                    // default of 1,048,576 bytes.
                    if (nFileSizeInBytes == 0)
                        nFileSizeInBytes = GetRegistryInt("LogFile", "max_log_size", 1024 * 1024, new RegistryKey[] { Registry.LocalMachine, Registry.CurrentUser });
                    _pFileStreamWithBackup = new FileStreamWithBackup(sLogFile, nFileSizeInBytes, 10, FileMode.Append);
                    _pFileStreamWithBackup.CanSplitData = false;
                    _pTextWriterTraceListenerWithTime = new TextWriterTraceListenerWithTime(_pFileStreamWithBackup);
                    _pTextWriterTraceListenerWithTime.TraceOutputOptions = traceOptions;
                    // Trace.AutoFlush is process-wide, so it also applies to every other Trace
                    // listener in the application.
                    Trace.AutoFlush = true;
                    m_pTracer.Listeners.Add(_pTextWriterTraceListenerWithTime);
                }

                // Set again so it holds even when no file listener was added.
                Trace.AutoFlush = true;
                _sTracingInfo = "";

                // Only the exact named levels produce a text. A mixed value such as 5 leaves it
                // empty and logs "level set to ".
                _activeSourceLevel = m_pTracer.Switch.Level;
                switch (_activeSourceLevel)
                {
                    case SourceLevels.Off: _sTracingInfo = "Off"; break;
                    case SourceLevels.Critical: _sTracingInfo = "Critical"; break;
                    case SourceLevels.Error: _sTracingInfo = "Error"; break;
                    case SourceLevels.Warning: _sTracingInfo = "Warning"; break;
                    case SourceLevels.Information: _sTracingInfo = "Information"; break;
                    case SourceLevels.Verbose: _sTracingInfo = "Verbose"; break;
                    case SourceLevels.ActivityTracing: _sTracingInfo = "Activity"; break;
                    case SourceLevels.All: _sTracingInfo = "All"; break;
                    default: break;
                }

                // The announcement is itself an Information event, so at the Error level Tracer
                // uses it is filtered out and not written.
                m_pTracer.TraceEvent(TraceEventType.Information, 0, $"{this.ProductTitle} logging level set to {_sTracingInfo}");
            }
            catch (Exception)
            {
                // The tracer was assigned before the failure, so it is cleared here. Tracer then
                // treats tracing as not set up and can try again.
                m_pTracer = null;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Gets the trace source, setting up tracing on first use.
        /// </summary>
        public TraceSource Tracer
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                // Tracing is set up on first use. The common data folder is tried first, then the
                // per-user one, for example ...\Maker\My-App\My-App.log, with a 1,000,000-byte
                // limit. Both calls pass a log file, so command-line and registry tracing settings
                // are skipped on this path. If both calls fail, null is returned.
                if (m_pTracer == null)
                {
                    if (!SetTracing(SourceLevels.Error, string.Concat(Path.Combine(CommonApplicationDataPath, ProductTitle), ".log"), TraceOptions.DateTime | TraceOptions.Timestamp, 1000000L))
                        SetTracing(SourceLevels.Error, string.Concat(Path.Combine(ApplicationDataPath, ProductTitle), ".log"), TraceOptions.DateTime | TraceOptions.Timestamp, 1000000L);
                }
                return m_pTracer;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string GetUserProgramDataFolder(string subfolder = null, bool create = false) {
            // Resolves to the per-user roaming folder, then the product folder and the optional
            // subfolder.
            return GetProgramDataFolder(Environment.SpecialFolder.ApplicationData, subfolder, create);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string GetCommonProgramDataFolder(string subfolder = null, bool create = false) {
            // Resolves to the machine-wide folder; the default log location is built from this.
            return GetProgramDataFolder(Environment.SpecialFolder.CommonApplicationData, subfolder, create);
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public string GetCommonVideoFolder(string subfolder = null, bool create = false) {
            // The video folder is read from
            // HKEY_CURRENT_USER\SOFTWARE\<ProductManufacturer>\<ProductID>. That path uses the raw
            // manufacturer name and the product ID, not RegistryPath.
            string _defaultVideoFolder;
            RegistryKey _registryRootKey;
            string _commonVideoFolder;

            // SpecialFolder.Personal is the Documents folder, so the default is Documents\Videos.
            _defaultVideoFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Videos");

            _registryRootKey = Registry.CurrentUser;
            // CreateSubKey creates the key when it is missing, so even a read can add it. The
            // using disposes that subkey, not the CurrentUser hive.
            using (_registryRootKey = _registryRootKey.CreateSubKey(@"SOFTWARE\" + this.ProductManufacturer + @"\" + this.ProductID))
                _commonVideoFolder = _registryRootKey.GetValue(@"CommonVideoFolder", _defaultVideoFolder) as string;

            // as GetProgramDataFolder: an optional subfolder, created only when create is true
            if (!StringExtensionsClass.IsNullOrWhiteSpace(subfolder))
                _commonVideoFolder = Path.Combine(_commonVideoFolder, subfolder);
            if (!(Directory.Exists(_commonVideoFolder)) && create)
                Directory.CreateDirectory(_commonVideoFolder);

            return (_commonVideoFolder);
        }

        /// <summary>
        /// Gets the program data.
        /// </summary>
        /// <param name="folder">type of folder</param>
        /// <param name="subfolder">optional subfolder (may be a relative path)</param>
        /// <param name="create">create if necessary</param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private string GetProgramDataFolder(Environment.SpecialFolder folder, string subfolder = null, bool create = false)
        {
            // Repeats the constructor's folder derivation but reads the feature attribute again on
            // every call.
            string _sProgramDataPath;
            AssemblyUseFeaturesAttribute _assemblyUseFeaturesAttribute;
            string sProductTitle = null;

            _sProgramDataPath = Path.Combine(Environment.GetFolderPath(folder), m_sManufacturerFolder);

            _assemblyUseFeaturesAttribute = (AssemblyUseFeaturesAttribute)Attribute.GetCustomAttribute(Assembly.GetEntryAssembly(), typeof(AssemblyUseFeaturesAttribute));

            if ((_assemblyUseFeaturesAttribute != null) && (_assemblyUseFeaturesAttribute.UseFeatures != null) && (_assemblyUseFeaturesAttribute.UseFeatures.Length > 0))
            {
                sProductTitle = null;
                // Unlike the constructor, each feature appends to the path instead of replacing
                // it. {USE_PRODUCTID_FOR_SETTINGS, USE_PRODUCTCODE_FOR_SETTINGS} gives
                // Maker\MyApp\<id>\MyApp\<code>.
                foreach (USE_FEATURES item in _assemblyUseFeaturesAttribute.UseFeatures)
                {
                    switch (item)
                    {
                        case USE_FEATURES.USE_PRODUCTID_FOR_SETTINGS:
                            sProductTitle = string.Format("{0}\\{1}", ProductTitle.Replace("-", String.Empty), ProductID);
                            _sProgramDataPath = Path.Combine(_sProgramDataPath, sProductTitle);
                            break;
                        case USE_FEATURES.USE_PRODUCTCODE_FOR_SETTINGS:
                            // No blank check on SetupUpgradeCode is made here; the constructor
                            // already requires it for this feature.
                            sProductTitle = string.Format("{0}\\{1}", ProductTitle.Replace("-", String.Empty), SetupUpgradeCode);
                            _sProgramDataPath = Path.Combine(_sProgramDataPath, sProductTitle);
                            break;
                        default:
                            // Unrecognised features keep the dashes in the title, the same as the
                            // constructor's default.
                            _sProgramDataPath = Path.Combine(_sProgramDataPath, ProductTitle);
                            break;
                    }
                }
            }
            else
            {
                _sProgramDataPath = Path.Combine(_sProgramDataPath, ProductTitle);
            }

            // The subfolder may be a relative path such as "log", giving ...\Maker\My-App\log.
            if (!StringExtensionsClass.IsNullOrWhiteSpace(subfolder))
                _sProgramDataPath = Path.Combine(_sProgramDataPath, subfolder);

            // Directory.CreateDirectory also creates any missing parent folders.
            if (!(Directory.Exists(_sProgramDataPath)) && create)
            {
                Directory.CreateDirectory(_sProgramDataPath);
            }

            return _sProgramDataPath;
        }

        /// <summary>
        /// Reads RegistryPath\section\key under each root in order, and the first root holding a
        /// value of the expected kind wins. A value of the wrong kind is traced and skipped, and
        /// errors on one root are traced before the next root is tried. Null or empty roots mean
        /// HKEY_CURRENT_USER only. An empty section reads RegistryPath itself.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private object GetRegistry(string section, string key, RegistryValueKind valueKind, object defaultValue = null, RegistryKey[] registryRoots = null)
        {
            object _value = null;
            string _subKeyPath;

            if (registryRoots == null || registryRoots.Length == 0)
                registryRoots = new RegistryKey[] { Registry.CurrentUser };

            _subKeyPath = Path.Combine(RegistryPath, section);

            foreach (RegistryKey _registryRoot in registryRoots)
            {
                try
                {
                    using (RegistryKey _subKey = _registryRoot.OpenSubKey(_subKeyPath))
                    {
                        // Array.IndexOf uses an exact, case-sensitive string match, so a name that
                        // differs only in case counts as absent.
                        if (_subKey != null && Array.IndexOf<string>(_subKey.GetValueNames(), key) >= 0)
                        {
                            _value = _subKey.GetValue(key, defaultValue);
                            if (_value != null)
                            {
                                // Leaving the loop keeps this value. A mismatch clears it so the
                                // next root is tried.
                                if (_subKey.GetValueKind(key) == valueKind)
                                    break;
                                Trace.WriteLine("Unexpected registry value kind", string.Concat("GetRegistry: ", Path.Combine(_subKeyPath, key)));
                                _value = null;
                            }
                        }
                    }
                }
                catch (Exception _exception)
                {
                    Trace.WriteLine(_exception.Message, string.Concat("GetRegistry: ", Path.Combine(_subKeyPath, key)));
                }
            }

            // The default is applied once, only after every root failed to supply a matching
            // value.
            if (_value == null)
                _value = defaultValue;

            return _value;
        }

        /// <summary>
        /// Writes always go under HKEY_CURRENT_USER through the open root key, never to the roots
        /// GetRegistry may read. Failures are traced and swallowed, so callers cannot tell whether
        /// the write happened.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SetRegistry(string section, string key, RegistryValueKind valueKind, object value)
        {
            try
            {
                // A null section writes directly into the root key. Otherwise CreateSubKey opens
                // or creates the section writable.
                RegistryKey _registryKey = (section == null) ? m_registryRoot : m_registryRoot.CreateSubKey(section);
                try
                {
                    _registryKey.SetValue(key, value, valueKind);
                }
                finally
                {
                    // Only the temporary section key is disposed. The shared root stays open for
                    // later writes.
                    if (_registryKey != null && _registryKey != m_registryRoot)
                        _registryKey.Dispose();
                }
            }
            catch (Exception _exception)
            {
                Trace.WriteLine(string.Format("SetRegistry: {0} ({1} = {2})", _exception.Message, key, value), "AppHelper");
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string[] GetRegistryMultiString(string section, string key, string defaultValue = null)
        {
            // Reads HKEY_CURRENT_USER only. The result is null when the value is missing or is not
            // a multi-string.
            return GetRegistry(section, key, RegistryValueKind.MultiString, defaultValue, null) as string[];
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool ExistsInRegistryMultiString(string section, string key, string value)
        {
            string[] _strArray;
            int _index;

            // Each call reads a fresh array, so sorting it does not change the stored value.
            _strArray = GetRegistryMultiString(section, key, null);
            if (_strArray == null)
                return false;

            // BinarySearch needs to be called on a sorted array
            Array.Sort<string>(_strArray);
            // Array.Sort and BinarySearch use the same default comparer. A non-negative index
            // means an exact match.
            _index = Array.BinarySearch<string>(_strArray, value);
            if (_index < 0)
                return false;
            else
                return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void AddRegistryMultiString(string section, string key, string value)
        {
            string[] _strArray;

            // Reads the current list so that an existing entry is not added twice.
            _strArray = GetRegistryMultiString(section, key, null);

            if (_strArray == null)
            {
                _strArray = new string[1];
                _strArray[0] = value;
            }
            else
            {
                // BinarySearch needs to be called on a sorted array; sort input array first
                Array.Sort<string>(_strArray);
                // A duplicate returns without writing.
                if (Array.BinarySearch<string>(_strArray, value) >= 0)
                    return;
                // The new value goes at the end, after the sorted old entries. Stored {"c","a"}
                // plus "b" is written as {"a","c","b"}.
                Array.Resize<string>(ref _strArray, _strArray.Length + 1);
                _strArray[_strArray.Length - 1] = value;
            }
            SetRegistry(section, key, RegistryValueKind.MultiString, _strArray);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string GetRegistryString(string section, string key, string defaultValue = null, params RegistryKey[] registryRoots)
        {
            // Roots are tried in the order passed. For example, {LocalMachine, CurrentUser} lets a
            // machine value override a user value.
            return GetRegistry(section, key, RegistryValueKind.String, defaultValue, registryRoots) as string;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetRegistryString(string section, string key, string value)
        {
            SetRegistry(section, key, RegistryValueKind.String, value);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public int GetRegistryInt(string section, string key, int defaultValue = 0, RegistryKey[] registryRoots = null)
        {
            // The cast is safe when nothing is found, because GetRegistry then returns the boxed
            // int default.
            return (int)GetRegistry(section, key, RegistryValueKind.DWord, defaultValue, registryRoots);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public int GetRegistryIntInRange(string section, string key, int min, int max, int defaultValue = 0, RegistryKey[] registryRoots = null)
        {
            int _value;

            // The range is inclusive, and values outside it are not clamped. With min 1 and max
            // 10, a stored 42 returns defaultValue.
            _value = (int)GetRegistry(section, key, RegistryValueKind.DWord, defaultValue, registryRoots);
            if (_value >= min)
            {
                if (_value <= max)
                    return _value;
            }

            return defaultValue;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetRegistryInt(string section, string key, int value)
        {
            // Stored as a DWORD, the kind GetRegistryInt expects back.
            SetRegistry(section, key, RegistryValueKind.DWord, value);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string RemoveInvalidFileNameChars(string fileName) {
            char[] _invalidChars;

            // Removes every character that the platform rejects in file names. On Windows
            // "a:b?.txt" becomes "ab.txt". A null name throws.
            _invalidChars = Path.GetInvalidFileNameChars();
            foreach (char _item in _invalidChars)
            {
                fileName = fileName.Replace(_item.ToString(), "");
            }
            return fileName;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private string GetHelpFilePath(CultureInfo cultureinfo, string helpDirectory, string helpFile, bool bReturnBestMatch = false) {
            DirectoryInfo _helpDirectoryInfo;
            string _cultureInfoName;
            bool _exactCultureRequired;
            string _helpFileName, _helpPath;
            FileInfo[] _fileInfoHelpFiles;

            // The help directory is taken relative to the application base. When it does not
            // exist, the base directory itself is searched.
            helpDirectory = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, helpDirectory);
            _helpDirectoryInfo = new DirectoryInfo(helpDirectory);
            if (_helpDirectoryInfo == null || !_helpDirectoryInfo.Exists)
            {
                helpDirectory = AppDomain.CurrentDomain.BaseDirectory;
                _helpDirectoryInfo = new DirectoryInfo(helpDirectory);
            }

            _cultureInfoName = null;
            _exactCultureRequired = false;

            // An exact culture is required only when a culture is passed and bReturnBestMatch is
            // false. With a null culture the current UI culture is used and any match is accepted.
            if (cultureinfo != null)
            {
                if (!bReturnBestMatch)
                    _exactCultureRequired = true;
                _cultureInfoName = cultureinfo.Name;
            }
            else
                _cultureInfoName = CultureInfo.CurrentUICulture.Name;

            // The backslash makes the entry assembly name a subfolder. For assembly "MyApp" and
            // culture "de-DE" the first candidate is ...\Help\MyApp\de-DE.chm.
            _helpFileName = string.Concat(Assembly.GetEntryAssembly().GetName().Name, @"\", _cultureInfoName, ".", helpFile);
            _helpPath = Path.Combine(helpDirectory, _helpFileName);

            if (!File.Exists(_helpPath))
            {
                _helpPath = null;
                // The fallback searches only the top level of the help directory for "*.<ext>".
                _fileInfoHelpFiles = _helpDirectoryInfo.GetFiles(string.Concat("*.", helpFile));

                // An empty string tells CallHelp that nothing was found for this extension.
                if (_fileInfoHelpFiles.Length <= 0)
                    return string.Empty;

                _helpPath = _fileInfoHelpFiles[0].FullName;
                // A single match is returned at once, without the exact-culture check below.
                if (_fileInfoHelpFiles.Length == 1)
                    return _helpPath;

                // Several help files available: prefer the fallback language, then the requested one.
                foreach (FileInfo item in _fileInfoHelpFiles)
                {
                    // en-US files keep overwriting the choice, but a name containing the requested
                    // culture wins and ends the loop. With files x.en-US.chm and x.de-DE.chm, a
                    // de-DE request picks de-DE and a fr-FR request picks en-US. If neither
                    // matches, the first file stays.
                    if (item.Name.Contains("en-US"))
                        _helpPath = item.FullName;
                    if (item.Name.Contains(_cultureInfoName))
                    {
                        _helpPath = item.FullName;
                        break;
                    }
                }
            }

            // A file found at the exact culture path always contains the culture name, so it
            // passes this check.
            if (_exactCultureRequired && !_helpPath.Contains(cultureinfo.Name))
                return string.Empty;

            return _helpPath;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void CallHelp(CultureInfo cultureinfo, string helpDirectory = "Help", bool bReturnBestMatch = false)
        {
            string _helpPath;
            string _registryHelpPath;
            Process _process;

            // Without a culture, a chmFilePath value in the root settings key takes priority, and
            // HKEY_CURRENT_USER is tried before HKEY_LOCAL_MACHINE. When it is set it is launched,
            // launch errors are ignored, and no local lookup follows.
            if (cultureinfo == null) {
                _registryHelpPath = Instance.GetRegistryString("", "chmFilePath", null, new RegistryKey[] { Registry.CurrentUser, Registry.LocalMachine });
                if (!string.IsNullOrWhiteSpace(_registryHelpPath)) {
                    _process = new();
                    _process.StartInfo.FileName = _registryHelpPath;
                    try
                    {
                        _ = _process.Start();
                    }
                    catch (Exception)
                    {
                    }
                    return;
                }
            }

            // The .htm search runs only when no .chm candidate was found.
            _helpPath = GetHelpFilePath(cultureinfo, helpDirectory, "chm", bReturnBestMatch);
            if (StringExtensionsClass.IsNullOrWhiteSpace(_helpPath))
                _helpPath = GetHelpFilePath(cultureinfo, helpDirectory, "htm", bReturnBestMatch);

            try {
                // An empty path fails File.Exists, so nothing opens and no message is shown.
                if (File.Exists(_helpPath)) {
                    _process = new();
                    _process.StartInfo.FileName = _helpPath;
                    _ = _process.Start();
                }
            } catch (Exception _exception) {
                // Launch errors are shown to the user in a message box owned by the main window.
                // The caption is the name of the assembly containing AppHelper.
                _ = MessageBox.Show(Application.Current.MainWindow, _exception.Message, Assembly.GetExecutingAssembly().GetName().Name, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static int UpdateUserProfilesFolder(string sProfileDir)
        {
            DirectoryInfo _sourceDirectory, _destDirectory;

            // Reading Instance here triggers the constructor if it has not run yet. The source is
            // the common profile folder and the target is the per-user one.
            _sourceDirectory = new DirectoryInfo(Path.Combine(Instance.CommonApplicationDataPath, sProfileDir));
            _destDirectory = new DirectoryInfo(Path.Combine(Instance.ApplicationDataPath, sProfileDir));
            try
            {
                // Returns 0 on success, -1 when an IOException occurred and -2 for any other
                // exception.
                DirectoryCopy(_sourceDirectory, _destDirectory);
                return 0;
            }
            catch (IOException _IOException)
            {
                Trace.WriteLine(String.Format("IOException: {0}", _IOException.Message), "Ralbevel.ApplicationUtils.AppHelper");
                return (-1);
            }
            catch (Exception _Exception)
            {
                Trace.WriteLine(String.Format("IOException: {0}", _Exception.Message), "Ralbevel.ApplicationUtils.AppHelper");
                return (-2);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void DirectoryCopy(DirectoryInfo sourcePath, DirectoryInfo destinationPath)
        {
            FileInfo[] _fileInfArray;
            DirectoryInfo[] _directoryInfArray;
            DirectoryInfo _subdirectoryInfo;
            FileInfo _destFileInfo;

            try
            {
                // Creates the destination when missing, so copying into a new user profile works.
                if (!Directory.Exists(destinationPath.FullName))
                    Directory.CreateDirectory(destinationPath.FullName);

                // copies the files that are newer than those in the destination folder
                _fileInfArray = sourcePath.GetFiles();
                foreach (FileInfo _fileInfo in _fileInfArray)
                {
                    // A missing destination file reports the earliest file time, so any source
                    // file whose copy is missing is always copied. Nothing is ever deleted from
                    // the destination.
                    _destFileInfo = new FileInfo(Path.Combine(destinationPath.ToString(), _fileInfo.Name));
                    if (_fileInfo.LastWriteTimeUtc > _destFileInfo.LastWriteTimeUtc)
                        _fileInfo.CopyTo(_destFileInfo.FullName, true);
                }

                // recurses into all subdirectories
                _directoryInfArray = sourcePath.GetDirectories();
                foreach (DirectoryInfo _directoryInfo in _directoryInfArray)
                {
                    // CreateSubdirectory also succeeds when the folder already exists, so repeated
                    // runs only update changed files.
                    _subdirectoryInfo = destinationPath.CreateSubdirectory(_directoryInfo.Name);
                    DirectoryCopy(_directoryInfo, _subdirectoryInfo);
                }
            }
            catch (IOException _IOException)
            {
                Trace.WriteLine(String.Format("DirectoryCopy IOException: {0}", _IOException.Message), "Ralbevel.ApplicationUtils.AppHelper");
                // IOExceptions are traced and passed on to the caller. Other exceptions propagate
                // without being traced here.
                throw _IOException;
            }
        }

        /// <summary>
        /// Gets the version from Global Assemtly Cache (GAC), or 0.0.0.0 if not installed in the GAC
        /// </summary>
        /// <param name="assemblyname">The filename (without path) of the component-dll you want to see the version of</param>
        /// <returns>A version in the form 'xx.xx.xxxx.xxxxx'</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Version GetGACVersion(string assemblyname)
        {
            Version _version = new(0, 0, 0, 0);
            AppDomain _testDomain = null;

            try
            {
                AppDomainSetup _setup = new()
                {
                    ApplicationBase = Environment.CurrentDirectory,
                    DisallowBindingRedirects = false,
                    DisallowCodeDownload = true,
                    SandboxInterop = true,
                    ConfigurationFile = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile
                };

                _testDomain = AppDomain.CreateDomain("CompareImageDomain", null, _setup);

                Assembly _gacAssembly = _testDomain.Load(assemblyname);

                System.Diagnostics.FileVersionInfo _fileVersionInfo = System.Diagnostics.FileVersionInfo.GetVersionInfo(_gacAssembly.Location);

                Trace.WriteLine(_fileVersionInfo.FileVersion.ToString() + @" - " + _fileVersionInfo.FileDescription);

                _version = new Version(_fileVersionInfo.FileVersion);
            }
            catch (Exception _exception)
            {
                Instance.Tracer.TraceEvent(TraceEventType.Error, 8884, _exception.Message);
            }
            finally
            {
                // The temporary domain is unloaded even after a failure.
                if (_testDomain != null)
                    AppDomain.Unload(_testDomain);
            }

            return _version;
        }

        /// <summary>
        /// The help folder CallHelp searches by default.
        /// </summary>
        public const string c_strDefaultChm = "Help";

        /// <summary>
        /// The settings key and the value that holds the minimize-to-tray choice.
        /// </summary>
        public const string c_strRegKeyCommon = "Settings";
        /// <summary>
        /// Name of the value in the "Settings" section that records whether the window minimises to
        /// the tray.
        /// </summary>
        public const string c_strRegValNotifyToTray = "MinimizeToTray";

        // ---
        private string m_sProductTitle;
        /// <summary>
        /// Taken from the assembly description attribute.
        /// </summary>
        private string m_sProductID;
        private string m_sProductManufacturer;
        /// <summary>
        /// The company name with fixed substrings removed. It is the root segment of the registry
        /// path and of every data folder.
        /// </summary>
        private string m_sManufacturerFolder;
        private string m_sProductCopyright;
        private string m_sProductTrademark;
        private string m_sProductVersion;
        private string m_sSetupVersion;
        /// <summary>
        /// Read from the assembly attribute, then replaced from the setup info file when that file
        /// has it.
        /// </summary>
        private string m_sSetupUpgradeCode;
        /// <summary>
        /// A path below a hive, such as SOFTWARE\Maker\My-App, without a leading hive name.
        /// </summary>
        private string m_sRegistryPath;
        /// <summary>
        /// A relative folder such as Maker\My-App, combined with a special folder by
        /// ApplicationDataPath and CommonApplicationDataPath.
        /// </summary>
        private string m_sApplicationDataFolder;

        /// <summary>
        /// Opened once in the constructor and used for every write by SetRegistry.
        /// </summary>
        private RegistryKey m_registryRoot = null;
        /// <summary>
        /// Null until SetTracing succeeds; Tracer creates it on first use.
        /// </summary>
        private TraceSource m_pTracer = null;
        /// <summary>
        /// The only instance, since the constructor is private. It is created during type
        /// initialisation, so the constructor runs once per AppDomain.
        /// </summary>
        public static readonly AppHelper Instance = new();

        // An explicit static constructor keeps the runtime from building Instance before the
        // first use of AppHelper (for example when a method that names it is compiled).
        static AppHelper() { }

        /// <summary>
        /// Builds folder paths under the machine-wide application data folder. Its constructor
        /// creates the company and application folders at once. It does not depend on the AppHelper
        /// instance.
        /// </summary>
        public class CommonApplicationData
        {
            private string m_applicationFolderName = null;
            private string m_companyFolderName = null;
            /// <summary>
            /// The machine-wide root is resolved once, when the nested type is initialised.
            /// </summary>
            private static readonly string s_CommonApplicationDataPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);

            /// <summary>
            /// Defaults allUsers to false, so the application folder is created without the shared
            /// access rule.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public CommonApplicationData(string companyFolder, string applicationFolder)
                : this(companyFolder, applicationFolder, false)
            {
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public CommonApplicationData(string companyFolder, string applicationFolder, bool allUsers)
            {
                m_applicationFolderName = applicationFolder;
                m_companyFolderName = companyFolder;

                // Folders are created during construction, so permission or I/O errors are thrown
                // from the constructor.
                MultiUserCreateApplicationFolders(allUsers);
            }

            public string ApplicationFolderPath {
                [MethodImpl(MethodImplOptions.NoInlining)]
                get {
                    return Path.Combine(this.CompanyFolderPath, m_applicationFolderName);
                }
            }

            public string CompanyFolderPath {
                [MethodImpl(MethodImplOptions.NoInlining)]
                get {
                    // Example: company "Maker" gives <common app data>\Maker, and
                    // ApplicationFolderPath adds the application folder below it.
                    return Path.Combine(s_CommonApplicationDataPath, m_companyFolderName);
                }
            }

            /// <summary>
            /// Only folders created by this call get new rules; existing folders are left as they
            /// are. A new company folder gives the Users group Modify on the folder itself. A new
            /// application folder, when shared, gets an inherit-only rule, so Users can modify
            /// files and subfolders created inside it but gain nothing on the folder itself.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            private void MultiUserCreateApplicationFolders(bool createSharedFolders)
            {
                DirectoryInfo _directory;
                DirectorySecurity _directorySecurity = null;
                FileSystemAccessRule _rule;
                bool _modified;
                SecurityIdentifier _securityIdentifier;

                // Create a SecurityIdentifier for Users
                _securityIdentifier = new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, null);

                if (!(Directory.Exists(this.CompanyFolderPath)))
                {
                    _directory = Directory.CreateDirectory(this.CompanyFolderPath);
                    _directorySecurity = _directory.GetAccessControl();

                    // Create a rule that allows the Users group modify rights
                    _rule = new FileSystemAccessRule(_securityIdentifier, FileSystemRights.Modify, AccessControlType.Allow);
                    // Adding merges the rule with any existing entry for Users. The _modified
                    // result is not used.
                    _directorySecurity.ModifyAccessRule(AccessControlModification.Add, _rule, out _modified);
                    _directory.SetAccessControl(_directorySecurity);
                }

                if (!(Directory.Exists(this.ApplicationFolderPath)))
                {
                    _directory = Directory.CreateDirectory(this.ApplicationFolderPath);

                    if (createSharedFolders)
                    {
                        _directorySecurity = _directory.GetAccessControl();

                        // Create an inherited rule that allows the Users group modify rights
                        _rule = new FileSystemAccessRule(_securityIdentifier, FileSystemRights.Modify, InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit, PropagationFlags.InheritOnly, AccessControlType.Allow);
                        _directorySecurity.ModifyAccessRule(AccessControlModification.Add, _rule, out _modified);
                        _directory.SetAccessControl(_directorySecurity);
                    }
                }
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public override string ToString()
            {
                // Returns the application folder path, so the object can be used wherever a path
                // string is expected.
                return (this.ApplicationFolderPath);
            }
        }
    }
}
