// Stand-in for the company's back-office HTTP API that the selrorex app calls through
// ServicesClient (the paths in Settings.APIPath*). Every endpoint is a JSON POST; property names are
// spelled as in the app's models. State is kept in memory, seeded from seed.json beside this file;
// uploaded photos and files are decoded into the data folder (--data DIR, or SELROREX_BACKOFFICE_DATA,
// default ./backoffice-data), the files listed with their type and problem text in files.json there.
// Start: dotnet run --project stubs/BackOffice -- --urls http://127.0.0.1:5080
using System.Collections.Concurrent;
using System.Globalization;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;

var builder = WebApplication.CreateBuilder(args);
builder.WebHost.ConfigureKestrel(k => k.Limits.MaxRequestBodySize = null); // zipped databases and photos
var app = builder.Build();

var dataDir = builder.Configuration["data"] ?? Environment.GetEnvironmentVariable("SELROREX_BACKOFFICE_DATA")
    ?? Path.Combine(Directory.GetCurrentDirectory(), "backoffice-data");
var seed = Path.Combine(AppContext.BaseDirectory, "seed.json");
var db = JsonNode.Parse(File.ReadAllText(seed))!.AsObject();
foreach (var table in new[] { "answers", "photos", "files", "devices" }) db[table] ??= new JsonArray();
var tokens = new ConcurrentDictionary<string, string>(); // token -> UserID
var postedObjects = new HashSet<string>();
var gate = new object();
var json = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
var nodeOptions = new JsonNodeOptions { PropertyNameCaseInsensitive = true };

JsonArray T(string table) => db[table]!.AsArray();
JsonNode? Find(string table, string key, string value) => T(table).FirstOrDefault(n => S(n, key) == value);
JsonArray Where(string table, Func<JsonNode, bool> pred) => new(T(table).Where(n => pred(n!)).Select(n => n!.DeepClone()).ToArray());
IResult RowsIn(string table, string key, ISet<string> ids) => J(Where(table, r => ids.Contains(S(r, key))));
IResult RowsOf(string table, string key, string value) => J(Where(table, r => S(r, key) == value));
IEnumerable<JsonNode> Items(JsonNode body) => body is JsonArray a ? a.OfType<JsonNode>() : [body];
IResult J(JsonNode? n) => Results.Json(n, json);
IResult Err(int status, string text) => Results.Json(new JsonObject { ["Message"] = text }, json, statusCode: status);
IResult One(JsonNode? n) => n == null ? Err(404, "Nie znaleziono") : J(n.DeepClone());
IResult Ok() => J(new JsonObject { ["Status"] = "OK" });
IResult Check(string idKey, string id, bool found) => J(new JsonObject { [idKey] = id, ["Status"] = found ? "OK" : "NOT_FOUND" });

// Sites are assigned to a user through Executor; the user's commissions and customers follow from them.
HashSet<string> UserObjects(string user, string key) => T("objects").Where(o => S(o, "Executor") == user).Select(o => S(o, key)).ToHashSet();
HashSet<string> UserCustomers(string user)
{
    var commissions = UserObjects(user, "CommissionId");
    return T("commissions").Where(c => commissions.Contains(S(c, "CommissionId"))).Select(c => S(c, "CustomerId")).ToHashSet();
}
string CommissionOfObject(JsonNode b) => S(Find("objects", "CommissionObjectID", S(b, "CommissionObjectID")), "CommissionId");

JsonObject Upsert(string table, string key, JsonNode item)
{
    if (Find(table, key, S(item, key)) is not JsonObject row) T(table).Add(row = new JsonObject());
    foreach (var (k, v) in item.AsObject()) row[k] = v?.DeepClone();
    return row;
}

// keepEarlier: a later file of the same name is stored beside it (name_2.zip), not over it.
string? Save(string folder, string fileName, string base64, bool keepEarlier = false)
{
    byte[] bytes;
    try { bytes = Convert.FromBase64String(base64); } catch (FormatException) { return null; }
    var name = Path.GetFileName(fileName);
    if (bytes.Length == 0 || name == "") return null;
    var dir = Path.Combine(dataDir, folder);
    Directory.CreateDirectory(dir);
    var path = Path.Combine(dir, name);
    for (var n = 2; keepEarlier && File.Exists(path); n++) path = Path.Combine(dir, $"{Path.GetFileNameWithoutExtension(name)}_{n}{Path.GetExtension(name)}");
    File.WriteAllBytes(path, bytes);
    return path;
}

// Every path but login needs "Authorization: Bearer <token from login>".
void Api(string path, Func<JsonNode, IResult> handle, bool open = false) => app.MapPost(path, async (HttpContext ctx) =>
{
    var auth = ctx.Request.Headers.Authorization.ToString();
    if (!open && !(auth.StartsWith("Bearer ") && tokens.ContainsKey(auth[7..].Trim()))) return Results.StatusCode(401);
    JsonNode? body;
    try { body = await JsonNode.ParseAsync(ctx.Request.Body, nodeOptions); } catch (JsonException) { body = null; }
    if (body == null) return Err(400, "Niepoprawne dane");
    lock (gate) return handle(body);
});

Api("/api/user", b =>
{
    var u = T("users").FirstOrDefault(x => S(x, "UserID") == S(b, "UserID") && S(x, "Password") == S(b, "Password"));
    if (u == null) return Err(200, "Błędny login lub hasło");
    var token = Guid.NewGuid().ToString("N");
    tokens[token] = S(u, "UserID");
    return J(new JsonObject { ["UserID"] = S(u, "UserID"), ["Token"] = token });
}, open: true);

Api("/api/MOBILE_CHECK_CONNECTION", b => Ok());
Api("/api/MOBILE_GET_CUSTOMER", b => RowsIn("customers", "CustomerID", UserCustomers(S(b, "UserID"))));
Api("/api/MOBILE_GET_COMMISSION", b => RowsIn("commissions", "CommissionId", UserObjects(S(b, "UserID"), "CommissionId")));
Api("/api/MOBILE_GET_COMMISSIONOBJECTS", b => RowsOf("objects", "Executor", S(b, "UserID")));
Api("/api/MOBILE_GET_STORE", b => RowsIn("store", "CommissionID", UserObjects(S(b, "UserID"), "CommissionId")));
Api("/api/MOBILE_GET_COMMISSIONOBJECTELEMENT", b => RowsIn("elements", "CommissionObjectID", UserObjects(S(b, "UserID"), "CommissionObjectID")));
Api("/api/MOBILE_GET_COMMISSIONQUESTION", b => RowsIn("questions", "CommissionID", UserObjects(S(b, "UserID"), "CommissionId")));
Api("/api/MOBILE_GET_COMMISSIONPRODUCTS", b => RowsOf("products", "CommissionID", S(b, "CommissionID")));
Api("/api/MOBILE_GET_COMMISSIONREASONS", b => RowsOf("reasons", "CommissionID", S(b, "CommissionID")));
Api("/api/MOBILE_GET_COMMISSIONREFUSAL", b => RowsOf("refusals", "CommissionID", S(b, "CommissionID")));

Api("/api/MOBILE_GET_COMMISSIONOBJECTS_BY_OBJECTID", b => One(Find("objects", "CommissionObjectID", S(b, "CommissionObjectID"))));
Api("/api/MOBILE_GET_COMMISSION_BY_OBJECTID", b => One(Find("commissions", "CommissionId", CommissionOfObject(b))));
Api("/api/MOBILE_GET_CUSTOMER_BY_ID", b => One(Find("customers", "CustomerID", S(b, "CustomerID"))));
Api("/api/MOBILE_GET_COMMISSIONOBJECTELEMENT_BY_OBJECTID", b => RowsOf("elements", "CommissionObjectID", S(b, "CommissionObjectID")));
Api("/api/MOBILE_GET_COMMISSIONQUESTION_BY_OBJECTID", b => RowsOf("questions", "CommissionID", CommissionOfObject(b)));

// Searches every site, assigned to anyone or to nobody.
Api("/api/MOBILE_FIND_OBJECTS", b =>
{
    var text = S(b, "Text");
    var found = new JsonArray();
    foreach (var o in T("objects").Where(o => new[] { "City", "Object", "StreetWithNo" }.Any(k => S(o, k).Contains(text, StringComparison.OrdinalIgnoreCase))))
    {
        var row = new JsonObject();
        foreach (var k in new[] { "CommissionObjectID", "CommissionId", "Object", "City", "StreetWithNo", "IsDone", "Executor" }) row[k] = o![k]?.DeepClone();
        row["CommissionName"] = S(Find("commissions", "CommissionId", S(o, "CommissionId")), "CommissionName");
        found.Add(row);
    }
    return found.Count == 0 ? Err(200, "Nie znaleziono obiektów") : J(found);
});

Api("/api/MOBILE_GET_SETTINGS", b => { Upsert("devices", "UserID", b); return J(T("settings").DeepClone()); });

Api("/api/MOBILE_GET_MESSAGE", b =>
{
    var since = Date(S(b, "LastDate")) ?? DateTime.MinValue;
    var list = Where("messages", m => S(m, "Recipient") == S(b, "UserID") && Date(S(m, "CREDATE")) > since);
    return list.Count == 0 ? J(new JsonObject { ["Message"] = "OK" }) : J(list);
});
Api("/api/MOBILE_POST_MESSAGE_STATUS", b =>
{
    if (Find("messages", "MessageID", S(b, "MessageID")) is not JsonObject m) return Err(404, "Nie znaleziono");
    m["Status"] = S(b, "Status");
    m["UPDDATE"] = DateTime.Now.ToString("s");
    m["UPDUSER"] = S(b, "UserID");
    return One(m);
});

// A finished site is taken over whole: its fields are stored and it leaves the to-do lists.
Api("/api/v2/MOBILE_POST_OBJECT", b =>
{
    var unknown = Items(b).FirstOrDefault(o => Find("objects", "CommissionObjectID", S(o, "CommissionObjectID")) == null);
    if (unknown != null) return Err(404, "Nieznany obiekt " + S(unknown, "CommissionObjectID"));
    foreach (var o in Items(b))
    {
        var row = Upsert("objects", "CommissionObjectID", o);
        row["Status"] = 5;
        row["IsDone"] = true;
        postedObjects.Add(S(o, "CommissionObjectID"));
    }
    return Ok();
});
Api("/api/MOBILE_CHECK_COMMISSIONOBJECT", b => { var id = S(b, "CommissionObjectID"); return Check("CommissionObjectID", id, postedObjects.Contains(id)); });

// Known elements (by CommissionObjectElementID) are updated; new ones (id 0) get the next id.
Api("/api/v2/MOBILE_POST_ELEMENT", b =>
{
    foreach (var e in Items(b))
    {
        var row = T("elements").FirstOrDefault(x => S(x, "CommissionObjectElementID") == S(e, "CommissionObjectElementID")
            && S(x, "CommissionObjectID") == S(e, "CommissionObjectID")) as JsonObject;
        if (row == null)
        {
            row = new JsonObject
            {
                ["CommissionObjectElementID"] = T("elements").Max(x => (int)x!["CommissionObjectElementID"]!) + 1,
                ["ElementName"] = S(Find("products", "ElementID", S(e, "ElementID")), "ElementName"),
            };
            T("elements").Add(row);
        }
        foreach (var (k, v) in e.AsObject()) if (k != "CommissionObjectElementID") row[k] = v?.DeepClone();
    }
    return Ok();
});
Api("/api/MOBILE_POST_QUESTION", b => { foreach (var q in Items(b)) Upsert("answers", "QuestionID", q); return Ok(); });

Api("/api/MOBILE_POST_PHOTO", b =>
{
    var path = Save(Path.Combine("photos", S(b, "CommissionObjectID")), S(b, "FileName"), S(b, "Img"));
    if (path == null) return Err(400, "Brak zdjęcia");
    Upsert("photos", "ID", new JsonObject { ["ID"] = S(b, "ID"), ["CommissionObjectID"] = S(b, "CommissionObjectID"), ["FileName"] = S(b, "FileName"), ["Path"] = path });
    return Ok();
});
Api("/api/MOBILE_CHECK_PHOTO", b => Check("ID", S(b, "ID"), Find("photos", "ID", S(b, "ID")) != null));
Api("/api/MOBILE_SEND_FILE", b =>
{
    var path = Save(Path.Combine("files", S(b, "UserID")), S(b, "FileName"), S(b, "Img"), keepEarlier: true);
    if (path == null) return Err(400, "Brak pliku");
    T("files").Add(new JsonObject { ["UserID"] = S(b, "UserID"), ["FileType"] = S(b, "FileType"), ["FileName"] = S(b, "FileName"), ["Problem"] = S(b, "Problem"), ["Path"] = path });
    File.WriteAllText(Path.Combine(dataDir, "files.json"), T("files").ToJsonString(json)); // the office's register of uploads, kept beside them
    return Ok();
});

app.Logger.LogInformation("Back office: seed {Seed}, data folder {Data}", seed, dataDir);
app.Run();

static string S(JsonNode? n, string key) => n is JsonObject o ? o[key]?.ToString() ?? "" : "";
static DateTime? Date(string s) => DateTime.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out var d) ? d : null;
