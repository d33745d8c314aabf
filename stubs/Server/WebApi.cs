// Stand-in for the ABLE back end: the web API endpoints that each ABLE version (ABLE3, ABLE4) answers at the root of its port.
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using static ABLEWeb.StandIn.ApiStore;

namespace ABLEWeb.StandIn;

/// <summary>
/// The web API endpoints, the same paths for every ABLE version; each request works on the data of the
/// version whose port it came in on.
/// </summary>
public static class WebApi
{
    public static void MapWebApi(this RouteGroupBuilder api)
    {
        MapAccount(api);
        MapOrganisations(api);
        MapLayout(api);
        MapCourses(api);
        MapContent(api);
    }

    #region Account

    private static void MapAccount(RouteGroupBuilder api)
    {
        api.MapPost("appuser/login", (HttpRequest http) => Call.HandleAsync(http, c =>
        {
            JsonObject? user = c.Store.UserByEmail(c.Text("email"));

            return c.CheckApiKey()
                ?? (user is null || Str(user, "password") != c.Text("password") || !Same(Str(user, "domainParentOrganisationCode"), c.Text("parentOrganisationCode"))
                    ? Program.Error(401, "Incorrect email or password.")
                    : c.SignIn(user));
        }));

        api.MapPost("appuser/createappuser", (HttpRequest http) => Call.HandleAsync(http, c =>
        {
            if (c.CheckApiKey() is IResult denied)
            {
                return denied;
            }

            string? name = c.Text("name"), email = c.Text("email"), password = c.Text("password"), code = c.Text("parentOrganisationCode");
            JsonObject? organisation = c.Store.Organisation(code);
            if (string.IsNullOrWhiteSpace(name) || string.IsNullOrWhiteSpace(email) || string.IsNullOrWhiteSpace(password))
            {
                return Program.Error(400, "Name, email and password are required.");
            }

            if (organisation is null || Str(organisation, "parentCode") is not null)
            {
                return Program.Error(400, "Unknown organisation.");
            }

            if (c.Store.UserByEmail(email) is not null)
            {
                return Program.Error(409, "An account with this email address already exists.");
            }

            var user = new JsonObject
            {
                ["id"] = Guid.NewGuid().ToString(),
                ["name"] = name.Trim(),
                ["email"] = email.Trim(),
                ["password"] = password,
                ["domainParentOrganisationCode"] = Str(organisation, "code"),
                ["createdTime"] = DateTimeOffset.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ"),
                ["organisations"] = new JsonArray(),
            };
            c.Store.Array("users").Add(user);

            return c.SignIn(user);
        }));

        // The old access token may have expired (that is why the client refreshes); it must still be one
        // this server issued, and the refresh token must be the one issued to the same user.
        api.MapGet("api/login/refresh", (HttpRequest http) => Call.Handle(http, c =>
        {
            if (c.CheckApiKey() is IResult denied)
            {
                return denied;
            }

            string? userId = c.Store.CheckAccessToken(c.BearerToken(), allowExpired: true, out string? error);
            var tokens = userId is null ? null : c.Store.Refresh(userId, http.Headers["X-Refresh-Token"].FirstOrDefault()?.Trim());
            if (tokens is null)
            {
                return Program.Error(401, error ?? "Invalid refresh token.");
            }

            http.HttpContext.Response.Headers["X-Refresh-Token"] = tokens.Value.RefreshToken;
            http.HttpContext.Response.Headers.Authorization = $"Bearer {tokens.Value.AccessToken}";
            return Results.Ok();
        }));

        api.MapDelete("appuser/deleteappuser/{userId}", (HttpRequest http, string userId) => Call.Handle(http, c => c.Authenticate(userId, out JsonObject user) ?? DeleteUser(c.Store, user)));

        api.MapPost("resetpassword/apps/request", (HttpRequest http) => Call.HandleAsync(http, c =>
        {
            JsonObject? user = c.Store.UserByEmail(c.Text("email"));
            if (user is null || (c.Text("parentOrganisationCode") is string code && !Same(code, Str(user, "domainParentOrganisationCode"))))
            {
                return Program.Error(404, "No account was found with that email address.");
            }

            c.Store.Array("passwordResetRequests").Add(new JsonObject
            {
                ["email"] = Str(user, "email"),
                ["requestedTime"] = DateTimeOffset.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ"),
            });
            return c.Json(new JsonObject { ["message"] = "A password reset email has been sent." });
        }));

        api.MapPost("appuser/addschool/{userId}", (HttpRequest http, string userId) => Call.HandleAsync(http, c =>
        {
            if (c.Authenticate(userId, out JsonObject user) is IResult denied)
            {
                return denied;
            }

            JsonObject? organisation = c.Store.Organisation(c.Text("organisationCode"));
            string parent = Str(user, "domainParentOrganisationCode")!;
            if (organisation is null || !(Same(Str(organisation, "code"), parent) || Same(Str(organisation, "parentCode"), parent)))
            {
                return Program.Error(404, "Unknown organisation.");
            }

            JsonObject? role = c.Store.Roles(organisation).FirstOrDefault(x => !string.IsNullOrEmpty(c.Text("pinCode")) && Str(x, "pinCode") == c.Text("pinCode"));
            if (role is null)
            {
                return Program.Error(400, "Invalid code.");
            }

            JsonArray pairings = user["organisations"] as JsonArray ?? (JsonArray)(user["organisations"] = new JsonArray());
            if (pairings.OfType<JsonObject>().Any(x => Same(Str(x, "organisationCode"), Str(organisation, "code")) && Str(x, "pinCode") == Str(role, "pinCode")))
            {
                return Program.Error(409, "You already have this role.");
            }

            pairings.Add(new JsonObject { ["organisationCode"] = Str(organisation, "code"), ["pinCode"] = Str(role, "pinCode") });
            return c.Json(new JsonObject { ["appUser"] = c.Store.PublicUser(user) });
        }));

        api.MapPost("appuser/removeschool/{userId}", (HttpRequest http, string userId) => Call.HandleAsync(http, c =>
        {
            if (c.Authenticate(userId, out JsonObject user) is IResult denied)
            {
                return denied;
            }

            JsonArray pairings = user["organisations"] as JsonArray ?? [];
            JsonObject? pairing = pairings.OfType<JsonObject>().FirstOrDefault(x => Same(Str(x, "organisationCode"), c.Text("organisationCode")) && Str(x, "pinCode") == c.Text("pinCode"));
            if (pairing is null)
            {
                return Program.Error(404, "You do not have this role.");
            }

            pairings.Remove(pairing);
            return c.Json(new JsonObject { ["appUser"] = c.Store.PublicUser(user) });
        }));

        api.MapGet("pushnotifications/unseen", (HttpRequest http) => Call.Handle(http, c => c.Authenticate(null, out JsonObject user)
            ?? c.Json(Strip(c.Store.List("notifications").Where(x => Str(x, "userId") == Str(user, "id") && x["seen"]?.GetValue<bool>() != true), "userId", "seen"))));

        api.MapPatch("pushnotifications/seen", (HttpRequest http) => Call.HandleAsync(http, c =>
        {
            if (c.Authenticate(null, out JsonObject user) is IResult denied)
            {
                return denied;
            }

            HashSet<string> ids = (c.Body["ids"] as JsonArray ?? []).Select(x => x?.ToString() ?? string.Empty).ToHashSet();
            foreach (JsonObject notification in c.Store.List("notifications").Where(x => Str(x, "userId") == Str(user, "id") && ids.Contains(Str(x, "id")!)))
            {
                notification["seen"] = true;
            }

            return Results.NoContent();
        }));
    }

    /// <summary>Removes the user with everything kept for them, and ends their sessions.</summary>
    private static IResult DeleteUser(ApiStore store, JsonObject user)
    {
        string id = Str(user, "id")!;
        store.Array("users").Remove(user);
        foreach (string list in new[] { "progress", "results", "notifications" })
        {
            foreach (JsonObject item in store.List(list).Where(x => Str(x, "userId") == id).ToList())
            {
                store.Array(list).Remove(item);
            }
        }

        store.RevokeTokens(id);
        return Results.NoContent();
    }

    #endregion

    #region Organisations, features and directories

    private static void MapOrganisations(RouteGroupBuilder api)
    {
        api.MapGet("organisations/parents", (HttpRequest http, string? feature) => Call.Handle(http, c => c.Json(Identifiers(c.Store.Organisations
            .Where(x => Str(x, "parentCode") is null && (feature is null || (x["features"] as JsonArray ?? []).Any(f => Same((string?)f, feature))))))));

        api.MapGet("organisations/metadata/{parentCode}", (HttpRequest http, string parentCode, string? includeParentOrgs, string? includeAuthorityOrgs, string? includeSuspended) => Call.Handle(http, c =>
        {
            JsonObject? parent = c.Store.Organisation(parentCode);
            return parent is null ? Program.Error(404, "Unknown organisation.") : c.Json(Identifiers(c.Store.Organisations.Where(x =>
                (Same(Str(x, "parentCode"), parentCode) || (x == parent && IsTrue(includeParentOrgs)))
                && (x["authority"]?.GetValue<bool>() != true || IsTrue(includeAuthorityOrgs))
                && (x["suspended"]?.GetValue<bool>() != true || IsTrue(includeSuspended)))));
        }));

        api.MapGet("organisations/{org}", (HttpRequest http, string org) => Call.Handle(http, c => c.WithOrganisation(org, o => c.Json(c.Store.PublicOrganisation(o)))));

        api.MapGet("organisations/{org}/standalone", (HttpRequest http, string org) => Call.Handle(http, c => c.WithOrganisation(org, o =>
            Results.Text((!c.Store.Organisations.Any(x => Same(Str(x, "parentCode"), org))).ToString().ToLowerInvariant(), "text/plain"))));

        api.MapGet("organisations/{org}/country", (HttpRequest http, string org) => Call.Handle(http, c => c.WithOrganisation(org, o =>
            c.Store.Inherited(o, "country") is JsonNode country ? Results.Text(country.ToString(), "text/plain") : Program.Error(404, "No country for this organisation."))));

        api.MapGet("organisations/{org}/integrations", (HttpRequest http, string org) => Call.Handle(http, c => c.Authenticate(null, out _)
            ?? c.WithOrganisation(org, o => c.Json(c.Store.Features(o)))));

        api.MapGet("organisations/{org}/teach-hub-enabled", (HttpRequest http, string org, string? roleId) => Call.Handle(http, c => c.WithOrganisation(org, o =>
            Results.Text((c.Store.Inherited(o, "teachHubRoleIds") is JsonArray roles && roles.Any(x => Same((string?)x, roleId))).ToString().ToLowerInvariant(), "text/plain"))));

        api.MapGet("organisations/{org}/directory/viewable-types", (HttpRequest http, string org, string? roleId, string? parentCode) => Call.Handle(http, c =>
        {
            var types = new JsonObject();
            foreach (JsonObject directory in Directories(c.Store, org, parentCode, null).Where(x => c.Store.VisibleTo(x, roleId)))
            {
                types[Str(directory, "type")!] ??= Str(directory, "title");
            }

            return c.Json(types);
        }));

        api.MapGet("organisations/{org}/directory", (HttpRequest http, string org, string? directoryType, string? parentCode, string? roleId) => Call.Handle(http, c =>
        {
            List<JsonObject> directories = Directories(c.Store, org, parentCode, directoryType).ToList();
            if (!string.IsNullOrEmpty(directoryType) && directories.Count > 0 && !directories.Any(x => c.Store.VisibleTo(x, roleId)))
            {
                return Program.Error(403, "This directory is not available to your role.");
            }

            return c.Json(new JsonArray(directories.Where(x => c.Store.VisibleTo(x, roleId))
                .SelectMany(x => (x["items"] as JsonArray ?? []).OfType<JsonObject>())
                .Where(x => c.Store.VisibleTo(x, roleId, "visibleTo"))
                .Select(x => x.DeepClone()).ToArray()));
        }));

        api.MapGet("organisations/{org}/directory/styling", (HttpRequest http, string org, string? directoryType, string? parentCode) => Call.Handle(http, c =>
            Directories(c.Store, org, parentCode, directoryType).FirstOrDefault()?["styling"] is JsonNode styling
                ? c.Json(styling)
                : Program.Error(404, "No styling for this directory.")));

        api.MapGet("feeds/consolidated/{org}", (HttpRequest http, string org, string? roleName) => Call.Handle(http, c =>
        {
            // The role is looked up among the organisation's own roles and its children's.
            JsonObject? role = c.Store.Organisations.Where(x => Same(Str(x, "code"), org) || Same(Str(x, "parentCode"), org))
                .SelectMany(c.Store.Roles).FirstOrDefault(x => Same(Str(x, "name"), roleName));
            string? feed = role is null ? null : Str(role, "rssFeedName");

            return role is null ? Program.Error(404, "Unknown role.")
                : c.Json(string.IsNullOrWhiteSpace(feed) ? new JsonArray() : c.Store.Root["feeds"]?[feed] ?? new JsonArray());
        }));

        api.MapGet("surveys/{org}", (HttpRequest http, string org, string? includeTags, string? role) => Call.Handle(http, c =>
            c.Json(Strip(InLineage(c.Store, "surveys", org).Where(x => c.Store.VisibleTo(x, role)), IsTrue(includeTags) ? ["organisationCode", "roles"] : ["organisationCode", "roles", "organisationDetails"]))));
    }

    /// <summary>
    /// The directories an organisation sees (its own, its parent's or the given parent's), of one type
    /// when a type is given.
    /// </summary>
    private static IEnumerable<JsonObject> Directories(ApiStore store, string org, string? parentCode, string? type)
    {
        string[] codes = store.Lineage(org).Append(parentCode ?? string.Empty).Distinct(StringComparer.OrdinalIgnoreCase).ToArray();

        return codes.SelectMany(code => store.List("directories").Where(x => Same(Str(x, "organisationCode"), code)))
            .Where(x => string.IsNullOrEmpty(type) || Same(Str(x, "type"), type));
    }

    private static JsonArray Identifiers(IEnumerable<JsonObject> organisations) =>
        new(organisations.Select(x => (JsonNode)new JsonObject { ["code"] = Str(x, "code"), ["name"] = Str(x, "name"), ["isPublic"] = x["isPublic"]?.GetValue<bool>() ?? false }).ToArray());

    #endregion

    #region Layout and news

    private static void MapLayout(RouteGroupBuilder api)
    {
        api.MapGet("organisations/{org}/stylesheet", (HttpRequest http, string org) => Call.Handle(http, c => c.WithOrganisation(org, o =>
            Results.Text(c.Store.Inherited(o, "stylesheet")?.ToString() ?? string.Empty, "text/css"))));

        api.MapGet("organisations/{org}/font", (HttpRequest http, string org) => Call.Handle(http, c => c.WithOrganisation(org, o =>
            c.Json(c.Store.Inherited(o, "font") ?? new JsonObject { ["faces"] = new JsonArray() }))));

        api.MapGet("organisations/{org}/images/{imageId}", (HttpRequest http, string org, string imageId) => Call.Handle(http, c => c.WithOrganisation(org, o =>
            c.Store.Inherited(o, "images")?[imageId] is JsonNode url ? Results.Text(c.Resolve(url.ToString()), "text/plain") : Program.Error(404, $"No image \"{imageId}\"."))));

        api.MapGet("organisations/{org}/carousels/groups/{groupId}", (HttpRequest http, string org, string groupId, string? roleId) => Call.Handle(http, c =>
            c.Json(new JsonArray(InLineage(c.Store, "carousels", org).Where(x => Same(Str(x, "group"), groupId)).Select(x => (JsonNode)Carousel(c.Store, x, roleId)).ToArray()))));

        // A carousel that is not set up is an empty one, so a page simply shows none.
        api.MapGet("organisations/{org}/carousels/{carouselId}", (HttpRequest http, string org, string carouselId, string? roleId) => Call.Handle(http, c =>
            c.Json(InLineage(c.Store, "carousels", org).FirstOrDefault(x => Same(Str(x, "id"), carouselId)) is JsonObject carousel
                ? Carousel(c.Store, carousel, roleId)
                : new JsonObject { ["id"] = carouselId, ["items"] = new JsonArray() })));

        api.MapGet("news/{org}/categories", (HttpRequest http, string org) => Call.Handle(http, c =>
            c.Json(new JsonArray(InLineage(c.Store, "news", org).SelectMany(x => (x["categories"] as JsonArray ?? []).Select(y => (string)y!))
                .Distinct(StringComparer.OrdinalIgnoreCase).Order().Select(x => (JsonNode)x).ToArray()))));

        api.MapGet("news/{org}/articles", (HttpRequest http, string org, string? parentCode, string? role) => Call.Handle(http, c =>
            c.Json(new JsonArray(InLineage(c.Store, "news", org, parentCode).Where(x => c.Store.VisibleTo(x, role))
                .Select(x => (JsonNode)new JsonObject { ["id"] = Str(x, "id"), ["title"] = Str(x, "title"), ["categories"] = x["categories"]?.DeepClone(), ["author"] = Str(x, "author"), ["publishDate"] = Str(x, "publishDate") })
                .ToArray()))));

        api.MapGet("news/articles/{articleId}", (HttpRequest http, string articleId) => Call.Handle(http, c =>
            c.Store.List("news").FirstOrDefault(x => Str(x, "id") == articleId) is JsonObject article
                ? c.Json(Strip([article], "organisationCode", "roles")[0])
                : Program.Error(404, "Article not found.")));
    }

    /// <summary>The carousel with the items the role may see.</summary>
    private static JsonObject Carousel(ApiStore store, JsonObject carousel, string? roleId) => new()
    {
        ["id"] = Str(carousel, "id"),
        ["items"] = Strip((carousel["items"] as JsonArray ?? []).OfType<JsonObject>().Where(x => store.VisibleTo(x, roleId)), "roles"),
    };

    #endregion

    #region Courses, progress and tests

    private static void MapCourses(RouteGroupBuilder api)
    {
        api.MapGet("courses/organisations/{org}", (HttpRequest http, string org, string? excludeStories) => Call.Handle(http, c =>
            c.Json(Owned(c.Store, "courses", org).Where(x => !IsTrue(excludeStories) || x["story"]?.GetValue<bool>() != true))));

        api.MapGet("courses/groups/organisations/{org}", (HttpRequest http, string org) => Call.Handle(http, c => c.Json(Owned(c.Store, "courseGroups", org))));

        api.MapGet("courses/organisations/{org}/{courseGroup}/total-quiz-questions", (HttpRequest http, string org, string courseGroup) => Call.Handle(http, c =>
            Owned(c.Store, "courseGroups", org).FirstOrDefault(x => Same(Str(x, "groupKey"), courseGroup))?["totalQuizQuestions"] is JsonNode total
                ? Results.Text(total.ToString(), "text/plain")
                : Program.Error(404, "No total of quiz questions for this course group.")));

        api.MapGet("courses/progression", (HttpRequest http, string? courseGroup, string? courseCode, string? role) => Call.Handle(http, c =>
            c.Authenticate(null, out JsonObject user) ?? c.Json(Progress(c.Store, Str(user, "id")!, courseGroup, courseCode, role))));

        api.MapPut("courses/progression", (HttpRequest http) => Call.HandleAsync(http, c =>
        {
            if (c.Authenticate(null, out JsonObject user) is IResult denied)
            {
                return denied;
            }

            string? courseCode = c.Text("courseCode"), moduleCode = c.Text("moduleCode"), role = c.Text("role"), courseGroup = c.Text("courseGroup");
            JsonObject? module = Module(c.Store, courseCode, moduleCode);
            if (module is null)
            {
                return Program.Error(404, "Unknown course or module.");
            }

            if (string.IsNullOrWhiteSpace(role))
            {
                return Program.Error(400, "A role is required.");
            }

            string userId = Str(user, "id")!;
            JsonObject? item = c.Store.List("progress").FirstOrDefault(x => Str(x, "userId") == userId && Same(Str(x, "courseCode"), courseCode));
            if (item is null)
            {
                item = new JsonObject { ["userId"] = userId, ["courseGroup"] = courseGroup, ["courseCode"] = courseCode, ["progress"] = new JsonArray() };
                c.Store.Array("progress").Add(item);
            }

            JsonArray modules = item["progress"]!.AsArray();
            JsonObject? moduleProgress = modules.OfType<JsonObject>().FirstOrDefault(x => Same(Str(x, "moduleCode"), moduleCode) && Same(Str(x, "role"), role));
            if (moduleProgress is null)
            {
                modules.Add(moduleProgress = new JsonObject { ["moduleCode"] = moduleCode, ["role"] = role });
            }

            List<string> completed = (c.Body["completedPages"] as JsonArray ?? []).Select(x => x?.ToString() ?? string.Empty).Where(x => x.Length > 0).Distinct(StringComparer.OrdinalIgnoreCase).ToList();
            moduleProgress["completedPages"] = new JsonArray(completed.Select(x => (JsonNode)x).ToArray());
            moduleProgress["completed"] = PagesFor(module, role).All(page => completed.Any(x => Same(Squash(x), Squash(page))));
            item["lastRead"] = DateTimeOffset.UtcNow.ToString("o");

            return c.Json(Progress(c.Store, userId, null, courseCode, null).FirstOrDefault() ?? new JsonObject { ["progress"] = new JsonArray() });
        }));

        api.MapGet("courses/{code}", (HttpRequest http, string code) => Call.Handle(http, c =>
            c.Store.List("courses").FirstOrDefault(x => Same(Str(x, "code"), code)) is JsonObject course ? c.Json(course) : Program.Error(404, "Course not found.")));

        api.MapGet("organisations/{org}/results/{userId}", (HttpRequest http, string org, string userId, string? role) => Call.Handle(http, c =>
            c.Json(Strip(c.Store.List("results").Where(x => Str(x, "userId") == userId && (string.IsNullOrWhiteSpace(role) || Same(Str(x, "role"), role))), "userId", "role", "organisationCode"))));

        api.MapPost("appuser/{org}/{userId}/results", (HttpRequest http, string org, string userId) => Call.HandleAsync(http, c =>
            c.Authenticate(userId, out _) ?? SubmitTest(c, org, userId)));

        api.MapGet("stories/{org}/exist", (HttpRequest http, string org, string? role) => Call.Handle(http, c =>
            Results.Text(Stories(c.Store, org, role).Any().ToString().ToLowerInvariant(), "text/plain")));

        api.MapGet("stories/{org}", (HttpRequest http, string org, string? role) => Call.Handle(http, c => c.Json(Stories(c.Store, org, role))));
    }

    /// <summary>
    /// Scores a digital test attempt against the right answers of its questions document and the pass
    /// mark, and keeps the result.
    /// </summary>
    private static IResult SubmitTest(Call c, string org, string userId)
    {
        string? courseCode = c.Text("courseCode"), moduleCode = c.Text("moduleCode"), role = c.Text("role");
        JsonObject? course = c.Store.List("courses").FirstOrDefault(x => Same(Str(x, "code"), courseCode));
        JsonObject? module = Module(c.Store, courseCode, moduleCode);
        JsonObject? item = (module?["tests"] as JsonArray ?? []).OfType<JsonObject>().Where(x => Str(x, "type") is "Digital" or "Test")
            .SelectMany(x => (x["contentItems"] as JsonArray ?? []).OfType<JsonObject>()).FirstOrDefault(x => Same(Str(x, "role"), role));
        JsonObject? questions = item is null ? null : c.Store.Root["questions"]?[Str(item, "questionsUrl")!.Split('/')[^1]] as JsonObject;
        if (course is null || questions?["passMark"] is null)
        {
            return Program.Error(404, "No digital test with a pass mark for this course, module and role.");
        }

        List<string?> rightAnswers = (questions["digitalTestQuestions"] as JsonArray ?? []).Select(x => Str(x, "rightAnswer")).ToList();
        List<string?> answers = (c.Body["answers"] as JsonArray ?? []).Select(x => x?.ToString()).ToList();
        if (answers.Count != rightAnswers.Count || answers.Any(string.IsNullOrWhiteSpace))
        {
            return Program.Error(400, "Please answer every question.");
        }

        int score = rightAnswers.Count == 0 ? 0 : rightAnswers.Where((right, i) => Same(right?.Trim(), answers[i]?.Trim())).Count() * 100 / rightAnswers.Count;
        var result = new JsonObject
        {
            ["userId"] = userId,
            ["organisationCode"] = org,
            ["role"] = role,
            ["course"] = Str(course, "code"),
            ["module"] = moduleCode,
            ["courseName"] = Str(course, "name"),
            ["score"] = score,
            ["passed"] = score >= questions["passMark"]!.GetValue<int>(),
            ["isCpd"] = course["isCpd"]?.GetValue<bool>() ?? false,
            ["submitTime"] = DateTimeOffset.UtcNow.ToString("o"),
        };
        c.Store.Array("results").Add(result);

        return c.Json(new JsonObject { ["results"] = Strip([result], "userId", "role", "organisationCode") });
    }

    /// <summary>The user's progress grouped by course group, narrowed by the filters that are given.</summary>
    private static JsonArray Progress(ApiStore store, string userId, string? courseGroup, string? courseCode, string? role)
    {
        var groups = store.List("progress")
            .Where(x => Str(x, "userId") == userId && (string.IsNullOrWhiteSpace(courseGroup) || Same(Str(x, "courseGroup"), courseGroup)) && (string.IsNullOrWhiteSpace(courseCode) || Same(Str(x, "courseCode"), courseCode)))
            .Select(x =>
            {
                JsonObject copy = x.DeepClone().AsObject();
                copy.Remove("userId");
                copy["progress"] = new JsonArray((x["progress"] as JsonArray ?? []).OfType<JsonObject>().Where(m => string.IsNullOrWhiteSpace(role) || Same(Str(m, "role"), role)).Select(m => m.DeepClone()).ToArray());
                return copy;
            })
            .Where(x => x["progress"]!.AsArray().Count > 0)
            .GroupBy(x => Str(x, "courseGroup") ?? string.Empty, StringComparer.OrdinalIgnoreCase);

        return new JsonArray(groups.Select(g => (JsonNode)new JsonObject { ["courseGroup"] = g.Key, ["progress"] = new JsonArray(g.Select(x => (JsonNode)x).ToArray()) }).ToArray());
    }

    private static JsonObject? Module(ApiStore store, string? courseCode, string? moduleCode) =>
        (store.List("courses").FirstOrDefault(x => Same(Str(x, "code"), courseCode))?["modules"] as JsonArray ?? []).OfType<JsonObject>().FirstOrDefault(x => Same(Str(x, "code"), moduleCode));

    /// <summary>The titles of the module's pages that have content for the role.</summary>
    private static IEnumerable<string> PagesFor(JsonObject module, string role) => (module["pages"] as JsonArray ?? []).OfType<JsonObject>()
        .Where(page => (page["contentItems"] as JsonArray ?? []).Any(x => Same(Str(x, "role"), role)))
        .Select(page => Str(page, "title") ?? string.Empty);

    /// <summary>The organisation's stories (courses marked as stories) with content for the role.</summary>
    private static IEnumerable<JsonObject> Stories(ApiStore store, string org, string? role) => Owned(store, "courses", org)
        .Where(x => x["story"]?.GetValue<bool>() == true)
        .Where(x => string.IsNullOrWhiteSpace(role) || (x["modules"] as JsonArray ?? []).OfType<JsonObject>().Any(m => PagesFor(m, role).Any()));

    /// <summary>Items of a top-level list owned (ownerCode) by the organisation or its parent.</summary>
    private static IEnumerable<JsonObject> Owned(ApiStore store, string list, string org) => InLineage(store, list, org, null, "ownerCode");

    private static string Squash(string text) => string.Join(' ', text.Split(' ', StringSplitOptions.RemoveEmptyEntries));

    #endregion

    #region Content

    private static void MapContent(RouteGroupBuilder api)
    {
        // Pages shown in the app's frames (course pages, story chapters, news articles) and attachments.
        api.MapGet("content/{id}", (HttpRequest http, string id) => Call.Handle(http, c =>
        {
            if (c.Store.Root["content"]?[id] is not JsonNode content)
            {
                return Program.Error(404, "Content not found.");
            }

            string type = Path.GetExtension(id) == ".txt" ? "text/plain" : "text/html";
            return Results.Text(type == "text/html" ? content.ToString().Replace("~/", c.Resolve("~/")) : content.ToString(), type, Encoding.UTF8);
        }));

        // Question documents; the right answers of digital tests stay on the server.
        api.MapGet("questions/{id}", (HttpRequest http, string id) => Call.Handle(http, c =>
        {
            if (c.Store.Root["questions"]?[id] is not JsonObject questions)
            {
                return Program.Error(404, "Questions not found.");
            }

            JsonObject copy = questions.DeepClone().AsObject();
            foreach (JsonObject question in (copy["digitalTestQuestions"] as JsonArray ?? []).OfType<JsonObject>())
            {
                question.Remove("rightAnswer");
            }

            return c.Json(copy);
        }));
    }

    #endregion

    #region Helpers

    /// <summary>Items of a top-level list that belong (organisationCode) to the organisation, its parent or the given parent.</summary>
    private static IEnumerable<JsonObject> InLineage(ApiStore store, string list, string org, string? parentCode = null, string property = "organisationCode")
    {
        string[] codes = store.Lineage(org).Append(parentCode ?? string.Empty).Distinct(StringComparer.OrdinalIgnoreCase).ToArray();
        return store.List(list).Where(x => codes.Any(code => Same(Str(x, property), code)));
    }

    /// <summary>Copies of the items without the server-only properties.</summary>
    private static JsonArray Strip(IEnumerable<JsonObject> items, params string[] properties) => new(items.Select(x =>
    {
        JsonObject copy = x.DeepClone().AsObject();
        foreach (string property in properties)
        {
            copy.Remove(property);
        }

        return (JsonNode)copy;
    }).ToArray());

    private static bool IsTrue(string? value) => bool.TryParse(value, out bool result) && result;

    #endregion
}

/// <summary>
/// One request to a web API: the data of its version (locked while the request runs), its JSON body,
/// and the ways to answer.
/// </summary>
internal sealed class Call
{
    private static readonly JsonNodeOptions BodyOptions = new() { PropertyNameCaseInsensitive = true };

    private readonly HttpContext Http;

    private Call(HttpContext http, ApiStore store, JsonObject body)
    {
        Http = http;
        Store = store;
        Body = body;
    }

    #region Properties

    public ApiStore Store { get; }
    public JsonObject Body { get; }

    #endregion

    #region Handling

    public static IResult Handle(HttpRequest request, Func<Call, IResult> handler) => Run(request.HttpContext, new JsonObject(), handler);

    public static async Task<IResult> HandleAsync(HttpRequest request, Func<Call, IResult> handler)
    {
        JsonObject body;
        try
        {
            body = await JsonNode.ParseAsync(request.Body, BodyOptions) as JsonObject ?? new JsonObject(BodyOptions);
        }
        catch (JsonException)
        {
            return Program.Error(400, "The request body is not valid JSON.");
        }

        return Run(request.HttpContext, body, handler);
    }

    private static IResult Run(HttpContext http, JsonObject body, Func<Call, IResult> handler)
    {
        ApiStore store = http.RequestServices.GetRequiredService<DataStore>().Apis[Program.ServiceOf(http)!];
        lock (store.Sync)
        {
            return handler(new Call(http, store, body));
        }
    }

    #endregion

    #region Checks

    public string? Text(string property) => ApiStore.Str(Body, property);

    public IResult? CheckApiKey() => Http.Request.Query["apiKey"] == Store.ApiKey ? null : Program.Error(401, "Invalid API key.");

    /// <summary>The bearer token of the request, trimmed (the client may send "Bearer  abc").</summary>
    public string? BearerToken()
    {
        string? header = Http.Request.Headers.Authorization.FirstOrDefault()?.Trim();
        return header is not null && header.StartsWith("Bearer", StringComparison.OrdinalIgnoreCase) ? header["Bearer".Length..].Trim() : null;
    }

    /// <summary>
    /// Null when the request carries a valid, unexpired access token (of the given user, when one is
    /// given); otherwise the error to answer.
    /// </summary>
    public IResult? Authenticate(string? userId, out JsonObject user)
    {
        user = null!;
        string? tokenUser = Store.CheckAccessToken(BearerToken(), allowExpired: false, out string? error);
        if (tokenUser is null)
        {
            return Program.Error(401, error!);
        }

        if (userId is not null && tokenUser != userId)
        {
            return Program.Error(403, "You may only change your own account.");
        }

        user = Store.User(tokenUser)!;
        return null;
    }

    public IResult WithOrganisation(string code, Func<JsonObject, IResult> then) =>
        Store.Organisation(code) is JsonObject organisation ? then(organisation) : Program.Error(404, $"Unknown organisation \"{code}\".");

    #endregion

    #region Answers

    /// <summary>Signs the user in: the LoginSuccessDto with a new pair of tokens.</summary>
    public IResult SignIn(JsonObject user)
    {
        var (access, refresh) = Store.IssueTokens(ApiStore.Str(user, "id")!);
        return Json(new JsonObject { ["appUser"] = Store.PublicUser(user), ["accessToken"] = access, ["refreshToken"] = refresh });
    }

    public IResult Json(IEnumerable<JsonObject> items) => Json(new JsonArray(items.Select(x => (JsonNode)x.DeepClone()).ToArray()));

    /// <summary>Answers JSON, with every "~/" URL of the data made absolute on this server's address.</summary>
    public IResult Json(JsonNode? node) => Results.Text(ResolveUrls(node?.DeepClone())?.ToJsonString() ?? "null", "application/json");

    public string Resolve(string url) => url.StartsWith("~/", StringComparison.Ordinal) ? $"{Http.Request.Scheme}://{Http.Request.Host}/{url[2..]}" : url;

    private JsonNode? ResolveUrls(JsonNode? node)
    {
        switch (node)
        {
            case JsonArray array:
                for (int i = 0; i < array.Count; i++)
                {
                    if (array[i] is JsonValue value && value.TryGetValue(out string? text) && text.StartsWith("~/", StringComparison.Ordinal))
                    {
                        array[i] = Resolve(text);
                    }
                    else
                    {
                        ResolveUrls(array[i]);
                    }
                }

                break;
            case JsonObject obj:
                foreach (KeyValuePair<string, JsonNode?> property in obj.ToList())
                {
                    if (property.Value is JsonValue value && value.TryGetValue(out string? text) && text.StartsWith("~/", StringComparison.Ordinal))
                    {
                        obj[property.Key] = Resolve(text);
                    }
                    else
                    {
                        ResolveUrls(property.Value);
                    }
                }

                break;
        }

        return node;
    }

    #endregion
}
