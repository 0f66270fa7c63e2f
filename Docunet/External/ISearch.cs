using System;

namespace Docunet.External
{
    /// <summary>
    /// The native library's SQLite and full-text search calls (docunet-ndk), as the platform
    /// wraps them. Strings returned as IntPtr are UTF-8 and owned by the library.
    /// </summary>
    public interface ISearch
    {
        int ext_sqlite3_close_v2(IntPtr db);
        int ext_sqlite3_column_count(IntPtr statement);
        double ext_sqlite3_column_double(IntPtr statement, int index);
        int ext_sqlite3_column_int(IntPtr statement, int index);
        IntPtr ext_sqlite3_column_name(IntPtr statement, int index);
        IntPtr ext_sqlite3_column_text(IntPtr statement, int index);
        int ext_sqlite3_column_type(IntPtr statement, int index);
        int ext_sqlite3_finalize(IntPtr statement);
        int ext_sqlite3_initialize();

        /// <summary>
        /// Opens an existing database read-write; db stays zero when that fails.
        /// </summary>
        void ext_sqlite3_open_v2(string filepath, out IntPtr db);

        void ext_sqlite3_prepare_v2(IntPtr db, string query, int nByte, out IntPtr statement, out IntPtr tail);
        int ext_sqlite3_step(IntPtr statement);
        IntPtr ext_libsearch_transformQuery(IntPtr query, string locale, int exactPhrase);
        IntPtr ext_libsearch_search(string path, IntPtr query, int titlesOnly, int maxResults);
        void ext_libsearch_init(int arg0);
        void ext_libsearch_dispose();
        void ext_setup_data(string dataFileLocation);
        IntPtr ext_libsearch_highlight(IntPtr html, IntPtr xformedQuery, string locale, string idStart, string idEnd);
        IntPtr ext_libsearch_highlight(IntPtr html, IntPtr xformedQuery, string locale, string idStart, string idEnd, int pageId);
        void ext_libsearch_free(IntPtr ptr);
        void ext_libsearch_freeSearchResult(IntPtr libsearch_search_result);
    }
}
