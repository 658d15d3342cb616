/*
 * Pairs the latest release's version, download URL, change-log URL and upgrade code with the
 * installed version from AppHelper. It then decides whether an update should be offered.
 */
using System;
using Ralbevel.ApplicationUtils;

namespace Ralbevel.Registration
{
    public sealed class UpdateInfo
    {
        public string Version { get;  private set; }

        public string Url { get;  private set; }

        public string ChangeLogUrl { get;  private set; }

        public string UpgradeCode { get;  private set; }

        public string InstalledVersion { get;  protected set; }

        /// <summary>
        /// With empty version and URL, IsUpdateAvailable stays false until real release data is
        /// supplied through the other constructor.
        /// </summary>
        public UpdateInfo()
        {
            this.Url = string.Empty;
            this.Version = string.Empty;
            this.ChangeLogUrl = string.Empty;

            this.UpgradeCode = AppHelper.Instance.SetupUpgradeCode;
            this.InstalledVersion = AppHelper.Instance.SetupVersion;
        }

        public UpdateInfo(string sVersion, string sUrl, string sChangeLogUrl, string sUpgradeCode)
        {
            this.Url = sUrl;
            this.Version = sVersion;
            this.ChangeLogUrl = sChangeLogUrl;

            UpgradeCode = sUpgradeCode;
            this.InstalledVersion = AppHelper.Instance.SetupVersion;
        }

        public bool IsUpdateAvailable
        {
            get
            {
                // A missing version on either side means no update, rather than a parse exception.
                if (string.IsNullOrEmpty(this.InstalledVersion))
                    return false;

                if (string.IsNullOrEmpty(this.Version))
                    return false;

                // Parsing needs two to four numeric components, so "1.2.3" works but a value such
                // as "1" throws from this getter.
                Version installedVersion = new Version(this.InstalledVersion);
                Version newVersion = new Version(this.Version);

                // Components compare numerically, so installed 1.9 is older than 1.10 even though
                // it sorts later as text.
                if (!(installedVersion < newVersion))
                    return false; // "Installed version is not older than the latest available version"

                if (string.IsNullOrEmpty(this.Url))
                    return false;

                // Only a newer version with a non-empty URL that passes IsValidUrl yields true.
                return this.Url.IsValidUrl();
            }
        }
    }
}
