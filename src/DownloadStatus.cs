/*
 * Download states, with 0 to 3 following a download from not started to finished and 4 meaning
 * disabled.
 */
namespace ManagedWpfUI
{
    public enum DownloadStatus
    {
        DownloadDisabled = 4,
        DownloadFinished = 3,
        DownloadInProgress = 2,
        DownloadNotStarted = 0,
        DownloadStarted = 1
    }
}
