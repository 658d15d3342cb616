/*
 * Holds one update entry's version, description, name and download address as settable strings,
 * which RegSys fills from update XML.
 */
using System;

namespace Ralbevel.Registration.RegSys
{
    public class UpdateInfo
    {
        public string Version { set; get; }
        public string Description { set; get; }
        public string DownloadUri { set; get; }
        public string Name { set; get; }

        /// <summary>
        /// Every property starts as an empty string, so none is null.
        /// </summary>
        public UpdateInfo()
        {
            this.Version = "";
            this.Description = "";
            this.Name = "";
            this.DownloadUri = "";
        }

        public UpdateInfo(string version, string description, string name, string uri)
        {
            this.Version = version;
            this.Description = description;
            this.Name = name;
            this.DownloadUri = uri;
        }
    }
}
