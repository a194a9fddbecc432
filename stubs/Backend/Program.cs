// Stand-in for the app's server (the Azure Mobile Apps backend with its custom login and custom APIs, and the
// portal's REST routes), which can't be had: only what LorraZo calls. Data in memory, kept in a JSON file.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

var app = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = AppContext.BaseDirectory }).Build();
var data = new Data(app.Configuration["DataFile"] ?? "data.json", Path.Combine(AppContext.BaseDirectory, "seed.json"));

// Azure Mobile Apps tables: rows are schemaless JSON objects with an "Id"; the caller must be signed in.
var tables = app.MapGroup("/tables/{name}").AddEndpointFilter(async (ctx, next) =>
    data.UserOfToken(ctx.HttpContext.Request.Headers["X-ZUMO-AUTH"]) != null ? await next(ctx) : Results.Unauthorized());

tables.MapGet("", (string name, HttpRequest req) =>
{
    lock (data)
    {
        var table = data.Table(name);
        if (table == null) return Results.NotFound();
        try
        {
            // Only $filter is read: $orderby, $top, $skip and $select, which Azure Mobile Apps
            // honours, are ignored, and every matching row comes back in one response.
            var filter = Filter.Parse(req.Query["$filter"]);
            return Results.Json(new JsonArray(table.OfType<JsonObject>().Where(filter).Select(r => r.DeepClone()).ToArray()));
        }
        catch (FormatException ex)
        {
            return Results.BadRequest(ex.Message);
        }
    }
});

tables.MapGet("/{id}", (string name, string id) =>
{
    lock (data)
    {
        var row = data.Row(name, id);
        return row == null ? Results.NotFound() : Results.Json(row.DeepClone());
    }
});

tables.MapPost("", (string name, JsonObject item) =>
{
    lock (data)
    {
        var table = data.Table(name);
        if (table == null) return Results.NotFound();
        var id = Data.Str(item, "Id");
        if (id == "")
        {
            id = Guid.NewGuid().ToString();
            Data.Set(item, "Id", id);
        }
        if (data.Row(name, id) != null) return Results.Conflict();
        // Rows keep only the fields sent; Azure Mobile Apps also stamps createdAt, updatedAt,
        // version and deleted, which never appear here.
        table.Add(item);
        data.Save();
        return Results.Json(item.DeepClone(), statusCode: 201);
    }
});

tables.MapMethods("/{id}", new[] { "PATCH" }, (string name, string id, JsonObject patch) =>
{
    lock (data)
    {
        var row = data.Row(name, id);
        if (row == null) return Results.NotFound();
        // Applied with no version check, so a stale update simply overwrites; Azure Mobile Apps
        // can refuse it with 412 when an If-Match version no longer matches.
        foreach (var p in patch.Where(p => !string.Equals(p.Key, "Id", StringComparison.OrdinalIgnoreCase)).ToList())
        {
            Data.Set(row, p.Key, p.Value?.DeepClone());
        }
        data.Save();
        return Results.Json(row.DeepClone());
    }
});

tables.MapDelete("/{id}", (string name, string id) =>
{
    lock (data)
    {
        var row = data.Row(name, id);
        if (row == null) return Results.NotFound();
        // The row is removed outright; Azure Mobile Apps can keep it marked deleted when soft
        // delete is on.
        data.Table(name).Remove(row);
        data.Save();
        return Results.NoContent();
    }
});

// Custom login: the password; social accounts (added with a random password) sign in with their user id.
app.MapPost("/.auth/login/custom", (JsonObject body) =>
{
    lock (data)
    {
        var user = data.UserByName(body["username"]?.ToString());
        var password = body["password"]?.ToString() ?? "";
        if (user == null) return Results.Unauthorized();
        var id = Data.Str(user, "Id");
        if (!data.CheckPassword(id, password) && !(Data.Str(user, "Provider") != "LorraZo" && password == id))
        {
            return Results.Unauthorized();
        }
        // A random hex token kept in the data file with no expiry; App Service authentication
        // issues a signed JWT instead.
        var token = Convert.ToHexString(RandomNumberGenerator.GetBytes(32));
        data.Root["tokens"][token] = id;
        data.Save();
        return Results.Json(new JsonObject { ["user"] = new JsonObject { ["userId"] = id }, ["authenticationToken"] = token });
    }
});

// Custom APIs: GET with the parameters in the query; those that carry a password are POSTed as a JSON body.
app.MapGet("/api/UserExists", (HttpRequest req) =>
{
    lock (data)
    {
        var user = data.UserByName(req.Query["username"]);
        if (user == null) return Results.Content("null", "application/json");
        return Results.Json(new JsonObject
        {
            ["UserId"] = Data.Str(user, "Id"),
            ["BusinessId"] = Data.Str(user, "BusinessId"),
            ["Role"] = Data.Str(user, "Role"),
            ["Image"] = Data.Str(user, "Image"),
            ["FirstName"] = Data.Str(user, "Firstname"),
            ["LastName"] = Data.Str(user, "Lastname"),
            ["Provider"] = Data.Str(user, "Provider"),
            ["FiscalCode"] = Data.Str(user, "FiscalCode"),
            ["MemberId"] = Data.Str(user, "MemberId"),
            ["MobileKey"] = Data.Str(user, "MobileKey"),
        });
    }
});

app.MapPost("/api/AddUser", (JsonObject body) =>
{
    lock (data)
    {
        if (data.UserByName(Data.Str(body, "username")) != null) return Results.Conflict();
        var id = Guid.NewGuid().ToString();
        var user = new JsonObject { ["Id"] = id };
        foreach (var field in new[] { "BusinessId", "Username", "Provider", "Token", "Role", "Firstname", "Lastname", "Fullname", "Email", "Phone", "Address", "DeviceId", "Gender", "Image" })
        {
            user[field] = Data.Str(body, field);
        }
        data.Table("User").Add(user);
        data.SetPassword(id, Data.Str(body, "password"));
        data.Save();
        return Results.Json(id);
    }
});

// otp: a reset code that ResetPasswordMessage made and mailed; it is used once.
app.MapPost("/api/ChangePassword", (JsonObject body) =>
{
    lock (data)
    {
        var otp = Data.Str(body, "otp");
        var password = Data.Str(body, "password");
        var id = otp == "" ? null : data.Root["resets"][otp]?.ToString();
        if (id == null || password == "" || data.Row("User", id) == null) return Results.Json(false);
        data.Root["resets"].AsObject().Remove(otp);
        data.SetPassword(id, password);
        data.Save();
        return Results.Json(true);
    }
});

// Makes a random reset code for the account of that email and mails it (the link's last part).
app.MapGet("/api/ResetPasswordMessage", (HttpRequest req) =>
{
    lock (data)
    {
        var user = data.UserByName(req.Query["email"]);
        if (user == null) return Results.Json(false);
        var otp = Convert.ToHexString(RandomNumberGenerator.GetBytes(16));
        data.Root["resets"][otp] = Data.Str(user, "Id");
        var message = Data.Message("mail", req, "email", "title", "message");
        message["otp"] = otp;
        data.Record(message);
        return Results.Json(true);
    }
});

app.MapGet("/api/Notification", (HttpRequest req) =>
{
    lock (data)
    {
        var deviceid = req.Query["deviceid"].ToString();
        const string ofBusiness = "GetDevicesIdFromBusinessId=";
        var businessId = deviceid.StartsWith(ofBusiness) ? deviceid.Substring(ofBusiness.Length) : null;
        var devices = businessId != null
            ? data.Table("User").OfType<JsonObject>().Where(u => businessId != "" && Data.Str(u, "BusinessId") == businessId).Select(u => Data.Str(u, "DeviceId"))
            : new[] { deviceid };
        var message = Data.Message("push", req, "sender", "title", "message", "deviceid", "phone", "email");
        message["devices"] = new JsonArray(devices.Where(d => d != "").Select(d => JsonValue.Create(d)).ToArray());
        data.Record(message);
        return Results.Json(new JsonObject());
    }
});

app.MapGet("/api/IO", (HttpRequest req) =>
{
    data.Record(Data.Message("io", req, "subject", "markdown", "duedate", "fiscalcode", "apiokey"));
    return Results.Json(new JsonObject());
});

// Portal routes.
app.MapGet("/api/news", () => { lock (data) return Results.Json(data.Root["news"].DeepClone()); });
app.MapGet("/api/events", () => { lock (data) return Results.Json(data.Root["events"].DeepClone()); });
app.MapPut("/u/putdeviceid", (JsonObject member) => data.SetMember(member, "DeviceId"));
app.MapPut("/u/putimageurl", (JsonObject member) => data.SetMember(member, "ImageURL"));

// The portal's own part, which the app never does. An office it sets up for a user, with its weekly hours and its
// services (Duration in minutes, the app's default colour): disabled until the owner registers it in the app.
app.MapPost("/portal/offices", (JsonObject body) =>
{
    lock (data)
    {
        var user = data.UserByName(Data.Str(body, "username"));
        if (user == null) return Results.NotFound();
        var id = Guid.NewGuid().ToString();
        var office = new JsonObject { ["Id"] = id, ["IsDisabled"] = true };
        foreach (var field in new[] { "Businessname", "Address", "Phone", "Email" }) office[field] = Data.Str(body, field);
        data.Table("Business").Add(office);
        var hours = body.FirstOrDefault(p => string.Equals(p.Key, "Hours", StringComparison.OrdinalIgnoreCase)).Value as JsonArray;
        foreach (var window in (hours ?? new JsonArray()).OfType<JsonObject>())
        {
            data.Table("Calendar").Add(new JsonObject
            {
                ["Id"] = Guid.NewGuid().ToString(),
                ["BusinessId"] = id,
                ["DayOfWeek"] = int.Parse(Data.Str(window, "DayOfWeek")),
                ["StartTime"] = TimeSpan.Parse(Data.Str(window, "StartTime")).ToString(@"hh\:mm\:ss"),
                ["EndTime"] = TimeSpan.Parse(Data.Str(window, "EndTime")).ToString(@"hh\:mm\:ss"),
            });
        }
        var services = body.FirstOrDefault(p => string.Equals(p.Key, "Services", StringComparison.OrdinalIgnoreCase)).Value as JsonArray;
        foreach (var service in (services ?? new JsonArray()).OfType<JsonObject>())
        {
            data.Table("Service").Add(new JsonObject
            {
                ["Id"] = Guid.NewGuid().ToString(),
                ["BusinessId"] = id,
                ["ServiceName"] = Data.Str(service, "ServiceName"),
                ["Duration"] = int.Parse(Data.Str(service, "Duration")),
                ["Capacity"] = int.Parse(Data.Str(service, "Capacity")),
                ["Color"] = "#5C6BC0",
            });
        }
        Data.Set(user, "BusinessId", id);
        data.Save();
        return Results.Json(id);
    }
});

// What the portal's sign-in writes on the user row of a portal member.
app.MapPost("/portal/members", (JsonObject body) =>
{
    lock (data)
    {
        var user = data.UserByName(Data.Str(body, "username"));
        if (user == null) return Results.NotFound();
        var memberId = Guid.NewGuid().ToString();
        Data.Set(user, "MemberId", memberId);
        Data.Set(user, "MobileKey", Convert.ToHexString(RandomNumberGenerator.GetBytes(16)));
        Data.Set(user, "FiscalCode", Data.Str(body, "FiscalCode"));
        data.Save();
        return Results.Json(memberId);
    }
});

app.Run();

class Data
{
    readonly string path;
    public JsonObject Root;

    public Data(string path, string seed)
    {
        this.path = path;
        Root = JsonNode.Parse(File.ReadAllText(File.Exists(path) ? path : seed)).AsObject();
        foreach (var key in new[] { "tables", "passwords", "tokens", "members", "resets" }) Root[key] ??= new JsonObject();
        Root["messages"] ??= new JsonArray();
        Save();
        Console.WriteLine("[backend] data file " + Path.GetFullPath(path));
    }

    public void Save() => File.WriteAllText(path, Root.ToJsonString(new JsonSerializerOptions { WriteIndented = true }));

    public static string Str(JsonObject row, string name) =>
        row.FirstOrDefault(p => string.Equals(p.Key, name, StringComparison.OrdinalIgnoreCase)).Value?.ToString() ?? "";

    public static void Set(JsonObject row, string name, JsonNode value)
    {
        row[row.Select(p => p.Key).FirstOrDefault(k => string.Equals(k, name, StringComparison.OrdinalIgnoreCase)) ?? name] = value;
    }

    public JsonArray Table(string name) =>
        Root["tables"].AsObject().FirstOrDefault(t => string.Equals(t.Key, name, StringComparison.OrdinalIgnoreCase)).Value?.AsArray();

    public JsonObject Row(string table, string id) => Table(table)?.OfType<JsonObject>().FirstOrDefault(r => Str(r, "Id") == id);

    public JsonObject UserByName(string username) =>
        Table("User").OfType<JsonObject>().FirstOrDefault(u => string.Equals(Str(u, "Username"), username?.Trim(), StringComparison.OrdinalIgnoreCase));

    public string UserOfToken(string token) => string.IsNullOrEmpty(token) ? null : Root["tokens"][token]?.ToString();

    public void SetPassword(string userId, string password)
    {
        var salt = RandomNumberGenerator.GetBytes(16);
        Root["passwords"][userId] = new JsonObject { ["salt"] = Convert.ToBase64String(salt), ["hash"] = Convert.ToBase64String(Hash(password, salt)) };
    }

    public bool CheckPassword(string userId, string password)
    {
        var stored = Root["passwords"][userId];
        return stored != null && CryptographicOperations.FixedTimeEquals(
            Hash(password, Convert.FromBase64String(stored["salt"].ToString())), Convert.FromBase64String(stored["hash"].ToString()));
    }

    static byte[] Hash(string password, byte[] salt) => Rfc2898DeriveBytes.Pbkdf2(password ?? "", salt, 100000, HashAlgorithmName.SHA256, 32);

    // Mail, push and IO messages are only recorded and printed.
    public static JsonObject Message(string kind, HttpRequest req, params string[] keys)
    {
        var message = new JsonObject { ["kind"] = kind, ["date"] = DateTime.UtcNow.ToString("o") };
        foreach (var key in keys) message[key] = req.Query[key].ToString();
        return message;
    }

    public void Record(JsonObject message)
    {
        lock (this)
        {
            Root["messages"].AsArray().Add(message);
            Save();
            Console.WriteLine("[" + message["kind"] + "] " + message.ToJsonString());
        }
    }

    public IResult SetMember(JsonObject member, string field)
    {
        lock (this)
        {
            var id = Str(member, "MemberId");
            if (id == "") return Results.BadRequest();
            var stored = Root["members"][id] ??= new JsonObject();
            stored[field] = Str(member, field);
            Save();
            return Results.Ok();
        }
    }
}

// OData $filter as the app sends it: comparisons (eq, gt) of a field with a string or number literal, joined by "and".
static class Filter
{
    public static Func<JsonObject, bool> Parse(string filter)
    {
        var tokens = Regex.Matches(filter ?? "", @"'(?:[^']|'')*'|[^\s]+").Select(m => m.Value).ToList();
        var tests = new List<Func<JsonObject, bool>>();
        for (var i = 0; i < tokens.Count; i += 4)
        {
            if (i + 2 >= tokens.Count || (i > 0 && tokens[i - 1] != "and")) throw new FormatException("bad $filter: " + filter);
            string field = tokens[i], op = tokens[i + 1], literal = tokens[i + 2];
            // Any other operator is answered with 400; Azure Mobile Apps accepts the rest of
            // OData, such as ne, lt, or and functions.
            if (op != "eq" && op != "gt") throw new FormatException("unsupported operator: " + op);
            Func<JsonNode, int?> compare;
            if (literal.StartsWith("'"))
            {
                var s = literal.Substring(1, literal.Length - 2).Replace("''", "'");
                compare = v => v is JsonValue j && j.TryGetValue(out string x) ? string.CompareOrdinal(x, s) : null;
            }
            else if (double.TryParse(literal, NumberStyles.Float, CultureInfo.InvariantCulture, out var d))
            {
                compare = v => v is JsonValue j && double.TryParse(j.ToJsonString(), NumberStyles.Float, CultureInfo.InvariantCulture, out var x) ? x.CompareTo(d) : null;
            }
            else throw new FormatException("unsupported literal: " + literal);
            tests.Add(row =>
            {
                var c = compare(row.FirstOrDefault(p => string.Equals(p.Key, field, StringComparison.OrdinalIgnoreCase)).Value);
                return op == "eq" ? c == 0 : c > 0;
            });
        }
        return row => tests.All(t => t(row));
    }
}
