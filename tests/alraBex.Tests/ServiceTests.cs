/*
 * Checks the service pages reached from a boiler's gear icon: the parameter list and its picker,
 * the rules on an offline device, requests for service access, saved configurations and firmware
 * update. Values shown on screen are cross-checked through the REST API with ServerValue.
 * OtherPhone runs a second phone host as a separate process with its own settings file. This lets
 * the owner answer an access request on another phone while the in-process Session is the
 * requester.
 */
using System.Text;
using System.Diagnostics;
using System.Text.Json.Nodes;

namespace alraBex.Tests;

/// <summary>Service parameters, service access, saved configurations and firmware update.</summary>
public class ServiceTests
{
    /// <summary>Logs in as the owner and opens a boiler's parameter list from its details' gear icon.</summary>
    static Session OpenParameters(string device = "Home boiler")
    {
        // Opens the device's details as the owner. The gear icon opens the parameter list, which
        // is ready once the Burner group shows.
        var s = ControlTests.Open(device);
        s.WaitFor("settings.svg");
        s.Do("tap settings.svg");
        s.WaitFor("Burner");
        return s;
    }

    static Session OpenConfigurations()
    {
        var s = OpenParameters();
        s.Do("tap Configurations");
        // The seeded configurations include Winter and Summer. The list is ready once Winter
        // shows.
        s.WaitFor("- Winter");
        return s;
    }

    static async Task<int> ServerValue(HttpClient api, string path, string label)
    {
        var list = JsonNode.Parse(await api.GetStringAsync(path)).AsArray();
        // Returns the Value of the first entry whose label matches, and throws if none matches.
        return (int)list.First(p => (string)p["label"] == label)["Value"];
    }

    [Fact]
    public async Task ChangeAParameterWithThePicker()
    {
        using var s = OpenParameters();
        s.Do("tap Boiler");
        var picker = s.Do("tap Maximum boiler temperature");
        // The picker opens on the current value, marked with ">".
        Assert.Contains("> 80 °C", picker);
        Assert.Contains("[OK]", picker);
        s.Do("tap 75 °C");
        s.Do("tap OK");
        // After OK the row shows 75 and the picker is closed.
        Assert.DoesNotContain("[OK]", s.WaitFor("Maximum boiler temperature\n      75"));
        using var api = await Session.Api("user@example.com", "User123!");
        Assert.Equal(75, await ServerValue(api, "/api/Devices/SV00000001/Parameters", "Maximum boiler temperature"));

        s.Do("tap DHW pump");
        s.Do("tap Off");
        // Cancel discards the pick: the checkbox stays checked and the server still holds 1.
        s.Do("tap Cancel");
        Assert.Contains("checkbox_checked.svg", s.Phone.Screen());
        Assert.Equal(1, await ServerValue(api, "/api/Devices/SV00000001/Parameters", "DHW pump"));
        s.Do("tap DHW pump");
        // With the picker open, back closes only the picker.
        Assert.Contains("ParametersList", s.Do("back")); // back closes the picker, not the page
        Assert.DoesNotContain("[OK]", s.Phone.Screen());

        s.Do("back");
        s.Do("tap settings.svg");
        // The Boiler group stays expanded when the list is opened again.
        Assert.Contains("Maximum boiler temperature", s.WaitFor("Burner")); // the Boiler group stays expanded
    }

    [Fact]
    public void ParameterRulesOnAnOfflineDevice()
    {
        using var s = OpenParameters("Cottage boiler");
        s.Do("tap Boiler");
        s.Do("tap Maximum boiler temperature");
        s.Do("tap 70 °C");
        s.Do("tap OK");
        // The refusal comes back from the server after the pick is already shown.
        Thread.Sleep(500);
        s.WaitFor("Maximum boiler temperature\n      80"); // refused: the old value is back

        s.Do("tap Configurations");
        s.WaitFor("- Winter");
        // Saving with an empty name is refused.
        s.Do("tap Save");
        Assert.Contains("Invalid configuration name", s.WaitFor("Invalid configuration name"));
        s.Do("tap Winter");
        // Load asks for confirmation, and the offline device makes it fail with the server's
        // reason.
        s.Do("answer Load");
        s.Do("answer OK");
        Assert.Contains("Failed to load configuration: Device is offline", s.WaitFor("Failed to load"));
    }

    [Fact]
    public void RequestServiceAccess()
    {
        using var s = new Session();
        s.LogIn("friend@example.com", "Friend123!");
        s.Do("tap Parents' water heater");
        s.Do("tap Settings");
        // The shared user has no service rights yet. The page shows Forbidden with a button to ask
        // for them.
        Assert.Contains("[Request access]", s.WaitFor("Forbidden"));
        s.Do("tap Request access");
        Assert.DoesNotContain("[Request access]", s.WaitFor("Access request sent"));
    }

    [Fact]
    public void TheOwnerAnswersOnAnotherPhone()
    {
        using var s = new Session();
        // The owner logs in on a second phone with a fresh settings file of its own.
        using var owner = new OtherPhone(Path.GetTempFileName());
        owner.Do("type Email user@example.com");
        owner.Do("type Password User123!");
        owner.Do("tap Log in");
        owner.WaitFor("DeviceList");
        s.LogIn("friend@example.com", "Friend123!");
        s.Do("tap Parents' water heater");
        s.Do("tap Settings");
        s.WaitFor("[Request access]");

        s.Do("tap Request access");
        // The owner's phone shows the device under the owner's name, and the requester's phone
        // shows it under the requester's name.
        owner.WaitFor("User friend@example.com is requesting Service access to device 'Water heater' [Yes][No]");
        owner.Do("answer No");
        // The answer travels from the other phone through the server, and 15 s allows for that.
        s.WaitFor("Service access Denied for device 'Parents' water heater'", 15);
        s.Do("tap OK");
        // Denial leaves the request button in place, so the request can be sent again.
        s.WaitFor("[Request access]");

        s.Do("tap Request access");
        owner.WaitFor("is requesting Service access");
        owner.Do("answer Yes");
        s.WaitFor("Service access Granted for device 'Parents' water heater'", 15);
        s.Do("tap OK");
        // Once access is granted, the Voltic's parameters open with the Tank and Grid groups.
        var page = s.WaitFor("Tank");
        Assert.DoesNotContain("Forbidden", page);
        Assert.Contains("Grid", page);
    }

    [Fact]
    public void SaveTheParametersAsAConfiguration()
    {
        using var s = OpenConfigurations();
        s.Do("type Name Low fan");
        s.Do("tap Save");
        var list = s.WaitFor("- Low fan");
        // The name field is cleared after a save.
        Assert.Contains("Entry: \n", list);
        s.Do("type Name summer");
        s.Do("tap Save");
        // "summer" matches the existing Summer, so names are compared without regard to case.
        s.WaitFor("Configuration name already exists");
    }

    [Fact]
    public void LoadASavedConfiguration()
    {
        using var s = OpenConfigurations();
        // Tapping a configuration opens an action sheet.
        Assert.Contains("action sheet: Summer [Edit][Load][Delete][Cancel]", s.Do("tap Summer"));
        Assert.Contains("Are you sure you wish to load configuration : Summer", s.Do("answer Load"));
        s.Do("answer OK");
        s.WaitFor("Successfully loaded configuration");
        s.Do("answer OK");
        s.Do("back");
        s.WaitFor("Burner");
        s.Do("tap Boiler");
        // Loading the configuration sets the maximum boiler temperature to 65.
        s.WaitFor("Maximum boiler temperature\n      65");
    }

    [Fact]
    public async Task EditASavedConfiguration()
    {
        using var s = OpenConfigurations();
        s.Do("tap Summer");
        s.Do("answer Edit");
        // Edit opens the configuration's own parameter page, which is named after it and has its
        // own Save.
        s.WaitFor("Edit Summer");
        var page = s.WaitFor("Burner");
        Assert.Contains("Entry: Summer", page);
        Assert.Contains("toolbar: [Save]", page);
        s.Do("tap Burner");
        s.Do("tap Fan speed at ignition");
        s.Do("tap 30 %");
        s.Do("tap OK");
        s.WaitFor("Fan speed at ignition\n      30");
        s.Do("type Name Summer low fan");
        s.Do("tap Save");
        s.WaitFor("- Summer low fan");
        using var api = await Session.Api("user@example.com", "User123!");
        // The name with a space is sent URL-encoded. The saved configuration holds the new fan
        // speed.
        Assert.Equal(30, await ServerValue(api, "/api/Devices/SV00000001/Configurations/Summer%20low%20fan", "Fan speed at ignition"));
        // Editing a configuration does not touch the device, which keeps 60.
        Assert.Equal(60, await ServerValue(api, "/api/Devices/SV00000001/Parameters", "Fan speed at ignition")); // the device is untouched
        s.Do("tap Summer low fan");
        s.Do("answer Load");
        s.Do("answer OK");
        s.WaitFor("Successfully loaded configuration");
    }

    [Fact]
    public void DeleteASavedConfiguration()
    {
        using var s = OpenConfigurations();
        s.Do("tap Winter");
        Assert.Contains("Are you sure you wish to delete configuration : Winter", s.Do("answer Delete"));
        s.Do("answer OK");
        // Waits up to 5 s for Winter to leave the list.
        var screen = DeviceTests.WaitGone(s, "- Winter", 5);
        Assert.DoesNotContain("- Winter", screen);
        Assert.Contains("- Summer", screen);
    }

    [Fact]
    public void UpdateFirmware()
    {
        using var s = OpenConfigurations();
        s.Do("tap Update");
        var modules = s.WaitFor("Controller");
        // A module already on its latest version has its Update button disabled.
        Assert.Contains("1.6\n    [Update] (disabled)", modules);
        // The WiFi module shows its current 3.2 and the offered 3.3, and the enabled Update on the
        // page targets that module.
        Assert.Contains("3.2\n    3.3", modules);
        Assert.Contains("update module: WiFi to ver: 3.3", s.Do("tap Update"));
        s.Do("answer OK");
        s.WaitFor("Update request sent");
        // The device's completion arrives later as a snackbar.
        s.WaitFor("snackbar: Firmware of device Home boiler updated to 3.3");
    }

    /// <summary>A second phone host process beside the in-process one, on its own settings file and the same server.</summary>
    sealed class OtherPhone : IDisposable
    {
        /// <summary>
        /// The host process, which is fed commands on stdin.
        /// </summary>
        readonly Process _p;
        /// <summary>
        /// Holds all output the host has printed. The output event writes it on another thread, so
        /// every access locks it.
        /// </summary>
        readonly StringBuilder _out = new();
        readonly string _settings;

        public OtherPhone(string settings)
        {
            // Kept so Dispose can delete the file.
            _settings = settings;
            var info = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "PhoneHost.dll"))
            {
                RedirectStandardInput = true, RedirectStandardOutput = true, UseShellExecute = false
            };
            // Gives the host its own settings file instead of the in-process phone's.
            info.Environment["ALRABEX_SETTINGS"] = settings;
            _p = Process.Start(info);
            _p.OutputDataReceived += (_, e) => { lock (_out) _out.AppendLine(e.Data); };
            _p.BeginOutputReadLine();
            // The host must reach the login page within 30 s before any command is sent.
            WaitFor("LoginPage", 30);
        }

        /// <summary>
        /// The current output length, marking where a wait starts reading.
        /// </summary>
        int Mark() { lock (_out) return _out.Length; }
        /// <summary>
        /// Returns the output printed since the mark.
        /// </summary>
        string Since(int mark) { lock (_out) return _out.ToString(mark, _out.Length - mark); }

        /// <summary>
        /// Flush sends the command at once.
        /// </summary>
        public void Do(string command) { _p.StandardInput.WriteLine(command); _p.StandardInput.Flush(); }

        public void WaitFor(string text, double seconds = 10)
        {
            // Only output after the mark counts, so a screen printed before the call cannot
            // satisfy the wait.
            int mark = Mark();
            for (var end = DateTime.UtcNow.AddSeconds(seconds); ; Thread.Sleep(300))
            {
                if (Since(mark).Contains(text)) return;
                if (DateTime.UtcNow > end) throw new TimeoutException($"\"{text}\" not on the other phone:\n{Since(mark)}");
                // Asks the host to print its screen again each round, so text that was already
                // present before the mark still appears in new output.
                if (!_p.HasExited) Do("show");
            }
        }

        public void Dispose()
        {
            // Asks the host to quit and kills it if it has not exited after 5 s. Errors here, such
            // as a host that already exited, are ignored, so disposal goes on to release the
            // process and delete the file.
            try { Do("quit"); if (!_p.WaitForExit(5000)) _p.Kill(); } catch (Exception) { }
            _p.Dispose();
            File.Delete(_settings);
        }
    }
}
