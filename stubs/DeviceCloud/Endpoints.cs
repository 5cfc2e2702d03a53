// Stand-in for the device cloud server (not the real service): the sign-in endpoint and the REST calls the
// app makes. Bodies are read case-insensitively; answers keep the client models' property names.
// Errors carry {"message":"..."} (the token endpoint: {error, error_description}).
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace DeviceCloud;

/// <summary>One REST call: the signed-in user (null on the open calls), the JSON body and the route values.</summary>
public record Req(HttpContext C, User U, JsonObject B)
{
    public string R(string key) => C.Request.RouteValues[key]?.ToString();
    public JsonNode this[string key] => B[key];
}

public static class Endpoints
{
    enum Need { Use, Service, Manage }

    static readonly string[] TempTypes = { "Dummmy", "", "", "", "Heater", "Water", "Room" };
    static readonly string[] Modes = { "Heating", "DHW", "Combined", "CombinedDHWPriority" };
    static readonly string[] LogicPowers = { "off", "auto", "on" };
    static readonly string[] VolticModes = { "Off", "Auto", "PV", "AC" };

    static IResult Json(JsonNode n, int status = 200) => Results.Text(n.ToJsonString(Cloud.J), "application/json", System.Text.Encoding.UTF8, status);
    static IResult Msg(int status, string message) => Json(new JsonObject { ["message"] = message }, status);
    static IResult Done => Results.Ok();
    static IResult Offline => Msg(409, "Device is offline");

    static int? Int(JsonNode n, string[] names = null)
    {
        if (n is not JsonValue v) return null;
        if (v.TryGetValue<int>(out var i)) return i;
        if (v.TryGetValue<double>(out var d)) return (int)Math.Round(d);
        if (v.TryGetValue<string>(out var s))
            return int.TryParse(s, out i) ? i : names == null ? null : Array.FindIndex(names, x => x.Length > 0 && x.Equals(s, StringComparison.OrdinalIgnoreCase)) is var k && k >= 0 ? k : null;
        return null;
    }
    static double? Dbl(JsonNode n) => n is JsonValue v && v.TryGetValue<double>(out var d) ? d
        : n is JsonValue s && s.TryGetValue<string>(out var t) && double.TryParse(t, System.Globalization.CultureInfo.InvariantCulture, out d) ? d : null;
    static bool Bool(JsonNode n) => n is JsonValue v && (v.TryGetValue<bool>(out var b) ? b : v.TryGetValue<string>(out var s) && bool.TryParse(s, out b) && b);
    static string Str(JsonNode n) => n is JsonValue v && v.TryGetValue<string>(out var s) ? s.Trim() : null;

    static async Task<JsonObject> Body(HttpContext c)
    {
        try
        {
            using var reader = new StreamReader(c.Request.Body);
            var text = await reader.ReadToEndAsync();
            return JsonNode.Parse(text, new JsonNodeOptions { PropertyNameCaseInsensitive = true }) as JsonObject ?? new JsonObject();
        }
        catch (Exception) { return new JsonObject(); }
    }

    /// <summary>
    /// Finds the device and checks the caller may do this: Use = a confirmed link or role ADMIN/SERVICETECHNICIAN;
    /// Service = role ADMIN/SERVICETECHNICIAN, or a confirmed link with IsParameterAccesEnabled on a device whose
    /// service access is not disabled; Manage = owner, or role ADMIN/SERVICEGROUPADMIN.
    /// </summary>
    static IResult Check(Cloud cloud, Req r, string id, Need need, out Device d, out Link l)
    {
        l = null;
        if (id == null || !cloud.Devices.TryGetValue(id, out d)) { d = null; return Msg(404, "Unknown device ID"); }
        l = cloud.LinkOf(r.U, d);
        bool confirmed = l?.IsConfirmed == true, staff = r.U.Has(Cloud.StaffRoles);
        return need switch
        {
            Need.Use when !confirmed && !staff => Msg(403, "You have no access to this device"),
            Need.Service when !staff && !(confirmed && l.IsParameterAccesEnabled && (bool?)d.Status["IsUserServiceAccessDisabled"] != true)
                => Msg(403, "Service access is not granted for this device"),
            Need.Manage when !(confirmed && l.IsOwner) && !r.U.Has("ADMIN", "SERVICEGROUPADMIN") => Msg(403, "Only the device owner can do this"),
            _ => null
        };
    }

    public static void Map(WebApplication app, Cloud cloud)
    {
        // Every /api call but reset-password needs a valid Bearer token.
        app.Use(async (c, next) =>
        {
            if (c.Request.Path.StartsWithSegments("/api") && !c.Request.Path.StartsWithSegments("/api/Account/ResetPassword"))
            {
                User u;
                lock (cloud.Gate) u = cloud.Auth(c);
                if (u == null) { c.Response.StatusCode = 401; return; }
                c.Items["user"] = u;
            }
            await next();
        });

        void On(string method, string pattern, Func<Req, IResult> handle) =>
            app.MapMethods(pattern, new[] { method }, async (HttpContext c) =>
            {
                var body = await Body(c);
                lock (cloud.Gate) return handle(new Req(c, c.Items["user"] as User, body));
            });

        // ---- sign-in and account ----
        app.MapPost("/connect/token", async (HttpContext c) =>
        {
            IResult Fail(string error, string text) => Json(new JsonObject { ["error"] = error, ["error_description"] = text }, 400);
            if (!c.Request.HasFormContentType) return Fail("invalid_request", "A form body is expected");
            var f = await c.Request.ReadFormAsync();
            lock (cloud.Gate)
            {
                if (f["grant_type"] != "password") return Fail("unsupported_grant_type", "Only the password grant is supported");
                var u = cloud.FindUser(f["username"]);
                if (u == null || u.Password != f["password"]) return Fail("invalid_grant", "Invalid user name or password");
                return Json(new JsonObject { ["access_token"] = cloud.Issue(u), ["expires_in"] = 3600, ["token_type"] = "Bearer" });
            }
        });

        On("POST", "/Account/RegisterApi", r =>
        {
            string email = Str(r["Email"]), pwd = (string)r["Password"] ?? "";
            if (email == null || !Regex.IsMatch(email, @"^[^@\s]+@[^@\s]+\.[^@\s]+$")) return Msg(400, "Please enter a valid email address");
            if (pwd.Length < 6) return Msg(400, "Password must be at least 6 characters");
            if (pwd != (string)r["ConfirmPassword"]) return Msg(400, "The password and confirmation password do not match");
            if (cloud.FindUser(email) != null) return Msg(400, "Email already registered");
            cloud.Users.Add(new User { Id = cloud.NewId("U"), Email = email, Password = pwd });
            return Done;
        });
        On("POST", "/api/Account/ResetPassword", r =>
            cloud.FindUser(Str(r["Email"])) == null ? Msg(404, "Unknown email address") : Done);   // the mail itself is not simulated
        On("POST", "/api/Account/ChangePassword", r =>
        {
            string pwd = (string)r["NewPassword"] ?? "";
            if ((string)r["OldPassword"] != r.U.Password) return Msg(400, "Incorrect password");
            if (pwd.Length < 6) return Msg(400, "Password must be at least 6 characters");
            r.U.Password = pwd;
            return Done;
        });
        On("DELETE", "/api/Account", r => { cloud.DropUser(r.U); return Done; });
        On("GET", "/api/Account/Roles", r => Json(new JsonArray(r.U.Roles.Select(x => (JsonNode)x).ToArray())));

        // ---- the user's devices ----
        On("GET", "/api/UserDevices", r => Json(new JsonArray(cloud.Links.Where(l => l.UserId == r.U.Id).Select(l => (JsonNode)cloud.View(l)).ToArray())));
        On("POST", "/api/UserDevices", r =>
        {
            string id = Str(r["DeviceId"])?.ToUpperInvariant(), name = Str(r["DeviceName"]);
            if (id == null || id.Length != 10) return Msg(400, "Device ID must be 10 symbols");
            if (name == null || name.Length < 2) return Msg(400, "Device Name must be at least 2 symbols");
            if (!cloud.Devices.TryGetValue(id, out var d)) return Msg(404, "Unknown device ID");
            var l = cloud.LinkOf(r.U, d);
            if (l != null && !l.IsRefused) return Msg(400, "Device is already added");
            if (l == null) cloud.Links.Add(l = new Link { UserDeviceId = cloud.NewId("UD"), UserId = r.U.Id, DeviceId = d.DeviceId });
            l.DeviceName = name; l.IsRefused = false; l.IsConfirmed = false;
            cloud.ConfirmOnDevice(l);
            return Done;
        });
        On("PUT", "/api/UserDevices/{id}/Name", r =>
        {
            if (Check(cloud, r, r.R("id"), Need.Use, out var d, out var l) is { } err) return err;
            string name = Str(r["DeviceName"]);
            if (l == null) return Msg(404, "The device is not in your list");
            if (name == null || name.Length < 2) return Msg(400, "Device Name must be at least 2 symbols");
            l.DeviceName = name;
            cloud.SendLink(l, new JsonObject { ["DeviceName"] = name });
            return Done;
        });
        On("PUT", "/api/UserDevices/{id}/TimeZone", r =>
        {
            if (Check(cloud, r, r.R("id"), Need.Use, out var d, out _) is { } err) return err;
            string tz = Str(r["TimeZoneId"]);
            if (string.IsNullOrEmpty(tz)) return Msg(400, "Time zone is missing");
            cloud.Changed(d, new JsonObject { ["TimeZoneId"] = tz });
            return Done;
        });
        On("DELETE", "/api/UserDevices/{id}", r =>
        {
            var d = cloud.Devices.GetValueOrDefault(r.R("id") ?? "");
            var l = d == null ? null : cloud.LinkOf(r.U, d);
            if (l == null) return Msg(404, "The device is not in your list");
            cloud.RemoveLink(l);
            return Done;
        });
        On("POST", "/api/UserDevices/{id}/ResendRequest", r =>
        {
            var d = cloud.Devices.GetValueOrDefault(r.R("id") ?? "");
            var l = d == null ? null : cloud.LinkOf(r.U, d);
            if (l == null) return Msg(404, "The device is not in your list");
            if (l.IsConfirmed) return Done;
            if (!d.Online) return Offline;
            l.IsRefused = false;
            cloud.ConfirmOnDevice(l);
            return Done;
        });
        On("PUT", "/api/UserDevices/{udId}/ServiceAccess", r =>
        {
            var l = cloud.Links.FirstOrDefault(x => x.UserDeviceId == r.R("udId"));
            if (l == null) return Msg(404, "Unknown user device");
            if (Check(cloud, r, l.DeviceId, Need.Manage, out _, out _) is { } err) return err;
            bool allow = Bool(r["Allow"]), answered = l.AccessRequested;
            l.IsParameterAccesEnabled = allow; l.IsParameterAccessRejected = !allow; l.AccessRequested = false;
            cloud.SendLink(l, new JsonObject { ["IsParameterAccesEnabled"] = allow });
            if (answered)
                cloud.Send(l.UserId, allow ? "serviceAccessGranted" : "serviceAccessDenied", new JsonObject { ["UserDeviceName"] = l.DeviceName });
            return Done;
        });

        // ---- sharing and ownership ----
        On("PUT", "/api/Devices/{id}/Owner", r =>
        {
            if (!cloud.Devices.TryGetValue(r.R("id") ?? "", out var d)) return Msg(404, "Unknown device ID");
            var target = cloud.LinksOf(d).FirstOrDefault(x => x.UserDeviceId == Str(r["UserDeviceId"]));
            if (target == null) return Msg(404, "Unknown user device");
            bool claim = cloud.Owner(d) == null && target.UserId == r.U.Id;
            if (!claim && Check(cloud, r, d.DeviceId, Need.Manage, out _, out _) is { } err) return err;
            if (!target.IsConfirmed) return Msg(400, "The user is not confirmed");
            foreach (var l in cloud.LinksOf(d))
            {
                l.IsOwner = l == target;
                cloud.SendLink(l, new JsonObject { ["IsOwner"] = l.IsOwner, ["IsOwnerSet"] = true });
            }
            return Done;
        });
        On("GET", "/api/Devices/{id}/Users", r =>
        {
            if (Check(cloud, r, r.R("id"), Need.Use, out var d, out _) is { } err) return err;
            return Json(new JsonArray(cloud.LinksOf(d).Select(l => (JsonNode)new JsonObject
            {
                ["UserDeviceId"] = l.UserDeviceId, ["DeviceId"] = d.DeviceId, ["DeviceName"] = l.DeviceName, ["UserId"] = l.UserId,
                ["UserEmail"] = cloud.UserById(l.UserId)?.Email, ["IsConfirmed"] = l.IsConfirmed, ["IsRefused"] = l.IsRefused, ["IsOwner"] = l.IsOwner,
                ["IsParameterAccesEnabled"] = l.IsParameterAccesEnabled, ["IsParameterAccessRejected"] = l.IsParameterAccessRejected,
                ["IsTechnican"] = cloud.UserById(l.UserId)?.Has("SERVICETECHNICIAN") == true
            }).ToArray()));
        });
        On("POST", "/api/Devices/{id}/Users", r =>
        {
            if (Check(cloud, r, r.R("id"), Need.Manage, out var d, out var mine) is { } err) return err;
            var u = cloud.FindUser(Str(r["Email"]));
            if (u == null) return Json(new JsonObject { ["success"] = false, ["errorMsg"] = "Unknown email address" });
            if (cloud.LinkOf(u, d) != null) return Json(new JsonObject { ["success"] = false, ["errorMsg"] = "Device is already added for this user" });
            cloud.Links.Add(new Link
            {
                UserDeviceId = cloud.NewId("UD"), UserId = u.Id, DeviceId = d.DeviceId, IsConfirmed = true,
                DeviceName = Str(r["DeviceName"]) is { Length: > 0 } n ? n : mine?.DeviceName ?? d.DeviceId
            });
            return Json(new JsonObject { ["success"] = true });
        });
        On("POST", "/api/Devices/{id}/Users/{udId}/{action:regex(^(Confirm|Revoke)$)}", r =>
        {
            if (Check(cloud, r, r.R("id"), Need.Manage, out var d, out _) is { } err) return err;
            var l = cloud.LinksOf(d).FirstOrDefault(x => x.UserDeviceId == r.R("udId"));
            if (l == null) return Msg(404, "Unknown user device");
            bool confirm = r.R("action").Equals("Confirm", StringComparison.OrdinalIgnoreCase);
            if (!confirm && l.IsOwner) return Msg(400, "The owner's access cannot be revoked");
            l.IsConfirmed = confirm; l.IsRefused = !confirm;
            cloud.SendLink(l, new JsonObject { ["IsConfirmed"] = confirm, ["IsRefused"] = !confirm });
            return Done;
        });
        On("POST", "/api/Devices/{id}/ServiceAccessRequest", r =>
        {
            if (Check(cloud, r, r.R("id"), Need.Use, out var d, out var l) is { } err) return err;
            if (l == null || Check(cloud, r, d.DeviceId, Need.Service, out _, out _) == null) return Done;   // access is there already
            var owner = cloud.Owner(d);
            if (owner == null) return Msg(400, "The device has no owner to ask");
            l.AccessRequested = true;
            cloud.Send(owner.UserId, "serviceAccessRequest", new JsonObject
            {
                ["Requester"] = r.U.Email, ["UserDeviceId"] = l.UserDeviceId, ["UserDeviceName"] = owner.DeviceName
            });
            return Done;
        });

        // ---- live control: the device applies the value and reports its new status ----
        IResult Control(Req r, bool voltic, Func<Device, IResult> apply)
        {
            if (Check(cloud, r, r.R("id"), Need.Use, out var d, out _) is { } err) return err;
            if (d.IsVoltic != voltic) return Msg(400, "Not supported by this device");
            return d.Online ? apply(d) : Offline;
        }
        On("PUT", "/api/Devices/{id}/Temperature", r => Control(r, false, d =>
        {
            var type = Int(r["Type"], TempTypes);
            var key = type switch { 4 => "TemperatureTypeHeater", 5 => "TemperatureTypeWater", 6 => "TemperatureTypeHome", _ => null };
            var value = Dbl(r["Value"]);
            if (key == null || value == null) return Msg(400, "Unknown temperature type or value");
            var block = d.Status[key].DeepClone().AsObject();
            int half = (int)Math.Round(value.Value * 2);
            if ((int)block["setMaxHalf"] == 0) return Msg(400, "The set point cannot be changed now");
            if (half < (int)block["setMinHalf"] || half > (int)block["setMaxHalf"]) return Msg(400, "Temperature out of range");
            block["setTempHalf"] = half;
            cloud.Changed(d, new JsonObject { [key] = block });
            return Done;
        }));
        On("PUT", "/api/Devices/{id}/MaxPower", r => Control(r, false, d =>
        {
            var v = Int(r["Value"]);
            if (v == null || v < 0 || v > (int)d.Status["PowerSetMaxValue"]) return Msg(400, "Power out of range");
            var ch = new JsonObject { ["PowerMax"] = v };
            if ((int)d.Status["PowerCurrent"] > v) { ch["PowerCurrent"] = v; ch["PowerCurrentKW"] = (v * 5).ToString(); }
            cloud.Changed(d, ch);
            return Done;
        }));
        On("PUT", "/api/Devices/{id}/LogicPower", r => Control(r, false, d =>
        {
            var v = Int(r["Value"], LogicPowers);
            if (v is not (>= 0 and <= 2)) return Msg(400, "Unknown power value");
            var ch = new JsonObject { ["LogicPower"] = v, ["LogicPowerString"] = LogicPowers[v.Value] };
            if (v == 0) { ch["State"] = 0; ch["PowerCurrent"] = 0; ch["PowerCurrentKW"] = "0"; }
            else if ((int)d.Status["State"] == 0) ch["State"] = 1;   // Off -> Ignition
            cloud.Changed(d, ch);
            return Done;
        }));
        On("PUT", "/api/Devices/{id}/HeatingMode", r => Control(r, false, d =>
        {
            var v = Int(r["Value"], Modes);
            if (v is not (>= 0 and <= 3)) return Msg(400, "Unknown heating mode");
            cloud.Changed(d, new JsonObject { ["OperationMode"] = v });
            return Done;
        }));
        On("PUT", "/api/Devices/{id}/Mode", r => Control(r, true, d =>
        {
            var v = Int(r["Value"], VolticModes);
            if (v is not (>= 0 and <= 3)) return Msg(400, "Unknown mode");
            int op = v switch { 0 => 0, 3 => 2, _ => 1 };   // Off -> Off, Auto/PV -> Sun, AC -> Grid
            cloud.Changed(d, new JsonObject { ["Mode"] = v, ["OpMode"] = op, ["PowIn"] = op switch { 0 => 0, 1 => 1450, _ => 2000 } });
            return Done;
        }));

        // ---- weekly programs ----
        On("GET", "/api/Devices/{id}/WeeklyPrograms", r =>
            Check(cloud, r, r.R("id"), Need.Use, out var d, out _) ?? Json(d.WeeklyPrograms));
        On("PUT", "/api/Devices/{id}/WeeklyPrograms/{number:int}", r =>
        {
            if (Check(cloud, r, r.R("id"), Need.Use, out var d, out _) is { } err) return err;
            var p = d.WeeklyPrograms.FirstOrDefault(x => (int)x["Number"] == int.Parse(r.R("number")));
            if (p == null) return Msg(404, "Unknown weekly program");
            if (r["WeekDayEnables"] is not JsonArray days || days.Count != 7 || r["WeeklyProgramValues"] is not JsonArray values || values.Count != 4)
                return Msg(400, "A program needs 7 weekday flags and 4 periods");
            if (!d.Online) return Offline;
            p["IsEnabled"] = Bool(r["IsEnabled"]);
            p["WeekDayEnables"] = new JsonArray(days.Select(x => (JsonNode)Bool(x)).ToArray());
            // Only the clock time matters (an empty period is 00:00); any offset is ignored.
            p["WeeklyProgramValues"] = new JsonArray(values.Select(x => (JsonNode)new JsonObject
            {
                ["StartTime"] = "2000-01-01T" + (Regex.Match((string)x["StartTime"] ?? "", @"T(\d\d:\d\d:\d\d)") is { Success: true } m ? m.Groups[1].Value : "00:00:00"),
                ["Temp"] = Dbl(x["Temp"]) ?? 0
            }).ToArray());
            return Done;
        });

        // ---- service parameters and saved configurations ----
        JsonArray ParamList(Device d, Dictionary<int, int> values) => new(d.Parameters.Select(p =>
        {
            var q = p.DeepClone().AsObject();
            q["DeviceId"] = d.DeviceId;
            if (values != null && values.TryGetValue((int)q["confIdx"], out var v)) q["Value"] = v;
            return (JsonNode)q;
        }).ToArray());
        string Invalid(JsonObject p, int v)   // null when the device accepts the value
        {
            var type = (int)p["type"];
            if (type is 15 or 222 or 255) return "Parameter is read-only";
            if (type == 13 ? !cloud.Enums.Any(e => (int)e["confIdx"] == (int)p["confIdx"] && (int)e["value"] == v)
                : v < ((int?)p["minLimit"] ?? int.MinValue) || v > ((int?)p["maxLimit"] ?? int.MaxValue)) return "Value out of range";
            return null;
        }

        On("GET", "/api/ServiceParameterEnums", r => Json(cloud.Enums));
        On("GET", "/api/Devices/{id}/Parameters", r =>
            Check(cloud, r, r.R("id"), Need.Service, out var d, out _) ?? Json(ParamList(d, null)));
        On("PUT", "/api/Devices/{id}/Parameters/{confIdx:int}", r =>
        {
            if (Check(cloud, r, r.R("id"), Need.Service, out var d, out _) is { } err) return err;
            var p = d.Param(int.Parse(r.R("confIdx")));
            var v = Int(r["Value"]);
            if (p == null) return Msg(404, "Unknown parameter");
            if (v == null) return Msg(400, "Value is missing");
            if (Invalid(p, v.Value) is { } why) return Msg(400, why);
            if (!d.Online) return Offline;
            p["Value"] = v;
            return Done;
        });
        On("GET", "/api/Devices/{id}/Configurations", r =>
            Check(cloud, r, r.R("id"), Need.Service, out var d, out _)
            ?? Json(new JsonArray(d.Configurations.Keys.Order(StringComparer.OrdinalIgnoreCase).Select(k => (JsonNode)k).ToArray())));
        On("GET", "/api/Devices/{id}/Configurations/{name}", r =>
        {
            if (Check(cloud, r, r.R("id"), Need.Service, out var d, out _) is { } err) return err;
            return d.Configurations.TryGetValue(r.R("name"), out var values) ? Json(ParamList(d, values)) : Msg(404, "Unknown configuration");
        });
        On("POST", "/api/Configurations", r =>
        {
            if (Check(cloud, r, Str(r["deviceId"]), Need.Service, out var d, out _) is { } err) return err;
            JsonObject Result(string error) => error == null ? new JsonObject { ["success"] = true } : new JsonObject { ["success"] = false, ["errorMsg"] = error };
            string name = Str(r["parameterCollectionName"]), renamed = Str(r["parameterCollectionNameModified"]);
            var given = (r["ParamValues"] as JsonArray ?? new JsonArray()).Select(x => (Value: Int(x?["Item1"]), ConfIdx: Int(x?["Item2"])))
                .Where(x => x.Value != null && x.ConfIdx != null && d.Param(x.ConfIdx.Value) is { } p && Invalid(p, x.Value.Value) == null).ToList();
            if (string.IsNullOrEmpty(name)) return Json(Result("Invalid configuration name"));
            Dictionary<int, int> values;
            if (Bool(r["createNew"]))
            {
                if (d.Configurations.ContainsKey(name)) return Json(Result("Configuration name already exists"));
                values = d.Parameters.Where(p => Invalid((JsonObject)p, (int)p["Value"]) == null).ToDictionary(p => (int)p["confIdx"], p => (int)p["Value"]);
            }
            else
            {
                if (!d.Configurations.TryGetValue(name, out values)) return Json(Result("Unknown configuration"));
                if (!string.IsNullOrEmpty(renamed) && !renamed.Equals(name, StringComparison.OrdinalIgnoreCase) && d.Configurations.ContainsKey(renamed))
                    return Json(Result("Configuration name already exists"));
                d.Configurations.Remove(name);
                if (!string.IsNullOrEmpty(renamed)) name = renamed;
            }
            foreach (var (value, confIdx) in given) values[confIdx.Value] = value.Value;
            d.Configurations[name] = values;
            return Json(Result(null));
        });
        On("POST", "/api/Devices/{id}/Configurations/{name}/Load", r =>
        {
            if (Check(cloud, r, r.R("id"), Need.Service, out var d, out _) is { } err) return err;
            if (!d.Configurations.TryGetValue(r.R("name"), out var values)) return Msg(404, "Unknown configuration");
            if (!d.Online) return Json(new JsonObject { ["success"] = false, ["failedParams"] = "Device is offline" });
            var failed = new List<string>();
            foreach (var (confIdx, v) in values)
            {
                var p = d.Param(confIdx);
                if (p == null || Invalid(p, v) != null) failed.Add(p == null ? "#" + confIdx : (string)p["label"]);
                else p["Value"] = v;
            }
            return Json(failed.Count == 0 ? new JsonObject { ["success"] = true } : new JsonObject { ["success"] = false, ["failedParams"] = string.Join(", ", failed) });
        });
        On("DELETE", "/api/Devices/{id}/Configurations/{name}", r =>
            Check(cloud, r, r.R("id"), Need.Service, out var d, out _) ?? (d.Configurations.Remove(r.R("name")) ? Done : Msg(404, "Unknown configuration")));

        // ---- records, sensor rows, firmware, statistics ----
        On("GET", "/api/Devices/{id}/Records", r => Check(cloud, r, r.R("id"), Need.Use, out var d, out _) ?? Json(d.Records));
        On("GET", "/api/Devices/{id}/InfoDetails", r => Check(cloud, r, r.R("id"), Need.Use, out var d, out _) ?? Json(d.InfoDetails));
        On("GET", "/api/Devices/{id}/Firmware", r => Check(cloud, r, r.R("id"), Need.Use, out var d, out _) ?? Json(d.Firmware));
        On("POST", "/api/Devices/{id}/Firmware/{module}", r =>
        {
            if (Check(cloud, r, r.R("id"), Need.Service, out var d, out _) is { } err) return err;
            var m = d.Firmware.FirstOrDefault(x => string.Equals((string)x["ModuleType"], r.R("module"), StringComparison.OrdinalIgnoreCase));
            if (m == null) return Msg(404, "Unknown module");
            string version = (string)m["NewFirmwareVersion"];
            if (string.IsNullOrEmpty(version)) return Msg(400, "No update available for this module");
            if (!d.Online) return Offline;
            string requester = r.U.Id;
            cloud.Later(2000, () =>
            {
                if ((string)m["NewFirmwareVersion"] != version) return;
                m["CurrentVersion"] = version; m["NewFirmwareVersion"] = ""; m["NewFirmwareUrl"] = "";
                var told = new HashSet<string>();
                foreach (var l in cloud.LinksOf(d).Where(l => l.IsConfirmed).Append(new Link { UserId = requester, DeviceName = d.DeviceId }))
                    if (told.Add(l.UserId))
                        cloud.Send(l.UserId, "systemMessage", new JsonObject
                        {
                            ["MessageFormat"] = "Firmware of device {0} updated to {1}", ["Tokens"] = new JsonArray(l.DeviceName, version)
                        });
            });
            return Done;
        });
        On("GET", "/api/Devices/{id}/Statistics/{kind:regex(^(Voltic|SollaVio)$)}/{range:regex(^(Day|Month|Year)$)}", r =>
        {
            if (Check(cloud, r, r.R("id"), Need.Use, out var d, out _) is { } err) return err;
            string range = char.ToUpperInvariant(r.R("range")[0]) + r.R("range")[1..].ToLowerInvariant();
            if (d.IsVoltic != r.R("kind").Equals("Voltic", StringComparison.OrdinalIgnoreCase) || (!d.IsVoltic && range == "Year"))
                return Msg(400, "Not supported by this device");
            return Json(cloud.Usage(d, range));
        });

        // ---- administration ----
        On("GET", "/api/DeviceAdmin", r =>
        {
            if (!r.U.Has(Cloud.StaffRoles)) return Msg(403, "Only ADMIN or SERVICETECHNICIAN may list all devices");
            return Json(new JsonArray(cloud.Devices.Values.Select(d => (JsonNode)new JsonObject
            {
                ["DeviceId"] = d.DeviceId, ["SerialNumber"] = d.SerialNumber, ["WifiId"] = d.WifiId,
                ["Users"] = new JsonArray(cloud.LinksOf(d).Select(l => (JsonNode)cloud.UserById(l.UserId)?.Email).Where(e => e != null).ToArray()),
                ["ServiceGroups"] = new JsonArray(d.ServiceGroups.Select(g => (JsonNode)g).ToArray()), ["IsOnline"] = d.Online
            }).ToArray()));
        });
    }
}
