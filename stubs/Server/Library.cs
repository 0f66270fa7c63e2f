// Stand-in for the PubHub document store behind the DocunetServer program: reads the plain document
// sources of the data folder, gives each a real revision (a hash of its content), remembers
// revisions, devices, annotations, notice receipts and API calls in <data>/state.json, and answers
// the update check from that. Layout of the data folder:
//   groups.json                 [{"id":1,"name":"Operations","sortKey":1,"parent":null}, ...]
//   documents/<folder>/manifest.json + pages, images, PDF (fields: see DocumentSource)
//   crewnet/notices.json        [{"id":1,"noticeNumber":"CN-001","title":..,"file":"cn-001.pdf", ...}]
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace DocunetServer
{
    /// <summary>One document folder: its manifest and its files, hashed into revision and metadata hashes.</summary>
    public class DocumentSource
    {
        // Manifest keys that only describe the document in lists; changing only these is a "metadata" update.
        public static readonly string[] MetadataKeys =
        {
            "title", "group", "sortKey", "mandatory", "mandatoryRead", "readAndSign", "tags", "filterType", "locale",
            "revisionInfo", "updateReason", "effectiveDate", "currentEffectiveTitle", "futureEffectiveDisplay",
            "futureEffectiveTitle", "mobilePrintingAllowed", "mobilePrintingWatermark", "operatorCode", "indexVersion"
        };

        public string Folder { get; set; }
        public JsonObject Manifest { get; set; }
        public string Code => (string)Manifest["code"];
        public bool IsBranding => Code == "BRANDING";
        public string ContentHash { get; set; }
        public string MetadataHash { get; set; }
        public string RevisionId => ContentHash.Substring(0, 12);
        public string FileName => IsBranding ? "branding.vff" : "content.vff";

        public static DocumentSource Load(string folder)
        {
            var manifest = JsonNode.Parse(File.ReadAllText(Path.Combine(folder, "manifest.json"))).AsObject();
            var source = new DocumentSource { Folder = folder, Manifest = manifest };

            // Content: every file but the manifest, plus the manifest's structural keys.
            var content = new StringBuilder();
            foreach (var file in Directory.GetFiles(folder, "*", SearchOption.AllDirectories).Select(f => Path.GetRelativePath(folder, f).Replace('\\', '/')).Where(f => f != "manifest.json").OrderBy(f => f, StringComparer.Ordinal))
            {
                content.Append(file).Append(':').Append(Convert.ToHexString(SHA256.HashData(File.ReadAllBytes(Path.Combine(folder, file))))).Append('\n');
            }
            var meta = new StringBuilder();
            foreach (var pair in manifest.OrderBy(p => p.Key, StringComparer.Ordinal))
            {
                (MetadataKeys.Contains(pair.Key) ? meta : content).Append(pair.Key).Append('=').Append(pair.Value?.ToJsonString()).Append('\n');
            }
            source.ContentHash = Hash(content.ToString());
            source.MetadataHash = Hash(meta.ToString()).Substring(0, 12);
            return source;
        }

        public static string Hash(string text) => Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(text))).ToLowerInvariant();
    }

    /// <summary>What the device said it holds (one HDocumentRequest node).</summary>
    public record HeldDocument(string Code, string RevisionId, string LastUpdatedDate, string MetadataHash);

    public class Library
    {
        private readonly object gate = new object();
        private readonly Dictionary<string, (string Hash, byte[] Bytes)> packed = new Dictionary<string, (string, byte[])>();
        private JsonObject state;

        public Library(string dataFolder)
        {
            DataFolder = Path.GetFullPath(dataFolder);
            var statePath = Path.Combine(DataFolder, "state.json");
            state = File.Exists(statePath) ? JsonNode.Parse(File.ReadAllText(statePath)).AsObject() : new JsonObject();
            foreach (var key in new[] { "documents", "devices", "annotations", "notices", "apiCalls" })
            {
                if (state[key] == null) state[key] = new JsonObject();
            }
        }

        public string DataFolder { get; }

        /// <summary>Runs an action on the shared state under the lock, then writes state.json.</summary>
        public T WithState<T>(Func<JsonObject, T> action)
        {
            lock (gate)
            {
                var result = action(state);
                File.WriteAllText(Path.Combine(DataFolder, "state.json"), state.ToJsonString(new JsonSerializerOptions { WriteIndented = true }));
                return result;
            }
        }

        /// <summary>Reads the sources again and records new revisions and deletions in the state.</summary>
        public List<DocumentSource> Scan()
        {
            var folder = Path.Combine(DataFolder, "documents");
            var sources = Directory.Exists(folder)
                ? Directory.GetDirectories(folder).Where(d => File.Exists(Path.Combine(d, "manifest.json"))).Select(DocumentSource.Load).ToList()
                : new List<DocumentSource>();
            WithState(s =>
            {
                var docs = s["documents"].AsObject();
                var now = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
                foreach (var source in sources)
                {
                    var entry = docs[source.Code] as JsonObject;
                    if (entry == null || (string)entry["contentHash"] != source.ContentHash || (string)entry["metadataHash"] != source.MetadataHash || (bool?)entry["deleted"] == true)
                    {
                        var newRevision = entry == null || (string)entry["contentHash"] != source.ContentHash;
                        docs[source.Code] = new JsonObject
                        {
                            ["contentHash"] = source.ContentHash,
                            ["metadataHash"] = source.MetadataHash,
                            ["revisionId"] = source.RevisionId,
                            ["lastUpdatedDate"] = newRevision || entry == null ? now : (long)entry["lastUpdatedDate"],
                            ["deleted"] = false,
                            ["response"] = null
                        };
                    }
                    docs[source.Code]["response"] = Response(source, "", (long)docs[source.Code]["lastUpdatedDate"]);
                }
                foreach (var pair in docs.ToList())
                {
                    if (!sources.Any(d => d.Code == pair.Key)) pair.Value["deleted"] = true;
                }
                return 0;
            });
            return sources;
        }

        /// <summary>The HDocumentResponse JSON object of a source (keys as HDocumentResponse reads them).</summary>
        public JsonObject Response(DocumentSource source, string action, long lastUpdated)
        {
            var m = source.Manifest;
            string Text(string key, string fallback = "") => m[key]?.ToString() ?? fallback;
            return new JsonObject
            {
                ["code"] = source.Code,
                ["title"] = Text("title", source.Code),
                ["currentEffectiveTitle"] = Text("currentEffectiveTitle", Text("title", source.Code)),
                ["effectiveDate"] = Text("effectiveDate"),
                ["futureEffectiveDisplay"] = Text("futureEffectiveDisplay"),
                ["futureEffectiveTitle"] = Text("futureEffectiveTitle"),
                ["filterType"] = Text("filterType"),
                ["indexVersion"] = Text("indexVersion", "1"),
                ["lastUpdatedDate"] = lastUpdated,
                ["mandatory"] = (bool?)m["mandatory"] ?? false,
                ["mandatoryRead"] = Text("mandatoryRead", "false"),
                ["readAndSign"] = Text("readAndSign", "false"),
                ["operatorCode"] = Text("operatorCode"),
                ["revisionId"] = source.RevisionId,
                ["revisionInfo"] = Text("revisionInfo"),
                ["updateReason"] = Text("updateReason"),
                ["locale"] = Text("locale", "en_US"),
                ["tags"] = m["tags"]?.DeepClone() ?? new JsonArray(),
                ["action"] = action,
                ["manualType"] = m["pdf"] != null ? "PDF" : "MANUAL",
                ["mobilePrintingAllowed"] = Text("mobilePrintingAllowed", "false"),
                ["mobilePrintingWatermark"] = Text("mobilePrintingWatermark"),
                ["sortKey"] = (long?)m["sortKey"] ?? 0,
                ["s3Key"] = source.Code + "-" + source.RevisionId,
                ["metadataHash"] = source.MetadataHash,
                ["group"] = (long?)m["group"],
                ["sizeInBytes"] = (long)Pack(source).Length,
                ["updateFileName"] = source.FileName
            };
        }

        /// <summary>The .vff of a source's current revision, packed once per content hash.</summary>
        public byte[] Pack(DocumentSource source)
        {
            lock (packed)
            {
                if (!packed.TryGetValue(source.Code, out var entry) || entry.Hash != source.ContentHash)
                {
                    entry = (source.ContentHash, VffPacker.Pack(source));
                    packed[source.Code] = entry;
                }
                return entry.Bytes;
            }
        }

        /// <summary>
        /// The hierarchical update check: compares what the device holds with the sources and answers
        /// {"groups":[group...],"documents":[HDocumentResponse...],"serverMessage":""}, each group being
        /// {"id","name","sortKey","parent","groups":[...],"documents":[...]}.
        /// </summary>
        public JsonObject Updates(IList<HeldDocument> held)
        {
            var sources = Scan();
            var offers = new List<JsonObject>();
            foreach (var source in sources)
            {
                var doc = held.FirstOrDefault(h => h.Code == source.Code);
                var entry = WithState(s => s["documents"][source.Code].DeepClone().AsObject());
                var last = (long)entry["lastUpdatedDate"];
                string action;
                if (doc == null) action = source.IsBranding ? null : "add";
                else if (source.IsBranding) action = doc.LastUpdatedDate == last.ToString() ? null : "update";
                else if (doc.RevisionId != source.RevisionId) action = "update";
                else if (doc.MetadataHash != source.MetadataHash) action = "metadata";
                else action = null;
                if (action != null) offers.Add(Response(source, action, last));
            }
            foreach (var doc in held.Where(h => !sources.Any(s => s.Code == h.Code)))
            {
                var stored = WithState(s => s["documents"][doc.Code]?["response"]?.DeepClone() as JsonObject);
                var gone = stored ?? new JsonObject { ["code"] = doc.Code, ["title"] = doc.Code, ["sortKey"] = 0L, ["mandatory"] = false };
                gone["action"] = "delete";
                gone["revisionId"] = doc.RevisionId;
                offers.Add(gone);
            }
            return Tree(offers);
        }

        /// <summary>Puts documents into their groups (groups.json), keeping only groups that hold something.</summary>
        private JsonObject Tree(List<JsonObject> documents)
        {
            var path = Path.Combine(DataFolder, "groups.json");
            var groups = File.Exists(path) ? JsonNode.Parse(File.ReadAllText(path)).AsArray().Select(g => g.AsObject()).ToList() : new List<JsonObject>();
            JsonObject Build(long? parent)
            {
                var node = new JsonObject { ["groups"] = new JsonArray(), ["documents"] = new JsonArray() };
                foreach (var doc in documents.Where(d => (long?)d["group"] == parent || (parent == null && !groups.Any(g => (long)g["id"] == (long?)d["group"]))).OrderBy(d => (long)d["sortKey"]))
                {
                    node["documents"].AsArray().Add(doc.DeepClone());
                }
                foreach (var group in groups.Where(g => (long?)g["parent"] == parent).OrderBy(g => (long)g["sortKey"]))
                {
                    var child = Build((long)group["id"]);
                    if (child["groups"].AsArray().Count == 0 && child["documents"].AsArray().Count == 0) continue;
                    var item = new JsonObject { ["id"] = (long)group["id"], ["name"] = (string)group["name"], ["sortKey"] = (long)group["sortKey"], ["parent"] = parent };
                    item["groups"] = child["groups"].DeepClone();
                    item["documents"] = child["documents"].DeepClone();
                    node["groups"].AsArray().Add(item);
                }
                return node;
            }
            var root = Build(null);
            root["serverMessage"] = "";
            return root;
        }

        /// <summary>Collects every object with a "code" key anywhere in the request as a held document.</summary>
        public static void CollectHeld(JsonNode node, List<HeldDocument> held)
        {
            if (node is JsonArray array)
            {
                foreach (var item in array) CollectHeld(item, held);
            }
            else if (node is JsonObject obj)
            {
                if (obj["code"] is JsonValue code)
                {
                    held.Add(new HeldDocument(code.ToString(), obj["revisionId"]?.ToString(), obj["lastUpdatedDate"]?.ToString() ?? obj["lastUpdate"]?.ToString(), obj["metadataHash"]?.ToString()));
                }
                foreach (var pair in obj) CollectHeld(pair.Value, held);
            }
        }
    }
}
