// Stand-in for the ABLE back end: the in-memory data (loaded from the JSON data file) and the sign-in sessions.
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace ABLEWeb.StandIn;

/// <summary>
/// Everything the stand-in knows, loaded once from the data file: the AzureFunctions domain configurations
/// and one <see cref="ApiStore"/> per ABLE version.
/// </summary>
public sealed class DataStore
{
    #region Properties

    /// <summary>Domain configuration profiles by host name.</summary>
    public JsonObject Domains { get; }

    /// <summary>The web API data by ABLE version name (ABLE3, ABLE4).</summary>
    public IReadOnlyDictionary<string, ApiStore> Apis { get; }

    #endregion

    private DataStore(JsonObject root, TimeSpan accessTokenLifetime)
    {
        Domains = root["domains"]?.AsObject() ?? new JsonObject();
        Apis = root["apis"]!.AsObject().ToDictionary(x => x.Key, x => new ApiStore(x.Key, x.Value!.AsObject(), accessTokenLifetime), StringComparer.OrdinalIgnoreCase);
    }

    #region Methods

    /// <summary>
    /// Reads the data file; every "<c>xDaysAgo</c>": n property becomes "<c>x</c>": the date n days before now.
    /// </summary>
    public static DataStore Load(string path, TimeSpan accessTokenLifetime)
    {
        JsonNode root = JsonNode.Parse(File.ReadAllText(path), documentOptions: new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true })!;
        ResolveRelativeDates(root, DateTimeOffset.UtcNow);

        return new DataStore(root.AsObject(), accessTokenLifetime);
    }

    private static void ResolveRelativeDates(JsonNode? node, DateTimeOffset now)
    {
        if (node is JsonArray array)
        {
            foreach (JsonNode? item in array)
            {
                ResolveRelativeDates(item, now);
            }
        }
        else if (node is JsonObject obj)
        {
            foreach (KeyValuePair<string, JsonNode?> property in obj.ToList())
            {
                if (property.Key.EndsWith("DaysAgo", StringComparison.Ordinal) && property.Value is JsonValue days)
                {
                    obj.Remove(property.Key);
                    obj[property.Key[..^"DaysAgo".Length]] = now.AddDays(-days.GetValue<double>()).ToString("yyyy-MM-ddTHH:mm:ssZ");
                }
                else
                {
                    ResolveRelativeDates(property.Value, now);
                }
            }
        }
    }

    #endregion
}

/// <summary>
/// The data of one ABLE web API (organisations, users, courses, content...) and its sessions. Callers lock
/// <see cref="Sync"/> around every use, because the JSON nodes are not thread-safe.
/// </summary>
public sealed class ApiStore
{
    #region Fields

    /// <summary>Feature names in the order of the client's feature enum, whose numbers the client reads.</summary>
    private static readonly string[] ABLE3Features = ["News", "ContactDirectory", "SafeguardingDirectory", "Surveys", "Tests", "Customisation", "Tutorials", "AbsenceReporting", "iAcademy", "FormSubmissions", "Accounts", "PushNotifications", "UsersManagement", "ResourceDirectory", "Dashboard", "AdvancedAnalytics", "WebApp"];
    private static readonly string[] ABLE4Features = ["News", "ContactDirectory", "SafeguardingDirectory", "Surveys", "Tests", "Customisation", "Tutorials", "AbsenceReporting", "iAcademy", "FormSubmissions", "Accounts", "PushNotifications", "Integrations", "AuthorityDirectory", "ConcernReporting", "TravelTracker", "NoticeBoards", "NationalDirectory", "WebApp"];

    /// <summary>Organisation properties that only the server sees.</summary>
    private static readonly string[] HiddenOrganisationProperties = ["roles", "features", "stylesheet", "font", "images", "country", "authority", "suspended", "teachHubRoleIds"];

    private readonly TimeSpan AccessTokenLifetime;
    private readonly Dictionary<string, (string UserId, DateTimeOffset Expires)> AccessTokens = new();
    private readonly Dictionary<string, string> RefreshTokens = new();

    #endregion

    #region Properties

    public object Sync { get; } = new();
    public string Version { get; }
    public string ApiKey { get; }
    public JsonObject Root { get; }

    public IEnumerable<JsonObject> Organisations => List("organisations");
    public IEnumerable<JsonObject> Users => List("users");

    #endregion

    public ApiStore(string version, JsonObject root, TimeSpan accessTokenLifetime)
    {
        Version = version;
        Root = root;
        ApiKey = (string)root["apiKey"]!;
        AccessTokenLifetime = accessTokenLifetime;
    }

    #region Data

    /// <summary>The objects of a top-level array of this API's data (an empty list when absent).</summary>
    public IEnumerable<JsonObject> List(string name)
    {
        if (Root[name] is not JsonArray array)
        {
            Root[name] = array = new JsonArray();
        }

        return array.OfType<JsonObject>();
    }

    public JsonArray Array(string name)
    {
        _ = List(name);
        return Root[name]!.AsArray();
    }

    public JsonObject? Organisation(string? code) => Organisations.FirstOrDefault(x => Same(Str(x, "code"), code));

    /// <summary>The organisation's parent, or null for a parent organisation.</summary>
    public JsonObject? Parent(JsonObject organisation) => Organisation(Str(organisation, "parentCode"));

    /// <summary>The organisation codes whose data an organisation sees: its own, then its parent's.</summary>
    public string[] Lineage(string code)
    {
        JsonObject? organisation = Organisation(code);
        string? parent = organisation is null ? null : Str(organisation, "parentCode");

        return parent is null ? [code] : [code, parent];
    }

    /// <summary>A value that an organisation does not set itself comes from its parent.</summary>
    public JsonNode? Inherited(JsonObject organisation, string property) => organisation[property] ?? (Parent(organisation) is JsonObject parent ? Inherited(parent, property) : null);

    /// <summary>The organisation as the client sees it, without the server-only properties.</summary>
    public JsonObject PublicOrganisation(JsonObject organisation)
    {
        JsonObject copy = organisation.DeepClone().AsObject();
        foreach (string property in HiddenOrganisationProperties)
        {
            copy.Remove(property);
        }

        return copy;
    }

    /// <summary>The organisation's feature switches as the client's feature configuration list.</summary>
    public JsonArray Features(JsonObject organisation)
    {
        string[] all = Version.Equals("ABLE3", StringComparison.OrdinalIgnoreCase) ? ABLE3Features : ABLE4Features;
        HashSet<string> enabled = (Inherited(organisation, "features") as JsonArray ?? []).Select(x => (string)x!).ToHashSet(StringComparer.OrdinalIgnoreCase);

        return new JsonArray(all.Select((name, index) => (JsonNode)new JsonObject { ["type"] = index, ["enabled"] = enabled.Contains(name) }).ToArray());
    }

    public IEnumerable<JsonObject> Roles(JsonObject organisation) => (organisation["roles"] as JsonArray ?? []).OfType<JsonObject>();

    /// <summary>A role found by its id or its name, anywhere in this API.</summary>
    public JsonObject? Role(string? idOrName) => string.IsNullOrWhiteSpace(idOrName)
        ? null
        : Organisations.SelectMany(Roles).FirstOrDefault(x => Same(Str(x, "id"), idOrName)) ?? Organisations.SelectMany(Roles).FirstOrDefault(x => Same(Str(x, "name"), idOrName));

    /// <summary>The role as the client sees it (without its PIN code).</summary>
    public static JsonObject PublicRole(JsonObject role) => new() { ["id"] = Str(role, "id"), ["name"] = Str(role, "name"), ["rssFeedName"] = Str(role, "rssFeedName") ?? string.Empty };

    /// <summary>
    /// Whether something restricted by a "roles" list (role ids or names) may be seen by the role; no list
    /// means everyone may, no role means no restriction was asked for.
    /// </summary>
    public bool VisibleTo(JsonObject item, string? role, string property = "roles")
    {
        if (string.IsNullOrWhiteSpace(role) || item[property] is not JsonArray allowed)
        {
            return true;
        }

        JsonObject? known = Role(role);
        return allowed.Select(x => (string?)x).Any(x => Same(x, role) || (known is not null && (Same(x, Str(known, "id")) || Same(x, Str(known, "name")))));
    }

    public JsonObject? User(string? id) => Users.FirstOrDefault(x => Str(x, "id") == id);

    public JsonObject? UserByEmail(string? email) => Users.FirstOrDefault(x => Same(Str(x, "email"), email));

    /// <summary>
    /// The user as the client sees it: without the password, and with each organisation-role pairing
    /// filled in from its organisation and the role its PIN code opens.
    /// </summary>
    public JsonObject PublicUser(JsonObject user)
    {
        JsonObject copy = user.DeepClone().AsObject();
        copy.Remove("password");

        var pairings = new JsonArray();
        foreach (JsonObject pairing in (user["organisations"] as JsonArray ?? []).OfType<JsonObject>())
        {
            JsonObject? organisation = Organisation(Str(pairing, "organisationCode"));
            JsonObject? role = organisation is null ? null : Roles(organisation).FirstOrDefault(x => Str(x, "pinCode") == Str(pairing, "pinCode"));
            if (organisation is not null && role is not null)
            {
                pairings.Add(new JsonObject
                {
                    ["organisationCode"] = Str(organisation, "code"),
                    ["pinCode"] = Str(role, "pinCode"),
                    ["name"] = Str(organisation, "name"),
                    ["imageUrl"] = Str(organisation, "webAppImageUrl"),
                    ["role"] = PublicRole(role),
                });
            }
        }

        copy["organisations"] = pairings;
        return copy;
    }

    #endregion

    #region Sessions

    /// <summary>Starts a session for the user: a new access token (which expires) and refresh token.</summary>
    public (string AccessToken, string RefreshToken) IssueTokens(string userId)
    {
        string access = NewToken();
        string refresh = NewToken();
        AccessTokens[access] = (userId, DateTimeOffset.UtcNow + AccessTokenLifetime);
        RefreshTokens[refresh] = userId;

        return (access, refresh);
    }

    /// <summary>
    /// The user id that an access token was issued to, or an error: unknown token, or expired when
    /// <paramref name="allowExpired"/> is false.
    /// </summary>
    public string? CheckAccessToken(string? token, bool allowExpired, out string? error)
    {
        error = null;
        if (string.IsNullOrWhiteSpace(token) || !AccessTokens.TryGetValue(token, out var session) || User(session.UserId) is null)
        {
            error = "Invalid access token.";
            return null;
        }

        if (!allowExpired && session.Expires <= DateTimeOffset.UtcNow)
        {
            error = "Access token expired.";
            return null;
        }

        return session.UserId;
    }

    /// <summary>
    /// A new pair of tokens for a user's refresh token; null when it is not theirs. The used refresh token
    /// stays valid until the session ends, as the app refreshes once for each request that got a 401 and
    /// a page sends several of them at once.
    /// </summary>
    public (string AccessToken, string RefreshToken)? Refresh(string userId, string? refreshToken)
    {
        if (refreshToken is null || !RefreshTokens.TryGetValue(refreshToken, out string? owner) || owner != userId)
        {
            return null;
        }

        return IssueTokens(userId);
    }

    /// <summary>Ends every session of the user.</summary>
    public void RevokeTokens(string userId)
    {
        foreach (string token in AccessTokens.Where(x => x.Value.UserId == userId).Select(x => x.Key).ToList())
        {
            AccessTokens.Remove(token);
        }

        foreach (string token in RefreshTokens.Where(x => x.Value == userId).Select(x => x.Key).ToList())
        {
            RefreshTokens.Remove(token);
        }
    }

    private static string NewToken() => Convert.ToHexString(RandomNumberGenerator.GetBytes(24)).ToLowerInvariant();

    #endregion

    #region Helpers

    public static string? Str(JsonNode? node, string property) => node?[property] is JsonValue value && value.TryGetValue(out string? text) ? text : node?[property]?.ToString();

    public static bool Same(string? a, string? b) => a is not null && b is not null && string.Equals(a, b, StringComparison.OrdinalIgnoreCase);

    #endregion
}
