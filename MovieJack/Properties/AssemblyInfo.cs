using System.Reflection;
using System.Resources;
using System.Runtime.InteropServices;
using Ralbevel.ApplicationUtils;

[assembly: AssemblyTitle("MovieJack")]
[assembly: AssemblyDescription("MovieJack")]
[assembly: AssemblyConfiguration("")]
[assembly: AssemblyCompany("RalbevelSecurity.com")]
[assembly: AssemblyProduct("MovieJack")]
[assembly: AssemblyCopyright("Copyright © RalbevelSecurity.com 2018")]
[assembly: AssemblyTrademark("")]
[assembly: AssemblyCulture("")]
[assembly: ComVisible(false)]
[assembly: NeutralResourcesLanguage("en-US")]
[assembly: AssemblyVersion("4.0.0.0")]
[assembly: AssemblyFileVersion("4.0.0.0")]

// Licence model read by EMApplicationAssembly and AppHelper (version 4 needs the
// AssemblySetupUpgradeCode file beside the exe).
[assembly: AssemblyEMRegSysVersion(EMREGSYSMODEL.EMRegSysModelVersion4)]
// The ResX provider reads the library's texts.
[assembly: AssemblyTranslationProvider(TRANSLATION_PROVIDER.ResxTranslationProvider)]
