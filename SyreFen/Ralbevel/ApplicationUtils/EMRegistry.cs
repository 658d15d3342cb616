using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;

namespace Ralbevel.ApplicationUtils
{
    /// <summary>
    /// Provides some extension methods for the <see cref="RegistryKey"/> object.
    /// </summary>
    public static class EMRegistry
    {
        /// <summary>
        /// Copies all values and subkeys including it's values and subkeys from a source key to a destination key.
        /// </summary>
        /// <param name="src">Source <see cref="RegistryKey"/> object.</param>
        /// <param name="dst">Destination <see cref="RegistryKey"/> object.</param>
        public static void CopyTo(this RegistryKey src, RegistryKey dst)
        {
            // copy values
            foreach (string name in src.GetValueNames())
                dst.SetValue(name, src.GetValue(name), src.GetValueKind(name));

            // copy child keys
            foreach (string key in src.GetSubKeyNames()) {
                // Subkeys are opened read-only because they are only read, and each is disposed
                // after its branch is copied; recursion depth follows the depth of the key tree.
                // CreateSubKey opens the destination subkey if it already exists, so existing
                // values with the same name are overwritten rather than duplicated.
                using (RegistryKey srckey = src.OpenSubKey(key, false))
                using (RegistryKey dstkey = dst.CreateSubKey(key)) {
                    srckey.CopyTo(dstkey);
                }
            }
        }

        /// <summary>
        /// Moves all values and subkeys including it's values and subkeys from a source key to a destination key.
        /// </summary>
        /// <param name="src">Source <see cref="RegistryKey"/> object.</param>
        /// <param name="dst">Destination <see cref="RegistryKey"/> object.</param>
        public static void MoveTo(this RegistryKey src, RegistryKey dst)
        {
            // The copy runs first so the source is deleted only after every value and subkey has
            // been copied; if the copy throws, the source stays in place.
            src.CopyTo(dst);
            src.Delete();
        }

        /// <summary>
        /// Deletes the given registry key from disk.
        /// </summary>
        /// <param name="key">The <see cref="RegistryKey"/> object to delete from disk.</param>
        public static void Delete(this RegistryKey key)
        {
            // A key cannot remove itself, so the parent is opened writable and DeleteSubKeyTree
            // removes the last path segment with all its subkeys.
            using (RegistryKey parent = key.GetParent(true))
                parent.DeleteSubKeyTree((key.Name.Split('\\')).Last());
        }

        /// <summary>
        /// Gets the parent key of the given <see cref="RegistryKey"/> key.
        /// </summary>
        /// <param name="key">The key to retrieve it's parent key from.</param>
        /// <returns>Returns with a <see cref="RegistryKey"/> of the parent registry key.</returns>
        /// <remarks>Calling this method is comparable to 'key.OpenSubKey('..', false);'.</remarks>
        public static RegistryKey GetParent(this RegistryKey key)
        {
            // The parent is opened read-only unless the writable overload is used.
            return key.GetParent(false);
        }

        /// <summary>
        /// Gets the parent key of the given <see cref="RegistryKey"/> key.
        /// </summary>
        /// <param name="key">The key to retrieve it's parent key from.</param>
        /// <param name="writable">Indicated whether the opened <see cref="RegistryKey"/> object is writable.</param>
        /// <returns>Returns with a <see cref="RegistryKey"/> of the parent registry key.</returns>
        public static RegistryKey GetParent(this RegistryKey key, bool writable)
        {
            // Name holds the full path starting with the hive name, e.g.
            // "HKEY_CURRENT_USER\Software\A\B" gives root "HKEY_CURRENT_USER" and parent path
            // "Software\A".
            string[] regpath = key.Name.Split('\\');
            string root = regpath.First();

            // open registry base key
            RegistryHive hive = GetRegistryHive(root);
            // The same View is used so the parent is resolved in the same 32-bit or 64-bit
            // registry view as the child.
            using (RegistryKey reg = RegistryKey.OpenBaseKey(hive, key.View)) {
                // skip root and skip last key
                string subkey = string.Join(@"\", regpath.Skip(1).Reverse().Skip(1).Reverse());
                // OpenSubKey returns a separate key, so it stays usable after the base key is
                // disposed; it is null if the parent path does not exist.
                return reg.OpenSubKey(subkey, writable);
            }
        }

        /// <summary>
        /// Maps the root registry key name to a <see cref="RegistryHive"/> object.
        /// </summary>
        /// <param name="key">The root registry key name to retrieve the hive from.</param>
        /// <returns>Returns with the <see cref="RegistryHive"/> identified from the registry key name.</returns>
        private static RegistryHive GetRegistryHive(string key)
        {
            // Hive names are matched case-insensitively, and any root not listed here throws.
            if (key.Equals(Constants.HKEY_CLASSES_ROOT, StringComparison.OrdinalIgnoreCase))
                return RegistryHive.ClassesRoot;
            else if (key.Equals(Constants.HKEY_CURRENT_CONFIG, StringComparison.OrdinalIgnoreCase))
                return RegistryHive.CurrentConfig;
            else if (key.Equals(Constants.HKEY_CURRENT_USER, StringComparison.OrdinalIgnoreCase))
                return RegistryHive.CurrentUser;
            else if (key.Equals(Constants.HKEY_DYN_DATA, StringComparison.OrdinalIgnoreCase))
                return RegistryHive.DynData;
            else if (key.Equals(Constants.HKEY_LOCAL_MACHINE, StringComparison.OrdinalIgnoreCase))
                return RegistryHive.LocalMachine;
            else if (key.Equals(Constants.HKEY_PERFORMANCE_DATA, StringComparison.OrdinalIgnoreCase))
                return RegistryHive.PerformanceData;
            else if (key.Equals(Constants.HKEY_USERS, StringComparison.OrdinalIgnoreCase))
                return RegistryHive.Users;
            else
                throw new NotImplementedException(key);
        }

        /// <summary>
        /// The names of the registry's root keys.
        /// </summary>
        private static class Constants
        {
            public const string HKEY_CLASSES_ROOT = "HKEY_CLASSES_ROOT";
            public const string HKEY_CURRENT_CONFIG = "HKEY_CURRENT_CONFIG";
            public const string HKEY_CURRENT_USER = "HKEY_CURRENT_USER";
            public const string HKEY_DYN_DATA = "HKEY_DYN_DATA";
            public const string HKEY_LOCAL_MACHINE = "HKEY_LOCAL_MACHINE";
            public const string HKEY_PERFORMANCE_DATA = "HKEY_PERFORMANCE_DATA";
            public const string HKEY_USERS = "HKEY_USERS";
        }
    }
}
