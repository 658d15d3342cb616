/*
 * Enumerates pending, downloading, converting and finished states, with cancel and error outcomes
 * for download and conversion.
 */
namespace DownloadData
{
    public enum ResultStatus
    {
        PENDING = 0,
        DOWNLOADING = 1,
        DOWNLOADED = 2,
        DOWNLOADCANCELED = 3,
        DOWNLOADERROR = 4,
        CONVERTING = 5,
        CONVERSIONCANCELED = 6,
        CONVERSIONERROR = 7,
        FINISHED = 8
    }
}
