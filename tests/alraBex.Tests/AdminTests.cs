/*
 * Logs in as the admin, opens the Device admin page with AdminList and checks the server's list of
 * every device. It covers the search filter, opening a device the admin does not have (server tabs
 * with Add) or has (full tabs with Edit), and adding one to the admin's list. The last test calls
 * ApiServices directly with a plain user's token to show the server refuses the list, besides the
 * menu hiding the entry.
 */
using alraBex.Helpers;
using alraBex.Services;

namespace alraBex.Tests;

/// <summary>Device admin: browse and search every device, inspect any device, add it to my list.</summary>
public class AdminTests
{
    /// <summary>
    /// The unfiltered list and the list after the filter is cleared must both contain all four ids.
    /// </summary>
    static readonly string[] AllDevices = { "SV00000001", "VT00000001", "SV00000002", "NEWDEV0001" };

    /// <summary>
    /// Returns an open Session already on the loaded admin list, with NEWDEV0001 used as the sign
    /// that loading is done. The caller disposes it with using.
    /// </summary>
    static Session AdminList()
    {
        var s = new Session();
        s.LogIn("admin@example.com", "Admin123!");
        s.Do("menu");
        s.WaitFor("Device admin");
        s.Do("tap Device admin");
        s.WaitFor("NEWDEV0001");
        return s;
    }

    [Fact]
    public void EveryDeviceIsListedAndTheSearchBoxNarrowsIt()
    {
        using var s = AdminList();
        var screen = s.Do("show");
        Assert.Contains("DeviceAdminPage \"Device admin\"", screen);
        Assert.All(AllDevices, id => Assert.Contains(id, screen));
        Assert.Contains("SN-SV-1002", screen);
        Assert.Contains("user, friend, admin", screen);
        Assert.Contains("<events_offline.svg>", screen);

        // sn-vt appears in none of the ids, so the filter also matches other columns such as the
        // S/N, ignoring case.
        screen = s.Do("type Search here to filter sn-vt");
        Assert.Contains("VT00000001", screen);
        Assert.DoesNotContain("SV00000001", screen);
        Assert.DoesNotContain("NEWDEV0001", screen);
        Assert.Contains("S/N", screen);   // the header stays

        // sv0000000 is a lowercase prefix of both SV ids and of no other id.
        screen = s.Do("type Search here to filter sv0000000");
        Assert.Contains("SV00000001", screen);
        Assert.Contains("SV00000002", screen);
        Assert.DoesNotContain("VT00000001", screen);

        screen = s.Do("type Search here to filter");
        Assert.All(AllDevices, id => Assert.Contains(id, screen));
    }

    [Fact]
    public void TappingADeviceWithoutALinkOpensItsTabsFromTheServer()
    {
        using var s = AdminList();
        // SV00000002 is not in the admin's list, so it opens with Data, Events and Service tabs
        // from the server and Add in the toolbar.
        s.Do("tap SV00000002");
        var screen = s.WaitFor("Temperatures");
        Assert.Contains("toolbar: [Add]", screen);
        Assert.Contains("tabs: *Data* | Events | Service", screen);
        s.Do("tap Events");
        s.WaitFor("Flue gas overheating");
        s.Do("tap Service");
        Assert.Contains("Cleaning", s.WaitFor("Burner"));
    }

    [Fact]
    public void TappingADeviceTheAdminHasOpensItAsTheirOwn()
    {
        using var s = AdminList();
        // SV00000001 is already the admin's own device, so it shows the full tab set with Edit,
        // and its Data tab has no Add.
        s.Do("tap SV00000001");
        var screen = s.WaitFor("Week timer");
        Assert.Contains("Data | History | Events | Week timer", screen);
        Assert.Contains("[Edit]", screen);
        s.Do("tap Data");
        Assert.DoesNotContain("[Add]", s.WaitFor("Temperatures"));
        s.Do("back");   // the Data tab's own websocket stops when the page goes
    }

    [Fact]
    public void AddFromTheDataTabPutsTheDeviceInMyList()
    {
        using var s = AdminList();
        s.Do("tap NEWDEV0001");
        s.WaitFor("Temperatures");
        s.Do("tap Add");
        var screen = s.WaitFor("AddDevice");
        // The id is fixed in a disabled entry; after naming it and confirming access, the new name
        // shows in the list while Boiler SV1 stays in it.
        Assert.Contains("Entry: NEWDEV0001 (disabled)", screen);
        s.Do("type Name Spare boiler");
        s.Do("tap Add");
        s.WaitFor("alert: Confirm access");
        s.Do("answer OK");
        s.WaitFor("Spare boiler");
        Assert.Contains("Boiler SV1", s.Do("show"));
    }

    [Fact]
    public async Task APlainUserHasNoDeviceAdminAndTheServerRefusesTheList()
    {
        using var s = new Session();
        s.LogIn("user@example.com", "User123!");
        // xUnit's ThrowsAsync needs exactly Exception, not a subclass, and the server's refusal
        // arrives with Forbidden as its message.
        var refused = await Assert.ThrowsAsync<Exception>(() => new ApiServices().GetDeviceAdminListAsync(Settings.AccessToken));
        Assert.Equal("Forbidden", refused.Message);
        var menu = s.Do("menu");
        Assert.Contains("Log out", menu);
        Assert.DoesNotContain("Device admin", menu);
    }
}
