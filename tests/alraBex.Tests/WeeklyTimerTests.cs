/*
 * Drives a boiler's Week timer tab and its period edit page through a Session and reads the state
 * back from the screen text. Program cuts the screen at every program check box line, and Day
 * finds the check box drawn above a weekday name inside one program. Most tests check a change
 * twice, on the current screen and again after Reopen reloads the tab from the server, so a change
 * counts only if it was also stored. The offline device is used to check that a refused call
 * leaves the tab and the edit page as they were.
 */
using System.Text.RegularExpressions;

namespace alraBex.Tests;

/// <summary>A boiler's "Week timer" tab (programs 1..3 of the seed) and its period edit page.</summary>
public class WeeklyTimerTests
{
    static Session Open(string device = "Home boiler")
    {
        var session = ControlTests.Open(device);
        session.Do("tap Week timer");
        // The weekday row only appears once the programs have loaded.
        session.WaitFor("\n      Su\n");
        return session;
    }

    /// <summary>Back to the device list and into the tab again: the programs come from the server anew.</summary>
    static string Reopen(Session session, string device = "Home boiler")
    {
        session.Do("back");
        session.WaitFor("DeviceList");
        session.Do("tap " + device);
        session.Do("tap Week timer");
        return session.WaitFor("\n      Su\n");
    }

    /// <summary>The screen lines of program n (1-based): its check box, slots, Add and weekdays.</summary>
    static string Program(string screen, int n) => Regex.Split(screen, @"\n(?=    <checkbox)")[n];

    /// <summary>
    /// Returns the image name without ".svg" (checked or unchecked) of the check box line directly
    /// above the six-space indented day name; with no match the empty group value fails the test's
    /// Equal.
    /// </summary>
    static string Day(string program, string day) => Regex.Match(program, @"<(checkbox_\w+)\.svg>\n      " + day + @"(\n|$)").Groups[1].Value;

    [Fact]
    public void EnablingOrDisablingAProgramIsSentAndKept()
    {
        using var session = Open();
        Assert.StartsWith("    <checkbox_unchecked.svg>", Program(session.Phone.Screen(), 3));
        session.Do("tap checkbox_unchecked.svg #8");   // program 1: Sa, Su; program 2: Mo..Fr; then program 3's box
        session.Do("tap checkbox_checked.svg");        // program 1's box
        // A fixed pause so the changes the taps started can reach the server before Reopen reads
        // them back.
        Thread.Sleep(500);
        foreach (var screen in new[] { session.Phone.Screen(), Reopen(session) })
        {
            Assert.StartsWith("    <checkbox_unchecked.svg>", Program(screen, 1));
            Assert.StartsWith("    <checkbox_checked.svg>", Program(screen, 3));
        }
    }

    [Fact]
    public void WeekdaysAreSentAndKept()
    {
        using var session = Open();
        session.Do("tap Mo #3");
        session.Do("tap Su #3");
        session.Do("tap Mo #3");
        session.Do("tap Sa");
        Thread.Sleep(500);
        foreach (var screen in new[] { session.Phone.Screen(), Reopen(session) })
        {
            // In program 3, Mo and Su are read through Program and Day; Sa is read in program 1.
            Assert.Equal("checkbox_unchecked", Day(Program(screen, 3), "Mo"));
            Assert.Equal("checkbox_checked", Day(Program(screen, 3), "Su"));
            Assert.Equal("checkbox_checked", Day(Program(screen, 1), "Sa"));
        }
    }

    [Fact]
    public void AddedAndEditedPeriodsShowSortedAndAreKept()
    {
        using var session = Open();
        var edit = session.Do("tap Add #2");   // program 3 has one period, 12:00 OFF
        Assert.Contains("WeeklyProgramEditPage", edit);
        Assert.Contains("Entry: 12:15", edit);   // the latest start + 15 min, at 24°
        Assert.Contains("\n  24\n", edit);
        Assert.Contains("[Remove] (disabled)", edit);
        // One ▲ moves the start time by an hour: 12:15 becomes 13:15.
        Assert.Contains("Entry: 13:15", session.Do("tap ▲"));
        session.Do("tap + #2");
        // Together + and the second ▲ raise the temperature from 24 to 26.5.
        Assert.Contains("\n  26.5\n", session.Do("tap ▲ #2"));
        session.Do("tap Save");
        // The saved period appears in program 3 with its temperature above its start time.
        Assert.Contains("\n      26.5º\n      13:15\n", Program(session.WaitFor("WeeklyTimerPage"), 3));

        session.Do("tap 13:15");
        session.Do("tap ▼");
        session.Do("tap ▼");
        // Two ▼ take 13:15 to 11:15, and - takes off 15 minutes to 11:00.
        Assert.Contains("Entry: 11:00", session.Do("tap -"));
        session.Do("tap Save");
        session.WaitFor("WeeklyTimerPage");
        session.Do("tap 12:00");
        Assert.Contains("\n  24\n", session.Do("tap Switch"));   // the temperature back on, at 24
        session.Do("tap Save");
        var program = Program(session.WaitFor("WeeklyTimerPage"), 3);
        // 11:00 now sorts before 12:00 and the switched-on period shows 24.0º.
        Assert.Contains("\n      26.5º\n      11:00\n      24.0º\n      12:00\n      [Add]\n", program);
        Assert.Contains("\n      26.5º\n      11:00\n      24.0º\n      12:00\n      [Add]\n", Program(Reopen(session), 3));
    }

    [Fact]
    public void StartTimeThatAnotherPeriodHasIsRefused()
    {
        using var session = Open();
        session.Do("tap Add");   // program 2: 07:30 and 23:00, so the new one starts at 23:15
        // - takes 23:15 back to 23:00, the start time of an existing period.
        Assert.Contains("Entry: 23:00", session.Do("tap -"));
        Assert.Contains("alert: Error: Period with the same start time already exists", session.Do("tap Save"));
        // Answering the alert leaves the edit page open, and Cancel then leaves program 2
        // unchanged.
        Assert.Contains("WeeklyProgramEditPage", session.Do("answer Ok"));
        var program = Program(session.Do("tap Cancel"), 2);
        Assert.Contains("\n      23.0º\n      07:30\n      18.0º\n      23:00\n      [Add]\n", program);
    }

    [Fact]
    public void RemovedPeriodIsGoneAndAddComesBack()
    {
        using var session = Open();
        // Program 1 shows no Add button to begin with.
        Assert.DoesNotContain("[Add]", Program(session.Phone.Screen(), 1));
        session.Do("tap 16:30");
        session.Do("tap Remove");
        foreach (var screen in new[] { session.WaitFor("WeeklyTimerPage"), Reopen(session) })
        {
            var program = Program(screen, 1);
            Assert.DoesNotContain("16:30", program);
            // With 16:30 removed, the remaining periods stay sorted and Add is back.
            Assert.Contains("\n      18.0º\n      08:30\n      17.0º\n      22:30\n      [Add]\n", program);
        }
    }

    [Fact]
    public void FailedCallsRevertWithTheirAlert()
    {
        using var session = Open("Cottage boiler");   // offline: the cloud refuses every change
        string Refused(string tap)   // the tap, its alert answered: the screen after it
        {
            session.Do(tap);
            session.WaitFor("alert: Error: Error");
            return session.Do("answer OK");
        }
        // The tapped check box stays checked after the refusal.
        Assert.StartsWith("    <checkbox_checked.svg>", Program(Refused("tap checkbox_checked.svg"), 1));
        // Sa stays unchecked after the refusal.
        Assert.Equal("checkbox_unchecked", Day(Program(Refused("tap Sa"), 1), "Sa"));
        session.Do("tap 06:00");
        session.Do("tap +");
        // A changed temperature whose save is refused.
        Refused("tap Save");
        session.Do("tap 06:00");
        Refused("tap Remove");
        Assert.Contains("Entry: 06:00", session.Do("tap 06:00"));   // the periods are back in the order shown
        session.Do("tap ▲");   // 09:00, past 08:30
        session.Do("tap ▲");
        session.Do("tap ▲");
        Refused("tap Save");
        // The refused move leaves the period at 08:30.
        Assert.Contains("Entry: 08:30", session.Do("tap 08:30"));
        session.Do("tap Cancel");
        // Nothing refused reached the server: 06:00 is still at 22.5º after reloading.
        Assert.Contains("\n      22.5º\n      06:00\n", Program(Reopen(session, "Cottage boiler"), 1));
    }

    [Fact]
    public void PullToRefreshReloadsWhatAnotherClientChanged()
    {
        using var session = Open();
        const string empty = "{ \"StartTime\": \"0001-01-01T00:00:00\", \"Temp\": 0 }";
        // Program 1 disabled, every weekday on, and one period at 05:45 and 21° followed by three
        // empty slots.
        var body = "{ \"Number\": 1, \"IsEnabled\": false, \"WeekDayEnables\": [true, true, true, true, true, true, true], \"WeeklyProgramValues\": "
                   + $"[{{ \"StartTime\": \"2000-01-01T05:45:00\", \"Temp\": 21 }}, {empty}, {empty}, {empty}] }}";
        Assert.True(DeviceTests.Api("user@example.com", "User123!", HttpMethod.Put, "/api/Devices/SV00000001/WeeklyPrograms/1", body).IsSuccessStatusCode);
        // Before the pull the screen still shows the old 06:00 period.
        Assert.Contains("06:00", Program(session.Phone.Screen(), 1));
        session.Do("pull");
        var program = Program(session.WaitFor("05:45"), 1);
        Assert.StartsWith("    <checkbox_unchecked.svg>\n      21.0º\n      05:45\n      [Add]\n", program);
        // Sunday is checked, as the body turned every weekday on.
        Assert.Equal("checkbox_checked", Day(program, "Su"));
    }

    [Fact]
    public void SaveWithNothingChangedOrCancelClosesTheEditPage()
    {
        using var session = Open();
        session.Do("tap 08:30");
        // Saving with nothing changed must go back to the timer page without a crash.
        var screen = session.Do("tap Save");
        Assert.Contains("WeeklyTimerPage", screen);
        Assert.DoesNotContain("crash", screen);
        session.Do("tap 08:30");
        session.Do("tap ▲");
        screen = session.Do("tap Cancel");
        Assert.Contains("WeeklyTimerPage", screen);
        // Cancel discards the ▲ change, so the period is still 08:30 at 18.0º.
        Assert.Contains("\n      18.0º\n      08:30\n", Program(screen, 1));
    }
}
