/*
 * Carries one download progress report: byte counts plus flags marking it as a start, clear,
 * error, cancellation or delete event. Each constructor sets up one kind of report. The flags are
 * get-only, so they are fixed at construction, while the byte counts stay settable.
 */
using System.Threading;

namespace Dordetro.Core.Model.Downloader
{
    public class DownloadBytesProgress
    {
        public DownloadBytesProgress(int bytesReceived, int totalBytes, bool isDelete = false)
        {
            BytesReceived = bytesReceived;
            TotalBytes = totalBytes;
            IsDelete = isDelete;
        }

        public DownloadBytesProgress(bool isClear = false, bool isError = false)
        {
            BytesReceived = 0;
            TotalBytes = 0;
            IsClear = isClear;
            IsError = isError;
        }

        /// <summary>
        /// Marks the report as cancelled, with both byte counts at zero.
        /// </summary>
        public DownloadBytesProgress(CancellationToken token)
        {
            BytesReceived = 0;
            TotalBytes = 0;
            IsCancelled = true;
        }

        public DownloadBytesProgress()
        {
            BytesReceived = 0;
            TotalBytes = 0;
            IsClear = false;
            IsError = false;
            IsStarting = true;
        }

        public int TotalBytes { get; set; }
        public int BytesReceived { get; set; }

        public float PercentComplete
        {
            get
            {
                // Avoids dividing by zero and returns a fraction, not a percentage: 512 of 2048
                // bytes gives 0.25.
                if (TotalBytes > 0)
                {
                    return BytesReceived / (float)TotalBytes;
                }

                return 0;
            }
        }

        public bool IsFinished
        {
            get
            {
                // Also true for the zero-byte reports the other constructors make, since 0 equals
                // 0.
                return BytesReceived == TotalBytes;
            }
        }

        public bool IsDelete { get; }
        public bool IsClear { get; }
        public bool IsCancelled { get; }
        public bool IsError { get; }
        public bool IsStarting { get; }
    }
}
