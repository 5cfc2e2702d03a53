/*
 * Drives a device's Users page through a Session, logging in as the owner or the friend in turn,
 * and reads each user's status from the line under the user's row. OpenUsers reaches the list from
 * the device list, and Pick runs the usual tap-user, tap-option, OK and alert sequence. Several
 * tests switch accounts with LogOutAndIn to check from the other side that a change reached the
 * server. Later steps depend on earlier ones: a confirm or an ownership transfer changes which
 * options and pages the next account sees.
 */
using static alraBex.Tests.DeviceTests;

namespace alraBex.Tests;

/// <summary>A device's users (Edit, Users): list, share, confirm or revoke, transfer ownership, service access.</summary>
public class UserTests
{
    /// <summary>
    /// The owner account and a second account, the friend, both with access to shared devices.
    /// </summary>
    const string User = "user@example.com", UserPwd = "User123!", Friend = "friend@example.com", FriendPwd = "Friend123!";

    /// <summary>The text under a user's row: its status line.</summary>
    static string Status(string screen, string email)
    {
        // Lines are trimmed, so the row "- email" matches whatever its indentation, and the status
        // is the very next line.
        var lines = screen.Split('\n').Select(l => l.Trim()).ToList();
        int i = lines.IndexOf("- " + email);
        // Null when the email has no row or its row is the last line; with duplicate rows only the
        // first counts.
        return i < 0 || i + 1 >= lines.Count ? null : lines[i + 1];
    }

    static string OpenUsers(Session s, string device)
    {
        // Waits until the device list shows the device before opening its edit page.
        s.WaitFor(device);
        OpenEdit(s, device);
        s.WaitFor("[Users]");
        s.Do("tap Users");
        // Returns only once at least one user row is drawn under "Current users", so callers get a
        // loaded list.
        return s.WaitFor("Current users\n  - ");
    }

    /// <summary>Taps the user, picks the option, OK, and answers the confirmation (if one is asked).</summary>
    static string Pick(Session s, string email, string option, string answer = "OK")
    {
        s.Do("tap " + email);
        s.Do("tap " + option);
        var screen = s.Do("tap OK");
        // Only some options ask for confirmation; the alert is answered only when the screen after
        // OK shows one.
        if (screen.Contains("alert: ")) screen = s.Do("answer " + answer);
        return screen;
    }

    [Fact]
    public void UsersListShowsEachUserWithItsStatus()
    {
        using var s = new Session();
        s.LogIn(User, UserPwd);
        var screen = OpenUsers(s, "Home boiler");
        Assert.Equal("Owner, Service access", Status(screen, User));
        Assert.Equal("Unconfirmed", Status(screen, Friend));
        Assert.Equal("User", Status(screen, "admin@example.com"));
        // The owner's row comes before the unconfirmed friend's.
        Assert.True(screen.IndexOf("- " + User) < screen.IndexOf("- " + Friend));
    }

    [Fact]
    public void DeviceIsSharedByEmail()
    {
        using var s = new Session();
        s.LogIn(User, UserPwd);
        OpenUsers(s, "Home boiler");
        s.Do("type Email tech@example.com");
        s.Do("tap Add");
        var screen = s.WaitFor("- tech@example.com");
        Assert.Contains("Successfully added device to user", screen);
        Assert.Equal("Service technician", Status(screen, "tech@example.com"));
        // After a successful add the Email entry is empty again.
        Assert.Contains("Entry: \n", screen.Substring(screen.IndexOf("Email")));
    }

    [Fact]
    public void ConfirmedAndRevokedAccessFollowsInTheOtherUsersList()
    {
        using var s = new Session();
        s.LogIn(User, UserPwd);
        OpenUsers(s, "Home boiler");
        s.Do("tap " + Friend);
        // OK is tapped with no option picked: for an unconfirmed user the picker preselects
        // Confirm, so this confirms.
        Assert.Contains("alert: Confirm: Confirm access for this user? [OK][Cancel]", s.Do("tap OK"));
        s.Do("answer OK");
        s.WaitFor("- friend@example.com\n    User");
        LogOutAndIn(s, Friend, FriendPwd);
        s.WaitFor("Parents' boiler");
        s.Do("tap Parents' boiler");
        // Logged in as the friend, the now confirmed device opens its tabbed page.
        Assert.Contains("DeviceTabbedPage \"Parents' boiler\"", s.WaitFor("DeviceTabbedPage"));

        s.Do("back");
        LogOutAndIn(s, User, UserPwd);
        OpenUsers(s, "Home boiler");
        s.Do("tap " + Friend);
        s.Do("tap Revoke access");
        Assert.Contains("alert: Revoke access: Revoke access for this user? [OK][Cancel]", s.Do("tap OK"));
        s.Do("answer OK");
        s.WaitFor("- friend@example.com\n    Refused");
        LogOutAndIn(s, Friend, FriendPwd);
        // After revoking, the friend still sees the device in the list with status Refused, and
        // tapping it stays on the device list.
        Assert.StartsWith("Parents' boiler Refused", Row(s.WaitFor("Refused"), "Parents' boiler", 2));
        Assert.Contains("DeviceList", s.Do("tap Parents' boiler"));
    }

    [Fact]
    public void OwnershipIsTransferredToAConfirmedUser()
    {
        using var s = new Session();
        s.LogIn(User, UserPwd);
        OpenUsers(s, "Water heater");
        s.Do("tap " + Friend);
        s.Do("tap Set owner");
        // The alert warns that the current owner loses this screen after the transfer.
        Assert.Contains("alert: Set owner: Set user as device owner? / You will lose access to this screen! [OK][Cancel]", s.Do("tap OK"));
        s.Do("answer OK");
        s.WaitFor("EditDevice");
        s.Do("back");
        var screen = s.Do("tap Edit");
        Assert.Contains("EditDevice", screen);
        // Once ownership is given away, the former owner's edit page no longer offers Users or
        // Time zone.
        Assert.DoesNotContain("[Users]", screen);
        Assert.DoesNotContain("Time zone", screen);

        LogOutAndIn(s, Friend, FriendPwd);
        screen = OpenUsers(s, "Parents' water heater");
        // From the friend's side the friend is now the owner and the former owner no longer is.
        Assert.StartsWith("Owner", Status(screen, Friend));
        Assert.DoesNotContain("Owner", Status(screen, User));
    }

    [Fact]
    public void ServiceAccessOpensOrForbidsTheUsersParameterPage()
    {
        using var s = new Session();
        string FriendsSettings(string text)   // the friend's parameter page of the water heater
        {
            LogOutAndIn(s, Friend, FriendPwd);
            s.WaitFor("Parents' water heater");
            s.Do("tap Parents' water heater");
            s.WaitFor("Settings");
            s.Do("tap Settings");
            return s.WaitFor(text);
        }
        s.LogIn(User, UserPwd);
        OpenUsers(s, "Water heater");
        Pick(s, Friend, "Allow service access");
        s.WaitFor("- friend@example.com\n    Service access");
        // With service access the friend's settings page shows parameters such as Tank.
        Assert.Contains("Tank", FriendsSettings("Grid"));

        LogOutAndIn(s, User, UserPwd);
        OpenUsers(s, "Water heater");
        Pick(s, Friend, "Remove service access");
        s.WaitFor("- friend@example.com\n    User");
        // Without it the page says Forbidden and shows none of them.
        Assert.DoesNotContain("Tank", FriendsSettings("Forbidden"));
    }

    [Fact]
    public void PullReloadsTheList()
    {
        using var s = new Session();
        s.LogIn(User, UserPwd);
        OpenUsers(s, "Home boiler");
        // The friend is confirmed straight through the API, behind the app's back.
        Api(User, UserPwd, HttpMethod.Post, "/api/Devices/SV00000001/Users/UD0004/Confirm").EnsureSuccessStatusCode();
        // The shown list stays stale until a pull.
        Assert.Equal("Unconfirmed", Status(s.Do("show"), Friend));
        s.Do("pull");
        Assert.Equal("User", Status(s.WaitFor("- friend@example.com\n    User"), Friend));
    }

    [Fact]
    public void ShareChecksTheEmailAndTheServersAnswer()
    {
        using var s = new Session();
        s.LogIn(User, UserPwd);
        OpenUsers(s, "Home boiler");
        // With an empty Email field, Add is refused with a validation message.
        Assert.Contains("Please enter a valid email address", s.Do("tap Add"));
        s.Do("type Email " + Friend);
        // An email already in the list is refused with its own message.
        Assert.Contains("Device is already added for this user", s.Do("tap Add"));
        s.Do("type Email nobody@example.com");
        s.Do("tap Add");
        var screen = s.WaitFor("Add device to user failed.");
        // A failed share adds no row for that email.
        Assert.DoesNotContain("- nobody@example.com", screen);
    }

    [Fact]
    public void OptionsFollowTheUsersStateAndCancelChangesNothing()
    {
        using var s = new Session();
        s.LogIn(User, UserPwd);
        OpenUsers(s, "Home boiler");
        var picker = s.Do("tap " + Friend);
        // For an unconfirmed user the picker offers Confirm, preselected.
        Assert.Contains("> Confirm\n  [OK]\n  [Cancel]", picker);
        Assert.Equal("Unconfirmed", Status(s.Do("tap Cancel"), Friend));
        // Both Cancel in the picker and Cancel on the confirmation alert leave the friend
        // unconfirmed.
        Assert.Equal("Unconfirmed", Status(Pick(s, Friend, "Confirm", "Cancel"), Friend));

        picker = s.Do("tap admin@example.com");
        Assert.Contains("Revoke access\n", picker);
        Assert.Contains("Set owner\n", picker);
        Assert.Contains("Allow service access\n", picker);
        s.Do("tap Cancel");
        picker = s.Do("tap " + User);
        // For the owner, only the service access option is offered: no revoke and no set owner.
        Assert.Contains("Remove service access\n", picker);
        Assert.DoesNotContain("Revoke access", picker);
        Assert.DoesNotContain("Set owner", picker);
        s.Do("tap Cancel");

        // The owner is listed first whatever the server's order: admin (ADMIN role) after taking ownership.
        Pick(s, "admin@example.com", "Set owner");
        s.WaitFor("EditDevice");
        LogOutAndIn(s, "admin@example.com", "Admin123!");
        var screen = OpenUsers(s, "Boiler SV1");
        Assert.StartsWith("Owner", Status(screen, "admin@example.com"));
        // The new owner's row comes before the former owner's.
        Assert.True(screen.IndexOf("- admin@example.com") < screen.IndexOf("- " + User));
    }
}
