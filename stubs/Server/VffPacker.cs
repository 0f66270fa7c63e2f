// Stand-in for the PubHub document packer: turns one document source into the .vff archive that the
// app's readers read (Services/Extras/VFFMetadata.cs, SQLiteHeader.cs, 003 VFFUtils.cs,
// Services/DataExpansionService.cs and the row classes' column names). Layout:
//   bytes 0..3   CRC-32 (IEEE 802.3, reflected polynomial 0xEDB88320, init 0xFFFFFFFF, final xor
//                0xFFFFFFFF, as DordetroCRC32.ComputeChecksum) of bytes 4..end of file, big-endian
//   byte  4      version, 0
//   bytes 5..12  offset of the embedded index SQLite, big-endian int64
//   bytes 13..20 size of the embedded index SQLite, big-endian int64
//   bytes 21..31 zero
//   from 32      entries, each a zlib stream (RFC 1950, what SharpZipLib's InflaterInputStream reads):
//                pages and assets, a PDF's page thumbnails, then manual.sqlite, fts.sqlite, content.sqlite
//   at offset    the index SQLite, stored as is (not compressed): table vff_index listing every entry
// content.sqlite holds the same vff_index rows for the pages, assets, thumbnails, manual.sqlite and fts.sqlite.
using System.IO.Compression;
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace DocunetServer
{
    public static class VffPacker
    {
        private record Entry(string Name, int Offset, int Compressed, int Uncompressed);

        private record Section(string Anchor, string Parent, string Title, string File, long SortKey, bool HasChildren);

        /// <summary>A blank 1x1 white PNG: the placeholder thumbnail of a PDF page (there is no PDF renderer here).</summary>
        private static readonly byte[] BlankThumbnail = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAAAAAA6fptVAAAACklEQVR4nGP4DwABAQEAsTj2FAAAAABJRU5ErkJggg==");

        public static byte[] Pack(DocumentSource source)
        {
            var m = source.Manifest;
            var archive = source.FileName;
            var files = Directory.GetFiles(source.Folder, "*", SearchOption.AllDirectories)
                .Select(f => Path.GetRelativePath(source.Folder, f).Replace('\\', '/'))
                .Where(f => f != "manifest.json").OrderBy(f => f, StringComparer.Ordinal).ToList();

            // Pages: the manifest's "pages" list; a PDF document gets one generated page per PDF page.
            var generated = new Dictionary<string, byte[]>();
            var pages = m["pages"]?.AsArray().Select(p => (string)p).ToList() ?? new List<string>();
            var pdf = (string)m["pdf"];
            var pdfTexts = new List<string>();
            if (pdf != null)
            {
                pdfTexts = PdfPageTexts(File.ReadAllBytes(Path.Combine(source.Folder, pdf)));
                for (var i = 1; i <= pdfTexts.Count; i++)
                {
                    var name = $"page-{i}.html";
                    pages.Add(name);
                    generated[name] = Encoding.UTF8.GetBytes($"<html><head><title>Page {i}</title></head><body><div id=\"page-{i}\" data-pdf=\"{pdf}\" data-page=\"{i}\">{System.Net.WebUtility.HtmlEncode(pdfTexts[i - 1])}</div></body></html>");
                }
            }

            byte[] Read(string name) => generated.TryGetValue(name, out var b) ? b : File.ReadAllBytes(Path.Combine(source.Folder, name));

            // Table of contents: the manifest's "toc" tree, or one section per page.
            var sections = new List<Section>();
            void Walk(JsonArray items, string parent)
            {
                long sort = 0;
                foreach (var item in items)
                {
                    var children = item["children"] as JsonArray;
                    var anchor = (string)item["anchor"];
                    sections.Add(new Section(anchor, parent, (string)item["title"], (string)item["file"], ++sort, children?.Count > 0));
                    if (children != null) Walk(children, anchor);
                }
            }
            if (m["toc"] is JsonArray toc)
            {
                Walk(toc, null);
            }
            else
            {
                for (var i = 0; i < pages.Count; i++)
                {
                    var anchor = pdf != null ? $"page-{i + 1}" : Path.GetFileNameWithoutExtension(pages[i]);
                    var title = pdf != null ? $"Page {i + 1}" : TitleOf(Encoding.UTF8.GetString(Read(pages[i])), pages[i]);
                    sections.Add(new Section(anchor, null, title, pages[i], i + 1, false));
                }
            }

            var temp = Directory.CreateTempSubdirectory("docunet-vff-");
            try
            {
                using var output = new MemoryStream();
                output.Write(new byte[32]);
                var entries = new List<Entry>();
                void Add(string name, byte[] bytes)
                {
                    var offset = (int)output.Position;
                    using (var z = new ZLibStream(output, CompressionLevel.Optimal, leaveOpen: true))
                    {
                        z.Write(bytes);
                    }
                    entries.Add(new Entry(name, offset, (int)output.Position - offset, bytes.Length));
                }

                foreach (var name in files.Union(pages))
                {
                    Add(name, Read(name));
                }
                // One thumbnail per PDF page, thumbnails/1.png for the first, as the app's thumbnail strip counts and loads them.
                for (var i = 1; i <= pdfTexts.Count; i++)
                {
                    Add($"thumbnails/{i}.png", BlankThumbnail);
                }

                var manual = Path.Combine(temp.FullName, "manual.sqlite");
                WriteManual(manual, m, pages, sections, files, Read);
                Add("manual.sqlite", File.ReadAllBytes(manual));

                var fts = Path.Combine(temp.FullName, "fts.sqlite");
                Sql(fts, "create virtual table fts using fts5(title, body, toc_id UNINDEXED, page_seq UNINDEXED)", db =>
                {
                    for (var i = 0; i < pages.Count; i++)
                    {
                        var section = sections.FirstOrDefault(s => s.File == pages[i]) ?? sections.LastOrDefault(s => pages.IndexOf(s.File) >= 0 && pages.IndexOf(s.File) < i);
                        var html = Encoding.UTF8.GetString(Read(pages[i]));
                        Insert(db, "fts", ("title", section?.Title ?? TitleOf(html, pages[i])), ("body", TextOf(html)), ("toc_id", section?.Anchor), ("page_seq", (long)i));
                    }
                });
                Add("fts.sqlite", File.ReadAllBytes(fts));

                var content = Path.Combine(temp.FullName, "content.sqlite");
                WriteIndex(content, entries, archive);
                Add("content.sqlite", File.ReadAllBytes(content));

                var index = Path.Combine(temp.FullName, "index.sqlite");
                WriteIndex(index, entries, archive);
                var indexBytes = File.ReadAllBytes(index);
                var indexOffset = output.Position;
                output.Write(indexBytes);

                var bytes = output.ToArray();
                bytes[4] = 0;
                WriteBigEndian(bytes, 5, indexOffset);
                WriteBigEndian(bytes, 13, indexBytes.Length);
                var crc = Crc32(bytes, 4);
                bytes[0] = (byte)(crc >> 24);
                bytes[1] = (byte)(crc >> 16);
                bytes[2] = (byte)(crc >> 8);
                bytes[3] = (byte)crc;
                return bytes;
            }
            finally
            {
                temp.Delete(true);
            }
        }

        private static void WriteManual(string path, JsonObject m, List<string> pages, List<Section> sections, List<string> files, Func<string, byte[]> read)
        {
            Sql(path,
                "create table page_table (page_seq integer, filename text);" +
                "create table anchor_table (anchor text, parent text, filename text);" +
                "create table toc_section (anchor text, parent text, title text, filename text, sort_key integer, has_children integer);" +
                "create table tab_list (tab_code text, tab_label text);" +
                "create table tab_data (tab_code text, tab_grouptext text, tab_text text, tab_linkfilename text, tab_linkid text, tab_seq integer);" +
                "create table filter_list (key text, text text);" +
                "create table referenced_files (referenced_file text, container_file text);", db =>
            {
                var referenced = new HashSet<string>();
                for (var i = 0; i < pages.Count; i++)
                {
                    Insert(db, "page_table", ("page_seq", (long)i), ("filename", pages[i]));
                    var html = Encoding.UTF8.GetString(read(pages[i]));
                    var owner = sections.FirstOrDefault(s => s.File == pages[i])?.Anchor;
                    foreach (Match id in Regex.Matches(html, "\\bid\\s*=\\s*\"([^\"]+)\""))
                    {
                        Insert(db, "anchor_table", ("anchor", id.Groups[1].Value), ("parent", owner == id.Groups[1].Value ? null : owner), ("filename", pages[i]));
                    }
                    foreach (Match link in Regex.Matches(html, "\\b(?:src|href|data-pdf)\\s*=\\s*\"([^\"#?]+)"))
                    {
                        var target = Resolve(pages[i], link.Groups[1].Value);
                        if (files.Contains(target) && !pages.Contains(target))
                        {
                            Insert(db, "referenced_files", ("referenced_file", target), ("container_file", pages[i]));
                            referenced.Add(target);
                        }
                    }
                }
                // Files no page names (style sheets, scripts, the branding's assets) are top level.
                foreach (var file in files.Where(f => !pages.Contains(f) && !referenced.Contains(f)))
                {
                    Insert(db, "referenced_files", ("referenced_file", file), ("container_file", null));
                }
                foreach (var s in sections)
                {
                    Insert(db, "toc_section", ("anchor", s.Anchor), ("parent", s.Parent), ("title", s.Title), ("filename", s.File), ("sort_key", s.SortKey), ("has_children", s.HasChildren ? 1L : 0L));
                }
                foreach (var tab in m["tabs"]?.AsArray() ?? new JsonArray())
                {
                    Insert(db, "tab_list", ("tab_code", (string)tab["code"]), ("tab_label", (string)tab["label"]));
                    long seq = 0;
                    foreach (var item in tab["items"]?.AsArray() ?? new JsonArray())
                    {
                        Insert(db, "tab_data", ("tab_code", (string)tab["code"]), ("tab_grouptext", (string)item["group"] ?? ""), ("tab_text", (string)item["text"]),
                            ("tab_linkfilename", (string)item["file"]), ("tab_linkid", (string)item["anchor"]), ("tab_seq", ++seq));
                    }
                }
                foreach (var filter in m["filters"]?.AsArray() ?? new JsonArray())
                {
                    Insert(db, "filter_list", ("key", (string)filter["key"]), ("text", (string)filter["text"]));
                }
            });
        }

        private static void WriteIndex(string path, List<Entry> entries, string archive)
        {
            Sql(path, "create table vff_index (vff_filename text, vff_archive_file text, vff_offset integer, vff_compressed_length integer, vff_uncompressed_length integer)", db =>
            {
                foreach (var e in entries)
                {
                    Insert(db, "vff_index", ("vff_filename", e.Name), ("vff_archive_file", archive), ("vff_offset", (long)e.Offset), ("vff_compressed_length", (long)e.Compressed), ("vff_uncompressed_length", (long)e.Uncompressed));
                }
            });
        }

        private static void Sql(string path, string schema, Action<SqliteConnection> fill)
        {
            using (var db = new SqliteConnection($"Data Source={path};Pooling=False"))
            {
                db.Open();
                using var tx = db.BeginTransaction();
                foreach (var statement in schema.Split(';', StringSplitOptions.RemoveEmptyEntries))
                {
                    using var cmd = db.CreateCommand();
                    cmd.CommandText = statement;
                    cmd.ExecuteNonQuery();
                }
                fill(db);
                tx.Commit();
            }
        }

        private static void Insert(SqliteConnection db, string table, params (string Column, object Value)[] values)
        {
            using var cmd = db.CreateCommand();
            cmd.CommandText = $"insert into {table} ({string.Join(",", values.Select(v => v.Column))}) values ({string.Join(",", values.Select((v, i) => "$p" + i))})";
            for (var i = 0; i < values.Length; i++)
            {
                cmd.Parameters.AddWithValue("$p" + i, values[i].Value ?? DBNull.Value);
            }
            cmd.ExecuteNonQuery();
        }

        /// <summary>A link of a page as an archive path: "images/a.png" in "doc/p.html" is "doc/images/a.png".</summary>
        private static string Resolve(string page, string link)
        {
            var parts = new List<string>((Path.GetDirectoryName(page) ?? "").Replace('\\', '/').Split('/', StringSplitOptions.RemoveEmptyEntries));
            foreach (var part in link.Split('/'))
            {
                if (part == ".." && parts.Count > 0)
                {
                    parts.RemoveAt(parts.Count - 1);
                }
                else if (part != "." && part != ".." && part != "")
                {
                    parts.Add(part);
                }
            }
            return string.Join("/", parts);
        }

        private static string TitleOf(string html, string fallback)
        {
            var match = Regex.Match(html, "<title>(.*?)</title>", RegexOptions.Singleline | RegexOptions.IgnoreCase);
            return match.Success ? System.Net.WebUtility.HtmlDecode(match.Groups[1].Value.Trim()) : fallback;
        }

        /// <summary>The page's text without markup: head, scripts and styles dropped, tags removed, spaces collapsed.</summary>
        public static string TextOf(string html)
        {
            var body = Regex.Replace(html, "<(head|script|style)\\b.*?</\\1>", " ", RegexOptions.Singleline | RegexOptions.IgnoreCase);
            body = Regex.Replace(body, "<[^>]*>", " ");
            return Regex.Replace(System.Net.WebUtility.HtmlDecode(body), "\\s+", " ").Trim();
        }

        /// <summary>Text of each page of a plain (uncompressed) PDF: the strings shown with Tj in each page's content stream, in page order.</summary>
        private static List<string> PdfPageTexts(byte[] pdf)
        {
            var text = Encoding.Latin1.GetString(pdf);
            var objects = Regex.Matches(text, "(\\d+) 0 obj(.*?)endobj", RegexOptions.Singleline).ToDictionary(o => o.Groups[1].Value, o => o.Groups[2].Value);
            var result = new List<string>();
            foreach (var body in objects.Values.Where(b => Regex.IsMatch(b, "/Type\\s*/Page\\b")))
            {
                var contents = Regex.Match(body, "/Contents\\s+(\\d+) 0 R");
                var stream = contents.Success && objects.TryGetValue(contents.Groups[1].Value, out var s) ? s : "";
                result.Add(string.Join(" ", Regex.Matches(stream, "\\((.*?)\\)\\s*Tj").Select(t => t.Groups[1].Value)));
            }
            return result;
        }

        private static void WriteBigEndian(byte[] bytes, int at, long value)
        {
            for (var i = 7; i >= 0; i--)
            {
                bytes[at++] = (byte)((value >> (8 * i)) & 0xFF);
            }
        }

        /// <summary>CRC-32 as DordetroCRC32.ComputeChecksum, over bytes[start..].</summary>
        public static uint Crc32(byte[] bytes, int start)
        {
            uint crc = 0xffffffff;
            for (var i = start; i < bytes.Length; i++)
            {
                crc ^= bytes[i];
                for (var k = 0; k < 8; k++)
                {
                    crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xedb88320 : crc >> 1;
                }
            }
            return ~crc;
        }
    }
}
