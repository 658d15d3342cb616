// Stands in for the HDX4Videosites video-site parser (outside component): what a search for a
// page URL found.
namespace HDX4Videosites
{
    public interface IVideositesSearchResult
    {
        /// <summary>Address of the video itself.</summary>
        string VideoUrl { get; }

        /// <summary>The page's title (else the video's name) as a file name, with extension.</summary>
        string FileName { get; }

        /// <summary>Address of the site's icon.</summary>
        string PortalLogo { get; }
    }
}
