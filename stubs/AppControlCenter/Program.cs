// Stand-in for App Control Center, the author's backend (a WordPress REST plug-in) that drarenix.Tools
// talks to. It serves the routes the library calls under /wp-json/appcontrolcenter/v1, checks the
// X-ACC-Key header, issues install tokens (X-ACC-Install-Token), keeps what it receives in its data
// folder and answers update info, notifications and the message of the day from data files there.
// Settings: ApiKey (or PCLIST_ACC_API_KEY), DataFolder (default: data beside the program), urls
// (default http://127.0.0.1:5080). Later routes go into their own Map... method below. Its licence
// routes always refuse (MapLicenses).
using System.Text.Json;
using System.Text.Json.Nodes;

namespace AppControlCenter.Stub;

public static class AppControlCenterStub
{
    public const string RoutePrefix = "/wp-json/appcontrolcenter/v1";

    public static int Main(string[] args)
    {
        var app = Create(args);
        if (app == null)
            return 1;
        app.Run();
        return 0;
    }

    /// <summary>Builds the stand-in; null (with a message) when no API key is set.</summary>
    public static WebApplication? Create(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        var apiKey = builder.Configuration["ApiKey"] ?? builder.Configuration["PCLIST_ACC_API_KEY"];
        if (string.IsNullOrWhiteSpace(apiKey))
        {
            Console.Error.WriteLine("AppControlCenter stand-in: set ApiKey (--ApiKey <key>) or PCLIST_ACC_API_KEY.");
            return null;
        }
        if (string.IsNullOrEmpty(builder.Configuration["urls"]))
            builder.WebHost.UseUrls("http://127.0.0.1:5080");

        var data = new DataFolder(builder.Configuration["DataFolder"] ?? Path.Combine(AppContext.BaseDirectory, "data"));
        builder.Services.AddSingleton(data);
        var app = builder.Build();
        var api = app.MapGroup(RoutePrefix).AddEndpointFilter(async (context, next) =>
            context.HttpContext.Request.Headers["X-ACC-Key"] == apiKey
                ? await next(context)
                : Error(401, "invalid_api_key"));

        MapTelemetry(api, data);
        MapAppInfo(api, data);
        MapReviews(api, app, data);
        MapBugReports(api, data);
        MapLicenses(api);
        return app;
    }

    internal static IResult Error(int status, string error) => Results.Json(new { error }, statusCode: status);

    /// <summary>The caller's install token when this stand-in issued it, else null.</summary>
    internal static string? Installation(HttpContext http, DataFolder data)
    {
        string? token = http.Request.Headers["X-ACC-Install-Token"];
        return token != null && data.Read("install-tokens.json")[token] != null ? token : null;
    }

    private static void MapTelemetry(RouteGroupBuilder api, DataFolder data)
    {
        api.MapPost("/install-token", async (HttpRequest request) =>
        {
            var body = await request.ReadFromJsonAsync<JsonObject>() ?? new JsonObject();
            var token = Guid.NewGuid().ToString("N");
            data.Update("install-tokens.json", tokens =>
                tokens[token] = new JsonObject { ["app"] = body["app"]?.DeepClone(), ["issuedUtc"] = DateTime.UtcNow });
            return Results.Json(new { installToken = token });
        });
        api.MapPost("/events", (HttpRequest request) => Keep(request, data, "events.jsonl"));
        api.MapPost("/exceptions", (HttpRequest request) => Keep(request, data, "exceptions.jsonl"));
    }

    /// <summary>Appends the received body, with its install token and time, as one JSON line.</summary>
    private static async Task<IResult> Keep(HttpRequest request, DataFolder data, string file)
    {
        var body = await request.ReadFromJsonAsync<JsonObject>();
        if (body == null || string.IsNullOrWhiteSpace((string?)body["app"]))
            return Error(400, "missing_app");
        body["install_token"] = (string?)request.Headers["X-ACC-Install-Token"];
        body["received_utc"] = DateTime.UtcNow;
        data.Append(file, body);
        return Results.Json(new { success = true });
    }

    /// <summary>Update info, notifications and message of the day, each a data file keyed by app name.</summary>
    private static void MapAppInfo(RouteGroupBuilder api, DataFolder data)
    {
        api.MapGet("/updates/latest", (string app) =>
            data.Read("updates.json")[app] is JsonNode latest ? Results.Json(latest) : Results.NoContent());
        api.MapGet("/notifications", (string app) =>
            Results.Json(data.Read("notifications.json")[app] ?? new JsonArray()));
        api.MapGet("/motd", (string app) =>
            data.Read("motd.json")[app] is JsonNode message ? Results.Json(new { message }) : Results.NoContent());
    }

    /// <summary>One review per install token (reviews.json); a new submission waits for approval again.</summary>
    private static void MapReviews(RouteGroupBuilder api, WebApplication app, DataFolder data)
    {
        api.MapGet("/reviews/own", (HttpContext http) =>
        {
            if (Installation(http, data) is not string token)
                return Error(401, "invalid_install_token");
            return data.Read("reviews.json")[token] is JsonNode review ? Results.Json(review) : Results.NoContent();
        });

        api.MapPost("/reviews/own", async (HttpContext http) =>
        {
            if (Installation(http, data) is not string token)
                return Error(401, "invalid_install_token");
            var body = await http.Request.ReadFromJsonAsync<JsonObject>();
            var score = body?["score"]?.GetValue<int>() ?? 0;
            var text = (string?)body?["body"];
            if (score is < 1 or > 5 || string.IsNullOrWhiteSpace(text))
                return Error(400, "invalid_review");

            var id = Guid.NewGuid().ToString("N")[..12];
            var review = new JsonObject
            {
                ["id"] = id,
                ["app"] = body!["app"]?.DeepClone(),
                ["score"] = score,
                ["title"] = (string?)body["title"] ?? "",
                ["body"] = text,
                ["authorName"] = (string?)body["author_name"] ?? "",
                ["sharedToStore"] = (bool?)body["shared_to_store"] ?? false,
                ["language"] = (string?)body["language"] ?? "",
                ["status"] = "pending",
                ["updatedUtc"] = DateTime.UtcNow,
            };
            data.Update("reviews.json", reviews => reviews[token] = review);
            var claimUrl = $"{http.Request.Scheme}://{http.Request.Host}/review/{id}";
            return Results.Json(new { status = "pending", claimUrl });
        });

        api.MapDelete("/reviews/own", (HttpContext http) =>
        {
            if (Installation(http, data) is not string token)
                return Error(401, "invalid_install_token");
            var removed = false;
            data.Update("reviews.json", reviews => removed = reviews.Remove(token));
            return removed ? Results.Json(new { success = true }) : Error(404, "review_not_found");
        });

        // The claim link opens in a browser, so it sits outside the keyed API.
        app.MapGet("/review/{id}", (string id) =>
            data.Read("reviews.json").Select(kv => kv.Value).FirstOrDefault(r => (string?)r?["id"] == id) is JsonNode review
                ? Results.Json(review)
                : Error(404, "review_not_found"));
    }

    /// <summary>A bug report needs a description; it is kept, with the log file's text when sent, in bug-reports.jsonl.</summary>
    private static void MapBugReports(RouteGroupBuilder api, DataFolder data)
    {
        api.MapPost("/bug-reports", async (HttpRequest request) =>
        {
            var body = await request.ReadFromJsonAsync<JsonObject>();
            if (body == null || string.IsNullOrWhiteSpace((string?)body["description"]))
                return Error(400, "missing_description");
            var id = Guid.NewGuid().ToString("N")[..12];
            body["id"] = id;
            body["install_token"] = (string?)request.Headers["X-ACC-Install-Token"];
            body["received_utc"] = DateTime.UtcNow;
            data.Append("bug-reports.jsonl", body);
            return Results.Json(new { success = true, id });
        });
    }

    /// <summary>
    /// The licence server. It holds no licence, pool, offer or Store purchase, so every licence route
    /// refuses: validation and the portable activation answer "not valid" with the reason, every other
    /// route (activate, deactivate, portal, checkout, purchase options, Store claim, pools, recovery)
    /// fails with 404 license_not_found. Nothing is ever licensed here.
    /// </summary>
    private static void MapLicenses(RouteGroupBuilder api)
    {
        var licenses = api.MapGroup("/licenses");
        licenses.MapPost("/validate", () => Results.Json(new { valid = false, reason = "not_activated" }));
        licenses.MapPost("/activate-portable", () => Results.Json(new { valid = false, reason = "license_not_found" }));
        licenses.Map("/{**route}", () => Error(404, "license_not_found"));
    }
}

/// <summary>The stand-in's files: data files it answers from, and what it received (JSON, one lock).</summary>
public sealed class DataFolder
{
    private readonly object _sync = new();

    public DataFolder(string path)
    {
        Path = path;
        Directory.CreateDirectory(path);
    }

    public string Path { get; }

    public JsonObject Read(string file)
    {
        lock (_sync)
        {
            var full = System.IO.Path.Combine(Path, file);
            return File.Exists(full) ? JsonNode.Parse(File.ReadAllText(full))?.AsObject() ?? new JsonObject() : new JsonObject();
        }
    }

    public void Update(string file, Action<JsonObject> change)
    {
        lock (_sync)
        {
            var content = Read(file);
            change(content);
            File.WriteAllText(System.IO.Path.Combine(Path, file), content.ToJsonString(new JsonSerializerOptions { WriteIndented = true }));
        }
    }

    public void Append(string file, JsonObject line)
    {
        lock (_sync)
            File.AppendAllText(System.IO.Path.Combine(Path, file), line.ToJsonString() + Environment.NewLine);
    }
}
