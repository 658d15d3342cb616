/*
 * Serves localized name/value strings as an IResourceReader, loaded from XML files embedded in the
 * application. The constructor's call to Initialize fills Table in two passes: primary-culture
 * entries first, then secondary-culture entries that replace any value with the same name.
 * GetEnumerator reads Table, and Dispose clears it. In design mode no XML is read; inside the
 * TranslationEditor.exe domain, Initialize instead fills the static search-path list from the
 * registry and from running processes, then hooks OnAssemblyResolve, which reads that list to load
 * satellite resource assemblies.
 */
#region Using Directives

using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Management;
using System.Reflection;
using System.Resources;
using System.Windows;
using System.Xml.Linq;

using Microsoft.Win32;

#endregion

namespace Ralbevel.Localization
{
public sealed class ResXResourceReader : IResourceReader
{
    #region Private Members

    /// <summary>
    /// Kept only so the error messages in Initialize can name the culture; Dispose sets it to null.
    /// </summary>
    private CultureInfo UILanguage;

    /// <summary>
    /// Resource name to string value. Initialize fills it, and it stays empty when Initialize
    /// returns early in design mode.
    /// </summary>
    protected Hashtable Table;

    private Hashtable _reader;

    /// <summary>
    /// Static, so every instance shares it. Each run of Initialize in the editor domain replaces
    /// it, and the static OnAssemblyResolve handler reads it.
    /// </summary>
    private static List<string> _searchPaths;

    #endregion

    #region Constructors and Destructors

    /// <summary>
    /// Ctor. Loads the resources of the given culture.
    /// </summary>
    /// <param name="cultureInfo"></param>
    public ResXResourceReader(CultureInfo cultureInfo)
    {
        UILanguage = cultureInfo;
        Table = new Hashtable();
        // Table must exist before this call, because Initialize adds entries to it straight away.
        Initialize(cultureInfo);
    }

    #endregion

    #region IResourceReader Members

    /// <summary>
    /// Releases the loaded resources.
    /// </summary>
    public void Close()
    {
        Dispose();
    }

    public IDictionaryEnumerator GetEnumerator()
    {
        // A null Table means Dispose has run, so enumerating afterwards throws
        // ObjectDisposedException.
        Hashtable ht = Table;
        if (ht == null)
        {
            throw new ObjectDisposedException(null, string.Empty);
        }

        return ht.GetEnumerator();
    }

    /// <summary>
    /// Returns an enumerator of name-value pairs for each resource.
    /// </summary>
    /// <returns></returns>
    IEnumerator IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }

    public void Dispose()
    {
        // Nulling Table is what makes a later GetEnumerator call throw.
        _reader = null;
        Table = null;
        UILanguage = null;
    }

    #endregion

    #region Property Handling

    /// <summary>
    /// Gets the dotted path of the element from the document root.
    /// </summary>
    /// <param name="c"></param>
    /// <returns></returns>
    private string ElementPath(XElement c)
    {
        // Recurses up to the root and joins local names with dots, so an element Item under root
        // Data gives ".Data.Item".
        if (c.Parent != null)
            return ElementPath(c.Parent) + "." + c.Name.LocalName;
        return "." + c.Name.LocalName;
    }

    #endregion

    #region Resolve Assembly

    /// <summary>
    /// Tries to resolve a satellite assembly by loading it from the known search locations.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    /// <returns></returns>
    private static Assembly OnAssemblyResolve(object sender, ResolveEventArgs e)
    {
        Assembly resolved = null;

        string[] parts = e.Name.Split(',');
        if (parts.Length < 3)
            return null;

        string name = parts[0];
        // Only satellite resource assemblies are handled; any other request falls through to the
        // default resolution by returning null.
        if (!name.EndsWith(".resources"))
            return null;

        string executingAssemblyName = Assembly.GetExecutingAssembly().GetName().Name;
        // The executing assembly's own satellites are left to normal probing.
        if (name == executingAssemblyName + ".resources")
            return null;

        var assemblies = AppDomain.CurrentDomain.GetAssemblies();
        // An already loaded assembly with an exact full-name match is reused before any disk
        // search. The scan runs from the end of the loaded list.
        for (int i = assemblies.Length - 1; i >= 0; i--)
        {
            Assembly assembly = assemblies[i];
            if (assembly.FullName == e.Name)
                return assembly;
        }

        var keyval = parts[2].Split('=');
        if (keyval.Length < 2)
            return null;

        string culture = keyval[1];
        string fileName = name + ".dll";

        var lastFileWriteTime = DateTime.MinValue;
        string fileToLoad = null;
        // Checks each search path for "<path>/<culture>/<name>.dll" and keeps the file with the
        // latest write time. On a tie, the earlier path wins because the comparison is strict.
        foreach (string directory in _searchPaths)
        {
            var cultureDirectory = Path.Combine(directory, culture);
            var loadFile = Path.Combine(cultureDirectory, fileName);
            if (!File.Exists(loadFile))
                continue;

            DateTime currentFileWriteTime = File.GetLastWriteTime(loadFile);

            if (currentFileWriteTime > lastFileWriteTime)
            {
                fileToLoad = loadFile;
                lastFileWriteTime = currentFileWriteTime;
            }
        }

        if (fileToLoad != null)
        {
            // Loading from the bytes, not from the path, leaves the file on disk unlocked.
            var rawAssembly = File.ReadAllBytes(fileToLoad);
            resolved = Assembly.Load(rawAssembly);
        }

        return resolved;
    }

    #endregion

    #region Private Methods

    /// <summary>
    /// Gets the path of the executable of the given process.
    /// </summary>
    /// <param name="processId"></param>
    /// <returns></returns>
    private static string PathOfExecutable(int processId)
    {
        string query = "SELECT ExecutablePath FROM Win32_Process WHERE ProcessId = " + processId;
        using (var searcher = new ManagementObjectSearcher(query))
        using (ManagementObjectCollection results = searcher.Get())
        {
            // Only the first WMI result is used; if there are none, the method returns null.
            foreach (ManagementObject result in results)
            {
                return (string)result["ExecutablePath"];
            }
        }

        return null;
    }

    /// <summary>
    /// Loads the primary and secondary culture resources, or sets up
    /// satellite assembly resolution when running in design mode.
    /// </summary>
    private void Initialize(CultureInfo cultureInfo)
    {
        // Design mode is taken from either the TranslationManager flag or the default value of the
        // WPF designer property.
        if (TranslationManager.Instance.IsInDesignMode ||
            (bool)DesignerProperties.IsInDesignModeProperty.GetMetadata(typeof(DependencyObject)).DefaultValue)
        {
            // Outside the editor domain, design mode leaves Table empty and hooks nothing.
            if (AppDomain.CurrentDomain.FriendlyName != "TranslationEditor.exe")
                return;

            _searchPaths = new List<string>();

            using (RegistryKey resxMultilingualKey = Registry.CurrentUser.OpenSubKey("Software\\Ralbevel\\Localization", false))
            {
                if (resxMultilingualKey != null)
                {
                    // The value is a semicolon-separated list of directories, for example "C:\\a;
                    // D:\\b", and each entry is trimmed.
                    string files = resxMultilingualKey.GetValue("AdditionalCultures") as string;
                    if (files != null)
                    {
                        string[] _resourceFilesForUse = files.Split(';');
                        foreach (string file in _resourceFilesForUse)
                        {
                            _searchPaths.Add(file.Trim());
                        }
                    }
                }
            }

            System.Diagnostics.Process[] processList = Process.GetProcesses();
            for (int rIndex = 0; rIndex < processList.Length; rIndex++)
            {
                System.Diagnostics.Process process = processList[rIndex];
                try
                {
                    // The directory of every running process whose name contains TranslationEditor
                    // is added. Processes that cannot be queried are skipped by the catch.
                    if (process.ProcessName.Contains("TranslationEditor"))
                    {
                        string executablePath = PathOfExecutable(process.Id);
                        _searchPaths.Add(Path.GetDirectoryName(executablePath));
                    }
                }
                catch
                {
                    //Cannot access the process - skip it
                }
            }

            AppDomain.CurrentDomain.AssemblyResolve += OnAssemblyResolve;
            return;
        }

        string cultureName = cultureInfo.Name;
        string code = string.Empty;
        // Any culture with LCID 1033 maps to the "en" folder. Every other culture uses its own
        // name, so fr-FR reads "fr-FR/Resources.xml".
        if (cultureInfo.LCID != 1033)
        {
            code = string.Format("{0}/Resources.xml", cultureName);
        }
        else
        {
            code = "en/Resources.xml";
        }

        Uri primaryResourceFile = new Uri("pack://application:,,,/SyreFen;component/Localization/PrimaryCulture/" + code);
        System.IO.Stream resourceStream = Application.GetResourceStream(primaryResourceFile).Stream;
        if (resourceStream == null)
        {
            throw new Exception(string.Format("Can not find the source culture resource file: {0}", UILanguage.Name));
        }

        XDocument dataFile = XDocument.Load(resourceStream);
        resourceStream.Close();
        // Each TestData element becomes one entry keyed by its name attribute. A repeated name
        // makes ToDictionary throw ArgumentException, and a missing attribute or value element
        // throws as well.
        Dictionary<string, string> primaryCodesResources = dataFile.Root.Elements("TestData").ToDictionary(listValue => listValue.Attribute("name").Value, listValue => listValue.Element("value").Value);

        // Table is new and the dictionary keys are unique, so Add cannot hit a duplicate here.
        foreach (KeyValuePair<string, string> rd in primaryCodesResources)
        {
            Table.Add(rd.Key, rd.Value);
        }

        Uri secondaryResourceFile = new Uri("pack://application:,,,/SyreFen;component/Localization/SecondaryCulture/" + code);
        resourceStream = Application.GetResourceStream(secondaryResourceFile).Stream;
        if (resourceStream == null)
        {
            string errorMessage = string.Format("Required Translation Files missing for Culture {0}", UILanguage.Name);

            throw new Exception(errorMessage);
        }

        dataFile = XDocument.Load(resourceStream);
        resourceStream.Close();
        Dictionary<string, string> secondaryCodesResources = dataFile.Root.Elements("TestData").ToDictionary(listValue => listValue.Attribute("name").Value, listValue => listValue.Element("value").Value);

        // Secondary entries overwrite primary ones with the same name and add any new names. For
        // example, primary OK=Ok and secondary OK=Okay leave OK=Okay.
        foreach (KeyValuePair<string, string> rd in secondaryCodesResources)
        {
            if (!Table.ContainsKey(rd.Key))
            {
                Table.Add(rd.Key, rd.Value);
            }
            else
            {
                Table[rd.Key] = rd.Value;
            }
        }
    }

    #endregion
}
}
