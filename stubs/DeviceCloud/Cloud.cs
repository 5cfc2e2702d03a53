// Stand-in for the device cloud server (not the real service): its in-memory state, seeded from seed.json,
// the simulated devices (they confirm links, apply set values, finish firmware updates, change a sensor
// reading every few seconds) and the websocket pushes those changes cause. One lock (Gate) guards it all.
using System.Globalization;
using System.Security.Cryptography;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace DeviceCloud;

public class User
{
    public string Id { get; set; }
    public string Email { get; set; }
    public string Password { get; set; }
    public List<string> Roles { get; set; } = new();
    public bool Has(params string[] roles) => roles.Any(Roles.Contains);
}

/// <summary>A user's link to a device (what the client calls a UserDevice).</summary>
public class Link
{
    public string UserDeviceId { get; set; }
    public string UserId { get; set; }
    public string DeviceId { get; set; }
    public string DeviceName { get; set; }
    public bool IsConfirmed { get; set; }
    public bool IsRefused { get; set; }
    public bool IsOwner { get; set; }
    public bool IsParameterAccesEnabled { get; set; }
    public bool IsParameterAccessRejected { get; set; }
    public bool AccessRequested { get; set; }
}

public class Device
{
    public string DeviceId, SerialNumber, WifiId;
    public List<string> ServiceGroups = new();
    public JsonObject Status, Usage;
    public JsonArray WeeklyPrograms, Parameters, Firmware, InfoDetails, Records;
    public Dictionary<string, Dictionary<int, int>> Configurations = new(StringComparer.OrdinalIgnoreCase);
    public string SimBase;
    public bool Online => (bool?)Status["IsOnline"] == true;
    public bool IsVoltic => (int?)Status["DeviceHWType"] == 10;
    public JsonObject Param(int confIdx) => Parameters.OfType<JsonObject>().FirstOrDefault(p => (int)p["confIdx"] == confIdx);
}

public sealed class Cloud : IDisposable
{
    public const string DateFormat = "yyyy-MM-ddTHH:mm:ss";
    public static readonly JsonSerializerOptions J = new()
    {
        PropertyNamingPolicy = null, PropertyNameCaseInsensitive = true, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping
    };
    public static readonly string[] StaffRoles = { "ADMIN", "SERVICETECHNICIAN" };

    public readonly object Gate = new();
    public readonly List<User> Users;
    public readonly List<Link> Links;
    public readonly Dictionary<string, Device> Devices = new(StringComparer.OrdinalIgnoreCase);
    public readonly JsonArray Enums = new();
    public readonly List<Conn> Conns = new();
    readonly Dictionary<string, (string UserId, DateTime Expires)> _tokens = new();
    readonly Timer _timer;
    int _next = 100, _tick;
    bool _disposed;

    public Cloud(string seedFile)
    {
        var seed = JsonNode.Parse(File.ReadAllText(seedFile));
        Users = seed["Users"].Deserialize<List<User>>(J);
        Links = seed["Links"].Deserialize<List<Link>>(J);
        var now = DateTime.Now;
        foreach (JsonObject s in seed["Devices"].AsArray())
        {
            var t = seed["Types"][(string)s["Type"]];
            var d = new Device
            {
                DeviceId = (string)s["DeviceId"], SerialNumber = (string)s["SerialNumber"], WifiId = (string)s["WifiId"],
                ServiceGroups = s["ServiceGroups"]?.Deserialize<List<string>>() ?? new(),
                Status = t["Status"].DeepClone().AsObject(), Usage = t["Usage"].DeepClone().AsObject(),
                Firmware = t["Firmware"].DeepClone().AsArray(), WeeklyPrograms = new(), Parameters = new(), InfoDetails = new(), Records = new()
            };
            foreach (var kv in s["Status"]?.AsObject() ?? new JsonObject())
                d.Status[kv.Key] = kv.Value?.DeepClone();
            d.Status["LastActive"] = (d.Online ? now : now.AddHours(-5)).ToString(DateFormat, CultureInfo.InvariantCulture);
            foreach (var p in t["WeeklyPrograms"]?.AsArray() ?? new JsonArray())
            {
                var slots = p["Slots"].AsArray().Select(v => Slot((string)v[0], (double)v[1])).ToList();
                while (slots.Count < 4) slots.Add(Slot("00:00", 0));
                d.WeeklyPrograms.Add(new JsonObject
                {
                    ["Number"] = (int)p["Number"], ["IsEnabled"] = (bool)p["IsEnabled"],
                    ["WeekDayEnables"] = new JsonArray(((string)p["Days"]).Select(c => (JsonNode)(c == '1')).ToArray()),
                    ["WeeklyProgramValues"] = new JsonArray(slots.ToArray()), ["DeviceId"] = d.DeviceId
                });
            }
            var categories = new List<string>();
            foreach (JsonObject p in t["Parameters"].AsArray())
            {
                var q = p.DeepClone().AsObject();
                int confIdx = (int)q["confIdx"], fw = (int)d.Status["FwVersion"];
                double step = (double)q["step"];
                string cat = (string)q["CategoryName"];
                if (!categories.Contains(cat)) categories.Add(cat);
                if (q["Options"] is JsonArray options)
                {
                    q.Remove("Options");
                    if (!Enums.Any(e => (int)e["confIdx"] == confIdx))
                        for (int i = 0; i < options.Count; i++)
                            Enums.Add(new JsonObject { ["label"] = (string)options[i], ["value"] = i, ["confIdx"] = confIdx, ["fwVersion"] = fw });
                }
                q["fwVersion"] = fw; q["labelEN"] = (string)q["label"]; q["size"] = 1; q["zeroOff"] = false;
                q["displayMinLimit"] = step * ((int?)q["minLimit"] ?? 0); q["displayMaxLimit"] = step * ((int?)q["maxLimit"] ?? 0);
                q["order"] = d.Parameters.Count + 1; q["categoryId"] = categories.IndexOf(cat) + 1;
                q["CategoryKey"] = cat.ToLowerInvariant().Replace(" ", "");
                d.Parameters.Add(q);
            }
            foreach (var r in t["InfoDetails"].AsArray())
                d.InfoDetails.Add(new JsonObject
                {
                    ["DetailId"] = (long)r[0], ["Label"] = (string)r[1], ["Category"] = (string)r[2],
                    ["CategoryKey"] = ((string)r[2]).ToLowerInvariant(), ["Value"] = (string)r[3]
                });
            d.SimBase = (string)d.InfoDetails.FirstOrDefault()?["Value"];
            foreach (var r in t["Records"].AsArray())
                d.Records.Add(new JsonObject
                {
                    ["Description"] = (string)r[4], ["Value"] = (int)r[3], ["RecordType"] = (int)r[1], ["IsErrorCritical"] = (bool)r[2],
                    ["TimeStamp"] = now.AddHours(-(double)r[0]).ToString(DateFormat, CultureInfo.InvariantCulture), ["DescriptionColor"] = ""
                });
            foreach (var kv in t["Configurations"]?.AsObject() ?? new JsonObject())
                d.Configurations[kv.Key] = kv.Value.AsObject().ToDictionary(v => int.Parse(v.Key), v => (int)v.Value);
            Devices[d.DeviceId] = d;
        }
        _timer = new Timer(_ => Tick(), null, 3000, 3000);
    }

    static JsonObject Slot(string time, double temp) => new() { ["StartTime"] = "2000-01-01T" + time + ":00", ["Temp"] = temp };

    public void Dispose()
    {
        lock (Gate) { _disposed = true; _timer.Dispose(); }
    }

    // ---- users, tokens, links ----
    public string NewId(string prefix) => prefix + (++_next).ToString("D4");
    public User FindUser(string email) => Users.FirstOrDefault(u => string.Equals(u.Email, email?.Trim(), StringComparison.OrdinalIgnoreCase));
    public User UserById(string id) => Users.FirstOrDefault(u => u.Id == id);

    public string Issue(User u)
    {
        var token = Convert.ToHexString(RandomNumberGenerator.GetBytes(24));
        _tokens[token] = (u.Id, DateTime.UtcNow.AddSeconds(3600));
        return token;
    }

    /// <summary>The user of the request's "Authorization: Bearer" token, or null.</summary>
    public User Auth(HttpContext c)
    {
        var h = c.Request.Headers.Authorization.ToString();
        if (!h.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase)) return null;
        return _tokens.TryGetValue(h[7..].Trim(), out var t) && t.Expires > DateTime.UtcNow ? UserById(t.UserId) : null;
    }

    public void DropUser(User u)
    {
        foreach (var l in Links.Where(l => l.UserId == u.Id).ToList()) RemoveLink(l);
        foreach (var t in _tokens.Where(t => t.Value.UserId == u.Id).ToList()) _tokens.Remove(t.Key);
        foreach (var c in Conns.Where(c => c.UserId == u.Id)) c.Out.Writer.TryComplete();
        Users.Remove(u);
    }

    public IEnumerable<Link> LinksOf(Device d) => Links.Where(l => l.DeviceId == d.DeviceId);
    public Link LinkOf(User u, Device d) => Links.FirstOrDefault(l => l.UserId == u.Id && l.DeviceId == d.DeviceId);
    public Link Owner(Device d) => LinksOf(d).FirstOrDefault(l => l.IsOwner);

    public void RemoveLink(Link l)
    {
        Links.Remove(l);
        if (l.IsOwner)
            foreach (var o in LinksOf(Devices[l.DeviceId])) SendLink(o, new JsonObject { ["IsOwnerSet"] = false });
    }

    /// <summary>The full UserDevice object of a link: the device's status plus the link's own fields.</summary>
    public JsonObject View(Link l)
    {
        var d = Devices[l.DeviceId];
        var o = new JsonObject
        {
            ["DeviceId"] = d.DeviceId, ["UserDeviceId"] = l.UserDeviceId, ["DeviceName"] = l.DeviceName, ["SerialNumber"] = d.SerialNumber,
            ["IsConfirmed"] = l.IsConfirmed, ["IsRefused"] = l.IsRefused, ["IsOwner"] = l.IsOwner, ["IsOwnerSet"] = Owner(d) != null,
            ["IsParameterAccesEnabled"] = l.IsParameterAccesEnabled
        };
        foreach (var kv in d.Status) o[kv.Key] = kv.Value?.DeepClone();
        return o;
    }

    // ---- pushes ----
    public static string Frame(string method, JsonNode payload) =>
        new JsonObject { ["methodName"] = method, ["arguments"] = new JsonArray(payload.ToJsonString(J)) }.ToJsonString(J);

    /// <summary>Pushes to every global-feed connection of the user.</summary>
    public void Send(string userId, string method, JsonNode payload)
    {
        var frame = Frame(method, payload);
        foreach (var c in Conns.Where(c => c.UserId == userId && c.DeviceId == null)) c.Out.Writer.TryWrite(frame);
    }

    /// <summary>A change of one link's fields, pushed as updateStatus to that link's user.</summary>
    public void SendLink(Link l, JsonObject changes)
    {
        changes.Insert(0, "DeviceId", l.DeviceId);
        Send(l.UserId, "updateStatus", changes);
    }

    /// <summary>The device reports a new status: stored, then pushed as updateStatus to every linked user.</summary>
    public void Changed(Device d, JsonObject changes)
    {
        foreach (var kv in changes) d.Status[kv.Key] = kv.Value?.DeepClone();
        changes.Insert(0, "DeviceId", d.DeviceId);
        foreach (var userId in LinksOf(d).Select(l => l.UserId).Distinct()) Send(userId, "updateStatus", changes);
    }

    public void SendDeviceData(Device d)
    {
        var frame = Frame("updateDeviceData", d.InfoDetails);
        foreach (var c in Conns.Where(c => c.DeviceId != null && string.Equals(c.DeviceId, d.DeviceId, StringComparison.OrdinalIgnoreCase)))
            c.Out.Writer.TryWrite(frame);
    }

    /// <summary>Runs a device's answer after a delay, under the lock, unless the server has stopped.</summary>
    public void Later(int ms, Action action) =>
        Task.Delay(ms).ContinueWith(_ => { lock (Gate) if (!_disposed) action(); });

    /// <summary>The device shows the access prompt and its user confirms it a few seconds later (online devices only).</summary>
    public void ConfirmOnDevice(Link l) => Later(5000, () =>
    {
        if (!Links.Contains(l) || l.IsConfirmed || !Devices[l.DeviceId].Online) return;
        l.IsConfirmed = true; l.IsRefused = false;
        SendLink(l, new JsonObject { ["IsConfirmed"] = true, ["IsRefused"] = false });
    });

    /// <summary>Every 3 s each online device's first sensor reading drifts a little and is pushed to its data feed.</summary>
    void Tick()
    {
        lock (Gate)
        {
            if (_disposed) return;
            _tick++;
            double delta = new[] { 0, 0.1, 0.2, 0.3, 0.2, 0.1, 0, -0.1, -0.2, -0.1 }[_tick % 10];
            foreach (var d in Devices.Values.Where(d => d.Online && d.SimBase != null))
            {
                d.InfoDetails[0]["Value"] = Regex.Replace(d.SimBase, @"-?\d+(\.\d+)?", m =>
                    (double.Parse(m.Value, CultureInfo.InvariantCulture) + delta).ToString("0.0", CultureInfo.InvariantCulture), RegexOptions.None, TimeSpan.FromSeconds(1));
                SendDeviceData(d);
            }
        }
    }

    // ---- usage statistics, generated from the seed's per-day amounts; oldest period first ----
    static double W(int a, int b) => 0.6 + 0.2 * ((a * 7 + b * 3) % 5);   // 0.6 .. 1.4, repeatable

    public JsonArray Usage(Device d, string range)
    {
        var today = DateTime.Today;
        var list = new JsonArray();
        double kg = (double?)d.Usage["KgPerDay"] ?? 0, pv = (double?)d.Usage["PvKWhPerDay"] ?? 0, ac = (double?)d.Usage["AcKWhPerDay"] ?? 0;
        JsonArray Arr(int n, Func<int, double> f) => new(Enumerable.Range(0, n).Select(i => (JsonNode)(Math.Round(f(i), 2) + 0.0)).ToArray());   // + 0.0 turns -0 into 0
        for (int back = 2; back >= 0; back--)
        {
            DateTime date = range == "Day" ? today.AddDays(-back) : range == "Month" ? new DateTime(today.Year, today.Month, 1).AddMonths(-back) : new DateTime(today.Year - back, 1, 1);
            int n = range == "Day" ? 24 : range == "Month" ? DateTime.DaysInMonth(date.Year, date.Month) : 12;
            var o = new JsonObject { ["date"] = date.ToString(DateFormat, CultureInfo.InvariantCulture) };
            if (!d.IsVoltic)
                o["KGs"] = range == "Day" ? Arr(n, h => kg / 24 * W(h, back)) : Arr(n, i => kg * W(i, back));
            else if (range == "Day")
            {
                o["PVs"] = Arr(n, h => h >= 6 && h <= 19 ? pv / 8 * Math.Sin(Math.PI * (h - 6) / 13) * W(h, back) : 0);
                o["ACs"] = Arr(n, h => h < 6 || h > 21 ? ac / 8 * W(h, back) : 0);
                o["Temps"] = Arr(n, h => 45 + 10 * Math.Sin(Math.PI * h / 24) * W(h, back));
            }
            else
            {
                double Season(int m) => 0.4 + 0.6 * Math.Sin(Math.PI * (m + 0.5) / 12);
                o["PVs"] = Arr(n, i => range == "Month" ? pv * W(i, back) : pv * 30 * Season(i));
                o["ACs"] = Arr(n, i => range == "Month" ? ac * W(i + 2, back) : ac * 30 * (1.6 - Season(i)));
                o["Temps"] = Arr(n, i => 50 + 5 * W(i, back));
            }
            list.Add(o);
        }
        return list;
    }
}
