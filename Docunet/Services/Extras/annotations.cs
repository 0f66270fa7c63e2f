/*
 * Declares two plain value types whose pointer and integer fields describe annotation data:
 * annotation_state holds library, path, user, lock and counter fields, and Annotation_result holds
 * one annotation with its anchor, text, position and sync fields. Text-like values are IntPtr, so
 * reading them means marshaling from the memory they point to.
 */
using System;

namespace Docunet.Services.Extras
{
    public struct annotation_state
    {
        public IntPtr currentLibrary;
        public IntPtr currentLibraryMap;
        public IntPtr libraryPath;
        public int idPrefix;
        public IntPtr username;

        public IntPtr manualBaseDir; 
        public int manualBaseDirFormat;
        public char fileSeparator;

        public int rwlock;
        public int idCounter;
        public IntPtr tmpStringBuffer;
    }

    /// <summary>
    /// C# structs default to sequential layout, so if this is read from unmanaged memory, the field
    /// order and types decide each field's offset.
    /// </summary>
    public struct Annotation_result
    {
        public IntPtr AnnotationId;
        public IntPtr Anchor;
        public IntPtr ManualCode;
        public IntPtr ManualRevision;
        public IntPtr ResolvedRevision;
        public IntPtr ManualPage;
        public long Updated;
        public IntPtr Text;
        public IntPtr Quote;
        public int Status;
        public int Order;
        public IntPtr TocId;
        public IntPtr TocTitle;
        public int TocOffset;
        public IntPtr StartXpath;
        public int StartOffset;
        public IntPtr EndXpath;
        public int EndOffset;
        public IntPtr User;
        public int Permissions;
        public int Category;
        public int Width;
        public int Height;
        public long ServerSync;
        public IntPtr Prev;
        public IntPtr Next;
    }
}
