// Stands in for the HDX4Videosites video-site parser (outside component). It fetches the URL: a
// media response is itself the video; an HTML page is searched for its video link (a <video> or
// <source> src, else the og:video meta) and its <title>. No site-specific rules.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;

namespace HDX4Videosites
{
    public class VideositesParser
    {
        private static readonly Regex s_Tag = new Regex(@"<(video|source|meta)\b([^>]*)>", RegexOptions.IgnoreCase);
        private static readonly Regex s_Attribute = new Regex(@"([\w:-]+)\s*=\s*(?:""([^""]*)""|'([^']*)'|([^\s>]+))");
        private static readonly Regex s_Title = new Regex(@"<title[^>]*>(.*?)</title>", RegexOptions.IgnoreCase | RegexOptions.Singleline);

        /// <summary>Resolves a page or media URL; throws when it holds no video.</summary>
        public IVideositesSearchResult Search(string url)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
            {
                string type = (response.ContentType ?? "").ToLowerInvariant();
                Uri page = response.ResponseUri;
                if (type.StartsWith("video/") || type.StartsWith("audio/") || type.StartsWith("application/octet-stream"))
                {
                    // The body is the video; it is downloaded later, not here.
                    request.Abort();
                    return new SearchResult(page, page, null);
                }
                if (!type.Contains("html"))
                    throw new InvalidDataException("No video at " + url + " (" + type + ")");
                string html;
                using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                    html = reader.ReadToEnd();
                string link = FindVideoLink(html);
                if (link == null)
                    throw new InvalidDataException("No video link on " + url);
                Match title = s_Title.Match(html);
                return new SearchResult(page, new Uri(page, link), title.Success ? WebUtility.HtmlDecode(title.Groups[1].Value).Trim() : null);
            }
        }

        /// <summary>The first video or source src, else the first og:video content.</summary>
        private static string FindVideoLink(string html)
        {
            string og = null;
            foreach (Match tag in s_Tag.Matches(html))
            {
                Dictionary<string, string> attributes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                foreach (Match attribute in s_Attribute.Matches(tag.Groups[2].Value))
                    attributes[attribute.Groups[1].Value] = WebUtility.HtmlDecode(attribute.Groups[2].Value + attribute.Groups[3].Value + attribute.Groups[4].Value);
                string value;
                if (!tag.Groups[1].Value.Equals("meta", StringComparison.OrdinalIgnoreCase))
                {
                    if (attributes.TryGetValue("src", out value) && value.Length > 0)
                        return value;
                }
                else if (og == null && attributes.TryGetValue("content", out value)
                    && (attributes.TryGetValue("property", out string name) || attributes.TryGetValue("name", out name))
                    && Regex.IsMatch(name, @"^og:video(:url|:secure_url)?$", RegexOptions.IgnoreCase))
                {
                    og = value;
                }
            }
            return og;
        }

        private class SearchResult : IVideositesSearchResult
        {
            public SearchResult(Uri page, Uri video, string title)
            {
                VideoUrl = video.AbsoluteUri;
                PortalLogo = new Uri(page, "/favicon.ico").AbsoluteUri;
                // A link without extension is saved as .mp4; the converter reads the content, not
                // the name.
                string extension = Path.GetExtension(video.AbsolutePath);
                if (extension.Length == 0)
                    extension = ".mp4";
                string name = string.IsNullOrEmpty(title) ? Path.GetFileNameWithoutExtension(video.AbsolutePath) : title;
                if (name.Length == 0)
                    name = video.Host;
                foreach (char c in Path.GetInvalidFileNameChars())
                    name = name.Replace(c, '_');
                FileName = name + extension;
            }

            public string VideoUrl { get; }
            public string FileName { get; }
            public string PortalLogo { get; }
        }
    }
}
