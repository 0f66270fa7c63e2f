/*
 * Holds one search hit's title, TOC id, page sequence and prev/next pointers.
 */
using System;

namespace Docunet.Services.Extras
{
    public struct  libsearch_search_result
    {
        public IntPtr ls_sr_title;
        public IntPtr ls_sr_tocId;
        public int ls_sr_pageSequence;
        public IntPtr prev;
        public IntPtr next;
    }
}
