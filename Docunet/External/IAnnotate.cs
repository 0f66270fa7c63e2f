/*
 * Declares the native annotation calls that a platform implementation supplies.
 * ext_libannotate_init returns a state pointer, and every other call except malloc and free takes
 * that pointer as its first argument. Strings go in as managed strings, while results come back as
 * raw IntPtr or int values.
 */
using System;

namespace Docunet.External
{
    /// <summary>
    /// The native annotation library's calls (docunet-ndk), as the platform wraps them. state is
    /// the handle ext_libannotate_init returns.
    /// </summary>
    public interface IAnnotate
    {
        IntPtr ext_libannotate_init(string path, string directory, int directoryFormat, string deviceKey, string user);
        void ext_libannotate_setManualLibrary(IntPtr state, IntPtr library);
        void ext_libannotate_dispose(IntPtr state);
        IntPtr ext_libannotate_jsGetAnnotationInfo(IntPtr state, string code, string revision, string page);
        IntPtr ext_libannotate_getServerUpdateRequest(IntPtr state, bool resetSync);
        IntPtr ext_libannotate_serverUpdateResponse(IntPtr state, IntPtr response);
        IntPtr ext_libannotate_loadAnnotations(IntPtr state, string idFilter, string documentCodeFilter, string documentRevisionFilter, string documentPageFilter, int category, string textFilter);
        int ext_libannotate_deleteAnnotation(IntPtr state, string id);
        int ext_libannotate_setAnnotationOrder(IntPtr state, IntPtr idList);
        void ext_libannotate_freeAnnotationList(IntPtr state, IntPtr annotations);
        /// <summary>
        /// Takes a size as an int and returns a raw pointer. The json, idList and response
        /// arguments of other calls are IntPtr rather than string, so callers pass native memory
        /// for them.
        /// </summary>
        IntPtr ext_libannotate_malloc(int size);
        void ext_libannotate_free(IntPtr ptr);
        IntPtr ext_libannotate_jsCreateAnnotation(IntPtr state, IntPtr json);
        int ext_libannotate_jsDeleteAnnotation(IntPtr state, IntPtr json);
        int ext_libannotate_jsUpdateAnnotation(IntPtr state, IntPtr json);
        void ext_libannotate_updateManual(IntPtr state, string manualCode, string manualRevision);
    }
}
