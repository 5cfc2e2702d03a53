/*
 * Checks the device list and each device's management pages against the seeded server. It covers
 * the list filling from the websocket and following pushes, adding and confirming devices,
 * resending requests, deleting, editing, claiming, and input validation. Row flattens one list
 * entry into a space-joined line for short asserts. Api acts as a second client making one REST
 * call as any user, and the other test classes also use Api and WaitGone. Changes come through the
 * server or a device report, and the tests wait for the screen to follow.
 */
using System.Text.Json.Nodes;
using System.Text;

namespace alraBex.Tests;

/// <summary>The device list, adding, resending, removing, editing and claiming a device.</summary>
public class DeviceTests
{
    /// <summary>The lines of a device-list row: its name and the next lines (status text and icons).</summary>
    internal static string Row(string screen, string name, int lines = 4)
    {
        // Lines are trimmed so the name is found however it is indented.
        var all = screen.Split('\n').Select(l => l.Trim()).ToList();
        // Finds the first line equal to the name. A name that is only part of a line does not
        // match.
        int i = all.IndexOf(name);
        // Joins the name line and the following lines-1 lines. For four lines this gives "Home
        // boiler <burn.svg> <events_auto.svg> <online.svg>". Returns an empty string when the name
        // is absent.
        return i < 0 ? "" : string.Join(" ", all.Skip(i).Take(lines));
    }

    /// <summary>Another client of the cloud (a user's second phone, a browser): one REST call as that user.</summary>
    internal static HttpResponseMessage Api(string email, string password, HttpMethod method, string path, string json = null)
    {
        // Blocks on the login, and the client is disposed on return. The caller checks the
        // response status.
        using var http = Session.Api(email, password).Result;
        var request = new HttpRequestMessage(method, path);
        // Only a call with a body gets JSON content.
        if (json != null) request.Content = new StringContent(json, Encoding.UTF8, "application/json");
        return http.Send(request);
    }

    /// <summary>Polls the screen until text is gone from it; returns it.</summary>
    internal static string WaitGone(Session s, string text, double seconds = 10)
    {
        var end = DateTime.UtcNow.AddSeconds(seconds);
        // Takes a fresh screen each round and returns the first one without the text, so it
        // returns at once if the text is already absent.
        for (var screen = s.Phone.Screen(); ; screen = s.Phone.Screen())
        {
            if (!screen.Contains(text)) return screen;
            // The deadline is checked after the text test, so one last screen is checked before
            // throwing.
            if (DateTime.UtcNow > end) throw new TimeoutException($"\"{text}\" stayed on the screen:\n{screen}");
            Thread.Sleep(100);
        }
    }

    internal static string LogOutAndIn(Session s, string email, string password, string expect = "DeviceList")
    {
        // Logs out through the menu and waits for the login page. Returns what LogIn returns once
        // expect shows.
        s.Do("menu");
        s.Do("tap Log out");
        s.WaitFor("LoginPage");
        return s.LogIn(email, password, expect);
    }

    internal static string OpenEdit(Session s, string device)
    {
        // Opens the device and waits for the Edit button before tapping it.
        s.Do("tap " + device);
        s.WaitFor("[Edit]");
        s.Do("tap Edit");
        return s.WaitFor("EditDevice");
    }

    [Fact]
    public void DeviceListFillsFromTheSocketAndFollowsServerChanges()
    {
        using var s = new Session();
        s.LogIn("user@example.com", "User123!");
        var screen = s.WaitFor("Cottage boiler");
        // The first list comes from the websocket. The row's icons are burn, auto events and
        // online.
        Assert.Contains("Home boiler <burn.svg> <events_auto.svg> <online.svg>", Row(screen, "Home boiler"));
        Assert.Contains("Water heater <sun.svg>", Row(screen, "Water heater"));

        // Another client sets power to 0 through the REST API.
        Api("user@example.com", "User123!", HttpMethod.Put, "/api/Devices/SV00000001/LogicPower", "{\"Value\":0}").EnsureSuccessStatusCode();
        // Both icons must arrive together, from a single push, with no reload.
        s.WaitFor("Home boiler\n    <off.svg>\n    <events_off.svg>");   // both icons of the one push

        s.Report("VT00000001", new JsonObject { ["IsOnline"] = false, ["ConnectionStateString"] = "offline" });
        // Offline replaces the events icon, and the sun icon is removed.
        screen = s.WaitFor("Water heater\n    <events_offline.svg>");
        Assert.DoesNotContain("sun.svg", screen);

        s.Do("tap Home boiler");
        Assert.Contains("DeviceTabbedPage \"Home boiler\" > UserDeviceDetails", s.WaitFor("DeviceTabbedPage"));
    }

    [Fact]
    public void TheListWaitsBetweenFailedConnects()
    {
        using var s = new Session();
        // Counts connection attempts while websockets are refused. One or two attempts in 3 s
        // shows a wait between failures.
        var tries = Session.RefuseWebsockets();
        s.LogIn("user@example.com", "User123!");
        Thread.Sleep(3000);
        Assert.InRange(tries[0], 1, 2);
    }

    [Fact]
    public void AddedDeviceIsListedAndTurnsConfirmedWhenTheDeviceConfirms()
    {
        using var s = new Session();
        s.LogIn("user@example.com", "User123!");
        s.WaitFor("Home boiler");
        s.Do("tap Add");
        s.Do("type ID newdev0001");
        s.Do("type Name Garage boiler");
        s.Do("tap Add");
        // The server asks the user to confirm on the device itself.
        Assert.Contains("alert: Confirm access: Confirm access for your user on the device screen.", s.WaitFor("alert: Confirm access"));
        s.Do("answer OK");
        // Six lines are taken so the unconfirmed row's refresh icon is included.
        var row = Row(s.WaitFor("Unconfirmed"), "Garage boiler", 6);
        Assert.StartsWith("Garage boiler Unconfirmed", row);
        Assert.Contains("<refresh.svg>", row);
        // The device confirms without further taps. The row then loses Unconfirmed and shows its
        // burn icon.
        var screen = s.WaitFor("Garage boiler\n    <burn.svg>");
        Assert.DoesNotContain("Unconfirmed", screen);
        s.Do("tap Garage boiler");
        Assert.Contains("DeviceTabbedPage \"Garage boiler\"", s.WaitFor("DeviceTabbedPage"));
    }

    [Fact]
    public void ScannedCodeFillsTheIdWithItsLastTenCharacters()
    {
        using var s = new Session();
        s.LogIn("user@example.com", "User123!");
        s.Do("tap Add");
        s.Do("tap qrcode.svg");
        Assert.Contains("modal CameraScanPage", s.WaitFor("camera: scanning"));
        // The scanned text ends in XXNEWDEV0001, and the ID field gets its last ten characters,
        // NEWDEV0001.
        s.Do("scan https://example.com/d?id=XXNEWDEV0001");
        var screen = s.WaitFor("AddDevice");
        Assert.Contains("Entry: NEWDEV0001", screen);
        Assert.DoesNotContain("CameraScanPage", screen);
    }

    [Fact]
    public void ResendRequestReachesTheDeviceWhichConfirmsIt()
    {
        using var s = new Session();
        s.LogIn("friend@example.com", "Friend123!");
        // This user's seeded device starts unconfirmed.
        var row = Row(s.WaitFor("Unconfirmed"), "Parents' boiler", 6);
        Assert.StartsWith("Parents' boiler Unconfirmed", row);
        Assert.Contains("<refresh.svg>", row);
        s.Do("tap refresh.svg");
        Assert.Contains("alert: Send access request: Please make sure the device is connected to WiFi network and is ONLINE.",
            s.WaitFor("alert: Send access request"));
        // After Yes the device confirms and the row becomes a normal row.
        s.Do("answer Yes");
        var screen = s.WaitFor("Parents' boiler\n    <burn.svg>");
        Assert.DoesNotContain("Unconfirmed", screen);
    }

    [Fact]
    public void DeviceIsRemovedBySwipeAndFromEdit()
    {
        using var s = new Session();
        s.LogIn("user@example.com", "User123!");
        s.WaitFor("Cottage boiler");
        // The swipe reveals the delete icon on the row.
        s.Do("swipe Water heater");
        s.Do("tap delete_32.png");
        Assert.Contains("alert: Delete current device: Are you sure? [Yes][No]", s.WaitFor("alert: Delete"));
        s.Do("answer Yes");
        WaitGone(s, "Water heater");
        Assert.DoesNotContain("Water heater", s.WaitFor("Cottage boiler"));
        s.Do("menu");
        // WaitUntil polls the server's count of this user's sockets until it reaches zero.
        s.Do("tap Log out");   // the socket of the menu the delete rebuilt goes with it
        AccountTests.WaitUntil(() => AccountTests.SocketsOf(s, "user@example.com") == 0, () => "the websocket stayed open");
        s.LogIn("user@example.com", "User123!");

        // The second delete goes through the Edit page.
        OpenEdit(s, "Cottage boiler");
        s.Do("tap Delete");
        s.WaitFor("alert: Delete current device");
        s.Do("answer Yes");
        WaitGone(s, "Cottage boiler");
        Assert.DoesNotContain("Cottage boiler", s.WaitFor("Home boiler\n"));
    }

    [Fact]
    public void RenameAndTimeZoneAreSaved()
    {
        using var s = new Session();
        s.LogIn("user@example.com", "User123!");
        s.WaitFor("Cottage boiler");
        OpenEdit(s, "Cottage boiler");
        s.Do("type Name Country house");
        s.Do("type Time zone Europe/Berlin");
        s.Do("tap Save");
        // The tabbed page title follows the new name before going back.
        s.WaitFor("DeviceTabbedPage \"Country house\"");
        s.Do("back");
        var screen = s.WaitFor("Country house");
        Assert.DoesNotContain("Cottage boiler", screen);
        Assert.Contains("Picker \"Europe/Berlin\": Europe/Berlin", OpenEdit(s, "Country house"));
    }

    [Fact]
    public void UserClaimsOwnershipOfADeviceWithoutOwner()
    {
        using var s = new Session();
        // The owner removes their own link, leaving the device without an owner.
        Api("user@example.com", "User123!", HttpMethod.Delete, "/api/UserDevices/VT00000001").EnsureSuccessStatusCode();
        s.LogIn("friend@example.com", "Friend123!");
        s.WaitFor("Parents' water heater");
        OpenEdit(s, "Parents' water heater");
        s.Do("type Name Mum's heater");   // a shared user's rename
        s.Do("tap Save");
        s.WaitFor("DeviceTabbedPageVoltic \"Mum's heater\"");
        var screen = s.Do("tap Edit");
        // A user who is not the owner sees Claim ownership and no Users button.
        Assert.Contains("[Claim ownership]", screen);
        Assert.DoesNotContain("[Users]", screen);
        s.Do("tap Claim ownership");
        s.WaitFor("UserDeviceDetailsVoltic");
        screen = s.Do("tap Edit");
        // After claiming, the owner-only Users and Time zone show and the claim button is gone.
        Assert.Contains("[Users]", screen);
        Assert.Contains("Time zone", screen);
        Assert.DoesNotContain("[Claim ownership]", screen);
    }

    [Fact]
    public void AddAndEditCheckIdAndNameAndShowTheServersMessage()
    {
        using var s = new Session();
        s.LogIn("user@example.com", "User123!");
        s.WaitFor("Home boiler");
        s.Do("tap Add");
        s.Do("type ID NEWDEV");
        s.Do("type Name Garage");
        // The app checks that an ID has 10 symbols.
        Assert.Contains("Device ID must be 10 symbols", s.Do("tap Add"));
        s.Do("type ID NEWDEV0001");
        s.Do("type Name G");
        // The app checks that a name has at least 2 symbols.
        Assert.Contains("Device Name must be at least 2 symbols", s.Do("tap Add"));
        s.Do("type ID ZZZZZZZZZZ");
        s.Do("type Name Garage");
        s.Do("tap Add");
        // A well-formed ID the server does not know gets the server's message, and the page stays
        // on AddDevice.
        Assert.Contains("AddDevice", s.WaitFor("Unknown device ID"));

        s.Do("back");
        OpenEdit(s, "Home boiler");
        s.Do("type Name H");
        s.Do("tap Save");
        // On Edit the same name rule is reported in an alert.
        Assert.Contains("alert: Error: Device Name must be at least 2 symbols", s.WaitFor("alert: Error"));
    }

    [Fact]
    public void UnconfirmedDeviceDoesNotOpenAndResendToAnOfflineDeviceFails()
    {
        using var s = new Session();
        // This user adds a device the seed has offline, so it stays unconfirmed.
        s.LogIn("tech@example.com", "Tech123!");
        s.Do("tap Add");
        s.Do("type ID SV00000002");
        s.Do("type Name Cottage");
        s.Do("tap Add");
        s.WaitFor("alert: Confirm access");
        s.Do("answer OK");
        // Three lines are taken: the name, the status and the refresh icon.
        Assert.Contains("Cottage Unconfirmed <refresh.svg>", Row(s.WaitFor("Cottage\n"), "Cottage", 3));
        // Tapping an unconfirmed row stays on the list.
        Assert.Contains("DeviceList", s.Do("tap Cottage"));
        s.Do("tap refresh.svg");
        s.WaitFor("alert: Send access request");
        s.Do("answer Yes");
        // The request cannot reach an offline device, so the resend fails.
        Assert.Contains("alert: Error: Send access request failed", s.WaitFor("alert: Error"));
    }
}
