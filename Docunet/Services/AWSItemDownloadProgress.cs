/*
 * Data holder for one keyed item's download: byte totals, integer Progress and a Complete flag.
 */
using System;

namespace Docunet.Services
{
    public class AWSItemDownloadProgress

    {
        public string Key { get; set; }
        public int Progress { get; set; }
        public long TotalBytes { get; set; }
        public long BytesDownloaded { get; set; }
        public bool Complete { get; set; }
    }

}
