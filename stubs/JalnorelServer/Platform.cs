// Stand-in for the Bridevio platform, which can't be had here: its REST API and its CTI (an MQTT broker with a plain
// simulation of the lines' calls), over in-memory data seeded from a JSON file. Loopback only.
using jalnorel;
using jalnorel.WebServices;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using MQTTnet.Server;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Security.Cryptography;
using System.Text;
using static jalnorel.WindowsApi;

namespace JalnorelServer;

public class Account
{
    public string login;
    public string password;
    public string user_id;
    public string line;
    public List<string> administrated = new();
    public UserData data;
    public List<DataContactUser> contacts = new();
    public List<DataInCall> incoming = new();
    public List<DataOutCall> outgoing = new();
    public Mevo mevo = new();
    public List<DataFax> faxesIn = new();
    public List<DataFax> faxesOut = new();
    public ForwardData forwards;
}

public class PlatformData
{
    public string server;
    public List<PhoneInfo> lines = new();
    public List<Leg> calls = new();
    public List<DataContactCompany> directory = new();
    public List<Account> users = new();
}

public partial class Platform : IAsyncDisposable
{
    private readonly object _lock = new();
    private PlatformData _data;
    private WebApplication _web;

    public int RestPort { get; private set; }
    public int MqttPort { get; private set; }

    public static async Task<Platform> StartAsync(int restPort, int mqttPort, string seedFile)
    {
        Platform platform = new() { RestPort = restPort, MqttPort = mqttPort };
        platform._data = JsonConvert.DeserializeObject<PlatformData>(File.ReadAllText(seedFile));
        foreach (PhoneInfo line in platform._data.lines)
        {
            line.full_line_id_select = FullLineId(line);
        }

        foreach (Leg leg in platform._data.calls)
        {
            leg.id = platform._nextCallId++;
            leg.start = DateTime.Now;
        }

        await platform.StartMqttAsync();
        platform.StartSip();
        WebApplicationBuilder builder = WebApplication.CreateSlimBuilder();
        builder.WebHost.UseUrls($"http://localhost:{restPort}");
        builder.Logging.ClearProviders();
        platform._web = builder.Build();
        platform.MapRoutes();
        await platform._web.StartAsync();
        return platform;
    }

    public async ValueTask DisposeAsync()
    {
        await _web.StopAsync();
        await _web.DisposeAsync();
        await _mqtt.StopAsync(new MqttServerStopOptions());
        _mqtt.Dispose();
        _sip?.Dispose();
    }

    private static string FullLineId(PhoneInfo line) => line.function switch
    {
        PhoneInfo.eFunction.Group => "0M",
        PhoneInfo.eFunction.Ring or PhoneInfo.eFunction.Park => "0W",
        _ => "0I"
    } + line.line_id_select;

    private static string NewId(string prefix) => prefix + Guid.NewGuid().ToString("N")[..8];

    private void MapRoutes()
    {
        _web.MapPost("/api/auth", async (HttpContext ctx) =>
        {
            JObject body = JObject.Parse(await new StreamReader(ctx.Request.Body).ReadToEndAsync());
            lock (_lock)
            {
                Account account = _data.users.FirstOrDefault(u => u.login == (string)body["login"] && u.password == (string)body["password"]);
                if (account == null)
                {
                    return Results.Text("Identifiant ou mot de passe incorrect", statusCode: 401);
                }

                return Json(new AuthResponse { user_id = account.user_id, token = Token(account), server = _data.server, mqtt_port = MqttPort });
            }
        });
        Route("GET", "/api/user", (a, _, _) => new { data = a.data });
        Route("GET", "/api/user/lines", (a, _, _) =>
        {
            PhoneInfo mine = JObject.FromObject(Line(a.line)).ToObject<PhoneInfo>();
            mine.function = PhoneInfo.eFunction.Mine;
            return new { data = _data.lines.Where(l => a.administrated.Contains(l.line_id_select)).Prepend(mine) };
        });
        Route("PATCH", "/api/user/storage/{id}", (a, body, name) =>
        {
            Dictionary<string, string> storage = string.IsNullOrWhiteSpace(a.data.uiStorage) ? new() : JsonConvert.DeserializeObject<Dictionary<string, string>>(a.data.uiStorage);
            storage[name] = JArray.Parse(body).ToString(Formatting.None);
            a.data.uiStorage = JsonConvert.SerializeObject(storage);
            return new { };
        });
        Route("GET", "/api/contacts/user", (a, _, _) => new { data = a.contacts });
        Route("POST", "/api/contacts/user", (a, body, _) =>
        {
            DataContactUser contact = JsonConvert.DeserializeObject<DataContactUser>(body);
            contact.contactId = NewId("c");
            a.contacts.Add(contact);
            return new { data = contact };
        });
        Route("PUT", "/api/contacts/user/{id}", (a, body, id) =>
        {
            int index = a.contacts.FindIndex(c => c.contactId == id);
            if (index < 0)
            {
                return Results.Text("Contact inconnu", statusCode: 404);
            }

            a.contacts[index] = JsonConvert.DeserializeObject<DataContactUser>(body);
            a.contacts[index].contactId = id;
            return new { data = a.contacts[index] };
        });
        Route("DELETE", "/api/contacts/user/{id}", (a, _, id) => a.contacts.RemoveAll(c => c.contactId == id) > 0 ? new { } : (object)Results.Text("Contact inconnu", statusCode: 404));
        Route("GET", "/api/contacts/company", (_, _, _) => new
        {
            data = _data.directory.Concat(_data.users.SelectMany(u => u.contacts).Where(c => c.shared).Select(c => JObject.FromObject(c).ToObject<DataContactCompany>()))
        });
        Route("GET", "/api/calls/incoming", (a, _, _) => new { data = a.incoming });
        Route("GET", "/api/calls/outgoing", (a, _, _) => new { data = a.outgoing });
        Route("GET", "/api/mevo", (a, _, _) => new { data = a.mevo });
        Route("GET", "/api/faxes/incoming", (a, _, _) => new { data = a.faxesIn });
        Route("GET", "/api/faxes/outgoing", (a, _, _) => new { data = a.faxesOut });
        Route("GET", "/api/forwards", (a, _, _) => new { data = a.forwards });
        Route("PATCH", "/api/forwards", (a, body, _) =>
        {
            ForwardEntityFormated forward = JsonConvert.DeserializeObject<ForwardEntityFormated>(body);
            ForwardSection section = forward.forwardType switch { "usr" => a.forwards.usr, "busy" => a.forwards.busy, "na" => a.forwards.na, _ => null };
            if (section == null)
            {
                return Results.Text("forwardType inconnu : " + forward.forwardType, statusCode: 400);
            }

            section.forwards = forward.forwards ?? new List<DataForward>();
            return new { data = a.forwards };
        });
    }

    /// <summary>A route of an authenticated user: the handler gets the account, the body and the {id} of the path.</summary>
    private void Route(string method, string pattern, Func<Account, string, string, object> handler)
    {
        _web.MapMethods(pattern, new[] { method }, async (HttpContext ctx) =>
        {
            string body = await new StreamReader(ctx.Request.Body).ReadToEndAsync();
            string auth = ctx.Request.Headers.Authorization.ToString();
            lock (_lock)
            {
                Account account = _data.users.FirstOrDefault(u => auth == "Bearer " + Token(u));
                if (account == null)
                {
                    return Results.Text("Jeton absent ou invalide", statusCode: 401);
                }

                object result = handler(account, body, ctx.Request.RouteValues["id"] as string);
                return result as IResult ?? Json(result);
            }
        });
    }

    /// <summary>A user's token: his login signed with his password, so that it stays valid when the stand-in starts again.</summary>
    private string Token(Account account) =>
        account.login + "." + Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(_data.server + ":" + account.login + ":" + account.password)));

    private static IResult Json(object value) => Results.Text(JsonConvert.SerializeObject(value), "application/json");
}
