// Stand-in for the app's servers: the mobile API's routes (one per IApi method), the identity token endpoint and photo storage.
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.IdentityModel.Tokens;

namespace Backend;

/// <summary>
/// Starts the backend in-process: <c>var app = await BackendHost.StartAsync();</c> then
/// <c>BackendHost.Address(app)</c> is e.g. "http://127.0.0.1:41234"; the API base is that plus "/api"
/// (or "/fr/api", "/be/api": the country then picks between users with the same number), the token
/// endpoint that plus "/connect/token". Stop it with <c>await app.StopAsync()</c>.
/// </summary>
public static class BackendHost
{
    public static Task<WebApplication> StartAsync(string url = "http://127.0.0.1:0", string seedPath = null)
        => StartAsync(url, seedPath, inProcess: true);

    public static string Address(WebApplication app)
        => app.Services.GetRequiredService<Microsoft.AspNetCore.Hosting.Server.IServer>()
            .Features.Get<IServerAddressesFeature>().Addresses.First().TrimEnd('/');

    public static Store StoreOf(WebApplication app) => app.Services.GetRequiredService<Store>();

    internal static async Task<WebApplication> StartAsync(string url, string seedPath, bool inProcess)
    {
        seedPath ??= new[] { AppContext.BaseDirectory, Path.GetDirectoryName(typeof(BackendHost).Assembly.Location) }
            .Select(d => Path.Combine(d, "seed.json")).FirstOrDefault(File.Exists)
            ?? throw new FileNotFoundException("seed.json not found beside the backend");
        var store = Store.Load(seedPath);

        var builder = WebApplication.CreateBuilder(new WebApplicationOptions
        {
            ContentRootPath = AppContext.BaseDirectory,
            EnvironmentName = "Production",
            ApplicationName = typeof(BackendHost).Assembly.GetName().Name
        });
        builder.Logging.ClearProviders();
        if (!inProcess || Environment.GetEnvironmentVariable("BACKEND_LOG") == "1")
        {
            builder.Logging.AddSimpleConsole().SetMinimumLevel(LogLevel.Warning);
        }
        if (inProcess)
        {
            // The host's process owns Ctrl+C, not the backend.
            builder.Services.AddSingleton<IHostLifetime, PassiveLifetime>();
        }
        builder.Services.AddSingleton(store);
        builder.Services.ConfigureHttpJsonOptions(o =>
        {
            o.SerializerOptions.PropertyNamingPolicy = System.Text.Json.JsonNamingPolicy.CamelCase;
            o.SerializerOptions.PropertyNameCaseInsensitive = true;
        });

        var app = builder.Build();
        app.Urls.Clear();
        app.Urls.Add(url);
        var tokens = new Tokens(store);

        app.Use(async (c, next) =>
        {
            try
            {
                if (ApiPath.IsMatch(c.Request.Path.Value ?? ""))
                {
                    var session = tokens.Validate(c.Request.Headers.Authorization.ToString());
                    if (session == null)
                    {
                        c.Response.StatusCode = 401;
                        c.Response.Headers.WWWAuthenticate = "Bearer error=\"invalid_token\"";
                        return;
                    }
                    c.Items[nameof(Session)] = session;
                }
                await next();
            }
            catch (ApiError e)
            {
                c.Response.StatusCode = e.Status;
                await c.Response.WriteAsJsonAsync(new { error = e.Message });
            }
        });

        app.MapPost("/connect/token", (Delegate)tokens.TokenEndpoint);
        // The container segment is ignored and only the file name of the path finds a blob, so
        // equal names in different containers or folders are one blob here, unlike blob storage,
        // where a blob is named by its container and full path.
        app.MapGet("/blobs/{container}/{**path}", (string container, string path) =>
            store.Blobs.TryGetValue(Path.GetFileName(path), out var bytes)
                ? Results.Bytes(bytes, ContentType(path))
                : Results.NotFound());

        MapApi(app.MapGroup("/api"), store);
        MapApi(app.MapGroup("/{country:regex(^(?i)(fr|be|de)$)}/api"), store);

        await app.StartAsync();
        return app;
    }

    static readonly Regex ApiPath = new("^/(?:[A-Za-z]{2}/)?api(?:/|$)", RegexOptions.Compiled);

    static string ContentType(string path) => Path.GetExtension(path).ToLowerInvariant() switch
    {
        ".png" => "image/png",
        ".gif" => "image/gif",
        _ => "image/jpeg"
    };

    static IResult Json(object value) => value == null ? Results.Content("null", "application/json") : Results.Json(value);

    static Session SessionOf(HttpContext c) => (Session)c.Items[nameof(Session)];

    /// <summary>
    /// The delegate a numeric id names: with a country in the path, that country's; else one of the
    /// login's own user ids; else (support, or a team leader's id) the one of the acting user's country.
    /// own: only the login's user ids, or anyone for support; the user is then the one the app acts as.
    /// </summary>
    static Person Resolve(Store s, HttpContext c, int id, bool own)
    {
        var session = SessionOf(c);
        var country = (c.GetRouteValue("country") as string)?.ToUpperInvariant();
        var p = country != null
            ? s.Find(country + id)
            : s.Find(session.UserIds.FirstOrDefault(u => Store.Num(u) == id)) ?? s.FindByNum(id, Acting(s, c)?.Country ?? "FR");
        if (p == null) throw new ApiError(404, "Unknown user");
        if (own)
        {
            if (!session.IsSupport && !session.UserIds.Contains(p.UserId, StringComparer.OrdinalIgnoreCase))
                throw new ApiError(403, "Not one of your user ids");
            s.Acting[session.UserName] = p.UserId;
        }
        return p;
    }

    /// <summary>The user the app acts as: the last one it loaded, else the login's default user id.</summary>
    static Person Acting(Store s, HttpContext c)
    {
        var session = SessionOf(c);
        return s.Find(s.Acting.TryGetValue(session.UserName, out var u) ? u : session.DefaultUserId)
            ?? throw new ApiError(403, "No user");
    }

    static void MapApi(RouteGroupBuilder api, Store s)
    {
        IResult Locked(Func<object> f) { lock (s.Lock) { return Json(f()); } }

        api.MapGet("/profile/{delegateId:int}", (HttpContext c, int delegateId) =>
            Locked(() => s.Profile(Resolve(s, c, delegateId, true), $"{c.Request.Scheme}://{c.Request.Host}")));

        // News
        api.MapGet("/delegates/{delegateId:int}/posts", (HttpContext c, int delegateId, int? categoryId, string query, string from) =>
            Locked(() => s.PostsFor(Resolve(s, c, delegateId, true), categoryId ?? 0, query, ParseDate(from))));
        api.MapPost("/blobs", async (HttpContext c) =>
        {
            if (!c.Request.HasFormContentType) return Results.BadRequest();
            var form = await c.Request.ReadFormAsync();
            if (form.Files.Count == 0) return Results.BadRequest();
            foreach (var f in form.Files)
            {
                using var ms = new MemoryStream();
                await f.CopyToAsync(ms);
                s.Blobs[Path.GetFileName(f.FileName)] = ms.ToArray();
            }
            return Json(true);
        });
        api.MapPost("/posts", (HttpContext c, PostIn post) => Locked(() => s.CreatePost(Acting(s, c), post)));
        api.MapPut("/posts/{id:int}", (HttpContext c, int id, PostIn post) => Locked(() => s.UpdatePost(Acting(s, c), s.PostById(id), post)));
        api.MapDelete("/posts/{id:int}", (HttpContext c, int id) => Locked(() => s.DeletePost(Acting(s, c), s.PostById(id))));
        api.MapPost("/posts/{postId:int}/likes", (HttpContext c, int postId) => Locked(() => s.ToggleLike(Acting(s, c), s.PostById(postId))));
        api.MapPost("/posts/{postId:int}/comments", (HttpContext c, int postId, CommentIn comment) =>
            Locked(() => s.AddComment(Acting(s, c), s.PostById(postId), comment)));
        api.MapPut("/posts/{postId:int}/comments/{id:int}", (HttpContext c, int postId, int id, CommentIn comment) =>
            Locked(() => s.UpdateComment(Acting(s, c), s.PostById(postId), id, comment)));
        api.MapDelete("/posts/{postId:int}/comments/{id:int}", (HttpContext c, int postId, int id) =>
            Locked(() => s.DeleteComment(Acting(s, c), s.PostById(postId), id)));

        // Demos
        api.MapGet("/delegates/{delegateId:int}/demos", (HttpContext c, int delegateId, short? statusId, string query, int? pageIndex, int? pageSize) =>
            Locked(() => s.DemosOf(Resolve(s, c, delegateId, true), statusId, query, pageIndex ?? 0, pageSize ?? 50)));
        api.MapGet("/delegates/{delegateId:int}/affectations", (HttpContext c, int delegateId, short? delegateType, short? statusId, string query, int? pageIndex, int? pageSize) =>
            Locked(() =>
            {
                var p = Resolve(s, c, delegateId, true);
                if (p.Type < Store.Cdg) throw new ApiError(403, "No team");
                return s.AffectationsOf(p, delegateType ?? (short)p.Type, statusId, query, pageIndex ?? 0, pageSize ?? 50);
            }));
        api.MapGet("/demos/{demoId:int}/previouslocation", (int demoId) => Locked(() => s.LocationDto(s.KitNeighbour(s.DemoById(demoId), true))));
        api.MapGet("/demos/{demoId:int}/nextlocation", (int demoId) => Locked(() => s.LocationDto(s.KitNeighbour(s.DemoById(demoId), false))));
        api.MapGet("/demos/{demoId:int}/affectations", (int demoId) => Locked(() => s.AffectationsForDemo(s.DemoById(demoId))));
        api.MapPut("/demos/{demoId:int}/status", (HttpContext c, int demoId, short statusId, string kit) =>
            Locked(() =>
            {
                var user = Acting(s, c);
                if (user.Type < Store.Rs && !SessionOf(c).IsSupport) throw new ApiError(403, "Affectations are for sector leaders");
                return s.UpdateDemoStatus(s.DemoById(demoId), statusId, kit);
            }));
        api.MapGet("/delegates/{delegateId:int}/kitsavailabilities", (HttpContext c, int delegateId, int period) =>
            Locked(() => s.KitsAvailabilities(delegateId, Resolve(s, c, delegateId, false).Country, period)));

        // Contacts, catalog
        api.MapGet("/delegates/{delegateId:int}/contacts", (HttpContext c, int delegateId, short? typeId, string query, int? pageIndex, int? pageSize) =>
            Locked(() => s.ContactsOf(Resolve(s, c, delegateId, true), typeId, query, pageIndex ?? 0, pageSize ?? 50)));
        api.MapGet("/articles", (short? categoryId, short? type, string query, int? pageIndex, int? pageSize) =>
            Locked(() => s.ArticlesOf(categoryId, type, query, pageIndex ?? 0, pageSize ?? 50)));

        // Dashboard
        api.MapGet("/delegates/{delegateId:int}/dashboard", (HttpContext c, int delegateId, int period) =>
            Locked(() => s.Dashboard(Resolve(s, c, delegateId, true), period)));
        api.MapGet("/challenges", (int period) => Locked(() => s.ChallengeInfos(period)));
        api.MapGet("/delegates/{delegateId:int}/vics", (HttpContext c, int delegateId) =>
            Locked(() => s.VicsOf(Resolve(s, c, delegateId, true))));
    }

    /// <summary>Accepts the round-trip format ("o") and the invariant culture's general format.</summary>
    static DateTime? ParseDate(string value)
    {
        if (string.IsNullOrWhiteSpace(value)) return null;
        if (!DateTime.TryParse(value, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.RoundtripKind, out var d))
            throw new ApiError(400, "Bad date");
        return d.Kind == DateTimeKind.Unspecified ? d : DateTime.SpecifyKind(d.ToLocalTime(), DateTimeKind.Unspecified);
    }

    /// <summary>Lets the hosting process keep its own Ctrl+C and shutdown.</summary>
    class PassiveLifetime : IHostLifetime
    {
        /// <summary>
        /// Both members finish at once and hook nothing. Unlike the default ConsoleLifetime, which
        /// stops the application on Ctrl+C or SIGTERM, this lifetime never starts a shutdown
        /// itself.
        /// </summary>
        public Task WaitForStartAsync(CancellationToken cancellationToken) => Task.CompletedTask;
        public Task StopAsync(CancellationToken cancellationToken) => Task.CompletedTask;
    }
}

public record Session(string UserName, List<string> UserIds, string DefaultUserId, bool IsSupport);

/// <summary>The identity server's part: password and refresh-token grants, JWT access tokens.</summary>
public class Tokens
{
    readonly Store _store;
    readonly SymmetricSecurityKey _key;
    readonly JwtSecurityTokenHandler _handler = new() { MapInboundClaims = false };

    public Tokens(Store store)
    {
        _store = store;
        _key = new SymmetricSecurityKey(Encoding.UTF8.GetBytes(store.Settings.SigningKey));
    }

    public async Task<IResult> TokenEndpoint(HttpContext c)
    {
        if (!c.Request.HasFormContentType) return Error(400, "invalid_request", "Form post expected");
        var form = await c.Request.ReadFormAsync();
        string clientId = form["client_id"], secret = form["client_secret"];
        var auth = c.Request.Headers.Authorization.ToString();
        if (auth.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase))
        {
            var pair = Encoding.UTF8.GetString(Convert.FromBase64String(auth.Substring(6).Trim())).Split(':', 2);
            clientId = Uri.UnescapeDataString(pair[0].Replace('+', ' '));
            secret = pair.Length > 1 ? Uri.UnescapeDataString(pair[1].Replace('+', ' ')) : "";
        }
        if (!_store.Settings.Clients.Any(k => k.ClientId == clientId && k.ClientSecret == secret))
            return Error(401, "invalid_client", "Unknown client");

        Login login;
        switch ((string)form["grant_type"])
        {
            case "password":
                string user = form["username"], password = form["password"];
                login = _store.Logins.FirstOrDefault(l => string.Equals(l.UserName, user?.Trim(), StringComparison.OrdinalIgnoreCase) && l.Password == password);
                if (login == null) return Error(400, "invalid_grant", "invalid_username_or_password");
                break;
            case "refresh_token":
                string refresh = form["refresh_token"];
                if (string.IsNullOrEmpty(refresh) || !_store.RefreshTokens.TryRemove(refresh, out var userName))
                    return Error(400, "invalid_grant", "Unknown or used refresh token");
                login = _store.Logins.First(l => l.UserName == userName);
                break;
            default:
                return Error(400, "unsupported_grant_type", "Only password and refresh_token");
        }
        return Results.Json(Issue(login, clientId));
    }

    static IResult Error(int status, string error, string description)
        => Results.Json(new Dictionary<string, string> { ["error"] = error, ["error_description"] = description }, statusCode: status);

    Dictionary<string, object> Issue(Login login, string clientId)
    {
        var s = _store.Settings;
        var now = DateTime.UtcNow;
        var claims = new List<Claim> { new("sub", login.UserName), new("name", login.UserName) };
        claims.AddRange(login.UserIds.Select(u => new Claim("userid", u)));
        claims.Add(new Claim("defaultuserid", login.DefaultUserId));
        if (login.Support) claims.Add(new Claim("victoriapro-support", "true"));
        var credentials = new SigningCredentials(_key, SecurityAlgorithms.HmacSha256);
        var access = new JwtSecurityToken(s.Issuer, s.Audience, claims, now, now.AddSeconds(s.AccessTokenLifetimeSeconds), credentials);
        var id = new JwtSecurityToken(s.Issuer, clientId, new[] { new Claim("sub", login.UserName) }, now, now.AddHours(1), credentials);
        var refresh = Base64UrlEncoder.Encode(RandomNumberGenerator.GetBytes(32));
        _store.RefreshTokens[refresh] = login.UserName;
        // The scope is a fixed string whatever the client asked for, since the form's scope field
        // is never read; a standard OAuth 2.0 token endpoint reports the scope actually granted.
        return new Dictionary<string, object>
        {
            ["access_token"] = _handler.WriteToken(access),
            ["id_token"] = _handler.WriteToken(id),
            ["refresh_token"] = refresh,
            ["expires_in"] = s.AccessTokenLifetimeSeconds,
            ["token_type"] = "Bearer",
            ["scope"] = "openid profile offline_access"
        };
    }

    /// <summary>The session a "Bearer" header carries, or null when missing, forged or expired.</summary>
    public Session Validate(string authorization)
    {
        if (!authorization.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase)) return null;
        var s = _store.Settings;
        try
        {
            // ClockSkew is zero, so a token is refused the moment it expires, whereas
            // TokenValidationParameters by default allows five minutes of leeway.
            var principal = _handler.ValidateToken(authorization.Substring(7).Trim(), new TokenValidationParameters
            {
                ValidIssuer = s.Issuer,
                ValidAudience = s.Audience,
                IssuerSigningKey = _key,
                ClockSkew = TimeSpan.Zero
            }, out _);
            var userName = principal.FindFirst("sub")?.Value;
            if (_store.Logins.All(l => l.UserName != userName)) return null;
            return new Session(userName, principal.FindAll("userid").Select(x => x.Value).ToList(),
                principal.FindFirst("defaultuserid")?.Value, principal.HasClaim(x => x.Type == "victoriapro-support"));
        }
        catch (Exception)
        {
            return null;
        }
    }
}
