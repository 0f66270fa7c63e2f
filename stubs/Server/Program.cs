// Stand-in for the servers the Docunet app talks to, in one ASP.NET Core program (DocunetServer) on
// 127.0.0.1: UserNet (device registration page and licence check, which ALWAYS refuses), PubHub (the
// profile's EndPoint/MobileEndPoint: update check, branding, downloads, annotation sync, generic API
// calls, profile deletion) and CrewNet (notices and read receipts). Documents come from plain sources
// in the data folder (Library.cs) packed into .vff archives (VffPacker.cs).
// Options: --urls "http://127.0.0.1:5080[;https://127.0.0.1:5443]" (an https address gets a
// self-signed certificate made at start and written as PEM to --cert, default
// <temp>/docunet-server-cert.pem; --cert-names NAME[,NAME] adds host names to it), --data DIR
// (default: the samples folder beside this file).
using System.IO.Compression;
using System.Net;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json.Nodes;
using DocunetServer;
using Microsoft.AspNetCore.WebUtilities;

var builder = WebApplication.CreateBuilder(args);
builder.Logging.SetMinimumLevel(LogLevel.Warning);
var urls = builder.Configuration["urls"] ?? "http://127.0.0.1:5080";
foreach (var url in urls.Split(';', StringSplitOptions.RemoveEmptyEntries))
{
    if (new Uri(url).Host != "127.0.0.1")
    {
        Console.Error.WriteLine($"Only 127.0.0.1 addresses are served, not {url}");
        return 1;
    }
}
builder.WebHost.UseUrls(urls);
if (urls.Contains("https:"))
{
    var certFile = builder.Configuration["cert"] ?? Path.Combine(Path.GetTempPath(), "docunet-server-cert.pem");
    var cert = MakeCertificate(certFile);
    builder.WebHost.ConfigureKestrel(k => k.ConfigureHttpsDefaults(h => h.ServerCertificate = cert));
    Console.WriteLine($"HTTPS certificate written to {certFile}");
}

var library = new Library(builder.Configuration["data"] ?? Path.Combine(SourceFolder(), "samples"));
var app = builder.Build();
app.Use(async (context, next) =>
{
    await next();
    Console.WriteLine($"{context.Request.Method} {context.Request.Path}{context.Request.QueryString} -> {context.Response.StatusCode}");
});

// ---- UserNet ----
app.MapGet("/mobile/device/register", () => Results.Content(Page(
    "<form method=\"post\"><p>Name <input name=\"name\"></p><p>Operator <input name=\"designator\"></p><p><button type=\"submit\">Register</button></p></form>"), "text/html"));
app.MapPost("/mobile/device/register", Register);

// The licence check refuses every device and every application, always.
app.MapGet("/rest/device/details/{deviceId}/{application}", (string deviceId, string application) => Results.Json(new
{
    licenceResponse = new { endPoint = (string)null, mobileEndPoint = (string)null, active = false, productName = application, supportEmail = (string)null },
    deviceStatus = "no",
    designator = (string)null,
    name = (string)null,
    registrationBasis = (string)null,
    fullname = (string)null
}));

// ---- PubHub ----
app.MapGet("/running", () => Results.Text("true"));

app.MapPost("/api/device/updates", async (HttpRequest request) =>
{
    var held = new List<HeldDocument>();
    foreach (var node in await Body(request))
    {
        Library.CollectHeld(node, held);
    }
    return Results.Text(library.Updates(held).ToJsonString(), "application/json");
});

app.MapMethods("/get/branding", new[] { "GET", "POST" }, async (HttpRequest request) =>
{
    var source = library.Scan().FirstOrDefault(s => s.IsBranding);
    if (source == null)
    {
        return Results.NotFound();
    }
    var held = new List<HeldDocument>();
    foreach (var node in await Body(request))
    {
        Library.CollectHeld(node, held);
    }
    var sent = request.Query["lastUpdatedDate"].FirstOrDefault() ?? held.FirstOrDefault()?.LastUpdatedDate;
    var last = library.WithState(s => (long)s["documents"][source.Code]["lastUpdatedDate"]);
    var answer = library.Response(source, string.IsNullOrEmpty(sent) ? "add" : sent == last.ToString() ? "" : "update", last);
    answer["url"] = FileUrl(request, source);
    return Results.Text(answer.ToJsonString(), "application/json");
});

app.MapGet("/get/manual/url/{code}/{revisionId}/{**s3Key}", (HttpRequest request, string code, string revisionId) =>
{
    var source = library.Scan().FirstOrDefault(s => s.Code == code);
    if (source == null || (source.RevisionId != revisionId && !source.IsBranding))
    {
        return Results.NotFound(new { error = $"{code} revision {revisionId} is not available" });
    }
    return Results.Json(new { url = FileUrl(request, source), code, revisionId = source.RevisionId, fileName = source.FileName, sizeInBytes = library.Pack(source).Length });
});

app.MapGet("/files/{code}/{revisionId}/{fileName}", (string code, string revisionId) =>
{
    var source = library.Scan().FirstOrDefault(s => s.Code == code && s.RevisionId == revisionId);
    return source == null ? Results.NotFound() : Results.File(library.Pack(source), "application/octet-stream", source.FileName, enableRangeProcessing: true);
});

// Annotation sync (the native library's request): the form field annotationUpdates holds
// {"deviceKey","user","lastSync":ms,"annotations":[{"id",..,"updated":ms,"deleted":bool}]};
// the answer is {"syncTime":ms,"annotations":[every stored annotation of the device changed after "lastSync"]}.
app.MapPost("/query/annotation/updates", async (HttpRequest request) =>
{
    var (form, json) = await ReadBody(request);
    var device = form.GetValueOrDefault("udid") ?? DeviceOf(request);
    var updates = JsonNode.Parse(form.GetValueOrDefault("annotationUpdates") ?? json?.ToJsonString() ?? "{}") as JsonObject ?? new JsonObject();
    var since = (long?)updates["lastSync"] ?? 0;
    var answer = library.WithState(s =>
    {
        var store = Child(s["annotations"].AsObject(), device);
        var now = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        foreach (var item in updates["annotations"]?.AsArray() ?? new JsonArray())
        {
            var id = item?["id"]?.ToString();
            if (id == null) continue;
            var stored = store[id];
            if (stored == null || ((long?)item["updated"] ?? 0) >= ((long?)stored["updated"] ?? 0))
            {
                var copy = item.DeepClone().AsObject();
                copy["serverSync"] = now;
                store[id] = copy;
            }
        }
        var changed = new JsonArray(store.Select(p => p.Value).Where(a => ((long?)a["serverSync"] ?? 0) > since).Select(a => a.DeepClone()).ToArray());
        return new JsonObject { ["syncTime"] = now, ["annotations"] = changed };
    });
    return Results.Text(answer.ToJsonString(), "application/json");
});

app.MapPost("/api/device/deleteProfile", async (HttpRequest request) =>
{
    var (form, json) = await ReadBody(request);
    var device = form.GetValueOrDefault("udid") ?? form.GetValueOrDefault("deviceId") ?? json?["deviceId"]?.ToString() ?? DeviceOf(request);
    var removed = library.WithState(s => new[] { "devices", "annotations", "notices", "apiCalls" }.Count(k => s[k].AsObject().Remove(device)));
    return Results.Json(new { success = true, status = 200, message = "", deviceId = device, removed });
});

// Generic API calls (CallAPI {"identifier","content"}, one or a list, as JSON or in any form field), stored per device.
app.MapPost("/api/device/{**identifier}", async (HttpRequest request, string identifier) =>
{
    var device = DeviceOf(request);
    var calls = new List<JsonNode>();
    foreach (var node in await Body(request))
    {
        calls.AddRange(node is JsonArray list ? list.Select(n => n) : new[] { node });
    }
    var count = library.WithState(s =>
    {
        var store = s["apiCalls"][device] as JsonArray ?? new JsonArray();
        s["apiCalls"][device] = store;
        foreach (var call in calls)
        {
            store.Add(new JsonObject
            {
                ["received"] = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(),
                ["identifier"] = call?["identifier"]?.ToString() ?? (string.IsNullOrEmpty(identifier) ? null : identifier),
                ["content"] = call?["content"]?.DeepClone() ?? call?.DeepClone()
            });
        }
        return calls.Count;
    });
    return Results.Json(new { success = true, status = 200, message = "", stored = count });
});

// ---- CrewNet ----
app.MapGet("/rest/1/customers/notices", (HttpRequest request) =>
{
    var device = DeviceOf(request);
    var read = library.WithState(s => Child(s["notices"].AsObject(), device).DeepClone().AsObject());
    var notices = new JsonArray();
    foreach (var notice in Notices())
    {
        var item = notice.DeepClone().AsObject();
        var id = (int)notice["id"];
        var pdf = File.ReadAllBytes(Path.Combine(library.DataFolder, "crewnet", (string)notice["file"]));
        item.Remove("file");
        item["commenceDate"] = Millis(notice["commenceDate"]);
        item["expireDate"] = Millis(notice["expireDate"]);
        item["dateRead"] = read[id.ToString()]?.ToString();
        item["status"] = read[id.ToString()] == null ? "unread" : "read";
        item["revisionId"] = DocumentSource.Hash(Convert.ToBase64String(pdf)).Substring(0, 12);
        item["manualType"] = "PDF";
        item["sizeInBytes"] = pdf.Length;
        notices.Add(item);
    }
    return Results.Text(new JsonObject { ["notices"] = notices }.ToJsonString(), "application/json");
});

app.MapMethods("/rest/1/customers/notices", new[] { "PUT", "POST" }, async (HttpRequest request) =>
{
    var device = DeviceOf(request);
    var (_, json) = await ReadBody(request);
    var known = Notices().Select(n => (int)n["id"]).ToHashSet();
    var status = library.WithState(s =>
    {
        var store = Child(s["notices"].AsObject(), device);
        var result = new JsonArray();
        foreach (var item in json?["notices"]?.AsArray() ?? new JsonArray())
        {
            var ok = int.TryParse(item?["id"]?.ToString(), out var id);
            if (ok && known.Contains(id))
            {
                store[id.ToString()] = item["dateRead"]?.ToString();
                result.Add(new JsonObject { ["id"] = id, ["status"] = 200, ["message"] = "" });
            }
            else
            {
                result.Add(new JsonObject { ["id"] = ok ? id : 0, ["status"] = 404, ["message"] = "Unknown notice" });
            }
        }
        return result;
    });
    return Results.Text(new JsonObject { ["status"] = status }.ToJsonString(), "application/json");
});

app.MapGet("/rest/1/customers/notice", (int noticeId) =>
{
    var notice = Notices().FirstOrDefault(n => (int)n["id"] == noticeId);
    return notice == null ? Results.NotFound() : Results.File(Path.Combine(library.DataFolder, "crewnet", (string)notice["file"]), "application/pdf");
});

Console.WriteLine($"DocunetServer on {urls}, data {library.DataFolder}");
app.Run();
return 0;

IResult Register(HttpRequest request)
{
    var form = request.HasFormContentType ? request.Form : null;
    var device = new JsonObject
    {
        ["deviceId"] = Guid.NewGuid().ToString(),
        ["deviceKey"] = Convert.ToHexString(RandomNumberGenerator.GetBytes(16)),
        ["deviceAccess"] = Convert.ToHexString(RandomNumberGenerator.GetBytes(8)),
        ["name"] = form?["name"].ToString(),
        ["designator"] = form?["designator"].ToString(),
        ["registered"] = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds()
    };
    library.WithState(s => s["devices"][(string)device["deviceId"]] = device);
    string Input(string id) => $"<p>{id} <input id=\"{id}\" value=\"{WebUtility.HtmlEncode((string)device[id])}\" readonly></p>";
    return Results.Content(Page("<p>Device registered.</p>" + Input("deviceKey") + Input("deviceId") + Input("deviceAccess")), "text/html");
}

string Page(string body) => $"<!DOCTYPE html><html><head><title>UserNet device registration</title></head><body><h1>Register this device</h1>{body}</body></html>";

string FileUrl(HttpRequest request, DocumentSource source) => $"{request.Scheme}://{request.Host}/files/{Uri.EscapeDataString(source.Code)}/{source.RevisionId}/{source.FileName}";

string DeviceOf(HttpRequest request) => request.Headers["VA-DEVICE-ID"].FirstOrDefault() ?? request.Query["udid"].FirstOrDefault() ?? "anonymous";

JsonObject Child(JsonObject parent, string key) => parent[key] as JsonObject ?? (JsonObject)(parent[key] = new JsonObject());

List<JsonObject> Notices()
{
    var path = Path.Combine(library.DataFolder, "crewnet", "notices.json");
    return File.Exists(path) ? JsonNode.Parse(File.ReadAllText(path)).AsArray().Select(n => n.AsObject()).ToList() : new List<JsonObject>();
}

long? Millis(JsonNode date) => date == null ? null : DateTimeOffset.Parse(date.ToString(), System.Globalization.CultureInfo.InvariantCulture).ToUnixTimeMilliseconds();

// The body as the app sends it: gzip-compressed or not, form-urlencoded or JSON. Returns the form
// fields and the JSON body (null when it is a form).
async Task<(Dictionary<string, string> Form, JsonNode Json)> ReadBody(HttpRequest request)
{
    Stream stream = request.Body;
    if (request.Headers.ContentEncoding.ToString().Contains("gzip"))
    {
        stream = new GZipStream(stream, CompressionMode.Decompress);
    }
    var text = (await new StreamReader(stream, Encoding.UTF8).ReadToEndAsync()).Trim();
    if (text.StartsWith("{") || text.StartsWith("["))
    {
        return (new Dictionary<string, string>(), JsonNode.Parse(text));
    }
    return (QueryHelpers.ParseQuery(text).ToDictionary(p => p.Key, p => p.Value.ToString()), null);
}

// Every JSON value in the body: the JSON body itself, or each form field whose value is JSON.
async Task<List<JsonNode>> Body(HttpRequest request)
{
    var (form, json) = await ReadBody(request);
    var nodes = new List<JsonNode>();
    if (json != null) nodes.Add(json);
    foreach (var value in form.Values)
    {
        try
        {
            if (value.TrimStart().StartsWith("{") || value.TrimStart().StartsWith("[")) nodes.Add(JsonNode.Parse(value));
        }
        catch (System.Text.Json.JsonException)
        {
        }
    }
    return nodes;
}

X509Certificate2 MakeCertificate(string pemFile)
{
    using var key = RSA.Create(2048);
    var request = new CertificateRequest("CN=127.0.0.1", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
    var names = new SubjectAlternativeNameBuilder();
    names.AddIpAddress(IPAddress.Loopback);
    names.AddDnsName("localhost");
    foreach (var name in (builder.Configuration["cert-names"] ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries))
    {
        names.AddDnsName(name);
    }
    request.CertificateExtensions.Add(names.Build());
    request.CertificateExtensions.Add(new X509BasicConstraintsExtension(false, false, 0, false));
    using var made = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(1));
    File.WriteAllText(pemFile, made.ExportCertificatePem() + "\n");
    return X509CertificateLoader.LoadPkcs12(made.Export(X509ContentType.Pkcs12), null);
}

static string SourceFolder([CallerFilePath] string path = "") => Path.GetDirectoryName(path);
