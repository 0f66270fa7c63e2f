/*
 * Copies a native annotation_state struct into managed properties. UTF-8 string pointers go
 * through StringFromNativeUTF8, and the numeric and character fields are taken as they are.
 * ToString renders every field on one line.
 */
using System;
using Dordetro.Core.Utilities.Unsafe;

namespace Docunet.Services.Extras
{
    public class MarshalledAnnotationState
    {
        public MarshalledAnnotationState(annotation_state state)
        {
            LibraryPath = UnsafeUtils.StringFromNativeUTF8(state.libraryPath);
            IdPrefix = state.idPrefix;
            Username = UnsafeUtils.StringFromNativeUTF8(state.username);
            ManualBaseDir = UnsafeUtils.StringFromNativeUTF8(state.manualBaseDir);
            ManualBaseDirFormat = state.manualBaseDirFormat;
            FileSeparator = state.fileSeparator;
            Rwlock = state.rwlock;
            IdCounter = state.idCounter;
            // This pointer is checked for IntPtr.Zero before conversion; a zero pointer becomes an
            // empty string instead.
            if (state.tmpStringBuffer != IntPtr.Zero) {
                TmpStringBuffer = UnsafeUtils.StringFromNativeUTF8(state.tmpStringBuffer);
            } else {
                TmpStringBuffer = "";
            }
        }

        public string LibraryPath { get; set; }
        public int IdPrefix { get; set; }
        public string Username { get; set; }
        public string ManualBaseDir { get; set; }
        /// <summary>
        /// Private, so within this class it is set only by the constructor and read only by
        /// ToString.
        /// </summary>
        private int ManualBaseDirFormat { get; set; }
        public char FileSeparator { get; set; }
        public int Rwlock { get; set; }
        public int IdCounter { get; set; }
        public string TmpStringBuffer { get; set; }

        public override string ToString()
        {
            return "State[libraryPath:" + LibraryPath + ",idPrefix:" + IdPrefix + ",userName:" + Username + ",manualBaseBir:" + ManualBaseDir + ",manualBaseDirFormat:" + ManualBaseDirFormat + ",fileSeparator:" + FileSeparator + ",rwLock:" + Rwlock + ",IdCounter:" + IdCounter + ",tmpStringBuffer:" + TmpStringBuffer + "]";
        }
    }
}
