/*
 * Drives the app through a Session with text commands (menu, tap, type, answer, show) and checks
 * the screen text that each command, LogIn or WaitFor returns, covering log-in, registration,
 * password reset and change, log-out, account deletion and the admin role. SocketsOf reads the
 * server state under its Gate lock to count a user's feed websockets, and WaitUntil polls a
 * condition for up to ten seconds; both are internal. The static Settings is read directly to
 * check what the app stored: user name, token and roles. Each test creates its own Session in a
 * using statement, so it is disposed when the test ends.
 */
using alraBex.Helpers;

namespace alraBex.Tests;

/// <summary>The account jobs: log in, register, reset password, log out, change password, delete account, roles.</summary>
public class AccountTests
{
    /// <summary>The user's open websockets of the global feed (the one StatusUpdater keeps), as the server counts them.</summary>
    internal static int SocketsOf(Session s, string email)
    {
        var cloud = s.State;
        // The count is taken under cloud.Gate. The DeviceId == null test leaves out connections
        // that are tied to a device, and FindUser runs once per connection to match the user's id.
        lock (cloud.Gate)
            return cloud.Conns.Count(c => c.UserId == cloud.FindUser(email)?.Id && c.DeviceId == null);
    }

    internal static void WaitUntil(Func<bool> condition, Func<string> what)
    {
        // Checks the condition, then sleeps 100 ms before checking again. After 10 s of failures
        // it throws TimeoutException, and only then does it call what(), so the message shows the
        // state at timeout, such as the current socket count.
        for (var end = DateTime.UtcNow.AddSeconds(10); !condition(); Thread.Sleep(100))
            if (DateTime.UtcNow > end) throw new TimeoutException(what());
    }

    static void OpenChangePassword(Session s)
    {
        // Reaches ChangePasswordPage through the menu entry labelled with Settings.Username, so it
        // needs a logged-in session. Each WaitFor holds back the next tap until the page has
        // appeared.
        s.Do("menu");
        s.Do("tap " + Settings.Username);
        s.WaitFor("AccountSettingsPage");
        s.Do("tap Change password");
        s.WaitFor("ChangePasswordPage");
    }

    /// <summary>
    /// Returns the screen right after Save is tapped, which holds the page's own field messages.
    /// Answers from the server come later and are waited for by the caller.
    /// </summary>
    static string Save(Session s, string current, string @new, string confirm)
    {
        s.Do("type Current password " + current);
        s.Do("type New password " + @new);
        s.Do("type Confirm new password " + confirm);
        return s.Do("tap Save");
    }

    [Fact]
    public void LogInOpensTheMenuWithMyDevicesAndSurvivesARestart()
    {
        using var s = new Session();
        // The devices must show again after Restart without another log in. The first device is
        // checked in the screen Restart returns; the second is checked once WaitFor has seen the
        // first.
        var screen = s.LogIn("user@example.com", "User123!");
        Assert.Contains("MenuPage", screen);
        s.WaitFor("Cottage boiler");
        Assert.Contains("Home boiler", s.Restart());
        Assert.Contains("Water heater", s.WaitFor("Cottage boiler"));
    }

    [Fact]
    public void WrongPasswordAndTakenEmailShowTheServersTextOnTheirPage()
    {
        using var s = new Session();
        Assert.Contains("LoginPage", s.LogIn("user@example.com", "nope", "Invalid user name or password"));

        s.Do("tap Register new account");
        s.Do("type Email friend@example.com");
        s.Do("type Password Secret1!");
        s.Do("type Confirm password Secret1!");
        s.Do("tap Register");
        Assert.Contains("RegisterPage", s.WaitFor("Email already registered"));
    }

    [Fact]
    public void RegisterLogsTheNewAccountIn()
    {
        using var s = new Session();
        s.Do("tap Register new account");
        // The address is typed with a space before and after it, yet Settings.Username must equal
        // it without them, so registration trims the input.
        s.Do("type Email  new@example.com ");
        s.Do("type Password Secret1!");
        s.Do("type Confirm password Secret1!");
        s.Do("tap Register");
        s.WaitFor("DeviceList");
        Assert.Equal("new@example.com", Settings.Username);
        // Logging out and back in with the new password shows the account exists on the server,
        // not only in local settings.
        Assert.Contains("DeviceList", DeviceTests.LogOutAndIn(s, "new@example.com", "Secret1!"));
    }

    [Fact]
    public void ResetPasswordOfAKnownEmailSendsTheMailAndGoesBack()
    {
        using var s = new Session();
        s.Do("tap Forgot your password");
        s.Do("type Email user@example.com");
        s.Do("tap Submit");
        s.WaitFor("alert: Email sent");
        s.Do("answer OK");
        // After the alert is answered the app is back on LoginPage, recognised by its Register new
        // account button.
        Assert.Contains("LoginPage", s.WaitFor("[Register new account]"));
    }

    [Fact]
    public void ResetPasswordChecksTheAddressThenAsksTheServer()
    {
        using var s = new Session();
        s.Do("tap Forgot your password");
        s.Do("type Email not-an-address");
        // A malformed address is rejected in the very screen Submit returns. A well-formed but
        // unknown address then gets the server's failure as page text, with no alert.
        Assert.Contains("Please enter a valid email address", s.Do("tap Submit"));
        s.Do("type Email nobody@example.com");
        s.Do("tap Submit");
        var screen = s.WaitFor("Failed to reset password");
        Assert.Contains("ResetPasswordPage", screen);
        Assert.DoesNotContain("alert:", screen);
    }

    [Fact]
    public void LogOutShowsTheLoginPageAndClosesTheWebsocket()
    {
        using var s = new Session();
        s.LogIn("user@example.com", "User123!");
        // The socket must be seen open first, so that the later count of zero shows log-out closed
        // it, rather than it never having opened.
        WaitUntil(() => SocketsOf(s, "user@example.com") >= 1, () => "the websocket did not open: " + SocketsOf(s, "user@example.com"));
        s.Do("menu");
        var screen = s.Do("tap Log out");
        Assert.Contains("LoginPage", screen);
        Assert.Equal("", Settings.AccessToken);
        WaitUntil(() => SocketsOf(s, "user@example.com") == 0, () => "the websocket stayed open: " + SocketsOf(s, "user@example.com"));
    }

    [Fact]
    public void ChangePasswordSwapsWhichPasswordLogsIn()
    {
        using var s = new Session();
        s.LogIn("user@example.com", "User123!");
        OpenChangePassword(s);
        Save(s, "User123!", "Changed9!", "Changed9!");
        s.WaitFor("alert: Success: Password changed successfully");
        s.Do("answer OK");
        s.WaitFor("AccountSettingsPage");
        // The old password must now be refused and only the new one accepted.
        DeviceTests.LogOutAndIn(s, "user@example.com", "User123!", "Invalid user name or password");
        Assert.Contains("MenuPage", s.LogIn("user@example.com", "Changed9!"));
    }

    [Fact]
    public void ChangePasswordPageChecksItsFieldsAndReportsAWrongCurrentPassword()
    {
        using var s = new Session();
        s.LogIn("user@example.com", "User123!");
        OpenChangePassword(s);
        // Empty fields are reported in the order current, new, confirm. The match check is case
        // sensitive: Changed9! and changed9! differ only in one letter's case and are still
        // rejected.
        Assert.Contains("Please enter current password", s.Do("tap Save"));
        Assert.Contains("Please enter new password", Save(s, "User123!", "", ""));
        Assert.Contains("Please confirm new password", Save(s, "User123!", "Changed9!", ""));
        Assert.Contains("The new password and confirmation password do not match", Save(s, "User123!", "Changed9!", "changed9!"));
        // A wrong current password passes the page checks, so the server's refusal comes as an
        // alert, the page stays open and the original password still logs in.
        Save(s, "Wrong123!", "Changed9!", "Changed9!");
        s.WaitFor("alert: Error: Failed to change password");
        s.Do("answer OK");
        Assert.Contains("ChangePasswordPage", s.Do("show"));
        Assert.Contains("MenuPage", DeviceTests.LogOutAndIn(s, "user@example.com", "User123!"));
    }

    [Fact]
    public void DeleteAccountAfterYesEndsTheAccount()
    {
        using var s = new Session();
        s.LogIn("friend@example.com", "Friend123!");
        s.Do("menu");
        s.Do("tap friend@example.com");
        s.Do("tap Delete account");
        // Answering No leaves the account and the page as they were. The second attempt checks the
        // warning text before answering Yes.
        s.Do("answer No");
        Assert.Contains("AccountSettingsPage", s.Do("show"));
        s.Do("tap Delete account");
        Assert.Contains("All your settings will be lost", s.Do("show"));
        s.Do("answer Yes");
        s.WaitFor("LoginPage");
        s.LogIn("friend@example.com", "Friend123!", "Invalid user name or password");
    }

    [Fact]
    public void DeviceAdminShowsInTheMenuForTheAdminOnly()
    {
        using var s = new Session();
        s.LogIn("admin@example.com", "Admin123!");
        s.Do("menu");
        s.WaitFor("Device admin");
        Assert.Equal(new[] { "ADMIN" }, Settings.UserRoles);
        s.Do("tap Log out");
        s.LogIn("user@example.com", "User123!");
        // Settings.UserRoles may still hold the admin's roles until the roles call for the new
        // user answers. The test waits for ADMIN to go before it reads the menu.
        WaitUntil(() => !Settings.UserRoles.Contains("ADMIN"), () => "the roles call did not answer");
        var menu = s.Do("menu");
        Assert.Contains("Log out", menu);
        Assert.DoesNotContain("Device admin", menu);
    }

    [Fact]
    public void AnUnknownTokenOnTheRolesCallSendsTheAppToLogin()
    {
        using var s = new Session();
        // A token the server does not know, with an expiry an hour ahead, looks valid locally, so
        // the app starts as if logged in. The refusal of the roles call must then send it to
        // LoginPage.
        Settings.AccessToken = "unknown-token";
        Settings.AccessTokenExpirationDate = DateTime.Now.AddHours(1);
        s.Restart();
        Assert.Contains("[Log in]", s.WaitFor("LoginPage"));
    }
}
