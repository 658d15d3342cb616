/*
 * Holds the string resources for one culture, read through a ResXResourceReader created for that
 * culture. Every lookup reads the base Table and throws ObjectDisposedException once Table is
 * null. A value that is not a string becomes an InvalidOperationException. A case-insensitive
 * lookup runs only after an exact lookup misses, and it uses a second table that is copied once
 * from Table and then kept.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Resources;

namespace Ralbevel.Localization
{
	public class ResXResourceSet : ResourceSet
	{
        /// <summary>
        /// Built on the first case-insensitive miss and reused afterwards, so entries added to
        /// Table later are not seen by case-insensitive lookups.
        /// </summary>
        private Hashtable caseInsensitiveTable;

        public ResXResourceSet(CultureInfo culture) : base(new ResXResourceReader(culture))
        {
        }

        public override Type GetDefaultReader()
        {
            return Type.GetTypeFromHandle(ResolveTypeHandle(33554495));
        }

        public override string GetString(string name)
		{
            object value = this.GetObjectInternal(name);
            try
            {
                // A missing key yields null, and a null cast to string stays null, so only a
                // present non-string value reaches the catch.
                return (string)value;
            }
            catch (InvalidCastException)
            {
                throw new InvalidOperationException((string)GetDecryptedString(6584));
            }
        }

        public override string GetString(string name, bool ignoreCase)
        {
            object value = this.GetObjectInternal(name);
            string text;
            try
            {
                text = (string)value;
            }
            catch (InvalidCastException)
            {
                throw new InvalidOperationException((string)GetDecryptedString(6584));
            }
            // For example, with only "Title" stored, GetString("title", false) returns null, while
            // GetString("title", true) falls through to the case-insensitive table and returns the
            // "Title" value.
            if (text != null || !ignoreCase)
            {
                return text;
            }
            value = this.GetCaseInsensitiveObjectInternal(name);
            try
            {
                return (string)value;
            }
            catch (InvalidCastException)
            {
                throw new InvalidOperationException((string)GetDecryptedString(6584));
            }
        }

        private object GetObjectInternal(string name)
        {
            if (name == null)
            {
                throw new ArgumentNullException((string)GetDecryptedString(6558));
            }
            Hashtable table = Table;
            if (table == null)
            {
                throw new ObjectDisposedException(null, (string)GetDecryptedString(5716));
            }
            // The Hashtable indexer returns null for an absent key rather than throwing.
            return table[name];
        }

        private object GetCaseInsensitiveObjectInternal(string name)
        {
            Hashtable table = Table;
            if (table == null)
            {
                throw new ObjectDisposedException(null, (string)GetDecryptedString(5716));
            }
            Hashtable caseTable = caseInsensitiveTable;
            if (caseTable == null)
            {
                // Keys that differ only by case, such as "Title" and "title", make Add throw
                // ArgumentException while this copy is being built.
                caseTable = new Hashtable(StringComparer.OrdinalIgnoreCase);
                IDictionaryEnumerator dictionaryEnumerator = table.GetEnumerator();
                while (dictionaryEnumerator.MoveNext())
                {
                    caseTable.Add(dictionaryEnumerator.Key, dictionaryEnumerator.Value);
                }
                caseInsensitiveTable = caseTable;
            }
            return caseTable[name];
        }

        internal static RuntimeTypeHandle ResolveTypeHandle(int token)
        {
            return Obfuscator.HiddenTypes.GetTypeHandle(token);
        }

        internal static object GetDecryptedString(int id)
        {
            return Obfuscator.HiddenStrings.Get(id);
        }
    }
}
