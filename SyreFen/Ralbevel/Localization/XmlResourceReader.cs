using System;
using System.Collections;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.IO.Packaging;
using System.Reflection;
using System.Resources;
using System.Windows;
using System.Windows.Resources;
using System.Xml.Linq;

using Ralbevel.Exceptions;

namespace Ralbevel.Localization
{
	/// <summary>
	/// An implementation of <see cref="IResourceReader"/> to access XML resource formats.
	/// </summary>
	public sealed class XmlResourceReader : IResourceReader
	{
		Hashtable hashtable;
		CultureInfo cultureInfo;

		/// <summary>
		/// Creates a new <see cref="XmlResourceReader"/> object.
		/// </summary>
		/// <param name="cultureInfo">
		/// A <see cref="CultureInfo"/> object that represents the language whose XML resources will be read.
		/// </param>
		public XmlResourceReader (CultureInfo cultureInfo)
		{
			hashtable = new Hashtable ();
			this.cultureInfo = cultureInfo;
			Initialize (cultureInfo);
		}

		/// <summary>
		/// Returns an <see cref="IDictionaryEnumerator"/> object for this instance.
		/// </summary>
		///
		/// <returns>
		/// A new <see cref="IDictionaryEnumerator"/> object created from the current <see cref="Hashtable"/> object.
		/// </returns>
		public IDictionaryEnumerator GetEnumerator ()
		{
			return hashtable.GetEnumerator ();
		}

		/// <summary>
		/// Returns an <see cref="IEnumerator"/> object for this instance.
		/// </summary>
		///
		/// <returns>
		/// A new <see cref="IEnumerator"/> object created from the current <see cref="Hashtable"/> object.
		/// </returns>
		IEnumerator IEnumerable.GetEnumerator ()
		{
			return GetEnumerator ();
		}


		/// <summary>
		/// Releases the resources used by this instance.
		/// </summary>
		public void Close ()
		{
			Dispose ();
		}

		/// <summary>
		/// Closes the reader.
		/// </summary>
		public void Dispose ()
		{
			// After disposal the table is null, so GetEnumerator will throw.
			cultureInfo = null;
			hashtable = null;
			GC.SuppressFinalize (this);
		}
		
		/// <summary>
		/// Returns the name path of the supplied <see cref="XElement"/>, including the names of all of its parents.
		/// </summary>
		string GetElementPath (XElement element)
		{
			if (element.Parent != null)
				return GetElementPath (element.Parent) + "\\" + element.Name.LocalName;
			return "\\" + element.Name.LocalName;
		}

		void Initialize (CultureInfo culture)
		{
			string cultureName = culture.Name;
			// File name is the entry assembly name followed directly by the culture name, such as
			// the assembly name plus "en-US.xml".
			string fileName = Assembly.GetEntryAssembly ().GetName ().Name + "" + cultureName + ".xml";
			string resFileName = Path.Combine (Path.Combine (AppDomain.CurrentDomain.BaseDirectory, ""), fileName);

			// In design mode the file is searched through environment settings and, failing every
			// candidate, the reader stays empty without throwing.
			if (TranslationManager.Instance.IsInDesignMode) {
				resFileName = Environment.GetEnvironmentVariable ("");
				if (!File.Exists (resFileName)) {
					string dirName = Environment.GetEnvironmentVariable ("");
					if (string.IsNullOrEmpty (dirName))
						dirName = "";
					resFileName = Path.Combine (dirName, fileName);
					if (!File.Exists (resFileName)) {
						resFileName = Path.Combine (dirName, "");
						if (!File.Exists (resFileName))
							return;
					}
				}
			}

			Hashtable fallbackHashtable = new Hashtable ();
			XDocument defaultDocument = null;

			if (!UriParser.IsKnownScheme ("")) {
				var packScheme = PackUriHelper.UriSchemePack;
			}

			var defaultUri = new Uri ("" + cultureName + ".xml");
			var defaultResource = Application.GetResourceStream (defaultUri);
			if (defaultResource != null) {
				var defaultStream = defaultResource.Stream;
				if (defaultStream != null) {
					using (var defaultReader = new StreamReader (defaultStream)) {
						var dstring = defaultReader.ReadToEnd ();
						defaultDocument = XDocument.Parse (dstring);
					}
				}
			} else {
				Trace.WriteLine (string.Format ("Unable to find xml resource [{0}]", defaultUri.AbsolutePath));
			}

			// Default texts are split in two: values matching the prefix test are held back in a
			// fallback table so that they only fill keys the language file does not supply, while
			// the others go straight into the table and can still be overwritten below.
			if (defaultDocument != null) {
				foreach (XElement element in defaultDocument.Root.Descendants ()) {
					// Keys are full element names including namespace, not the path built by
					// GetElementPath.
					string key = element.Name.ToString ();
					if (hashtable.ContainsKey (key) || fallbackHashtable.ContainsKey (key))
						continue;
					if (element.Value.StartsWith (""))
						fallbackHashtable.Add (key, element.Value);
					else
						hashtable.Add (key, element.Value);
				}
			}

			XDocument document = null;
			// A file next to the application takes precedence over the embedded resource; if
			// neither exists the reader throws rather than returning an empty table.
			if (File.Exists (resFileName)) {
				document = XDocument.Load (resFileName);
			} else {
				var uri = new Uri ("" + fileName.ToLower ());
				var resource = Application.GetResourceStream (uri);
				if (resource == null)
					throw new MissingComponentException (resFileName);
				var resourceStream = resource.Stream;
				if (resourceStream != null) {
					using (var resourceReader = new StreamReader (resourceStream)) {
						var dstring = resourceReader.ReadToEnd ();
						document = XDocument.Parse (dstring);
					}
				}
			}

			// A resource that yields no stream leaves only the defaults already loaded.
			if (document == null)
				return;

			// Entries from the language file override defaults; when an element has several
			// attributes, every attribute writes the same element-name key, so the last
			// attribute's value wins.
			foreach (XElement element in document.Root.Descendants ()) {
				if (element.HasAttributes) {
					foreach (XAttribute attribute in element.Attributes ()) {
						string name = element.Name.ToString ();
						if (hashtable.ContainsKey (name))
							hashtable [name] = attribute.Value;
						else
							hashtable.Add (name, attribute.Value);
					}
				} else {
					string k = element.Name.ToString ();
					if (hashtable.ContainsKey (k))
						hashtable [k] = element.Value;
					else
						hashtable.Add (k, element.Value);
				}
			}

			// Fallback defaults are added last so they never replace a text taken from the
			// language file.
			foreach (DictionaryEntry entry in fallbackHashtable) {
				if (!hashtable.ContainsKey (entry.Key))
					hashtable.Add (entry.Key, entry.Value);
			}
		}
	}
}
