/*
 * Checks a device's data tabs against the seeded server: live sensor readings over the page's own
 * websocket, reconnect pacing of that socket, the event log's order and icons, and the pellet and
 * Voltic energy history. Numbers on screen are compared with the server's own statistics, read as
 * the owner through a REST client, so the tests follow whatever the server computes. Feeds reads
 * the in-process server's connection list directly under its lock.
 */
using System.Globalization;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace alraBex.Tests;

/// <summary>Live sensor data, the event log, the pellet history and the Voltic's energy history.</summary>
public class DataTests
{
    static Session Owner(string device, string tab)
    {
        // Logs in as the seed's user and opens the device before switching tab.
        var s = ControlTests.Open(device);
        s.Do("tap " + tab);
        return s;
    }

    /// <summary>The server's periods (oldest first) of a statistics range, as the owner reads them.</summary>
    static JsonArray Usage(string device, string kind, string range)
    {
        // Blocks on the async login. The client is disposed when the method returns.
        using var api = Session.Api("user@example.com", "User123!").Result;
        // The tests read index 2 as the current period and index 1 as the one before, so the range
        // must return at least three periods.
        return JsonNode.Parse(api.GetStringAsync($"/api/Devices/{device}/Statistics/{kind}/{range}").Result).AsArray();
    }

    /// <summary>
    /// Adds every value of one series, such as the KGs of one day. Throws if the series is missing.
    /// </summary>
    static double Sum(JsonNode period, string series) => period[series].AsArray().Sum(v => (double)v);

    /// <summary>The number the screen shows between prefix and suffix (in the app's culture).</summary>
    static double Shown(string screen, string prefix, string suffix)
    {
        // Captures the run of digits, dots and commas between the escaped prefix and suffix. For
        // example, "Pellets 12,5 kg" gives "12,5".
        var m = Regex.Match(screen, Regex.Escape(prefix) + @"([\d.,]+)" + Regex.Escape(suffix));
        Assert.True(m.Success, $"no \"{prefix}N{suffix}\" on\n{screen}");
        // Parses in the current culture with NumberStyles.Any, so "12,5" becomes 12.5 where the
        // comma is the decimal sign.
        return double.Parse(m.Groups[1].Value, NumberStyles.Any, CultureInfo.CurrentCulture);
    }

    /// <summary>
    /// Returns the first non-blank token on the line after the label, or an empty string if the
    /// label is absent.
    /// </summary>
    static string Reading(string screen, string label) => Regex.Match(screen, Regex.Escape(label) + @"\n\s*(\S+)").Groups[1].Value;

    [Fact]
    public void LiveSensorDataComesOnThePagesOwnSocket()
    {
        using var s = Owner("Home boiler", "Data");
        // The Temperatures group starts collapsed.
        Assert.DoesNotContain("Boiler temperature", s.WaitFor("Temperatures"));
        s.Do("tap Temperatures");
        var first = Reading(s.WaitFor("Boiler temperature"), "Boiler temperature");
        // Polls up to 15 s for a changed reading. A value that changes proves the socket is live
        // and not a one-off load.
        var end = DateTime.UtcNow.AddSeconds(15);   // the device reports every 3 s
        while (Reading(s.Phone.Screen(), "Boiler temperature") == first && DateTime.UtcNow < end) Thread.Sleep(200);
        Assert.NotEqual(first, Reading(s.Phone.Screen(), "Boiler temperature"));
        Assert.Contains("DHW temperature", s.Phone.Screen());

        s.Do("back");
        s.WaitFor("Home boiler");
        s.Do("tap Home boiler");
        s.WaitFor("tabs:");
        s.Do("tap Data");
        // Leaving and reopening the device keeps the group expanded. Tapping its header then
        // collapses it again.
        s.WaitFor("Boiler temperature"); // the group stayed expanded
        s.Do("tap Temperatures");
        Assert.DoesNotContain("Boiler temperature", s.Phone.Screen());
    }

    /// <summary>The open sockets of a device's own sensor feed, as the server counts them.</summary>
    static int Feeds(Session s, string deviceId)
    {
        var cloud = s.State;
        // The in-process server changes Conns on other threads, so the list is read under Gate.
        lock (cloud.Gate)
            return cloud.Conns.Count(c => c.DeviceId == deviceId);
    }

    [Fact]
    public void TheSensorFeedComesBackOnceAfterADropAndATabSwitch()
    {
        using var s = Owner("Home boiler", "Data");
        s.WaitFor("Temperatures");
        AccountTests.WaitUntil(() => Feeds(s, "SV00000001") == 1, () => "the feed did not open");
        var cloud = s.State;
        lock (cloud.Gate)   // the server drops the feed; the page waits before it connects again
            cloud.Conns.First(c => c.DeviceId == "SV00000001").Out.Writer.TryComplete();
        AccountTests.WaitUntil(() => Feeds(s, "SV00000001") == 0, () => "the feed stayed open");
        s.Do("tap Events");
        s.Do("tap Data");
        // Switching tabs away and back while the page waits to reconnect must still leave exactly
        // one feed after 4 s. There must not be one feed from the retry and another from the tab.
        Thread.Sleep(4000);
        Assert.Equal(1, Feeds(s, "SV00000001"));
    }

    [Fact]
    public void TheSensorFeedWaitsBetweenFailedConnects()
    {
        using var s = ControlTests.Open("Home boiler");
        // RefuseWebsockets returns a counter whose first slot counts connection attempts.
        var tries = Session.RefuseWebsockets();
        s.Do("tap Data");
        Thread.Sleep(3000);
        // One or two attempts in 3 s means the page waits between failures instead of retrying at
        // once.
        Assert.InRange(tries[0], 1, 2);
    }

    [Fact]
    public async Task TheEventLogListsNewestFirst()
    {
        using var s = Owner("Home boiler", "Events");
        var screen = s.WaitFor("Power on");
        using var api = await Session.Api("user@example.com", "User123!");
        // Sorts the server's records newest first by the TimeStamp string.
        var records = JsonNode.Parse(await api.GetStringAsync("/api/Devices/SV00000001/Records")).AsArray()
            .OrderByDescending(r => (string)r["TimeStamp"]).ToList();
        int at = 0;
        foreach (var r in records)
        {
            // RecordType 1 gets the info icon. Any other record gets the error icon when critical
            // and the warning icon otherwise.
            string icon = (int)r["RecordType"] == 1 ? "info_events.svg" : (bool)r["IsErrorCritical"] ? "error_events.svg" : "warning_events.svg";
            // Searching from the previous match makes the assertion fail if a record appears above
            // a newer one. IndexOf returns -1 for a missing record, which also fails.
            int next = screen.IndexOf($"<{icon}>\n    {r["Description"]}", at, StringComparison.Ordinal);
            Assert.True(next >= at, $"{r["Description"]} with {icon} not in order on\n{screen}");
            at = next;
        }
        Assert.Contains("<error_events.svg>\n    Flue gas overheating", screen);
        Assert.Contains("<warning_events.svg>\n    Low pellet level", screen);
    }

    [Fact]
    public void PelletHistoryByDayAndMonth()
    {
        using var s = Owner("Home boiler", "History");
        var days = Usage("SV00000001", "SollaVio", "Day");
        var screen = s.WaitFor("Pellets ");
        Assert.Contains("(o) Day", screen);
        // Today is the newest day, so the next-period arrow is disabled.
        Assert.Contains("[>] (disabled)", screen);
        Assert.Contains(DateTime.Today.ToString("dd.MM.yy"), screen);
        // The screen shows the day's total rounded to one decimal.
        Assert.Equal(Math.Round(Sum(days[2], "KGs"), 1), Shown(screen, "Pellets ", " kg"));
        // The chart's first entry shows the first KGs value formatted in the app's culture.
        Assert.Contains("0: " + ((double)days[2]["KGs"][0]).ToString(CultureInfo.CurrentCulture), screen);

        // The back arrow moves to the previous day, whose total is the period at index 1.
        screen = s.Do("tap <");
        Assert.Contains(DateTime.Today.AddDays(-1).ToString("dd.MM.yy"), screen);
        Assert.Equal(Math.Round(Sum(days[1], "KGs"), 1), Shown(screen, "Pellets ", " kg"));

        var months = Usage("SV00000001", "SollaVio", "Month");
        s.Do("tap Month");
        screen = s.WaitFor(DateTime.Today.ToString("MMM yyyy"));
        Assert.Equal(Math.Round(Sum(months[2], "KGs"), 1), Shown(screen, "Pellets ", " kg"));
        screen = s.Do("tap <");
        Assert.Contains(DateTime.Today.AddMonths(-1).ToString("MMM yyyy"), screen);
        // Pulling to refresh must keep the view on the month that was selected.
        s.Do("pull");
        screen = s.WaitFor(DateTime.Today.AddMonths(-1).ToString("MMM yyyy"));
        Assert.Equal(Math.Round(Sum(months[1], "KGs"), 1), Shown(screen, "Pellets ", " kg"));
    }

    [Fact]
    public void VolticEnergyHistoryByDayMonthAndYear()
    {
        using var s = Owner("Water heater", "History");
        var screen = s.WaitFor("PV ");
        var day = Usage("VT00000001", "Voltic", "Day")[2];
        // Energy totals are compared to two decimal places.
        Assert.Equal(Sum(day, "PVs"), Shown(screen, "PV ", " kWh"), 2);
        Assert.Equal(Sum(day, "ACs"), Shown(screen, "AC ", " kWh"), 2);
        Assert.Contains("Temperature", screen);

        s.Do("tap Month");
        screen = s.WaitFor(DateTime.Today.ToString("MMM yyyy"));
        Assert.Equal(Sum(Usage("VT00000001", "Voltic", "Month")[2], "PVs"), Shown(screen, "PV ", " kWh"), 2);
        // The temperature series appears only in the day view.
        Assert.DoesNotContain("Temperature", screen);

        var years = Usage("VT00000001", "Voltic", "Year");
        s.Do("tap Year");
        // The year view is ready once the December entry shows.
        screen = s.WaitFor("Dec: ");
        Assert.Contains(DateTime.Today.ToString("yyyy"), screen);
        Assert.Equal(Sum(years[2], "ACs"), Shown(screen, "AC ", " kWh"), 2);
        s.Do("tap <");
        s.Do("pull");
        screen = s.WaitFor(DateTime.Today.AddYears(-1).ToString("yyyy"));
        Assert.Equal(Sum(years[1], "PVs"), Shown(screen, "PV ", " kWh"), 2);
    }

    [Fact]
    public async Task AFailedLoadShowsItsErrorBanner()
    {
        using var s = Owner("Home boiler", "Events");
        s.WaitFor("Power on");
        s.Do("tap History");
        s.WaitFor("Pellets ");
        // With the server stopped, each pull must show the connection banner, on History and on
        // Events alike.
        await s.Cloud.StopAsync();
        s.Do("pull");
        s.WaitFor("Cannot connect to the server");
        s.Do("tap Events");
        s.Do("pull");
        s.WaitFor("Cannot connect to the server");
    }
}
