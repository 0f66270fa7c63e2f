/*
 * Exception holding a temp file, a bytes-read count and an original exception in settable
 * properties.
 */
using PCLStorage;
using System;

namespace Dordetro.Core.Exceptions
{
    public class DownloadRetryException : Exception
    {
        public IFile TempFile { get; set; }
        public int BytesRead { get; set; }
        public Exception OriginalException { get; set; }
    }
}
