/*
 * Binds the annotation functions of the native docunet-ndk.so library through P/Invoke and exposes
 * each one as a public ext_ method of IAnnotate, so code that only knows the interface can reach
 * them. Every ext_ method forwards its arguments unchanged, except that getServerUpdateRequest
 * turns its bool into 1 or 0. The class keeps no state: callers hold the IntPtr state handle and
 * pass it into each call, and the wrapper frees nothing on its own.
 */
using System;
using System.Runtime.InteropServices;
using Docunet.External;

namespace Docunet.Droid.Externals
{
    /// <summary>
    /// Safe wrapper for libannotate external library, translating data types as needed for the shared code in the Docunet
    /// namespace.
    /// </summary>
    public class Annotate: IAnnotate
    {
        /// <summary>
        /// Search binds the same library file under its own constant, so renaming the file means
        /// changing both.
        /// </summary>
        public const string ImportName = "docunet-ndk.so";

        /// <summary>
        /// The native side must copy any string it keeps, because the marshalled copies of these
        /// string arguments are freed when the call returns.
        /// </summary>
        [DllImport(ImportName, CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr libannotate_init(string path, 
                                                      string directory, 
                                                      int directoryFormat, 
                                                      string deviceKey, 
                                                      string user);

        [DllImport(ImportName, CallingConvention = CallingConvention.Cdecl)]
        private static extern void libannotate_setManualLibrary(IntPtr state, IntPtr library);

        [DllImport(ImportName, CallingConvention = CallingConvention.Cdecl)]
        private static extern void libannotate_dispose(IntPtr state);
        
        /// <summary>
        /// Declaring the return as IntPtr rather than string keeps the marshaller from trying to
        /// free the returned buffer, as it would for a string return type; the caller reads the
        /// text from the pointer itself.
        /// </summary>
        [DllImport(ImportName, CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr libannotate_jsGetAnnotationInfo(IntPtr state, 
                                                                     string code, 
                                                                     string revision, 
                                                                     string page);

        [DllImport(ImportName, CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr libannotate_getServerUpdateRequest(IntPtr state, int resetSync);

        /// <summary>
        /// The response goes in as a raw pointer, so the caller must supply it already in native
        /// memory; no managed string is converted here.
        /// </summary>
        [DllImport(ImportName, CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr libannotate_serverUpdateResponse(IntPtr state, IntPtr response);

        /// <summary>
        /// Each filter is a separate string argument, and category is passed as a plain int with no
        /// mapping to a managed enum.
        /// </summary>
        [DllImport(ImportName, CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr libannotate_loadAnnotations(IntPtr state, 
                                                                 string idFilter, 
                                                                 string documentCodeFilter, 
                                                                 string documentRevisionFilter, 
                                                                 string documentPageFilter, 
                                                                 int category, 
                                                                 string textFilter);

        /// <summary>
        /// The native int result is passed back as is; this wrapper does not interpret it as
        /// success or failure.
        /// </summary>
        [DllImport(ImportName, CallingConvention = CallingConvention.Cdecl)]
        private static extern int libannotate_deleteAnnotation(IntPtr state, string id);

        [DllImport(ImportName, CallingConvention = CallingConvention.Cdecl)]
        private static extern int libannotate_setAnnotationOrder(IntPtr state, IntPtr idList);

        [DllImport(ImportName, CallingConvention = CallingConvention.Cdecl)]
        private static extern void libannotate_freeAnnotationList(IntPtr state, IntPtr annotations);

        [DllImport(ImportName, CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr libannotate_malloc(int size);

        [DllImport(ImportName, CallingConvention = CallingConvention.Cdecl)]
        private static extern void libannotate_free(IntPtr ptr);

        /// <summary>
        /// The json functions take the text as a native pointer instead of a string, so nothing
        /// here converts or copies a managed string for them.
        /// </summary>
        [DllImport(ImportName, CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr libannotate_jsCreateAnnotation(IntPtr state, IntPtr json);

        [DllImport(ImportName, CallingConvention = CallingConvention.Cdecl)]
        private static extern int libannotate_jsDeleteAnnotation(IntPtr state, IntPtr json);

        [DllImport(ImportName, CallingConvention = CallingConvention.Cdecl)]
        private static extern int libannotate_jsUpdateAnnotation(IntPtr state, IntPtr json);

        [DllImport(ImportName, CallingConvention = CallingConvention.Cdecl)]
        private static extern void libannotate_updateManual(IntPtr state, string manualCode, string manualRevision);


        public IntPtr ext_libannotate_init(string path, 
                                                      string directory, 
                                                      int directoryFormat, 
                                                      string deviceKey, 
                                                      string user) => libannotate_init(path, directory, directoryFormat, deviceKey, user);

        public void ext_libannotate_setManualLibrary(IntPtr state, IntPtr library) => libannotate_setManualLibrary(state, library);

        /// <summary>
        /// The handle passed in is not cleared, since the class stores none; the caller's copy
        /// stays unchanged after this call.
        /// </summary>
        public void ext_libannotate_dispose(IntPtr state) => libannotate_dispose(state);

        public IntPtr ext_libannotate_jsGetAnnotationInfo(IntPtr state,
                                                                     string code,
                                                                     string revision,
                                                                     string page) => libannotate_jsGetAnnotationInfo(state, code, revision, page);

        /// <summary>
        /// The bool is turned into 1 or 0 because the import declares resetSync as an int; true is
        /// sent as 1 and false as 0.
        /// </summary>
        public IntPtr ext_libannotate_getServerUpdateRequest(IntPtr state, bool resetSync) => libannotate_getServerUpdateRequest(state, resetSync ? 1 : 0);

        public IntPtr ext_libannotate_serverUpdateResponse(IntPtr state, IntPtr response) => libannotate_serverUpdateResponse(state, response);

        public IntPtr ext_libannotate_loadAnnotations(IntPtr state,
                                                                 string idFilter,
                                                                 string documentCodeFilter,
                                                                 string documentRevisionFilter,
                                                                 string documentPageFilter,
                                                                 int category,
                                                                 string textFilter) => libannotate_loadAnnotations(state, idFilter, documentCodeFilter, documentRevisionFilter, documentPageFilter, category, textFilter);

        public int ext_libannotate_deleteAnnotation(IntPtr state, string id) => libannotate_deleteAnnotation(state, id);

        /// <summary>
        /// idList is an opaque native pointer whose layout is defined by the native library, not by
        /// this class.
        /// </summary>
        public int ext_libannotate_setAnnotationOrder(IntPtr state, IntPtr idList) => libannotate_setAnnotationOrder(state, idList);

        public void ext_libannotate_freeAnnotationList(IntPtr state, IntPtr annotations) => libannotate_freeAnnotationList(state, annotations);

        public IntPtr ext_libannotate_malloc(int size) => libannotate_malloc(size);

        public void ext_libannotate_free(IntPtr ptr) => libannotate_free(ptr);

        public IntPtr ext_libannotate_jsCreateAnnotation(IntPtr state, IntPtr json) => libannotate_jsCreateAnnotation(state, json);

        public int ext_libannotate_jsDeleteAnnotation(IntPtr state, IntPtr json) => libannotate_jsDeleteAnnotation(state, json);

        public int ext_libannotate_jsUpdateAnnotation(IntPtr state, IntPtr json) => libannotate_jsUpdateAnnotation(state, json);

        /// <summary>
        /// Unlike most calls here, this one returns nothing, so managed code gets no result to
        /// check.
        /// </summary>
        public void ext_libannotate_updateManual(IntPtr state, string manualCode, string manualRevision) => libannotate_updateManual(state, manualCode, manualRevision);
    }
}
