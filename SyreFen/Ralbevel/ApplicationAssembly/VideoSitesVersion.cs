/*
 * Decides whether a newer build of an installed assembly is available by comparing its installed
 * version with one published in a downloaded text. The constructor picks the assembly, file name
 * and line marker from an HDX4VIDEOSITESVERSION value. VersionCheck then reads both versions,
 * parses each into four integers and compares them part by part. The results stay in the public
 * fields for the caller to read after VersionCheck returns.
 */
using System;
using System.IO;
using System.Net;
using Ralbevel.ApplicationUtils;

namespace Ralbevel.ApplicationAssembly
{
    public class VideoSitesVersion
    {
        /// <summary>
        /// Set by VersionCheck, which resets it to false at the start of each call.
        /// </summary>
        public bool bNewVersionFound;
        public string sServerVersion;
        public string sCurrentVersion;
        /// <summary>
        /// Assigned only when a marker line is found, so it keeps its earlier value when a later
        /// check finds none.
        /// </summary>
        public string sUpdateUrl;
        private string versionInfoUrl = "";
        private string versionMarker = "";
        private string assemblyName = "";
        private string fileName = "";

        public string Assemblyname
        {
            get
            {
                return assemblyName;
            }
        }

        public string Filename
        {
            get
            {
                return fileName;
            }
        }

        /// <summary>
        /// Private so that every instance is built from an HDX4VIDEOSITESVERSION value.
        /// </summary>
        private VideoSitesVersion()
        {
        }

        public VideoSitesVersion(HDX4VIDEOSITESVERSION version)
        {
            // HDX4VideoSitesVersion2, and any value without a case, leaves the three fields at
            // their initial values.
            switch (version)
            {
                case HDX4VIDEOSITESVERSION.HDX4VideoSitesVersion1:
                    assemblyName = "";
                    fileName = "";
                    versionMarker = "";
                    break;
                case HDX4VIDEOSITESVERSION.HDX4VideoSitesVersion2:
                    break;
                case HDX4VIDEOSITESVERSION.HDX4VideoSitesVersion3:
                    assemblyName = "";
                    fileName = "";
                    versionMarker = "";
                    break;
            }
        }

        /// <summary>
        /// Returns true only when the server version is strictly higher. Equal or lower versions
        /// return false.
        /// </summary>
        public bool VersionCheck()
        {
            bNewVersionFound = false;
            sCurrentVersion = GetCurrentVersion();
            sServerVersion = GetServerVersion();
            // A failed download makes the server version null, so the check reports no update
            // instead of comparing against nothing.
            if (sCurrentVersion == null)
                return false;
            if (sServerVersion == null)
                return false;

            int currentMajor = 0;
            int currentMinor = 0;
            int currentBuild = 0;
            int currentRevision = 0;
            ParseVersion(sCurrentVersion, out currentMajor, out currentMinor, out currentBuild, out currentRevision);

            int serverMajor = 0;
            int serverMinor = 0;
            int serverBuild = 0;
            int serverRevision = 0;
            ParseVersion(sServerVersion, out serverMajor, out serverMinor, out serverBuild, out serverRevision);

            if (currentMajor < serverMajor)
            {
                bNewVersionFound = true;
            }
            else if (currentMajor == serverMajor)
            {
                if (currentMinor < serverMinor)
                {
                    bNewVersionFound = true;
                }
                else if (currentMinor == serverMinor)
                {
                    if (currentBuild < serverBuild)
                        bNewVersionFound = true;
                    else if (currentBuild == serverBuild && currentRevision < serverRevision)
                        bNewVersionFound = true;
                }
            }
            return bNewVersionFound;
        }

        private string GetCurrentVersion()
        {
            string version = AppHelper.GetGACVersion(assemblyName).ToString();
            // A null or empty result becomes an empty string, which ParseVersion reads as 0.0.0.0.
            if (string.IsNullOrEmpty(version))
                version = "";
            return version;
        }

        private string GetServerVersion()
        {
            string version = new Version(0, 0, 0, 0).ToString();
            string content = DownloadVersionInfo();
            if (content == null)
                return null;

            using (StringReader reader = new StringReader(content))
            {
                string line;
                // Each matching line overwrites both the version and the update URL, so the last
                // matching line wins.
                while ((line = reader.ReadLine()) != null)
                {
                    if (line.Contains(versionMarker))
                    {
                        string rest = line.Remove(0, line.IndexOf("") + 1);
                        version = rest.Remove(rest.IndexOf(""));
                        string url = rest;
                        url = url.Remove(0, url.IndexOf("") + 1);
                        url = url.Remove(url.IndexOf(""));
                        sUpdateUrl = url;
                    }
                }
            }
            return version;
        }

        private string DownloadVersionInfo()
        {
            WebClient client = new WebClient();
            string content = null;
            // Any exception from the download is swallowed and reported as null, and the client is
            // disposed either way.
            try
            {
                content = client.DownloadString(versionInfoUrl);
            }
            catch
            {
                content = null;
            }
            finally
            {
                client.Dispose();
            }
            return content;
        }

        /// <summary>
        /// Commas and dots both advance to the next part, digits accumulate into the current part,
        /// and parts after the fourth are ignored. For example, "1.2.10b" gives 1, 2, 10 and 0,
        /// with the letter skipped. A digit run too large for int makes Convert.ToInt32 throw
        /// OverflowException.
        /// </summary>
        private void ParseVersion(string text, out int major, out int minor, out int build, out int revision)
        {
            major = 0;
            minor = 0;
            build = 0;
            revision = 0;
            int part = 1;
            string number = null;
            for (int i = 0; i < text.Length; i++)
            {
                if (text[i] == ',' || text[i] == '.')
                {
                    part++;
                    number = null;
                }
                else if (!char.IsDigit(text[i]))
                    continue; // other characters, such as a suffix letter, are skipped
                else if (part == 1)
                {
                    number += text[i];
                    major = Convert.ToInt32(number, 10);
                }
                else if (part == 2)
                {
                    number += text[i];
                    minor = Convert.ToInt32(number, 10);
                }
                else if (part == 3)
                {
                    number += text[i];
                    build = Convert.ToInt32(number, 10);
                }
                else if (part == 4)
                {
                    number += text[i];
                    revision = Convert.ToInt32(number, 10);
                }
            }
        }
    }
}
