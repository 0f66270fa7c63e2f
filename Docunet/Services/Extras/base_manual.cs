/*
 * Holds a manual's code, revision ids and last update as pointers.
 */
using System;

namespace Docunet.Services.Extras
{
    public struct base_manual
    {
        public IntPtr code;
        public IntPtr effectiveRevisionId;
        public IntPtr revisionId;
        public IntPtr lastUpdate;
    }
}
