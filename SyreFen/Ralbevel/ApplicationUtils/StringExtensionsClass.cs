/*
 * Extension methods that clean, test and fill in strings: digit filtering, trailing separator
 * handling, regex shape checks, blank or untranslated checks, and token substitution. Only
 * ResolveParameter depends on shared state, reading AppHelper.Instance for its replacement values.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Runtime.CompilerServices;
using System.Linq;

namespace Ralbevel.ApplicationUtils
{
    public static class StringExtensionsClass
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string RemoveNonNumeric(this string text)
        {
            if (string.IsNullOrEmpty(text)) return text;

             // The buffer matches the input length because the result can never be longer;
             // position counts the digits kept, so "a1b2" yields "12".
             var newNumberText = new char[text.Length];
            
             var position = 0;

            for (var i = 0; i < text.Length; i++)
            {
                var currentCharacter = text[i];

                if (Char.IsNumber(currentCharacter))
               {
                    newNumberText[position++] = currentCharacter;
                }
            }

            text = new string(newNumberText, 0, position);
             
             return text;
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string PathAddBackslash(this string path)
        {
            char DirectorySeparatorChar = Path.DirectorySeparatorChar;

            string DirectorySeparatorString = DirectorySeparatorChar.ToString();

            char AltDirectorySeparatorChar = Path.AltDirectorySeparatorChar;

            string AltDirectorySeparatorString = AltDirectorySeparatorChar.ToString();

            // Trimming first keeps trailing whitespace from hiding an existing separator; a null
            // path throws here.
            path = path.Trim();

            if (path.EndsWith(DirectorySeparatorString)) return path;

            if (path.EndsWith(AltDirectorySeparatorString)) return path;

            // A path already using the alternate separator keeps that style, so "C:/data" becomes
            // "C:/data/" rather than mixing separators.
            if (path.Contains(AltDirectorySeparatorString)) return path + AltDirectorySeparatorString;

            return path + DirectorySeparatorString;
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool IsValidPath(this string path)
        {
            if (string.IsNullOrEmpty(path)) return false;

            // Accepts a drive letter or a double-backslash share root, then backslash-separated
            // word segments and an optional extension; forward slashes do not match.
            var regex = new Regex(@"^(([a-zA-Z]:)|(\\{2}\w+)\$?)(\\(\w[\w ]*))*(\.\w+)?$");

            return regex.IsMatch(path);
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool IsValidUrl(this string url)
        {
            if (string.IsNullOrEmpty(url)) return false;

            // The scheme is optional, so input without http, https or ftp can still match.
            var pattern = @"^((http[s]?|ftp):\/\/)?\/?([^\/\.]+\.)*?([^\/\.]+\.[^:\/\s\.]{1,3}([-a-zA-Z\/]{5,}))?([^:\/?@\s]+@)?((www|[\w]{3})?.?([^.^\s]+?[.]?[^.^\s$][^:\/.\s]+(\.[\w\s]{2,3}\b)?)(:[\d]*)?(\/\b[^:?\s]*\b)?(\?[^#:\s]*\b)?(#\b[^:\s]*\b)?)$";

            var reg = new Regex(pattern, RegexOptions.IgnoreCase | RegexOptions.Compiled);

            return reg.IsMatch(url);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool IsNullOrWhiteSpace(this string value)
        {
            if (value == null) return true;

            // Whitespace-only strings count as empty, since "  " trims to length zero.
            return (value.Trim().Length == 0);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string ResolveParameter(this string url)
        {
            AppHelper appHelper = AppHelper.Instance;

            // A missing AppHelper instance yields null even for non-empty input.
            if (appHelper == null) return null;

            var value = url;

            if (value == null) return null;

            if (value.Length == 0) return null;

            value = value.Replace("{AppVersion}", appHelper.ProductTitle);

            value = value.Replace("{UpgradeCode}", appHelper.SetupUpgradeCode);

            value = value.Replace("{Version}", appHelper.SetupVersion);

            return value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool IsNotTranslated(this string value)
        {
            if (value == null) return true;

            if (value.Trim().Length == 0) return true;

            // Null or blank text also counts as untranslated; the prefix check is case-sensitive.
            return value.StartsWith("NTT:");
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string ReplaceEnumNamesWithValues(this string value, Type enumType)
        {
            var result = value;

            var enumNames = Enum.GetNames(enumType);

            foreach (var enumTypeName in enumNames)
            {
                string pattern = @"@" + enumTypeName + @"@";

                // For a member Red = 2, "@Red@" becomes "2"; the int cast requires an enum whose
                // underlying type is int.
                result = Regex.Replace(result, pattern, ((int)Enum.Parse(enumType,enumTypeName)).ToString());
            }
            

            return result;
        }
    }
}
