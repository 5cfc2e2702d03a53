/*
 * Checks which page the app opens on at start, depending on the saved access token and its expiry.
 * StartWithToken prepares each case: it gives every start its own temporary settings file and
 * writes the token and expiry through Settings before a cloudless Session is built, then returns
 * the phone's first screen. The last test logs in without a cloud and expects the error text to
 * show on the login page.
 */
using alraBex.Helpers;

namespace alraBex.Tests;

/// <summary>The start (App.xaml.cs): the login page without a usable token, the menu with one.</summary>
public class StartTests
{
    static string StartWithToken(string token, DateTime expires)
    {
        var file = Path.GetTempFileName();
        // A new temporary file for every call, so one test's stored token cannot leak into
        // another's start.
        Environment.SetEnvironmentVariable("ALRABEX_SETTINGS", file);
        Settings.AccessToken = token;
        Settings.AccessTokenExpirationDate = expires;
        using var session = new Session(withCloud: false, settingsFile: file);
        return session.Phone.Screen();
    }

    [Fact]
    public void WithoutTokenTheLoginPageShows()
    {
        // An empty token with a future expiry must still lead to the login page.
        var screen = StartWithToken("", DateTime.Now.AddHours(1));
        Assert.Contains("LoginPage", screen);
        Assert.Contains("[Log in]", screen);
    }

    [Fact]
    public void WithUnexpiredTokenTheMenuShows()
    {
        Assert.Contains("MenuPage", StartWithToken("token", DateTime.Now.AddHours(1)));
    }

    [Fact]
    public void TokenStaysUsableThirtyMinutesPastItsExpiry()
    {
        // Expired 20 minutes ago still opens the menu, but 40 minutes ago falls back to login,
        // bracketing the thirty-minute grace.
        Assert.Contains("MenuPage", StartWithToken("token", DateTime.Now.AddMinutes(-20)));
        Assert.Contains("LoginPage", StartWithToken("token", DateTime.Now.AddMinutes(-40)));
    }

    [Fact]
    public void LoginWithoutServerShowsTheErrorOnThePage()
    {
        using var session = new Session(withCloud: false);
        var screen = session.LogIn("user@example.com", "secret", "Connection refused");
        Assert.Contains("Connection refused", screen);
        Assert.Contains("LoginPage", screen);
    }
}
