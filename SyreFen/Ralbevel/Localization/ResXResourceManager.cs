/*
 * Serves localized strings by keeping one resource set per culture name in a hashtable, which a
 * static lock guards and which is filled lazily. GetString first tries the requested culture's
 * set. If that misses, it climbs the culture's Parent chain, asking InternalGetResourceSet for
 * each ancestor. The climb stops at the invariant culture, at the culture built from LCID 1033, or
 * as soon as an ancestor has no set.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Reflection;
using System.Resources;
using System.Threading;

namespace Ralbevel.Localization
{
	public sealed class ResXResourceManager : ResourceManager, IDisposable
	{
		private static object syncRoot;

		private Hashtable resourceSets;

		static ResXResourceManager()
		{
			Obfuscator.StartupHook.Run();
			ResXResourceManager.syncRoot = new object();
		}

		public ResXResourceManager(string baseName, Assembly assembly, Type usingResourceSet) : base(baseName, assembly, usingResourceSet)
		{
			this.resourceSets = new Hashtable();
		}

        protected override ResourceSet InternalGetResourceSet(CultureInfo culture, bool createIfNotExists, bool tryParents)
		{
			if (culture == null)
			{
				throw new ArgumentNullException((string)GetDecryptedString(6666));
			}
			if (string.IsNullOrEmpty(culture.Name))
			{
				// A culture with an empty name, such as the invariant culture, is replaced by the
				// thread's current UI culture before lookup.
				culture = Thread.CurrentThread.CurrentUICulture;
			}
			ResourceSet resourceSet;
			lock (ResXResourceManager.syncRoot)
			{
				// Only five-character names such as "fr-FR" get their own set, and only when
				// createIfNotExists is true; a name like "zh-Hans" (seven characters) is never
				// added, so the indexer below yields null.
				if (culture.Name.Length == 5 && !this.resourceSets.Contains(culture.Name) && createIfNotExists)
				{
					this.resourceSets.Add(culture.Name, new ResXResourceSet(culture));
				}
				else if (culture.Name.Length < 5 && this.resourceSets.Count > 0)
				{
					// A neutral culture such as "en" is answered with the first set loaded.
					IEnumerator sets = this.resourceSets.Values.GetEnumerator();
					return sets.MoveNext() ? sets.Current as ResourceSet : null;
				}
				resourceSet = this.resourceSets[culture.Name] as ResourceSet;
			}
			return resourceSet;
		}

		public override string GetString(string name)
		{
		    return base.GetString(name);
        }

        public override string GetString(string name, CultureInfo culture)
		{
			if (name == null)
			{
				throw new ArgumentNullException((string)GetDecryptedString(6558));
			}
			if (culture == null)
			{
				culture = CultureInfo.CurrentUICulture;
			}
			ResourceSet resourceSet = this.InternalGetResourceSet(culture, true, true);
			if (resourceSet != null)
			{
				string text = resourceSet.GetString(name);
				if (text != null)
				{
					return text;
				}
			}
			ResourceSet previousSet = null;
			// Reaching this culture while climbing ends the search with null, without looking in
			// its set.
			CultureInfo fallbackCulture = new CultureInfo(1033);
			while (!culture.Equals(CultureInfo.InvariantCulture))
			{
				if (culture.Equals(fallbackCulture))
				{
					return null;
				}
				culture = culture.Parent;
				resourceSet = this.InternalGetResourceSet(culture, true, true);
				if (resourceSet == null)
				{
					// An ancestor with no set ends the whole search rather than skipping to the
					// next parent.
					return null;
				}
				// Neutral parents such as "fr" all map to the same cached set, so a set just
				// searched is not searched again.
				if (resourceSet != previousSet)
				{
					string result = resourceSet.GetString(name, false);
					if (result != null)
					{
						return result;
					}
					previousSet = resourceSet;
				}
			}
			return null;
		}

		public void Dispose()
		{
			ReleaseAllResources();
			GC.SuppressFinalize(this);
		}

		internal static object GetDecryptedString(int id)
		{
			return Obfuscator.HiddenStrings.Get(id);
		}
    }
}
