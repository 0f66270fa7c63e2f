/*
 * Wraps a native SQLite database reached through the platform ISearch service from
 * DependencyService. An instance holds one database handle and one statement handle. The
 * constructor opens the file, and Execute, GetRowCount and Query each prepare into the shared
 * _statement, step it and finalize it through CloseCurrentStatement. Because the handle is shared,
 * each call assumes no other call on the same instance is running. Query turns every row into a
 * JSON object keyed by column name and lets Newtonsoft deserialize the array into T. The static
 * LockAsync and Release pair is a process-wide lock that callers must take and release themselves,
 * since the class never does. Dispose finalizes the statement and then closes the database.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using Dordetro.Core.Utilities.Unsafe;
using Xamarin.Forms;

namespace Docunet.External
{
    public class SQLiteConnection : IDisposable
    {
        private ISearch Commons;

        /// <summary>
        /// Initial count 1, so only one holder at a time across all instances.
        /// </summary>
        static SemaphoreSlim CommonsLock = new SemaphoreSlim(1);

        nint _database;
        nint _statement;

        /// <summary>
        /// Each LockAsync must be matched by exactly one Release. The semaphore has no maximum
        /// count, so an unmatched Release would let two callers in at once.
        /// </summary>
        public static async Task LockAsync([System.Runtime.CompilerServices.CallerMemberName] string name = "No Name")
        {
            await CommonsLock.WaitAsync();
        }

        public static void Release([System.Runtime.CompilerServices.CallerMemberName] string name = "No Name")
        {
            CommonsLock.Release();
        }

        public SQLiteConnection(string filepath, [System.Runtime.CompilerServices.CallerMemberName] string name = "No Name")
        {
            Commons = DependencyService.Get<ISearch>();
            var returnCode1 = Commons.ext_sqlite3_initialize();
            Commons.ext_sqlite3_open_v2(filepath, out _database);
            // The constructor does not throw when opening fails. The handle stays zero, and every
            // later call sees that and returns false, -1 or an empty list.
            if (_database == IntPtr.Zero)
            {
                Dispose();
                return;
            }
        }

        /// <summary>
        /// Returns true only when the first step reports SQLITE_DONE (101). A statement that yields
        /// rows reports SQLITE_ROW (100) and returns false. prepare_v2 compiles only the first
        /// statement of the text, and the rest, returned in pzTail, is never run.
        /// </summary>
        public bool Execute(string query)
        {
            var execute = false;
            if (_database == IntPtr.Zero)
            {
                return execute;
            }
            Commons.ext_sqlite3_prepare_v2(_database, query, -1, out _statement, out var pzTail);
            if (_statement == IntPtr.Zero)
            {
                return execute;
            }
            var returnCode2 = Commons.ext_sqlite3_step(_statement);
            if (returnCode2 == 101)
            {
                execute = true;
            }
            CloseCurrentStatement();
            return execute;
        }

        /// <summary>
        /// tableName is concatenated directly into the SQL text. The method returns -1 when there
        /// is no database or the prepare fails.
        /// </summary>
        public int GetRowCount(string tableName)
        {
            if (_database == IntPtr.Zero)
            {
                return -1;
            }

            Commons.ext_sqlite3_prepare_v2(_database, "select count(*) from " + tableName, -1, out _statement, out var pzTail);
            if (_statement == IntPtr.Zero)
            {
                return -1;
            }
            var returnCode2 = Commons.ext_sqlite3_step(_statement);
            string returnString = UnsafeUtils.StringFromNativeUTF8(Commons.ext_sqlite3_column_name(_statement, 0));

            // count(*) yields a single row, so column 0 of the first step holds the total.
            var count = Commons.ext_sqlite3_column_int(_statement, 0);
            CloseCurrentStatement();
            return count;
        }

        /// <summary>
        /// Returns an empty list, rather than null, when there is no database or the prepare fails.
        /// </summary>
        public IList<T> Query<T>(string query)
        {
            if (_database == IntPtr.Zero)
            {
                return new List<T>();
            }
            Commons.ext_sqlite3_prepare_v2(_database, query, -1, out _statement, out var pzTail);
            if (_statement == IntPtr.Zero)
            {
                return new List<T>();
            }

            int returnCode2 = Commons.ext_sqlite3_step(_statement);
            int count = 0;
            var columns = Commons.ext_sqlite3_column_count(_statement);
            var jsonArray = new JArray();
            // Loops while step returns SQLITE_ROW (100). It stops on SQLITE_DONE or on any error
            // code, so an error partway through returns the rows read so far.
            while (returnCode2 == 100)
            {
                count++;
                var jsonElement = new JObject();
                // Column types other than the four handled, such as BLOB, add no property, so the
                // matching member of T keeps its default. JObject.Add throws ArgumentException if
                // two result columns share a name.
                for (int i = 0; i < columns; ++i)
                {
                    var type = Commons.ext_sqlite3_column_type(_statement, i);
                    switch (type)
                    {
                        case SQLiteColumnType.SQLITE_INTEGER:
                            {
                                string name = UnsafeUtils.StringFromNativeUTF8(Commons.ext_sqlite3_column_name(_statement, i));
                                // Read through the text form so the full 64-bit integer range
                                // survives the read.
                                long value = long.Parse(UnsafeUtils.StringFromNativeUTF8(Commons.ext_sqlite3_column_text(_statement, i)), CultureInfo.InvariantCulture);
                                jsonElement.Add(name, value);
                                break;
                            }
                        case SQLiteColumnType.SQLITE_FLOAT:
                            {
                                string name = UnsafeUtils.StringFromNativeUTF8(Commons.ext_sqlite3_column_name(_statement, i));
                                double value = Commons.ext_sqlite3_column_double(_statement, i);
                                jsonElement.Add(name, value);
                                break;
                            }
                        case SQLiteColumnType.SQLITE_TEXT:
                            {
                                string name = UnsafeUtils.StringFromNativeUTF8(Commons.ext_sqlite3_column_name(_statement, i));
                                string value = UnsafeUtils.StringFromNativeUTF8(Commons.ext_sqlite3_column_text(_statement, i));
                                jsonElement.Add(name, value);
                                break;
                            }
                        case SQLiteColumnType.SQLITE_NULL:
                            {
                                string name = UnsafeUtils.StringFromNativeUTF8(Commons.ext_sqlite3_column_name(_statement, i));
                                // The property is present with a JSON null value, so a nullable
                                // member of T receives null.
                                jsonElement.Add(name, null);
                                break;
                            }
                    }
                }
                jsonArray.Add(jsonElement);
                returnCode2 = Commons.ext_sqlite3_step(_statement);
            }
            CloseCurrentStatement();
            // Newtonsoft matches column names to T's members, falling back to a case-insensitive
            // match.
            return jsonArray.ToObject<List<T>>();
        }

        /// <summary>
        /// The platform's ISearch has no bind calls, so each ? outside quoted text is filled with
        /// its argument as an SQL literal: text quoted with its quotes doubled, numbers in the
        /// invariant culture, null as NULL.
        /// </summary>
        public IList<T> Query<T>(string query, params object[] args)
        {
            // Example: "select * from t where a = ? and b = '?'" with "O'Brien" becomes "select *
            // from t where a = 'O''Brien' and b = '?'", and the quoted ? is left alone. A doubled
            // quote closes and reopens quoting, so it stays inside the text. Extra ? marks beyond
            // args are left as they are, and surplus args are ignored.
            var sql = new System.Text.StringBuilder();
            var next = 0;
            var quote = '\0';
            foreach (var c in query)
            {
                if (quote != '\0')
                {
                    if (c == quote)
                        quote = '\0';
                }
                else if (c == '\'' || c == '"')
                {
                    quote = c;
                }
                else if (c == '?' && next < args.Length)
                {
                    sql.Append(Literal(args[next++]));
                    continue;
                }
                sql.Append(c);
            }
            return Query<T>(sql.ToString());
        }

        /// <summary>
        /// Cases are checked in order. null becomes NULL, true becomes 1 and false becomes 0.
        /// Strings and chars break out to the quoted form. Other IFormattable values such as 3.5
        /// become "3.5" even under cultures with a decimal comma. Anything left over is quoted with
        /// inner single quotes doubled.
        /// </summary>
        private static string Literal(object value)
        {
            switch (value)
            {
                case null:
                    return "NULL";
                case bool flag:
                    return flag ? "1" : "0";
                case string _:
                case char _:
                    break;
                case IFormattable number:
                    return number.ToString(null, System.Globalization.CultureInfo.InvariantCulture);
            }
            return "'" + value.ToString().Replace("'", "''") + "'";
        }

        /// <summary>
        /// Zeroing the handle after finalizing makes repeated calls, including the one in Dispose,
        /// do nothing.
        /// </summary>
        public void CloseCurrentStatement()
        {
            if (_statement != IntPtr.Zero)
            {
                Commons.ext_sqlite3_finalize(_statement);
                _statement = IntPtr.Zero;
            }
        }

        public void CloseCurrentDatabase()
        {
            if (_database != IntPtr.Zero)
            { 
                Commons.ext_sqlite3_close_v2(_database);
                _database = IntPtr.Zero;
            }
        }

        /// <summary>
        /// The statement is finalized first, because sqlite3_close_v2 defers releasing the database
        /// while prepared statements remain unfinalized.
        /// </summary>
        public void Dispose()
        {
            this.CloseCurrentStatement();
            this.CloseCurrentDatabase();
        }
    }
}
