// Stand-in for the vault server (which cannot be had here), written from the app's callers:
// APIAdapter (legacy /api/... with token= in the query, /api/v2/... with the x-access-token
// header, identifier= on every URL), SSOHelper (sso/loginUrl) and Logger (v2/logger/{type}).
// Replies are shaped as the app's Models/ and Models/ApiV2/ classes read them (Newtonsoft,
// case-insensitive names) and computed from seed.json, changed in memory for the process life;
// the sessions it hands out are kept in a file (default sessions.json beside the program) across restarts.
// Extra endpoints under /stand-in/ play the user's phone and mailbox (approve a push or magic
// link, show an authenticator code), the single sign-on page, the logo, and the received logs.
//
//   dotnet run --project stubs/VaultServer -- [--urls http://127.0.0.1:5082] [--seed path/to/seed.json] [--token-lifetime 900] [--sessions path/to/sessions.json]
//
// The device reaches it through a proxy as absolute-form requests for 10.0.2.2:81/82; nothing
// here depends on the Host value. URLs handed out point at http://127.0.0.1:<this server's port>.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using VaultServer;

// Runs an ASP.NET Core web app that answers the app's vault API from an in-memory Vault loaded
// from the seed, with settings read from configuration. Authenticated handlers first call Auth,
// which checks the header or token= value and returns a JSON refusal on failure. Most handlers
// then lock the vault object before touching its data, while received logs are guarded by a lock
// on the log list. Sign-in issues tokens at once or through a second-factor challenge held in
// Challenges, which is removed on success or after five failures. Paged lists share Page, and
// unmatched routes get a 404 body from Fail.
var builder = WebApplication.CreateBuilder(args);
if (string.IsNullOrEmpty(builder.Configuration["urls"])) builder.WebHost.UseUrls("http://127.0.0.1:5082");
// Absolute-form targets ("GET http://10.0.2.2:81/api/v2/... HTTP/1.1") come through the device's
// proxy setting; the request target wins over any Host header.
builder.WebHost.ConfigureKestrel(k => k.AllowHostHeaderOverride = true);
builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
var seedPath = builder.Configuration["seed"] ?? Path.Combine(AppContext.BaseDirectory, "seed.json");
var lifetime = TimeSpan.FromSeconds(double.Parse(builder.Configuration["token-lifetime"] ?? "900", CultureInfo.InvariantCulture));
var sessionsPath = builder.Configuration["sessions"] ?? Path.Combine(AppContext.BaseDirectory, "sessions.json");
var vault = Vault.Load(seedPath, lifetime, sessionsPath);
var app = builder.Build();
Console.WriteLine($"Vault server stand-in: seed {Path.GetFullPath(seedPath)}, sessions {Path.GetFullPath(sessionsPath)}, access tokens live {lifetime.TotalSeconds:0} s");

app.Use(async (c, next) =>
{
    await next();
    Console.WriteLine($"{DateTime.Now:HH:mm:ss} {c.Request.Method} {c.Request.Path} -> {c.Response.StatusCode}");
});

// ---------- helpers ----------
IResult J(object o, int status = 200) => Results.Json(o, Vault.Json, statusCode: status);
string Base(HttpContext c) => $"http://127.0.0.1:{c.Connection.LocalPort}";
long L(string s, long fallback) => long.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out var v) ? v : fallback;
async Task<Dictionary<string, string>> Params(HttpContext c)
{
    var p = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
    foreach (var q in c.Request.Query) p[q.Key] = q.Value.ToString();
    if (c.Request.HasFormContentType) foreach (var f in await c.Request.ReadFormAsync()) p[f.Key] = f.Value.ToString();
    return p;
}
string P(Dictionary<string, string> p, string name) => p.TryGetValue(name, out var v) ? v : null;
// V2 calls carry the access token in the x-access-token header, legacy calls in token=.
(Session S, IResult Refusal) Auth(HttpContext c, bool legacy)
{
    var r = vault.Check(legacy ? c.Request.Query["token"].ToString() : c.Request.Headers["x-access-token"].ToString(), legacy);
    return (r.S, r.S == null ? J(r.Error, r.Status) : null);
}
// Newtonsoft matches names case-insensitively, so this one body reads as a failure in every model.
IResult Fail(int status, string message) => J(new { success = false, message, Status = false, Error = message }, status);
(int Skip, int Take) Page(string page, string size, int fallbackSize)
{
    var n = (int)Math.Clamp(L(size, fallbackSize), 1, 1000);
    return ((int)(Math.Max(1, L(page, 1)) - 1) * n, n);
}

object ClientJson(Client cl) => new
{
    cl.Id, cl.Name, cl.Email, cl.Phone, Autotask_Id = cl.AutotaskId, Connectwise_Id = cl.ConnectwiseId, AD = 0, State_Id = 1,
    IsVault = cl.VaultOf != null, Is_Company_Vault = cl.CompanyVault, Login_Enabled = true,
};
// Credential (Models/MobileModels.cs) reads these JSON names.
object CredentialJson(User u, Credential cr)
{
    var cl = vault.ClientOf(cr.ClientId);
    return new
    {
        id = cr.Id, Pass_Id = cr.Id, username = cr.Username, description = cr.Description,
        credentialTypeName = vault.D.CredentialTypes.FirstOrDefault(t => t.Id == cr.TypeId)?.Name, credentialTypeId = cr.TypeId,
        totp = cr.TotpSecret != null, folderId = cr.FolderId, url = cr.Url, notes = cr.Notes,
        isInMyVault = Vault.OwnVault(u, cl), client = new { id = cl.Id, name = cl.Name, ad = (string)null, azure = 0, frequency = 0 },
    };
}
object FolderJson(Folder f) => new
{
    f.Id, Parent_Id = f.ParentId, Client_Id = f.ClientId, f.Name, Client_Name = vault.ClientOf(f.ClientId)?.Name,
    IsVault = vault.ClientOf(f.ClientId)?.VaultOf != null,
    ParentFolderName = vault.D.Folders.Concat(vault.D.DocumentFolders).FirstOrDefault(x => x.Id == f.ParentId)?.Name, f.Type,
};
Credential Visible(User u, long id) { var cr = vault.CredentialOf(id); return cr != null && !cr.Disabled && Vault.CanSee(u, vault.ClientOf(cr.ClientId)) ? cr : null; }
bool MayView(User u, Credential cr) => vault.May(u, vault.ClientOf(cr.ClientId), 13) || vault.Has(u, 10);

// Applies a credential save (same fields for create and edit); null when fine, else the reason.
string ApplyCredential(Credential cr, Dictionary<string, string> p, bool create)
{
    var typeId = L(P(p, "credentialTypeId"), 0); var folderId = L(P(p, "folderId"), 0);
    if (typeId <= 0 || vault.D.CredentialTypes.All(t => t.Id != typeId)) return "Credential Type is required";
    if (string.IsNullOrWhiteSpace(P(p, "username"))) return "Username is required";
    if (string.IsNullOrWhiteSpace(P(p, "description"))) return "Description is required";
    if (create && string.IsNullOrEmpty(P(p, "password"))) return "Password is required";
    if (folderId != 0 && !vault.D.Folders.Any(f => f.Id == folderId && f.ClientId == cr.ClientId)) return "The folder does not belong to this client";
    cr.TypeId = typeId; cr.FolderId = folderId; cr.Username = P(p, "username"); cr.Description = P(p, "description");
    cr.Url = P(p, "url") ?? ""; cr.Notes = P(p, "notes") ?? "";
    if (!string.IsNullOrEmpty(P(p, "password"))) cr.Password = P(p, "password");
    return null;
}
object SavedJson(User u, Credential cr)
{
    var f = vault.D.Folders.FirstOrDefault(x => x.Id == cr.FolderId);
    return new
    {
        Success = true,
        data = new { id = cr.Id, client = new { id = cr.ClientId, name = vault.ClientOf(cr.ClientId).Name },
                     folder = f == null ? null : new { id = f.Id, name = f.Name }, username = cr.Username, description = cr.Description },
    };
}
bool DocAllowed(User u, string type) => vault.Has(u, type == "article" ? 64 : 74);

// ---------- sign-in ----------
app.MapPost("/api/v2/auth/consolidated_user_token", async (HttpContext c) =>
{
    var p = await Params(c);
    lock (vault)
    {
        var u = vault.UserByEmail(P(p, "email"));
        if (u == null || u.Sso || u.Password == null || u.Password != P(p, "password") || P(p, "organization_key") != vault.D.Organization.Key)
            return J(new { Success = false, code = "1003", message = "Invalid email, password or organization key" }, 401);
        if (u.Mfa == null) return J(vault.TokenReply(vault.Issue(u)));
        // Second factor needed: the challenge is the push sent to the phone or the link mailed.
        var ch = new Challenge { Key = Vault.NewToken(), User = u, Expires = DateTime.UtcNow.AddMinutes(10) };
        vault.Challenges[ch.Key] = ch;
        return J(new { Success = true, Mfa_Key = ch.Key, Mfa_Type = u.Mfa.Type });
    }
});

app.MapPost("/api/v2/auth/consolidated_mfa", async (HttpContext c) =>
{
    var p = await Params(c);
    lock (vault)
    {
        var key = P(p, "mfa_key") ?? ""; var code = (P(p, "mfa_code") ?? "").Trim();
        if (!vault.Challenges.TryGetValue(key, out var ch) || ch.Expires < DateTime.UtcNow)
            return J(new { Success = false, code = "1005", message = "Unknown or expired second-factor challenge" }, 401);
        var m = ch.User.Mfa; bool ok = false;
        if (code == "")
        {
            // Duo push or magic link: succeeds once approved through /stand-in/approve.
            if ((m.Type == "duo" || m.Type == "magic") && !ch.Approved)
                return J(new { Success = false, code = "1008", message = "Waiting for approval" }, 202);
            ok = m.Type == "duo" || m.Type == "magic";
        }
        else if (m.Type == "totp") ok = Vault.TotpValid(Vault.Base32(m.Secret), code);
        else if (m.Type == "duo")
        {
            // Duo passcodes: HOTP codes, each usable once, accepted up to 10 ahead of the last used.
            var secret = Vault.Base32(m.Secret);
            for (var n = m.Counter; n < m.Counter + 10 && !ok; n++)
                if (Vault.Hotp(secret, n) == code) { ok = true; m.Counter = n + 1; }
        }
        if (!ok)
        {
            if (++ch.Failures >= 5) vault.Challenges.Remove(key);
            return J(new { Success = false, code = "1006", message = "The code entered is not correct" }, 401);
        }
        vault.Challenges.Remove(key);
        return J(vault.TokenReply(vault.Issue(ch.User)));
    }
});

app.MapPost("/api/v2/auth/refresh", async (HttpContext c) =>
{
    var p = await Params(c);
    lock (vault)
    {
        var s = vault.Refresh(P(p, "refresh_token"));
        return s == null ? J(new { Success = false, code = "1002", message = "Unknown refresh token" }, 401) : J(vault.TokenReply(s));
    }
});

// ---------- single sign-on ----------
app.MapGet("/api/v2/sso/loginUrl", (HttpContext c) =>
{
    if (!vault.D.Users.Any(u => u.Sso)) return J(new { success = false, message = "Single sign-on is not set up" }, 404);
    var b = Base(c);
    var url = $"{b}/stand-in/sso/signin?client_id=pelrevio-mobile&response_type=code&redirect_uri={Uri.EscapeDataString(b + "/stand-in/sso/return")}&state={Vault.NewToken()[..16]}";
    if (c.Request.Query["forceLogin"] == "true") url += "&prompt=login";
    return J(new { success = true, ssoUrl = url });
});

// The identity provider's sign-in page: signs the seed's single sign-on user in at once.
app.MapGet("/stand-in/sso/signin", (HttpContext c) =>
{
    var redirect = c.Request.Query["redirect_uri"].ToString();
    if (string.IsNullOrEmpty(redirect)) return Results.Text("redirect_uri is required", statusCode: 400);
    lock (vault)
    {
        var u = vault.D.Users.First(x => x.Sso);
        var code = Vault.NewToken();
        vault.SsoCodes[code] = (u, DateTime.UtcNow.AddMinutes(5));
        var state = c.Request.Query["state"].ToString();
        return Results.Redirect($"{redirect}{(redirect.Contains('?') ? '&' : '?')}code={code}{(state == "" ? "" : "&state=" + Uri.EscapeDataString(state))}");
    }
});
app.MapGet("/stand-in/sso/return", () => Results.Content("<html><body><p>Signed in. Return to the app.</p></body></html>", "text/html"));

app.MapPost("/api/v2/sso/auth", async (HttpContext c) =>
{
    var p = await Params(c);
    lock (vault)
    {
        var code = P(p, "code") ?? "";
        if (!vault.SsoCodes.TryGetValue(code, out var e) || e.Expires < DateTime.UtcNow)
            return J(new { Success = false, code = "1007", message = "Unknown or expired sign-in code" }, 401);
        if (P(p, "organizationKey") != vault.D.Organization.Key)
            return J(new { Success = false, code = "1003", message = "Invalid organization key" }, 401);
        vault.SsoCodes.Remove(code);
        return J(vault.TokenReply(vault.Issue(e.U), withUser: true));
    }
});

// ---------- organization, clients, permissions, credential types ----------
app.MapGet("/api/v2/branding", (HttpContext c) =>
{
    var (s, refusal) = Auth(c, false); if (s == null) return refusal;
    var data = new Dictionary<string, object>();
    foreach (var kv in vault.D.Branding) data[kv.Key] = kv.Value;
    data["Logo_Url"] = Base(c) + "/stand-in/logo.png";
    return J(new { Success = true, data });
});

app.MapGet("/api/v2/clients", (HttpContext c) =>
{
    var (s, refusal) = Auth(c, false); if (s == null) return refusal;
    var q = c.Request.Query;
    lock (vault)
    {
        // Without requestType: a plain array (the app keeps the vaults from it); with
        // requestType=clients: pages of the ordinary clients in the V2 list envelope.
        var paged = q["requestType"] == "clients";
        var list = vault.D.Clients.Where(cl => Vault.CanSee(s.User, cl) && (!paged || (cl.VaultOf == null && !cl.CompanyVault)));
        list = q["orderBy"] == "id" ? list.OrderBy(cl => cl.Id) : list.OrderBy(cl => cl.Name, StringComparer.OrdinalIgnoreCase);
        if (q["ascending"] == "0") list = list.Reverse();
        var all = list.ToList(); var (skip, take) = Page(q["page"], q["limit"], 500);
        var data = all.Skip(skip).Take(take).Select(ClientJson).ToList();
        return paged ? J(new { success = true, page = (skip / take + 1).ToString(CultureInfo.InvariantCulture), count = all.Count, limit = take, data }) : J(data);
    }
});

app.MapGet("/api/v2/permissions", (HttpContext c) =>
{
    var (s, refusal) = Auth(c, false); if (s == null) return refusal;
    var data = vault.Permissions(s.User).Select(id => new
    {
        Id = id, Name = vault.D.PermissionNames.TryGetValue(id.ToString(CultureInfo.InvariantCulture), out var n) ? n : "Permission " + id,
    }).ToList();
    return J(new { success = true, count = data.Count, data });
});

app.MapGet("/api/v2/credential_types", (HttpContext c) =>
{
    var (s, refusal) = Auth(c, false); if (s == null) return refusal;
    lock (vault)
    {
        var types = vault.D.CredentialTypes.OrderBy(t => t.Name, StringComparer.OrdinalIgnoreCase).Select(t => new { t.Id, t.Name }).ToList();
        return J(new { success = true, credential_types = types, count = types.Count });
    }
});

app.MapPost("/api/credential/save", async (HttpContext c) =>
{
    var (s, refusal) = Auth(c, true); if (s == null) return refusal;
    var p = await Params(c);
    lock (vault)
    {
        if (!vault.Has(s.User, 52)) return Fail(403, "You do not have access to add credential types");
        var name = P(p, "name")?.Trim();
        if (string.IsNullOrEmpty(name)) return Fail(422, "Name is required");
        if (vault.D.CredentialTypes.Any(t => string.Equals(t.Name, name, StringComparison.OrdinalIgnoreCase)))
            return Fail(422, "A credential type with this name already exists");
        var type = new CredentialType { Id = vault.NextId(vault.D.CredentialTypes, t => t.Id), Name = name };
        vault.D.CredentialTypes.Add(type);
        return J(new { Status = true, results = new { type.Id } });
    }
});

// ---------- credentials ----------
app.MapGet("/api/v2/passwords", (HttpContext c) =>
{
    var (s, refusal) = Auth(c, false); if (s == null) return refusal;
    var q = c.Request.Query; var state = q["state"].ToString();
    lock (vault)
    {
        var all = vault.D.Credentials
            .Where(cr => Vault.CanSee(s.User, vault.ClientOf(cr.ClientId)))
            .Where(cr => state == "all" || (state == "disabled" ? cr.Disabled : !cr.Disabled))
            .OrderBy(cr => cr.Id).ToList();
        var (skip, take) = Page(q["page"], q["limit"], 500);
        var data = all.Skip(skip).Take(take).Select(cr => CredentialJson(s.User, cr)).ToList();
        return J(new { success = true, page = (skip / take + 1).ToString(CultureInfo.InvariantCulture), count = all.Count, limit = take, data });
    }
});

app.MapGet("/api/v2/passwords/generate_password", (HttpContext c) =>
{
    var (s, refusal) = Auth(c, false); if (s == null) return refusal;
    return J(new { success = true, password = Vault.RandomPassword() });
});

app.MapGet("/api/v2/passwords/{id:long}", (HttpContext c, long id) =>
{
    var (s, refusal) = Auth(c, false); if (s == null) return refusal;
    lock (vault)
    {
        var cr = Visible(s.User, id);
        if (cr == null) return Fail(404, "Password not found");
        if (c.Request.Query["decrypt"] != "true") return J(new { success = true, data = CredentialJson(s.User, cr) });
        if (!MayView(s.User, cr)) return Fail(403, "You do not have access to view passwords");
        return J(new { success = true, password = cr.Password });
    }
});

app.MapPost("/api/v2/clients/{clientId:long}/passwords", async (HttpContext c, long clientId) =>
{
    var (s, refusal) = Auth(c, false); if (s == null) return refusal;
    var p = await Params(c);
    lock (vault)
    {
        var cl = vault.ClientOf(clientId);
        if (!Vault.CanSee(s.User, cl)) return Fail(404, "Client not found");
        if (!vault.May(s.User, cl, 9)) return Fail(403, "You do not have access to add passwords");
        var cr = new Credential { Id = vault.NextId(vault.D.Credentials, x => x.Id), ClientId = clientId };
        var error = ApplyCredential(cr, p, create: true);
        if (error != null) return Fail(422, error);
        vault.D.Credentials.Add(cr);
        return J(SavedJson(s.User, cr));
    }
});

app.MapMethods("/api/v2/passwords/{id:long}", new[] { "PATCH" }, async (HttpContext c, long id) =>
{
    var (s, refusal) = Auth(c, false); if (s == null) return refusal;
    var p = await Params(c);
    lock (vault)
    {
        var cr = Visible(s.User, id);
        if (cr == null) return Fail(404, "Password not found");
        var target = vault.ClientOf(L(P(p, "clientId"), cr.ClientId));
        if (!Vault.CanSee(s.User, target)) return Fail(404, "Client not found");
        if (!vault.May(s.User, vault.ClientOf(cr.ClientId), 10) || !vault.May(s.User, target, 10)) return Fail(403, "You do not have access to edit passwords");
        // Validated on a copy, so a refused save changes nothing.
        var copy = cr.Copy();
        copy.ClientId = target.Id;
        var error = ApplyCredential(copy, p, create: false);
        if (error != null) return Fail(422, error);
        vault.D.Credentials[vault.D.Credentials.IndexOf(cr)] = copy;
        return J(SavedJson(s.User, copy));
    }
});

app.MapMethods("/api/v2/passwords/{id:long}/disable", new[] { "PATCH" }, (HttpContext c, long id) =>
{
    var (s, refusal) = Auth(c, false); if (s == null) return refusal;
    lock (vault)
    {
        var cr = Visible(s.User, id);
        if (cr == null) return Fail(404, "Password not found");
        if (!vault.May(s.User, vault.ClientOf(cr.ClientId), 11)) return Fail(403, "You do not have access to disable passwords");
        cr.Disabled = true;
        return J(new { Success = true, message = "Password disabled" });
    }
});

app.MapGet("/api/organization/password_count", (HttpContext c) =>
{
    var (s, refusal) = Auth(c, true); if (s == null) return refusal;
    lock (vault) return J(new { Status = true, results = new { password_count = vault.D.Credentials.Count(cr => !cr.Disabled) } });
});

// ---------- folders ----------
app.MapGet("/api/v2/folders", (HttpContext c) =>
{
    var (s, refusal) = Auth(c, false); if (s == null) return refusal;
    lock (vault)
    {
        var folders = vault.D.Folders.Where(f => Vault.CanSee(s.User, vault.ClientOf(f.ClientId))).OrderBy(f => f.Id).Select(FolderJson).ToList();
        return J(new { data = new { folders } });
    }
});

IResult SaveFolder(Session s, long clientId, long? folderId, Dictionary<string, string> p)
{
    var cl = vault.ClientOf(clientId);
    if (!Vault.CanSee(s.User, cl)) return Fail(404, "Client not found");
    if (!vault.May(s.User, cl, 36)) return Fail(403, "You do not have access to add or edit folders");
    var name = P(p, "folderName")?.Trim();
    if (string.IsNullOrEmpty(name)) return Fail(422, "Folder name can not be empty");
    long? parent = string.IsNullOrEmpty(P(p, "parentId")) ? null : L(P(p, "parentId"), -1);
    if (parent == 0) parent = null;
    var folder = folderId == null ? new Folder { Id = vault.NextId(vault.D.Folders.Concat(vault.D.DocumentFolders), f => f.Id), ClientId = clientId }
                                  : vault.D.Folders.FirstOrDefault(f => f.Id == folderId && f.ClientId == clientId);
    if (folder == null) return Fail(404, "Folder not found");
    if (parent != null && !vault.D.Folders.Any(f => f.Id == parent && f.ClientId == clientId)) return Fail(422, "The parent folder does not belong to this client");
    for (var up = parent; up != null; up = vault.D.Folders.First(f => f.Id == up).ParentId)
        if (up == folder.Id) return Fail(422, "A folder can not be moved inside itself");
    if (vault.D.Folders.Any(f => f.Id != folder.Id && f.ClientId == clientId && f.ParentId == parent && string.Equals(f.Name, name, StringComparison.OrdinalIgnoreCase)))
        return Fail(422, "A folder with this name already exists here");
    folder.Name = name; folder.ParentId = parent;
    if (folderId == null) vault.D.Folders.Add(folder);
    return J(new { Success = true, Message = "Folder saved", FolderId = folder.Id });
}
app.MapPost("/api/v2/clients/{clientId:long}/passwords/folders", async (HttpContext c, long clientId) =>
{
    var (s, refusal) = Auth(c, false); if (s == null) return refusal;
    var p = await Params(c);
    lock (vault) return SaveFolder(s, clientId, null, p);
});
app.MapPut("/api/v2/clients/{clientId:long}/passwords/folders/{folderId:long}", async (HttpContext c, long clientId, long folderId) =>
{
    var (s, refusal) = Auth(c, false); if (s == null) return refusal;
    var p = await Params(c);
    lock (vault) return SaveFolder(s, clientId, folderId, p);
});

// ---------- TOTP keys on credentials (legacy token, clover host) ----------
app.MapGet("/api/totp/getCode", (HttpContext c) =>
{
    var (s, refusal) = Auth(c, true); if (s == null) return refusal;
    lock (vault)
    {
        var cr = Visible(s.User, L(c.Request.Query["passwordId"], 0));
        if (cr == null) return J(new { success = false, message = "Password not found" }, 404);
        if (!MayView(s.User, cr)) return J(new { success = false, message = "You do not have access to view this code" }, 403);
        if (cr.TotpSecret == null) return J(new { success = false, message = "No TOTP key is set on this password" }, 404);
        return J(new { success = true, code = Vault.Totp(Vault.Base32(cr.TotpSecret), DateTime.UtcNow) });
    }
});
app.MapPost("/api/totp/saveKey", async (HttpContext c) =>
{
    var (s, refusal) = Auth(c, true); if (s == null) return refusal;
    var p = await Params(c);
    lock (vault)
    {
        var cr = Visible(s.User, L(P(p, "passwordId"), 0));
        if (cr == null) return J(new { success = false, message = "Password not found" }, 404);
        if (!vault.May(s.User, vault.ClientOf(cr.ClientId), 128)) return J(new { success = false, message = "You do not have access to add TOTP keys" }, 403);
        var secret = Vault.NormaliseSecret(P(p, "secretKey"));
        if (secret == null) return J(new { success = false, message = "Invalid TOTP setup key" }, 422);
        cr.TotpSecret = secret;
        return J(new { success = true, message = "TOTP key saved" });
    }
});
app.MapDelete("/api/totp/removeKey", (HttpContext c) =>
{
    var (s, refusal) = Auth(c, true); if (s == null) return refusal;
    lock (vault)
    {
        var cr = Visible(s.User, L(c.Request.Query["passwordId"], 0));
        if (cr == null) return J(new { success = false, message = "Password not found" }, 404);
        if (!vault.May(s.User, vault.ClientOf(cr.ClientId), 128)) return J(new { success = false, message = "You do not have access to remove TOTP keys" }, 403);
        var had = cr.TotpSecret != null; cr.TotpSecret = null;
        return J(new { success = true, message = had ? "TOTP key removed" : "No TOTP key was set" });
    }
});

// ---------- documents ----------
app.MapGet("/api/v2/documents/all", (HttpContext c) =>
{
    var (s, refusal) = Auth(c, false); if (s == null) return refusal;
    var q = c.Request.Query; var type = q["type"].ToString(); var search = q["searchTxt"].ToString();
    if (!DocAllowed(s.User, type)) return J(new { Results = (object)null, success = false, message = "You do not have access to these documents" }, 403);
    lock (vault)
    {
        var cl = vault.ClientOf(L(q["clientId"], 0));
        if (!Vault.CanSee(s.User, cl)) return J(new { Results = (object)null, success = false, message = "Client not found" }, 404);
        var docs = vault.D.Documents.Where(d => d.ClientId == cl.Id && d.Type == type &&
            (search == "" || (d.Label ?? "").Contains(search, StringComparison.OrdinalIgnoreCase) || (d.Description ?? "").Contains(search, StringComparison.OrdinalIgnoreCase)));
        Func<Document, string> key = q["orderBy"] == "description" ? d => d.Description ?? "" : d => d.Label ?? "";
        docs = q["orderBy"] == "id" ? docs.OrderBy(d => d.Id) : docs.OrderBy(key, StringComparer.OrdinalIgnoreCase);
        if (q["orderDir"].ToString().Equals("desc", StringComparison.OrdinalIgnoreCase)) docs = docs.Reverse();
        var (skip, take) = Page(q["pageNum"], q["resultsPerPage"], 20);
        var template = vault.D.Templates.FirstOrDefault(t => t.Type == type);
        var results = docs.Skip(skip).Take(take).Select(d => new
        {
            d.Id, Client_Id = d.ClientId, d.Label, Client_Name = cl.Name, d.Description, TemplateId = template?.Id ?? 0, Folder_Id = d.FolderId,
            d.Type, TemplateName = d.Template ?? template?.Name, TemplateTypeId = template?.Id ?? 0, d.Accessible,
        }).ToList();
        return J(new { Results = results });
    }
});

app.MapGet("/api/v2/documents/folders", (HttpContext c) =>
{
    var (s, refusal) = Auth(c, false); if (s == null) return refusal;
    var q = c.Request.Query; var type = q["type"].ToString(); var parent = L(q["parentFolderId"], 0);
    if (!DocAllowed(s.User, type)) return J(new { Results = (object)null, success = false, message = "You do not have access to these documents" }, 403);
    lock (vault)
    {
        var cl = vault.ClientOf(L(q["clientId"], 0));
        if (!Vault.CanSee(s.User, cl)) return J(new { Results = (object)null, success = false, message = "Client not found" }, 404);
        // Only article and file folders are typed; every other document kind shares the untyped ones.
        var results = vault.D.DocumentFolders
            .Where(f => f.ClientId == cl.Id && (f.Type ?? "") == type && (parent == 0 ? f.ParentId == null : f.ParentId == parent))
            .OrderBy(f => f.Name, StringComparer.OrdinalIgnoreCase).Select(FolderJson).ToList();
        return J(new { Results = results });
    }
});

app.MapGet("/api/v2/documents/document", (HttpContext c) =>
{
    var (s, refusal) = Auth(c, false); if (s == null) return refusal;
    var q = c.Request.Query; var type = q["type"].ToString();
    lock (vault)
    {
        var doc = vault.D.Documents.FirstOrDefault(d => d.Id == L(q["documentId"], 0) && (type == "" || d.Type == type));
        if (doc == null || !Vault.CanSee(s.User, vault.ClientOf(doc.ClientId))) return J(new { Details = (object)null, success = false, message = "Document not found" }, 404);
        if (!DocAllowed(s.User, doc.Type) || !doc.Accessible) return J(new { Details = (object)null, success = false, message = "You do not have access to this document" }, 403);
        var details = new Dictionary<string, object> { ["name"] = doc.Label, ["tags"] = doc.Tags };
        foreach (var a in doc.Attributes)
        {
            var text = a.Type switch
            {
                "string" or "html" => a.Text,
                "password" => vault.D.Credentials.FirstOrDefault(x => x.Id == a.Id && !x.Disabled) is Credential cr ? $"{cr.Description} ({cr.Username})" : "(removed)",
                _ => vault.D.Documents.FirstOrDefault(x => x.Id == a.Id)?.Label ?? "(removed)",
            };
            var key = new string((a.Name ?? "").ToLowerInvariant().Select(ch => char.IsLetterOrDigit(ch) ? ch : '_').ToArray());
            while (details.ContainsKey(key)) key += "_";
            details[key] = new { a.Name, a.Description, Value = new { a.Type, Text = text, a.Id } };
        }
        return J(new { Details = details });
    }
});

// ---------- version and logs ----------
app.MapGet("/api/version", () => J(new { Status = true, Results = new { Version = vault.D.ServerVersion } }));

app.MapPost("/api/v2/logger/{type}", async (HttpContext c, string type) =>
{
    var p = await Params(c);
    var entry = new LogEntry
    {
        Time = DateTime.UtcNow, Type = type, RequestId = P(p, "pp_request_id"), Message = P(p, "message"),
        Payload = P(p, "payload"), AppToken = P(p, "appToken"), Identifier = P(p, "identifier"),
    };
    lock (vault.Logs) vault.Logs.Add(entry);
    return J(new { success = true, pp_request_id = entry.RequestId });
});

// ---------- the stand-in's own endpoints: the user's phone and mailbox, the logo, the logs ----------
// Approves the user's waiting Duo push or magic link (as tapping "Approve" or the mailed link would).
app.MapPost("/stand-in/approve", (HttpContext c) =>
{
    lock (vault)
    {
        var u = vault.UserByEmail(c.Request.Query["email"]);
        if (u == null) return J(new { success = false, message = "Unknown user" }, 404);
        var waiting = vault.Challenges.Values.Where(ch => ch.User == u && ch.Expires > DateTime.UtcNow && !ch.Approved).ToList();
        if (waiting.Count == 0) return J(new { success = false, message = "Nothing is waiting for approval for " + u.Email }, 404);
        waiting.ForEach(ch => ch.Approved = true);
        return J(new { success = true, approved = waiting.Count, mfaType = u.Mfa?.Type });
    }
});
// What the user's authenticator shows now: the TOTP code, or the next Duo passcode.
app.MapGet("/stand-in/code", (HttpContext c) =>
{
    lock (vault)
    {
        var u = vault.UserByEmail(c.Request.Query["email"]);
        if (u?.Mfa == null || u.Mfa.Type == "magic") return J(new { success = false, message = "This user has no code-generating second factor" }, 404);
        var key = Vault.Base32(u.Mfa.Secret);
        var code = u.Mfa.Type == "duo" ? Vault.Hotp(key, u.Mfa.Counter) : Vault.Totp(key, DateTime.UtcNow);
        return J(new { success = true, email = u.Email, type = u.Mfa.Type, code });
    }
});
app.MapGet("/stand-in/logs", (HttpContext c) =>
{
    var id = c.Request.Query["requestId"].ToString();
    lock (vault.Logs) return J(vault.Logs.Where(l => id == "" || l.RequestId == id).Select(l => new { l.Time, l.Type, l.RequestId, l.Message, l.Payload, l.AppToken, l.Identifier }).ToList());
});
app.MapGet("/stand-in/logo.png", () => Results.Bytes(vault.LogoPng(), "image/png"));

app.MapFallback((HttpContext c) => Fail(404, $"The vault server stand-in has no endpoint {c.Request.Method} {c.Request.Path}"));

app.Run();
