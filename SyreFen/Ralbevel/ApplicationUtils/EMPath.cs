using System.Linq;
using System.IO;
using System.Text.RegularExpressions;

namespace Ralbevel.ApplicationUtils
{
    /// <summary>
    /// Provides some extension methods to e.g. create unique file names.
    /// </summary>
    public static class EMPath
    {
        /// <summary>
        /// Creates an unique filename based on the given directory and filename.
        /// </summary>
        /// <param name="filepath">The directory and filename to create an unique filename from.</param>
        /// <returns>Returns with an unique filename.</returns>
        /// <example>
        /// When called with the filename 'test.txt', the following filenames will created depending on the file's existance:
        /// test.txt
        /// test(1).txt
        /// test(2).txt
        /// test(3).txt
        /// </example>
        public static string GetUniqueFilePath(string filepath)
        {
            // the given filepath is already unique
            if (!File.Exists(filepath))
                return filepath;

            // Directory, bare name and extension are split apart so the counter can be placed
            // between name and extension.
            string path = Path.GetDirectoryName(filepath);
            string filename = Path.GetFileNameWithoutExtension(filepath);
            string ext = Path.GetExtension(filepath); // the dot is included
            int count = 0;
            // The bare name is split into its stem and an existing "(n)" counter, if any.
            Match m = Regex.Match(filename, @"^(.*?)(?:\((\d+)\))?$");

            // modify filepath given by the user
            if (m.Success) {
                filename = m.Groups[1].Value;
                count = m.Groups[2].Success ? int.Parse(m.Groups[2].Value) : 0;
            }

            // The counter is incremented before each try, so numbering starts at 1, e.g.
            // "test.txt" yields "test(1).txt", then "test(2).txt" while those exist.
            do {
                filepath = Path.Combine(path, string.Format("{0}({1}){2}", filename, ++count, ext));
            } while (File.Exists(filepath));

            // return unique filepath
            return filepath;
        }
    }
}
