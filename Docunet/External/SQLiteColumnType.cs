namespace Docunet.External
{
    /// <summary>
    /// SQLite's column type codes, as sqlite3_column_type returns them.
    /// </summary>
    public static class SQLiteColumnType
    {
        public const int SQLITE_INTEGER = 1;
        public const int SQLITE_FLOAT = 2;
        public const int SQLITE_TEXT = 3;
        public const int SQLITE_NULL = 5;
    }
}
