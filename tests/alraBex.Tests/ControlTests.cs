/*
 * Drives the phone app through Session against a seeded server to check the details tab of a
 * boiler and of a Voltic: status lines, set point, power, heating mode, maximum power, and
 * refusals on an offline device. Seed writes a copy of seed.json with one device's status swapped.
 * Open logs in and opens the device. Reopen restarts the app, so an assertion sees what the server
 * kept rather than what the page last drew. Screen values are matched as "\n  value\n", which is a
 * whole indented line, so a value cannot match inside a longer one.
 */
using System.Text.Json.Nodes;

namespace alraBex.Tests;

/// <summary>The boiler's details tab (status, set point, power, heating mode, maximum power) and the Voltic's.</summary>
public class ControlTests
{
    /// <summary>seed.json with the given status fields of one device replaced (the device reports them).</summary>
    internal static string Seed(string deviceId, string statusJson)
    {
        // Reads seed.json from the test output folder. First throws if no device has the given
        // DeviceId.
        var seed = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "seed.json")));
        var device = seed["Devices"].AsArray().First(d => (string)d["DeviceId"] == deviceId).AsObject();
        // The whole Status node is swapped, so the written seed's Status holds only the fields
        // given in statusJson.
        device["Status"] = JsonNode.Parse(statusJson);
        // GetTempFileName creates an empty file, which the next line overwrites. Each call returns
        // a new path.
        var file = Path.GetTempFileName();
        File.WriteAllText(file, seed.ToJsonString());
        return file;
    }

    /// <summary>Logs in as the seed's user and opens a device's details tab.</summary>
    internal static Session Open(string device, string seedFile = null)
    {
        var session = new Session(seedFile: seedFile);
        session.LogIn("user@example.com", "User123!");
        session.WaitFor(device);
        session.Do("tap " + device);
        // Any name containing "heater" is taken as a Voltic and waits for the Voltic details page,
        // so a boiler's name must not contain that word.
        session.WaitFor(device.Contains("heater") ? "UserDeviceDetailsVoltic" : "UserDeviceDetails");
        return session;
    }

    /// <summary>Closes the app and opens the device again: what shows now came from the server.</summary>
    static string Reopen(Session session, string device, string text)
    {
        // Restart drops what the page held. Tapping the device again reloads it, and WaitFor
        // returns the screen once the text shows.
        session.Restart();
        session.WaitFor(device);
        session.Do("tap " + device);
        return session.WaitFor(text);
    }

    [Fact]
    public void BoilerStatusShowsStateTemperaturesFuelGaugeAndErrors()
    {
        // Seeds Home boiler with an error and a water circuit whose current reading is -5.
        using (var session = Open("Home boiler", Seed("SV00000001", """
            { "HasError": true, "ErrorDesc": "Flue gas overheating",
              "TemperatureTypeWater": { "currentTemp": -5, "setTempHalf": 110, "setMinHalf": 70, "setMaxHalf": 130 } }
            """)))
        {
            var screen = session.Phone.Screen();
            Assert.Contains("Error: Flue gas overheating", screen);
            Assert.Contains("*<home_30.png>*", screen);
            // Each entry must be a whole line: the room label, two temperatures, the burn state,
            // the power button, the power percent, the mode icon, the power bar, the maximum power
            // and the connection icon.
            foreach (var line in new[] { "Room", "21.5˚", "22.0˚", "Burn", "<button_auto.svg>", "72%", "<mode_1.svg>", "bar: 3 / 5, marker: 4", "max 4", "<online.svg>" })
                Assert.Contains("\n  " + line + "\n", screen);
            session.Do("tap water_active.svg");
            // Switching to the water circuit shows its reading. The value -5 reads as -0.5˚, so
            // the value is in tenths and the minus survives the scaling.
            Assert.Contains("\n  -0.5˚\n", session.WaitFor("DHW"));   // below zero keeps its sign
            // Report pushes a status change as the device would, and the open page must redraw
            // without a reload.
            session.Report("SV00000001", new JsonObject { ["IsOnline"] = false, ["ConnectionStateString"] = "offline" });
            Assert.Matches(@"Last active: \d\d:\d\d:\d\d", session.WaitFor("<offline.svg>"));   // the device went offline on the open page
        }
        using (var session = Open("Cottage boiler", Seed("SV00000002", """
            { "IsOnline": false, "ConnectionStateString": "offline", "State": 0, "LogicPower": 0, "LogicPowerString": "off",
              "PowerCurrent": 0, "PowerCurrentKW": "0", "HasError": true, "ErrorDesc": null }
            """)))   // an error flag with no description
        {
            var screen = session.Phone.Screen();
            // A device that is offline from the start shows a time and a date. The device that
            // went offline on the open page showed only a time.
            Assert.Matches(@"Last active: \d\d:\d\d:\d\d \d\d/\d\d/\d\d", screen);
            Assert.Contains("<offline.svg>", screen);
            Assert.Contains("<button_off.svg>", screen);
            // With ErrorDesc null no error line is drawn, even though HasError is true.
            Assert.DoesNotContain("Error:", screen);
        }
    }

    [Fact]
    public void SetPointOfTheChosenCircuitIsAppliedAndStopsAtItsLimit()
    {
        // With the default seed, the water set point reads 55.0˚ and the room set point reads
        // 22.0˚.
        using var session = Open("Home boiler");
        session.Do("tap water_active.svg");
        Assert.Contains("\n  55.0˚\n", session.WaitFor("DHW"));
        session.Do("tap hometemp_active.svg");
        session.WaitFor("\n  22.0˚\n");
        // Taps plus until 28.0˚ shows, at most 30 times, so the test cannot hang if the limit is
        // never reached. The loop body is empty because the check is the tap itself.
        for (int i = 0; i < 30 && !session.Do("tap plus.svg").Contains("\n  28.0˚\n"); i++) { }
        // One more tap past the limit must leave 28.0˚.
        Assert.Contains("\n  28.0˚\n", session.Do("tap plus.svg"));   // the room's maximum
        Thread.Sleep(1500);   // the value goes out once the taps stop
        // After the restart the room set point must still be 28.0˚ and the water set point must
        // still be 55.0˚, so only the chosen circuit was written.
        Assert.Contains("\n  28.0˚\n", Reopen(session, "Home boiler", "UserDeviceDetails"));
        session.Do("tap water_active.svg");
        Assert.Contains("\n  55.0˚\n", session.WaitFor("DHW"));
    }

    [Fact]
    public void PowerPopupOffersTheOtherTwoStatesAndTheDeviceFollows()
    {
        using var session = Open("Home boiler");
        // The power button shows the current state, auto here. The popup must offer only the other
        // two states.
        session.Do("tap button_auto.svg");
        var popup = session.WaitFor("PopupPage");
        Assert.Contains("PopupPage", popup);
        Assert.Contains("Power", popup);
        Assert.Contains("<button_on.svg>", popup);
        Assert.Contains("<button_off.svg>", popup);
        Assert.DoesNotContain("<button_auto.svg>", popup);
        Assert.Contains("<button_off.svg>", session.Do("tap button_off.svg"));
        // After off, the device's pushed status empties the bar and drops the burn label.
        var screen = session.WaitFor("bar: 0 / 5");   // the device stops burning and pushes its status
        Assert.Contains("<off.svg>", screen);
        Assert.DoesNotContain("Burn", screen);
        Assert.Contains("<button_off.svg>", Reopen(session, "Home boiler", "UserDeviceDetails"));
    }

    [Fact]
    public void HeatingModePopupOffersTheOtherModesAndTheChoiceIsKept()
    {
        using var session = Open("Home boiler");
        // The same rule as for power applies: the popup lists the three modes other than the
        // current one.
        session.Do("tap mode_1.svg");
        var popup = session.WaitFor("PopupPage");
        Assert.Contains("Heating mode", popup);
        foreach (var mode in new[] { "mode_2", "mode_3", "mode_4" }) Assert.Contains($"<{mode}.svg>", popup);
        Assert.DoesNotContain("<mode_1.svg>", popup);
        Assert.Contains("<mode_4.svg>", session.Do("tap mode_4.svg"));
        Assert.Contains("<mode_4.svg>", Reopen(session, "Home boiler", "UserDeviceDetails"));
    }

    [Fact]
    public void MaximumPowerIsApplied()
    {
        using var session = Open("Home boiler");
        // "#2" taps the second minus icon on the page, the maximum power one. The value goes from
        // 4 to 3.
        Assert.Contains("max 3", session.Do("tap minus.svg #2"));
        // The first step must reach the server before the next tap, or both taps would go out as
        // one change.
        Thread.Sleep(1200);   // sent once the taps stop, and pushed back
        Assert.Contains("max 2", session.Do("tap minus.svg #2"));
        Thread.Sleep(1500);
        var screen = Reopen(session, "Home boiler", "UserDeviceDetails");
        Assert.Contains("max 2", screen);
        // Lowering the maximum to 2 also drops the bar and marker to 2, as the device reports
        // them.
        Assert.Contains("bar: 2 / 5, marker: 2", screen);   // the device lowers its power to the new maximum
    }

    [Fact]
    public void VolticStatusAndPowerModeAreApplied()
    {
        using var session = Open("Water heater");
        var screen = session.Phone.Screen();
        // Temperature, power, source, mode button, a value and the energy label each show as a
        // whole line.
        foreach (var line in new[] { "54.5˚", "1450", "Sun", "<button_auto.svg>", "3.2", "Energy today" })
            Assert.Contains("\n  " + line + "\n", screen);
        session.Do("tap button_auto.svg");
        var popup = session.WaitFor("PopupPage");
        Assert.Contains("Mode", popup);
        foreach (var mode in new[] { "pv", "ac", "off" }) Assert.Contains($"<button_{mode}.svg>", popup);
        session.Do("tap button_ac.svg");
        // Choosing AC switches the source line to Grid and the power to 2000.
        screen = session.WaitFor("Grid");
        Assert.Contains("<button_ac.svg>", screen);
        Assert.Contains("\n  2000\n", screen);
        // Another user's REST call changes the mode. The page must follow it, even though the last
        // pick was made on this page.
        DeviceTests.Api("friend@example.com", "Friend123!", HttpMethod.Put, "/api/Devices/VT00000001/Mode", "{\"Value\":2}").EnsureSuccessStatusCode();
        session.WaitFor("<button_pv.svg>");   // the button follows the device after a pick
        session.Do("tap button_pv.svg");
        session.WaitFor("PopupPage");
        session.Do("tap button_off.svg");
        // Off is chosen from the popup opened by the pv button. Afterwards no line holds just "W".
        Assert.DoesNotContain("\n  W\n", session.WaitFor("<off.svg>"));   // no power in while off
    }

    [Fact]
    public void OfflineDeviceRefusesEachSetValueWithItsAlert()
    {
        using var session = Open("Cottage boiler");
        // Taps one control, or a control and then an entry in the popup it opens. It then waits
        // for the alert caused by the server's refusal and dismisses it, so the next call starts
        // from the plain page.
        void Refused(string alert, params string[] taps)
        {
            session.Do("tap " + taps[0]);
            if (taps.Length > 1)   // the second tap is in the popup the first one opens
            {
                session.WaitFor("PopupPage");
                session.Do("tap " + taps[1]);
            }
            session.WaitFor("alert: Error: " + alert);
            session.Do("answer OK");
        }
        Refused("Set temperature failed", "plus.svg");
        // "#2" is the second plus icon, the maximum power one.
        Refused("Set max power failed", "plus.svg #2");
        Refused("Set power failed", "button_off.svg", "button_on.svg");
        Refused("Set heating mode failed", "mode_1.svg", "mode_3.svg");
        // Every alert was answered, so none is left on screen.
        Assert.DoesNotContain("alert:", session.Phone.Screen());
    }

    [Fact]
    public void ExternalThermostatShowsOnlyItsStateWhenTheSetPointChanges()
    {
        using var session = Open("Home boiler", Seed("SV00000001", """{ "ExThEnabled": true, "ExThState": true }"""));
        Assert.Contains("External thermostat", session.WaitFor("\n  ON\n"));
        // The report carries setTempHalf 46, which would read 23.0˚, together with the thermostat
        // going off.
        session.Report("SV00000001", new JsonObject   // a new set point with the thermostat off
        {
            ["TemperatureTypeHome"] = JsonNode.Parse("""{ "currentTemp": 215, "setTempHalf": 46, "setMinHalf": 30, "setMaxHalf": 56 }"""),
            ["ExThState"] = false
        });
        // While the external thermostat is enabled, only its ON/OFF state shows and the new set
        // point does not.
        Assert.DoesNotContain("23.0˚", session.WaitFor("\n  OFF\n"));   // no set point beside the thermostat
    }

    [Fact]
    public void LockedSetPointShowsTheClockAndDisabledWaterIgnoresTheModeTap()
    {
        // The room circuit has setMaxHalf 0 and the water circuit has all-zero limits. The page
        // shows these as a locked set point and a disabled water circuit.
        var seed = Seed("SV00000001", """
            { "TemperatureTypeHome": { "currentTemp": 215, "setTempHalf": 44, "setMinHalf": 30, "setMaxHalf": 0 },
              "TemperatureTypeWater": { "currentTemp": 32767, "setTempHalf": 0, "setMinHalf": 0, "setMaxHalf": 0 } }
            """);
        using var session = Open("Home boiler", seed);
        var screen = session.Phone.Screen();
        Assert.Contains("<clock_temp.svg>", screen);
        Assert.DoesNotContain("<water_active.svg>", screen);
        // With the set point locked, a plus tap leaves 22.0˚ (setTempHalf 44).
        session.Do("tap plus.svg");
        Assert.Contains("\n  22.0˚\n", session.Phone.Screen());
        // With the water circuit disabled, the heating mode tap opens no popup.
        Assert.DoesNotContain("PopupPage", session.Do("tap mode_1.svg"));
    }
}
