using System.Reflection;
using System.Resources;
using System.Runtime.CompilerServices;
using System.Runtime.Versioning;
using System.Security;
using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: AssemblyTitle("SyreFen")]
[assembly: AssemblyDescription("")]
[assembly: AssemblyConfiguration("")]
[assembly: AssemblyCompany("RalbevelSecurity.com")]
[assembly: AssemblyProduct("SyreFen")]
[assembly: AssemblyCopyright("Copyright © RalbevelSecurity.com 2018")]
[assembly: AssemblyTrademark("")]
[assembly: AssemblyCulture("")]
[assembly: SecurityRules(SecurityRuleSet.Level2)]
[assembly: NeutralResourcesLanguage("en-US")]
[assembly: AssemblyVersion("1.0.18.1004")]
[assembly: AssemblyFileVersion("1.0.18.1004")]
// The tests reach the add-ons view models (LicenseCommands, the licence plate), which are internal.
[assembly: InternalsVisibleTo("SyreFen.Tests")]
