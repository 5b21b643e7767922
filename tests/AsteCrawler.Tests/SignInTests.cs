/*
 * Tests sign-in, token storage and expiry, logout, and the redirects of the Authentication page
 * and the App router, using LocalStorage to inspect and alter the stored token. WaitForUri polls
 * the navigation URI because these redirects happen outside rendering, where WaitForAssertion
 * would not be re-run.
 */
using AsteCrawler.Implementation;
using AsteCrawler.Pages;
using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.WebAssembly.Authentication;
using Xunit;

namespace AsteCrawler.Tests;

public class SignInTests : AppTestContext
{
    [Fact]
    public async Task Home_shows_login_then_the_dashboard_after_signing_in()
    {
        var home = Render<Home>();
        // WaitForElement is used because the login form appears only after the authentication
        // state resolves.
        await home.WaitForElement("#email").ChangeAsync("admin@astecrawler.local");
        await home.Find("#password").ChangeAsync("Admin!2024");
        await home.Find("form").SubmitAsync();

        // Dashboard markup containing crea asta proves the sign-in took effect, within five
        // seconds.
        home.WaitForAssertion(() => Assert.Contains("crea asta", home.Markup), TimeSpan.FromSeconds(5));
        Assert.True(LocalStorage.ContainsKey("authToken"));
    }

    [Fact]
    public async Task Login_shows_validation_messages_and_the_authentication_error()
    {
        var login = Render<AsteCrawler.Components.Login>();
        await login.Find("form").SubmitAsync();
        // Both required messages must appear, email first.
        Assert.Equal(["L'email è obbligatoria", "La password è obbligatoria"], login.FindAll(".validation-message").Select(m => m.TextContent));

        await login.Find("#email").ChangeAsync("admin@astecrawler.local");
        await login.Find("#password").ChangeAsync("sbagliata");
        await login.Find("form").SubmitAsync();

        login.WaitForAssertion(() => Assert.Equal("Errore di autenticazione", login.Find(".alert-danger").TextContent));
        // A failed login must leave nothing in storage.
        Assert.Empty(LocalStorage);
    }

    [Fact]
    public async Task Stored_token_signs_in_until_it_expires()
    {
        // The provider is taken before signing in, so the same instance must pick up the later
        // token.
        var provider = Service<AuthenticationStateProvider>();
        await SignIn();

        var state = await provider.GetAuthenticationStateAsync();
        Assert.True(state.User.Identity.IsAuthenticated);
        Assert.Equal("admin@astecrawler.local", Service<ClientUserSession>().CurrentUser.Email);

        var parts = LocalStorage["authToken"].Split('.');
        // A JWT has three dot-separated parts; only the payload is replaced, with an exp far in
        // the past and padding trimmed as in JWT segments.
        var expired = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes("{\"exp\":1000000000}")).TrimEnd('=');
        LocalStorage["authToken"] = $"{parts[0]}.{expired}.{parts[2]}";

        // The signature is left unchanged, so expiry must come from the payload read on each call.
        state = await provider.GetAuthenticationStateAsync();
        Assert.False(state.User.Identity.IsAuthenticated);
    }

    [Fact]
    public async Task Logout_removes_the_token_and_ends_on_the_logged_out_page()
    {
        await SignIn();
        var navigation = Service<NavigationManager>();
        // NavigateToLogout sets the navigation state that the logout action of Authentication
        // expects.
        navigation.NavigateToLogout("authentication/logout");

        Render<Authentication>(p => p.Add(x => x.Action, "logout"));

        await WaitForUri(navigation, "http://localhost/authentication/logged-out");
        Assert.Empty(LocalStorage);
        Assert.False((await Service<AuthenticationStateProvider>().GetAuthenticationStateAsync()).User.Identity.IsAuthenticated);
    }

    [Fact]
    public async Task Authentication_login_returns_a_signed_in_user_home_and_sends_others_to_login()
    {
        var navigation = Service<NavigationManager>();
        // Anonymous, the login action must send the user to login; once signed in, it must send
        // the user to the root.
        navigation.NavigateTo("authentication/login");
        Render<Authentication>(p => p.Add(x => x.Action, "login"));
        await WaitForUri(navigation, "http://localhost/login");

        await SignIn();
        navigation.NavigateTo("authentication/login");
        Render<Authentication>(p => p.Add(x => x.Action, "login"));
        await WaitForUri(navigation, "http://localhost/");
    }

    [Fact]
    public void Authorized_page_redirects_an_anonymous_user_to_login()
    {
        var navigation = Service<NavigationManager>();
        navigation.NavigateTo("ricerca-aste-giudiziarie");

        // The whole App is rendered so that its router applies authorization to the requested
        // page.
        var app = Render<App>();

        app.WaitForAssertion(() => Assert.Equal("http://localhost/login", navigation.Uri));
        app.WaitForAssertion(() => Assert.NotNull(app.Find("#email")));
    }

    /// <summary>
    /// Polls up to 50 times at 100 ms, about five seconds, and then asserts so that a timeout
    /// reports the last URI.
    /// </summary>
    private static async Task WaitForUri(NavigationManager navigation, string uri)
    {
        for (var i = 0; i < 50 && navigation.Uri != uri; i++)
        {
            await Task.Delay(100);
        }
        Assert.Equal(uri, navigation.Uri);
    }
}
