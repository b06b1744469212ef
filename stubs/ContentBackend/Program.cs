// Stand-in for the content backend: the profile/HAL JSON API that TORDENIAEndpointsService calls (accounts,
// profile, translations, promotions, covers, editions, articles, kiosk files, search, vouchers, purchases,
// push tokens, crash logs) and the files it links to. Answers are computed from the request and Data/.
// Start: dotnet run --project stubs/ContentBackend (http://127.0.0.1:5071; override with --urls or ASPNETCORE_URLS).
using System.Security.Cryptography;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using ContentBackend;
using Microsoft.AspNetCore.Http.Extensions;
using Microsoft.Extensions.Primitives;

var builder = WebApplication.CreateBuilder(args);
if (string.IsNullOrEmpty(builder.Configuration["urls"]))
    builder.WebHost.UseUrls("http://127.0.0.1:5071");
var app = builder.Build();

const int PageW = 512, PageH = 728;
JsonNode Load(string name) => JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Data", name)));
List<JsonObject> Sorted(JsonNode list) => list.AsArray().Select(x => x.AsObject()).OrderByDescending(x => (string)x["published_at"]).ToList();

var profile = Load("profile.json").AsObject();
long profileId = (long)profile["id"];
var translations = Load("translations.json");
var promotions = Load("promotions.json");
var vouchers = Load("vouchers.json").AsArray();
var coverData = Load("covers.json");
var covers = Sorted(coverData["covers"]);
var articleData = Load("articles.json");
var articles = Sorted(articleData["articles"]);
var downloads = Sorted(Load("downloads.json"));
var categories = new[] { "categories", "article_categories", "download_categories" }
    .ToDictionary(k => k, k => profile["_embedded"][k].AsArray().Select(x => x.AsObject()).ToList());
// The multi-kiosk products: parent profile 300 lists profile 100 and profile 200, which has its own categories and covers.
var products = Load("products.json");
var profiles = products["profiles"].AsArray().Select(x => x.AsObject()).Prepend(profile).ToDictionary(x => (long)x["id"]);
foreach (var (kind, list) in categories) list.AddRange(profiles.Values.Skip(1).SelectMany(x => x["_embedded"][kind].AsArray().Select(y => y.AsObject())));
covers.AddRange(Sorted(products["covers"]));
var accounts = new Accounts(Path.Combine(Path.GetTempPath(), "content-backend-accounts.json"));
var grantKey = RandomNumberGenerator.GetBytes(32);
var jsonOptions = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

// A grant in a file URL says that the asker was entitled (those URLs are fetched without a token).
string Grant(string kind, long id) => Convert.ToHexString(HMACSHA256.HashData(grantKey, Encoding.UTF8.GetBytes($"{kind}:{id}")))[..20];
string Strip(string html) => Regex.Replace(Regex.Replace(html ?? "", "<[^>]+>", " "), @"\s+", " ").Trim();
JsonObject Link(string href) => new() { ["href"] = href };
IResult Json(HttpContext c, JsonNode node, int status = 200) =>
    Results.Text(node.ToJsonString(jsonOptions).Replace("{host}", $"{c.Request.Scheme}://{c.Request.Host}"), "application/json", Encoding.UTF8, status);
IResult Error(HttpContext c, int status, string message) => Json(c, new JsonObject { ["errors"] = new JsonArray(message) }, status);
JsonObject ById(IEnumerable<JsonObject> items, long id) => items.FirstOrDefault(x => (long)x["id"] == id);
// Lists and the profile they name are those of the account behind the request's token (without one, profile 100).
long ProfileOf(HttpContext c) => accounts.Find(c.Request)?.ProfileId ?? profileId;

HashSet<long> Subtree(string kind, long id)
{
    var set = new HashSet<long> { id };
    for (var grew = true; grew;)
        grew = categories[kind].Count(x => x["parent_id"] is JsonNode p && set.Contains((long)p) && set.Add((long)x["id"])) > 0;
    return set;
}

IEnumerable<JsonObject> InCategory(IEnumerable<JsonObject> items, string kind, long? category)
{
    if (category is not long id) return items;
    var ids = Subtree(kind, id);
    return items.Where(x => x["category_ids"].AsArray().Any(i => ids.Contains((long)i)));
}

JsonObject WithLinks(JsonObject category, params string[] lists)
{
    var o = category.DeepClone().AsObject();
    var links = new JsonObject();
    foreach (var list in lists) links[list] = Link($"{{host}}/api/categories/{o["id"]}/{list}.json");
    o["_links"] = links;
    return o;
}

// One page of a list; "next" keeps the request's query (language) and moves "page" on.
IResult Paged(HttpContext c, string key, IEnumerable<JsonObject> items, int perPage, JsonArray embeddedCategories = null)
{
    var language = c.Request.Query["language"].ToString();
    var asker = ProfileOf(c);
    var list = items.Where(x => (long)x["profile_id"] == asker && (language == "" || (string)x["language"] == language)).ToList();
    int page = int.TryParse(c.Request.Query["page"], out var p) && p > 0 ? p : 1;
    int total = Math.Max(1, (list.Count + perPage - 1) / perPage);
    var query = QueryString.Create(c.Request.Query.Where(q => q.Key != "page")
        .Append(new KeyValuePair<string, StringValues>("page", (page + 1).ToString())));
    var embedded = new JsonObject { [key] = new JsonArray(list.Skip((page - 1) * perPage).Take(perPage).ToArray<JsonNode>()) };
    if (embeddedCategories != null) embedded["categories"] = embeddedCategories;
    return Json(c, new JsonObject
    {
        ["profile_id"] = asker, ["current_page"] = page, ["total_pages"] = total,
        ["_links"] = new JsonObject { ["next"] = page < total ? Link($"{{host}}{c.Request.Path}{query}") : null },
        ["_embedded"] = embedded
    });
}

JsonObject UserJson(Account a, string token) => new()
{
    ["profile_id"] = a.ProfileId, ["public_id"] = a.PublicId, ["email"] = a.Email, ["auth_token"] = token, ["anonymous"] = a.Anonymous,
    ["_embedded"] = new JsonObject { ["google_subscriptions"] = new JsonArray(), ["other_subscriptions"] = new JsonArray() }
};

// Covers and editions

bool Owns(Account a, JsonObject cover) => (bool)cover["free"] || a?.Editions.Contains((long)cover["id"]) == true;

JsonObject CoverJson(JsonObject d, Account a)
{
    long id = (long)d["id"];
    var api = $"{{host}}/api/editions/{id}";
    return new JsonObject
    {
        ["id"] = id, ["profile_id"] = (long?)d["profile_id"] ?? profileId, ["token"] = $"edition-{id}", ["title"] = (string)d["title"],
        ["google_product_id"] = (string)d["google_product_id"], ["language"] = (string)d["language"], ["preview"] = (string)d["info"],
        ["single_purchase_required"] = !(bool)d["free"], ["landscape_single_page"] = false, ["content_feed_enabled"] = d["contents"] != null,
        ["published_at"] = (string)d["published_at"], ["category_ids"] = d["category_ids"].DeepClone(),
        ["_links"] = new JsonObject
        {
            ["cover"] = Link($"{{host}}/files/covers/{id}.jpg"), ["cover_uncut"] = Link($"{{host}}/files/covers/{id}.jpg"),
            ["self"] = Link(api + ".json"), ["database_url"] = Link(api + "/authorize"),
            ["pdf_url"] = Owns(a, d) ? Link($"{{host}}/files/editions/{id}/edition.pdf") : null,
            ["contents_url"] = d["contents"] != null ? Link(api + "/contents.json") : null
        }
    };
}

IResult CoversPage(HttpContext c, long? category, bool userCovers)
{
    var a = accounts.Find(c.Request);
    if (userCovers && a == null) return Error(c, 401, "Unknown token");
    var list = InCategory(covers, "categories", category).Where(d => !userCovers || a.Editions.Contains((long)d["id"])).ToList();
    var held = list.SelectMany(d => d["category_ids"].AsArray().Select(i => (long)i)).ToHashSet();
    // The user's categories form a tree: each held category brings its parents.
    foreach (var id in held.ToList())
        for (var parent = ById(categories["categories"], id)?["parent_id"]; parent != null; parent = ById(categories["categories"], (long)parent)?["parent_id"]) held.Add((long)parent);
    var cats = userCovers ? categories["categories"].Where(x => held.Contains((long)x["id"])).Select(x => WithLinks(x, "editions", "user_editions")) : [];
    return Paged(c, "editions", list.Select(d => CoverJson(d, a)), (int)coverData["per_page"], new JsonArray(cats.ToArray<JsonNode>()));
}

string WidgetContent(JsonNode w, long editionId, long widgetId) => (string)w["type"] switch
{
    "page" => (editionId * 100 + (int)w["page"]).ToString(),
    "image" => $"{{host}}/files/widgets/{widgetId}.jpg",
    "classic" or "gallery" => $"{{host}}/files/widgets/{widgetId}.zip",
    "audio" => $"{{host}}/files/widgets/{widgetId}.mp3",
    "video" or "remote_video_intern" => $"{{host}}/files/widgets/{widgetId}.mp4",
    _ => (string)w["content"]
};

// Full edition, or its first preview_pages pages. Page ids: edition * 100 + number; widget ids: page * 10 + number.
JsonObject EditionJson(JsonObject d, bool preview)
{
    long id = (long)d["id"];
    bool pdf = (bool)d["pdf"];
    var data = d["pages"].AsArray();
    var pages = new JsonArray();
    for (int i = 0; i < (preview ? Math.Min((int)coverData["preview_pages"], data.Count) : data.Count); i++)
    {
        long pageId = id * 100 + i + 1;
        var widgets = new JsonArray();
        var ws = data[i]["widgets"].AsArray();
        for (int k = 0; k < ws.Count; k++)
        {
            var w = ws[k];
            var r = w["rect"].AsArray();
            widgets.Add(new JsonObject
            {
                ["id"] = pageId * 10 + k + 1, ["x"] = (int)r[0], ["y"] = (int)r[1], ["width"] = (int)r[2], ["height"] = (int)r[3],
                ["description"] = (string)w["description"] ?? Strip((string)w["content"]), ["content"] = WidgetContent(w, id, pageId * 10 + k + 1),
                ["type"] = (string)w["type"],
                // The tap area: one control over the widget's rect, with the icon the data names (none: a see-through zone).
                ["controls"] = new JsonArray(new JsonObject
                    { ["id"] = pageId * 10 + k + 1, ["x"] = (int)r[0], ["y"] = (int)r[1], ["width"] = (int)r[2], ["height"] = (int)r[3], ["icon"] = (string)w["icon"] }),
                // A deeplink's data names the edition and page it leads to; every other widget's its own.
                ["data"] = new JsonObject { ["shared"] = w["edition"] is JsonNode to
                    ? new JsonObject { ["edition_id"] = (long)to, ["page_id"] = (long)to * 100 + (int)w["page"], ["page_number"] = (int)w["page"] }
                    : new JsonObject { ["edition_id"] = id, ["page_id"] = pageId, ["page_number"] = i + 1 } }
            });
        }
        var file = $"{{host}}/files/editions/{id}/pages/{pageId}";
        pages.Add(new JsonObject
        {
            ["id"] = pageId, ["position"] = i + 1, ["image"] = file + ".jpg", ["pdf"] = pdf ? file + ".pdf" : null,
            ["width"] = PageW, ["height"] = PageH, ["widgets"] = widgets, ["text_images"] = new JsonArray()
        });
    }
    return new JsonObject
    {
        ["edition_id"] = id, ["edition_token"] = $"edition-{id}", ["name"] = (string)d["title"], ["preview"] = preview,
        ["number_of_pages"] = pages.Count, ["pdf_enabled"] = pdf, ["pages"] = pages
    };
}

IEnumerable<string> PageLines(JsonObject d, int index)
{
    var page = d["pages"][index];
    return new[] { (string)d["title"], $"Page {index + 1} of {d["pages"].AsArray().Count}", (string)page["text"] }
        .Concat(page["widgets"].AsArray().Where(w => (string)w["type"] == "text").Select(w => Strip((string)w["content"])));
}

// Articles and kiosk files

bool Readable(JsonObject d) => !(bool)d["purchase_required"] && !(bool)d["subscription_required"];

JsonObject ArticleJson(JsonObject d)
{
    long id = (long)d["id"];
    var api = $"{{host}}/api/articles/{id}";
    return new JsonObject
    {
        ["id"] = id, ["profile_id"] = profileId, ["token"] = $"article-{id}", ["title"] = (string)d["title"], ["preview"] = (string)d["preview"],
        ["google_product_identifier"] = (bool)d["purchase_required"] ? $"article_{id}" : null, ["language"] = (string)d["language"],
        ["purchase_required"] = (bool)d["purchase_required"], ["subscription_required"] = (bool)d["subscription_required"],
        ["published_at"] = (string)d["published_at"], ["views"] = (long)d["views"],
        ["_links"] = new JsonObject
        {
            ["self"] = Link(api + ".json"), ["image"] = Link($"{{host}}/files/articles/{id}.jpg"),
            ["thumbnail"] = Link($"{{host}}/files/articles/{id}.jpg"), ["content_url"] = Link(api + "/authorize")
        }
    };
}

byte[] KioskPdf(JsonObject d) => Media.Pdf(595, 842, [d["lines"].AsArray().Select(x => (string)x)]);

JsonObject FileJson(JsonObject d) => new()
{
    ["id"] = (long)d["id"], ["profile_id"] = profileId, ["title"] = (string)d["title"], ["published_at"] = (string)d["published_at"],
    ["description"] = (string)d["description"], ["language"] = (string)d["language"], ["file_icon"] = null, ["file_type"] = "pdf",
    ["file_size"] = KioskPdf(d).Length,
    ["_links"] = new JsonObject { ["authorization_url"] = Link($"{{host}}/api/downloads/{d["id"]}/authorize") }
};

// Accounts

app.MapPost("/api/profiles/{p:long}/account", (HttpContext c, long p) =>
{
    if (!profiles.ContainsKey(p)) return Error(c, 404, "Unknown profile");
    var a = accounts.Create(p);
    return Json(c, UserJson(a, accounts.IssueToken(a)), 201);
});
app.MapGet("/api/profiles/{p:long}/account", (HttpContext c, long p) =>
    accounts.Find(c.Request) is { } a && a.ProfileId == p ? Json(c, UserJson(a, Accounts.Token(c.Request))) : Error(c, 401, "Unknown token"));
app.MapDelete("/api/profiles/{p:long}/account", (HttpContext c, long p) =>
{
    if (accounts.Find(c.Request) is not { } a || a.ProfileId != p) return Error(c, 401, "Unknown token");
    accounts.Remove(a);
    return Json(c, UserJson(a, Accounts.Token(c.Request)));
});
app.MapPost("/api/registration", (HttpContext c, JsonObject body) =>
{
    string email = ((string)body["user"]?["email"])?.Trim(), password = (string)body["user"]?["password"];
    if (string.IsNullOrEmpty(email) || !email.Contains('@') || string.IsNullOrEmpty(password))
        return Error(c, 422, "An e-mail address and a password are required");
    if (accounts.FindByEmail(email) != null) return Error(c, 422, "This e-mail address is already registered");
    // The anonymous account that registers keeps what it holds.
    var a = accounts.Find(c.Request) is { Anonymous: true } anonymous ? anonymous : accounts.Create(profileId);
    (a.Email, a.PasswordHash, a.Anonymous) = (email, Accounts.Hash(password), false);
    return Json(c, UserJson(a, accounts.IssueToken(a)), 201);
});
app.MapPost("/api/login", (HttpContext c, JsonObject body) =>
{
    var a = accounts.FindByEmail(((string)body["user"]?["email"])?.Trim());
    if (a == null || a.PasswordHash != Accounts.Hash((string)body["user"]?["password"])) return Error(c, 401, "E-mail address or password is wrong");
    return Json(c, UserJson(a, accounts.IssueToken(a)));
});
app.MapPost("/api/logout", (HttpContext c) =>
{
    if (accounts.Find(c.Request) is not { } a) return Error(c, 401, "Unknown token");
    accounts.Revoke(a, Accounts.Token(c.Request));
    var anonymous = accounts.Create(a.ProfileId);
    return Json(c, UserJson(anonymous, accounts.IssueToken(anonymous)));
});
app.MapPatch("/api/account/{field}", (HttpContext c, string field, JsonObject body) =>
{
    if (accounts.Find(c.Request) is not { } a) return Error(c, 401, "Unknown token");
    var change = body["account"];
    if (a.Anonymous || a.PasswordHash != Accounts.Hash((string)change?["current_password"])) return Error(c, 422, "The current password is wrong");
    if (field == "email")
    {
        var email = ((string)change["email"])?.Trim();
        if (string.IsNullOrEmpty(email) || !email.Contains('@')) return Error(c, 422, "The e-mail address is invalid");
        if (accounts.FindByEmail(email) is { } other && other != a) return Error(c, 422, "This e-mail address is already registered");
        a.Email = email;
    }
    else if (field == "password")
    {
        var password = (string)change["password"];
        if (string.IsNullOrEmpty(password) || password != (string)change["password_confirmation"]) return Error(c, 422, "The new passwords do not match");
        a.PasswordHash = Accounts.Hash(password);
    }
    else return Error(c, 404, "Unknown field");
    accounts.Save();
    return Json(c, UserJson(a, Accounts.Token(c.Request)));
});

// Profile and settings

app.MapGet("/api/profiles/{p:long}", (HttpContext c, long p) =>
{
    if (!profiles.TryGetValue(p, out var asked)) return Error(c, 404, "Unknown profile");
    var o = asked.DeepClone().AsObject();
    var embedded = o["_embedded"].AsObject();
    foreach (var (kind, lists) in new[] { ("categories", new[] { "editions", "user_editions" }), ("article_categories", ["articles"]), ("download_categories", ["downloads"]) })
        embedded[kind] = new JsonArray(categories[kind].Where(x => (long)x["profile_id"] == p).Select(x => WithLinks(x, lists)).ToArray<JsonNode>());
    var links = new JsonObject();
    foreach (var (rel, path) in new[]
             {
                 ("account_change_email", "account/email"), ("account_change_password", "account/password"), ("google_purchases", "google_purchases"),
                 ("articles_v2", "articles.json"), ("editions", "editions.json"), ("crashlogs", "crashlogs"), ("downloads", "downloads.json"),
                 ("login", "login"), ("logout", "logout"), ("promotions", "promotions.json"), ("fcm_tokens", "fcm_tokens"),
                 ("registration", "registration"), ("search_articles", "search_articles"), ("search", "search"),
                 ("google_subscriptions", "google_subscriptions"), ("translations", "translations.json"),
                 ("user_editions", "user_editions.json"), ("vouchers", "vouchers")
             })
        links[rel] = Link($"{{host}}/api/{path}");
    o.Remove("_embedded");
    o["_links"] = links;   // after "id", which the client copies into the endpoints record
    o["_embedded"] = embedded;
    return Json(c, o);
});
// The texts of the asker's profile in the language its client sends (the User-Agent's last field: "... (maker, Android 14, en)"); keys the data lacks stay built-in.
app.MapGet("/api/translations.json", (HttpContext c) =>
{
    if (accounts.Find(c.Request) is not { } a) return Error(c, 401, "Unknown token");
    var locale = c.Request.Headers.UserAgent.ToString().TrimEnd(')').Split(',')[^1].Trim();
    var o = new JsonObject { ["profile_id"] = a.ProfileId, ["locale"] = locale };
    foreach (var (key, text) in translations[a.ProfileId.ToString()]?[locale]?.AsObject() ?? new JsonObject()) o[key] = text.DeepClone();
    return Json(c, o);
});
// The chatbot tab's authorization: the chat page for a known user, opened with that user's token.
app.MapGet("/api/chatbot", (HttpContext c) => accounts.Find(c.Request) is null ? Error(c, 401, "Unknown token")
    : Json(c, new JsonObject { ["_links"] = new JsonObject { ["chat"] = Link("{host}/files/pages/chat/") }, ["metadata"] = new JsonObject { ["authorization_header"] = c.Request.Headers.Authorization.ToString() } }));
app.MapGet("/api/promotions.json", (HttpContext c) =>
{
    var a = accounts.Find(c.Request);
    var items = new JsonArray();
    foreach (var pr in promotions["promotions"].AsArray().Where(_ => ProfileOf(c) == profileId))
    {
        var cover = pr["edition"] is JsonNode e ? ById(covers, (long)e) : null;
        var banner = $"{{host}}/files/banners/{pr["id"]}.jpg";
        items.Add(new JsonObject
        {
            ["id"] = (long)pr["id"], ["profile_id"] = profileId, ["promotion_issue_category_id"] = (long?)pr["category"] ?? 0,
            ["promotion_article_category_id"] = 0, ["promotion_download_category_id"] = 0, ["position"] = (int)pr["position"],
            ["tracking_url"] = null, ["promotion_type"] = (string)pr["promotion_type"], ["action"] = (string)pr["action"], ["target"] = (string)pr["target"],
            ["banner_landscape"] = banner, ["banner_portrait"] = banner, ["banner_phone"] = banner,
            ["source"] = cover == null ? null : CoverJson(cover, a), ["external"] = false, ["visible_in_app"] = true,
            ["open"] = cover == null ? null : CoverJson(cover, a)
        });
    }
    var o = new JsonObject { ["profile_id"] = ProfileOf(c), ["_embedded"] = new JsonObject { ["promotions"] = items } };
    foreach (var key in new[] { "scrolling_interval", "banner_ratio_portrait", "banner_ratio_landscape", "banner_ratio_phone" })
        o[key] = promotions[key].DeepClone();
    return Json(c, o);
});

// Lists, single items, authorize

app.MapGet("/api/editions.json", (HttpContext c) => CoversPage(c, null, false));
app.MapGet("/api/user_editions.json", (HttpContext c) => CoversPage(c, null, true));
app.MapGet("/api/articles.json", (HttpContext c) => Paged(c, "articles", articles.Select(ArticleJson), (int)articleData["per_page"]));
app.MapGet("/api/downloads.json", (HttpContext c) => Paged(c, "downloads", downloads.Select(FileJson), 10));
app.MapGet("/api/categories/{id:long}/{list}.json", (HttpContext c, long id, string list) => list switch
{
    "editions" or "user_editions" when ById(categories["categories"], id) != null => CoversPage(c, id, list == "user_editions"),
    "articles" when ById(categories["article_categories"], id) != null =>
        Paged(c, "articles", InCategory(articles, "article_categories", id).Select(ArticleJson), (int)articleData["per_page"]),
    "downloads" when ById(categories["download_categories"], id) != null =>
        Paged(c, "downloads", InCategory(downloads, "download_categories", id).Select(FileJson), 10),
    _ => Error(c, 404, "Unknown category")
});

app.MapGet("/api/editions/{id:long}.json", (HttpContext c, long id) =>
    ById(covers, id) is { } d ? Json(c, CoverJson(d, accounts.Find(c.Request))) : Error(c, 404, "Unknown edition"));
app.MapGet("/api/editions/{id:long}/authorize", (HttpContext c, long id) =>
{
    if (ById(covers, id) is not { } d) return Error(c, 404, "Unknown edition");
    var full = Owns(accounts.Find(c.Request), d);
    var db = $"{{host}}/api/editions/{id}/edition.json" + (full ? "?grant=" + Grant("edition", id) : "?preview=true");
    return Json(c, new JsonObject
    {
        ["_links"] = new JsonObject { ["db"] = Link(db) },
        ["metadata"] = new JsonObject { ["text_mode_enabled"] = true, ["preview"] = !full }
    });
});
app.MapGet("/api/editions/{id:long}/edition.json", (HttpContext c, long id) =>
    ById(covers, id) is { } d ? Json(c, EditionJson(d, c.Request.Query["grant"] != Grant("edition", id))) : Error(c, 404, "Unknown edition"));

// Contents (content feed): items of an edition by its token, the feed page linking them and each item's page; the web views send the user's token.
JsonObject ContentJson(JsonObject d, int n)
{
    long id = (long)d["id"], itemId = id * 10 + n + 1;
    var item = d["contents"][n];
    var page = $"{{host}}/api/editions/edition-{id}/contents/content-{itemId}";
    return new JsonObject
    {
        ["id"] = itemId, ["profile_id"] = profileId, ["edition_id"] = id, ["edition_token"] = $"edition-{id}", ["page_id"] = id * 100 + (int)item["page"],
        ["position"] = n + 1, ["token"] = $"content-{itemId}", ["headline"] = (string)item["headline"], ["lead"] = (string)item["lead"],
        ["summary"] = (string)item["summary"], ["audio"] = item["audio"] != null ? $"{{host}}/files/contents/{itemId}.mp3" : null, ["image"] = null,
        ["_links"] = new JsonObject { ["self"] = Link(page), ["content_view_url"] = Link(page) }
    };
}
JsonObject WithContents(string token) => covers.FirstOrDefault(d => $"edition-{d["id"]}" == token && d["contents"] != null);
app.MapGet("/api/editions/{id:long}/contents.json", (HttpContext c, long id) =>
{
    if (ById(covers, id) is not { } d || d["contents"] == null) return Error(c, 404, "Unknown contents");
    var api = $"{{host}}/api/editions/edition-{id}";
    return Json(c, new JsonObject
    {
        ["profile_id"] = profileId, ["edition_id"] = id, ["edition_token"] = $"edition-{id}",
        ["_embedded"] = new JsonObject { ["contents"] = new JsonArray(d["contents"].AsArray().Select((_, n) => (JsonNode)ContentJson(d, n)).ToArray()) },
        ["_links"] = new JsonObject { ["self"] = Link($"{{host}}/api/editions/{id}/contents.json"), ["feed"] = Link(api + "/feed"), ["template"] = Link(api + "/contents/%TOKEN%") }
    });
});
IResult Html(HttpContext c, string body) => Results.Text(
    $"<html><head><meta charset=\"utf-8\"></head><body>{body}</body></html>".Replace("{host}", $"{c.Request.Scheme}://{c.Request.Host}"), "text/html", Encoding.UTF8);
app.MapGet("/api/editions/{token}/feed", (HttpContext c, string token) =>
{
    if (accounts.Find(c.Request) == null) return Error(c, 401, "Unknown token");
    if (WithContents(token) is not { } d) return Results.NotFound();
    var items = d["contents"].AsArray().Select((_, n) => ContentJson(d, n))
        .Select(x => $"<li><a href=\"{x["_links"]["content_view_url"]["href"]}\">{x["headline"]}</a> {x["lead"]}</li>");
    return Html(c, $"<h1>{d["title"]}</h1><ul>{string.Concat(items)}</ul>");
});
app.MapGet("/api/editions/{token}/contents/{item}", (HttpContext c, string token, string item) =>
{
    if (accounts.Find(c.Request) == null) return Error(c, 401, "Unknown token");
    if (WithContents(token) is not { } d) return Results.NotFound();
    var n = d["contents"].AsArray().Select((_, k) => k).FirstOrDefault(k => (string)ContentJson(d, k)["token"] == item, -1);
    return n < 0 ? Results.NotFound() : Html(c, $"<h1>{d["contents"][n]["headline"]}</h1><p><em>{d["contents"][n]["lead"]}</em></p>{d["contents"][n]["body"]}");
});

app.MapGet("/api/articles/{id:long}.json", (HttpContext c, long id) =>
    ById(articles, id) is { } d ? Json(c, ArticleJson(d)) : Error(c, 404, "Unknown article"));
app.MapGet("/api/articles/{id:long}/authorize", (HttpContext c, long id) =>
{
    if (ById(articles, id) is not { } d) return Error(c, 404, "Unknown article");
    var full = Readable(d);
    return Json(c, new JsonObject
    {
        ["_links"] = new JsonObject { ["location"] = Link($"{{host}}/files/articles/{id}.html" + (full ? "?grant=" + Grant("article", id) : "")) },
        ["metadata"] = new JsonObject { ["preview"] = !full }
    });
});
app.MapGet("/api/downloads/{id:long}.json", (HttpContext c, long id) =>
    ById(downloads, id) is { } d ? Json(c, FileJson(d)) : Error(c, 404, "Unknown download"));
app.MapGet("/api/downloads/{id:long}/authorize", (HttpContext c, long id) =>
    ById(downloads, id) != null
        ? Json(c, new JsonObject { ["_links"] = new JsonObject { ["location"] = Link($"{{host}}/files/downloads/{id}.pdf") } })
        : Error(c, 404, "Unknown download"));

// Search

app.MapPost("/api/search", (HttpContext c, JsonObject body) =>
{
    var query = ((string)body["query"] ?? "").Trim();
    var a = accounts.Find(c.Request);
    var hits = new List<JsonObject>();
    foreach (var d in query.Length == 0 ? [] : covers)
    {
        var results = new JsonArray();
        var pages = d["pages"].AsArray();
        for (int i = 0; i < pages.Count; i++)
        {
            var ws = pages[i]["widgets"].AsArray();
            for (int k = 0; k < ws.Count; k++)
                if ((string)ws[k]["type"] == "text" && Strip((string)ws[k]["content"]).Contains(query, StringComparison.OrdinalIgnoreCase))
                    results.Add(new JsonObject
                    {
                        ["content_token"] = null, ["widget_id"] = ((long)d["id"] * 100 + i + 1) * 10 + k + 1,
                        ["content"] = Strip((string)ws[k]["content"]), ["page_position"] = i + 1
                    });
        }
        if (results.Count == 0 && !((string)d["title"]).Contains(query, StringComparison.OrdinalIgnoreCase)) continue;
        var cover = CoverJson(d, a);
        cover["search_results"] = results;
        hits.Add(cover);
    }
    return Paged(c, "editions", hits, 100, new JsonArray());
});
app.MapPost("/api/search_articles", (HttpContext c, JsonObject body) =>
{
    var query = ((string)body["query"] ?? "").Trim();
    var hits = articles.Where(d => query.Length > 0 && new[] { "title", "preview", "body" }
            .Any(k => Strip((string)d[k]).Contains(query, StringComparison.OrdinalIgnoreCase)))
        .Select(d =>
        {
            var article = ArticleJson(d);
            article["search_results"] = new JsonArray(new JsonObject
                { ["content_token"] = null, ["widget_id"] = 0, ["content"] = (string)d["preview"], ["page_position"] = 0 });
            return article;
        });
    return Paged(c, "articles", hits, 100);
});

// Vouchers, purchases, push tokens, crash logs

app.MapPost("/api/vouchers", (HttpContext c, JsonObject body) =>
{
    if (accounts.Find(c.Request) is not { } a) return Error(c, 401, "Unknown token");
    var voucher = vouchers.FirstOrDefault(v => string.Equals((string)v["code"], ((string)body["code"])?.Trim(), StringComparison.OrdinalIgnoreCase));
    if (voucher == null) return Error(c, 404, "Unknown voucher code");
    var cover = ById(covers, (long)voucher["edition"]);
    if (!accounts.UseVoucher((string)voucher["code"], a, (long)cover["id"])) return Error(c, 422, "This voucher code has already been redeemed");
    return Json(c, new JsonObject { ["type"] = (string)voucher["type"], ["edition"] = CoverJson(cover, a) });
});
// Billing answers unpaid: no receipt is verified, no subscription is held.
app.MapPost("/api/google_purchases", (HttpContext c) => Error(c, 422, "The receipt could not be verified"));
app.MapPost("/api/google_subscriptions", (HttpContext c) => Json(c, new JsonObject { ["subscriptions"] = new JsonArray() }));
app.MapPost("/api/fcm_tokens", (HttpContext c) => Json(c, new JsonObject(), 201));
app.MapPost("/api/crashlogs", (HttpContext c, JsonObject body) =>
{
    app.Logger.LogWarning("Crash log: {Message}\n{StackTrace}", (string)body["message"], (string)body["stack_trace"]);
    return Json(c, JsonValue.Create("created"), 201);
});

// Files

IResult FileAt(HttpContext c, string path)
{
    const string jpeg = "image/jpeg", pdf = "application/pdf";
    Match m = null;
    bool Is(string pattern) => (m = Regex.Match(path, pattern)).Success;
    long N(int group) => long.Parse(m.Groups[group].Value);

    if (path == "logo.jpg") return Results.Bytes(Media.Jpeg(25, 8, profileId.ToString(), 0), jpeg);
    if (Is(@"^logos/(\d+)\.jpg$") && profiles.ContainsKey(N(1))) return Results.Bytes(Media.Jpeg(25, 8, m.Groups[1].Value, N(1)), jpeg);
    if (Is(@"^covers/(\d+)\.jpg$") && ById(covers, N(1)) != null) return Results.Bytes(Media.Jpeg(40, 56, m.Groups[1].Value, N(1)), jpeg);
    if (Is(@"^editions/(\d+)/pages/(\d+)\.(jpg|pdf)$") && ById(covers, N(1)) is { } d && N(2) / 100 == N(1)
        && N(2) % 100 is var n and > 0 && n <= d["pages"].AsArray().Count)
        return m.Groups[3].Value == "jpg"
            ? Results.Bytes(Media.Jpeg(PageW / 8, PageH / 8, n.ToString(), N(2)), jpeg)
            : Results.Bytes(Media.Pdf(PageW, PageH, [PageLines(d, (int)n - 1)]), pdf);
    if (Is(@"^editions/(\d+)/edition\.pdf$") && ById(covers, N(1)) is { } e)
        return Results.Bytes(Media.Pdf(PageW, PageH, e["pages"].AsArray().Select((_, i) => PageLines(e, i))), pdf);
    if (Is(@"^widgets/(\d+)\.(jpg|zip|mp3|mp4)$") && ById(covers, N(1) / 1000) is { } we
        && we["pages"].AsArray().ElementAtOrDefault((int)(N(1) / 10 % 100) - 1)?["widgets"].AsArray().ElementAtOrDefault((int)(N(1) % 10) - 1) is { } w)
    {
        if ((string)w["type"] == "image" && m.Groups[2].Value == "jpg") return Results.Bytes(Media.Jpeg(48, 36, m.Groups[1].Value, N(1)), jpeg);
        if ((string)w["type"] == "audio" && m.Groups[2].Value == "mp3") return Results.Bytes(Media.Mp3((int)w["seconds"]), "audio/mpeg");
        if ((string)w["type"] is "video" or "remote_video_intern" && m.Groups[2].Value == "mp4") return Results.Bytes(Media.Mp4((string)w["description"]), "video/mp4");
        if ((string)w["type"] is "classic" or "gallery" && m.Groups[2].Value == "zip")
            return Results.Bytes(Media.Zip("index.html", $"<html><head><meta charset=\"utf-8\"></head><body>{w["content"]}</body></html>"), "application/zip");
    }
    if (Is(@"^contents/(\d+)\.mp3$") && ById(covers, N(1) / 10) is { } ce && ce["contents"]?.AsArray().ElementAtOrDefault((int)(N(1) % 10) - 1)?["audio"] is { } seconds)
        return Results.Bytes(Media.Mp3((int)seconds), "audio/mpeg");
    if (Is(@"^banners/(\d+)\.jpg$") && promotions["promotions"].AsArray().Any(x => (long)x["id"] == N(1)))
        return Results.Bytes(Media.Jpeg(80, 25, m.Groups[1].Value, N(1)), jpeg);
    if (Is(@"^topics/(\d+)\.jpg$") && categories.Values.SelectMany(x => x).Any(x => (long)x["id"] == N(1) && x["topic"] != null))
        return Results.Bytes(Media.Jpeg(40, 40, m.Groups[1].Value, N(1)), jpeg);
    if (Is(@"^articles/(\d+)\.jpg$") && ById(articles, N(1)) != null) return Results.Bytes(Media.Jpeg(80, 45, m.Groups[1].Value, N(1)), jpeg);
    if (Is(@"^articles/(\d+)\.html$") && ById(articles, N(1)) is { } article)
        return Results.Text(c.Request.Query["grant"] == Grant("article", N(1))
            ? (string)article["body"]
            : $"<h1>{article["title"]}</h1><p>{article["preview"]}</p><p><em>The full article needs a subscription or a purchase.</em></p>", "text/html", Encoding.UTF8);
    if (Is(@"^downloads/(\d+)\.pdf$") && ById(downloads, N(1)) is { } download) return Results.Bytes(KioskPdf(download), pdf);
    // A page also answers as a folder ("pages/about/"), as the web-view tab asks for its URL with an ending slash.
    if (Is(@"^pages/(\w+)(\.html|/)$") && Path.Combine(AppContext.BaseDirectory, "Data", "html", m.Groups[1].Value + ".html") is var html && File.Exists(html))
        return Results.Text(File.ReadAllText(html), "text/html", Encoding.UTF8);
    return Results.NotFound();
}

app.MapGet("/files/{**path}", (HttpContext c, string path) => FileAt(c, path));
// A CDN address names its source image somewhere in its path or query: serve that file.
app.MapGet("/cdn/{**path}", (HttpContext c) =>
{
    var address = Uri.UnescapeDataString(Uri.UnescapeDataString(c.Request.GetEncodedPathAndQuery()));
    int i = address.LastIndexOf("/files/", StringComparison.Ordinal);
    return i < 0 ? Results.NotFound() : FileAt(c, Regex.Match(address[(i + 7)..], @"^[\w./-]+").Value);
});

app.Run();
