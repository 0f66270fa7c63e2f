/*
 * Binds SQLite and full-text search functions from the native docunet-ndk.so library through
 * P/Invoke and exposes them as public ext_ methods of ISearch. Most ext_ methods forward their
 * arguments unchanged; ext_sqlite3_open_v2 is the one that adds logic, turning a failed open into
 * a zero handle. SQLite calls follow the library's own order: open a database, prepare a
 * statement, step through rows reading columns, finalize the statement, then close the database.
 * Search results, transformed queries and highlighted HTML come back as raw pointers, and nothing
 * here frees them.
 */
using System;
using System.Runtime.InteropServices;
using Docunet.External;

namespace Docunet.Droid.Externals
{
    /// <summary>
    /// Safe wrapper for libsearch and SQLite database access external libraries, translating data types
    /// as needed for the shared code in the Docunet namespace.
    /// </summary>
    public class Search: ISearch
    {
        /// <summary>
        /// This is the same file name as the Annotate import, so both classes load one native
        /// library.
        /// </summary>
        public const string ImportName = "docunet-ndk.so";
        #region Disable Reformat

         // SQLite access
         [DllImport(ImportName, CallingConvention = CallingConvention.Cdecl)]
         private static extern int sqlite3_initialize();

         /// <summary>
         /// The handle comes back through the out parameter and a result code is returned; on failure
         /// the wrapper closes the handle and hands back a null one.
         /// </summary>
         [DllImport(ImportName, CallingConvention = CallingConvention.Cdecl)]
         private static extern int sqlite3_open_v2(string filepath, 
                                                    out IntPtr db, 
                                                    int flags, 
                                                    string vfsModule);

         /// <summary>
         /// nByte is passed straight through, and in SQLite a negative value means the query is
         /// read up to its first NUL. tail receives the point where parsing stopped, so a string
         /// holding several statements yields only the first one per call.
         /// </summary>
         [DllImport(ImportName, CallingConvention = CallingConvention.Cdecl)]
         private static extern void sqlite3_prepare_v2(IntPtr db,
                                                       string query,
                                                       int nByte,
                                                       out IntPtr statement,
                                                       out IntPtr tail);

         /// <summary>
         /// In SQLite, each call advances one row: 100 means a row is ready to read, and 101 means
         /// the statement has finished.
         /// </summary>
         [DllImport(ImportName, CallingConvention = CallingConvention.Cdecl)]
         private static extern int sqlite3_step(IntPtr statement);

         [DllImport(ImportName, CallingConvention = CallingConvention.Cdecl)]
         private static extern int sqlite3_column_count(IntPtr statement);

         /// <summary>
         /// Column indexes start at 0 and must be below sqlite3_column_count; the type codes are
         /// SQLite's own integer constants.
         /// </summary>
         [DllImport(ImportName, CallingConvention = CallingConvention.Cdecl)]
         private static extern int sqlite3_column_type(IntPtr statement, int index);

         /// <summary>
         /// The name pointer belongs to SQLite and stays valid only while the statement is alive,
         /// so it must be read before finalize.
         /// </summary>
         [DllImport(ImportName, CallingConvention = CallingConvention.Cdecl)]
         private static extern IntPtr sqlite3_column_name(IntPtr statement, int index);

         [DllImport(ImportName, CallingConvention = CallingConvention.Cdecl)]
         private static extern int sqlite3_column_int(IntPtr statement, int index);

         [DllImport(ImportName, CallingConvention = CallingConvention.Cdecl)]
         private static extern double sqlite3_column_double(IntPtr statement, int index);

         /// <summary>
         /// Returned as IntPtr so the marshaller does not free SQLite's buffer; the text is valid
         /// only until the next step or finalize on that statement.
         /// </summary>
         [DllImport(ImportName, CallingConvention = CallingConvention.Cdecl)]
         private static extern IntPtr sqlite3_column_text(IntPtr statement, int index);

         [DllImport(ImportName, CallingConvention = CallingConvention.Cdecl)]
         private static extern int sqlite3_finalize(IntPtr statement);

         /// <summary>
         /// The _v2 close defers freeing while statements remain unfinalized, instead of failing.
         /// </summary>
         [DllImport(ImportName, CallingConvention = CallingConvention.Cdecl)]
         private static extern int sqlite3_close_v2(IntPtr db);

         // Full text search
         // Bool arguments are declared as ints to avoid type size mismatch. The XF<->Java wrap code allows bools but the JNI code that runs there is 1 byte and this native code is 4 bytes so it would be a mess.

         [DllImport(ImportName, CallingConvention = CallingConvention.Cdecl)]
         private static extern IntPtr libsearch_transformQuery(IntPtr query,
                                                               string locale,
                                                               int exactPhrase);

         /// <summary>
         /// query is a native pointer while path is a string; titlesOnly takes 1 or 0 under the
         /// int-for-bool rule above, and maxResults is passed through unchecked.
         /// </summary>
         [DllImport(ImportName, CallingConvention = CallingConvention.Cdecl)]
         private static extern IntPtr libsearch_search(string path,
                                                       IntPtr query,
                                                       int titlesOnly,
                                                       int maxResults);

         [DllImport(ImportName, CallingConvention = CallingConvention.Cdecl)]
         private static extern void libsearch_init(int arg0);

         [DllImport(ImportName, CallingConvention = CallingConvention.Cdecl)]
         private static extern void libsearch_dispose();

         [DllImport(ImportName, CallingConvention = CallingConvention.Cdecl)]
         private static extern void setup_data(string dataFileLocation);

         /// <summary>
         /// This import is public, unlike the others, so it can be called directly as well as
         /// through ISearch; the two overloads differ only in pageId.
         /// </summary>
         [DllImport(ImportName, CallingConvention = CallingConvention.Cdecl)]
         public static extern IntPtr libsearch_highlight(IntPtr html,
                                                         IntPtr xformedQuery,
                                                         string locale,
                                                         string idStart,
                                                         string idEnd);

         [DllImport(ImportName, CallingConvention = CallingConvention.Cdecl)]
         public static extern IntPtr libsearch_highlight(IntPtr html,
                                                         IntPtr xformedQuery,
                                                         string locale,
                                                         string idStart,
                                                         string idEnd,
                                                         int pageId);

         [DllImport(ImportName, CallingConvention = CallingConvention.Cdecl)]
         private static extern void libsearch_free(IntPtr ptr);

         [DllImport(ImportName, CallingConvention = CallingConvention.Cdecl)]
         private static extern void libsearch_freeSearchResult(IntPtr ptr);
         
        #endregion

        public int ext_sqlite3_close_v2(IntPtr db) => sqlite3_close_v2(db);

        public int ext_sqlite3_column_count(IntPtr statement) => sqlite3_column_count(statement);

        public double ext_sqlite3_column_double(IntPtr statement, int index) => sqlite3_column_double(statement, index);

        public int ext_sqlite3_column_int(IntPtr statement, int index) => sqlite3_column_int(statement, index);

        public IntPtr ext_sqlite3_column_name(IntPtr statement, int index) => sqlite3_column_name(statement, index);

        public IntPtr ext_sqlite3_column_text(IntPtr statement, int index) => sqlite3_column_text(statement, index);

        public int ext_sqlite3_column_type(IntPtr statement, int index) => sqlite3_column_type(statement, index);

        public int ext_sqlite3_finalize(IntPtr statement) => sqlite3_finalize(statement);

        public int ext_sqlite3_initialize() => sqlite3_initialize();

        public void ext_sqlite3_open_v2(string filepath, out IntPtr db)
        {
            // The result code is used only to choose the failure handling, so callers learn of a
            // failed open by finding db equal to IntPtr.Zero. The null VFS name selects SQLite's
            // default VFS.
            if (sqlite3_open_v2(filepath, out db, 2, null) != 0)
            {
                // SQLite can return a handle even when opening fails, and that handle still needs
                // closing to release its memory.
                if (db != IntPtr.Zero)
                    sqlite3_close_v2(db);
                db = IntPtr.Zero;
            }
        }

        public void ext_sqlite3_prepare_v2(IntPtr db, string query, int nByte, out IntPtr statement, out IntPtr tail) => sqlite3_prepare_v2(db, query, nByte, out statement, out tail);

        public int ext_sqlite3_step(IntPtr statement) => sqlite3_step(statement);

        /// <summary>
        /// exactPhrase is an int under the int-for-bool rule, so pass 1 or 0.
        /// </summary>
        public IntPtr ext_libsearch_transformQuery(IntPtr query, string locale, int exactPhrase) => libsearch_transformQuery(query, locale, exactPhrase);

        public IntPtr ext_libsearch_search(string path, IntPtr query, int titlesOnly, int maxResults) => libsearch_search(path, query, titlesOnly, maxResults);

        public void ext_libsearch_init(int arg0) => libsearch_init(arg0);

        public void ext_libsearch_dispose() => libsearch_dispose();

        public void ext_setup_data(string dataFileLocation) => setup_data(dataFileLocation);

        public IntPtr ext_libsearch_highlight(IntPtr html, IntPtr xformedQuery, string locale, string idStart, string idEnd) => libsearch_highlight(html, xformedQuery, locale, idStart, idEnd);

        public IntPtr ext_libsearch_highlight(IntPtr html, IntPtr xformedQuery, string locale, string idStart, string idEnd, int pageId) => libsearch_highlight(html, xformedQuery, locale, idStart, idEnd, pageId);

        public void ext_libsearch_free(IntPtr ptr) => libsearch_free(ptr);

        public void ext_libsearch_freeSearchResult(IntPtr libsearch_search_result) => libsearch_freeSearchResult(libsearch_search_result);
    }
}
