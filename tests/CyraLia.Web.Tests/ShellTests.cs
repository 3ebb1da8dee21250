/*
 * Renders the whole app, or only its menu, to check what the layout shows for signed-in, anonymous
 * and admin users, and that signing out clears storage. The app starts with no session unless
 * SignIn runs first. WaitForAssertion and WaitForElement allow for renders that follow the first
 * one. The provider test reads storage directly to show that only the Email key counts, and the
 * admin theory registers a provider with fixed claims.
 */
using System.Security.Claims;
using Bunit;
using CyraLia.Shared.ViewModel;
using CyraLia.Web.Authentication;
using CyraLia.Web.Layout;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace CyraLia.Web.Tests;

public class ShellTests : ClientTest
{
    [Fact]
    public void The_signed_in_shell_shows_the_user_and_the_menu()
    {
        SignIn("ana@exemplo.com");

        var cut = Render<App>();

        cut.WaitForAssertion(() => Assert.Equal("ana@exemplo.com", cut.Find(".nav-profile span").TextContent));
        Assert.Equal(["Dashboard", "Histórico", "Planos"], cut.FindAll("#sidebar-nav a").Select(a => a.TextContent.Trim()));
        Assert.Contains("Ações disponíveis para você", cut.Markup);
    }

    [Fact]
    public void An_anonymous_visit_ends_in_the_login_page_with_the_return_address()
    {
        // Navigates to a protected relative address before rendering, so the app treats it as the
        // address to return to.
        Navigation.NavigateTo("historico");

        Render<App>();

        // The return address is the full URI, percent-encoded as a query value.
        Assert.Equal("http://localhost/login?returnUrl=http%3A%2F%2Flocalhost%2Fhistorico", Navigation.Uri);
    }

    [Fact]
    public void Signing_out_empties_local_storage_and_goes_back_to_login()
    {
        SignIn();
        // This extra key shows that sign-out clears every key, not only the three that SignIn
        // sets.
        Storage.Items["Expires"] = "17/05/2030";
        var cut = Render<App>();

        cut.WaitForElement("button.dropdown-item").Click();

        Assert.Empty(Storage.Items);
        cut.WaitForAssertion(() => Assert.StartsWith("http://localhost/login?returnUrl=", Navigation.Uri));
    }

    [Fact]
    public async Task The_stored_email_alone_decides_whether_the_user_is_signed_in()
    {
        var provider = Services.GetRequiredService<AuthenticationStateProvider>();
        // A token with no Email key still reads as anonymous.
        Storage.Items["Token"] = "token-1";
        Assert.False((await provider.GetAuthenticationStateAsync()).User.Identity!.IsAuthenticated);

        Storage.Items.Clear();
        Storage.Items["Email"] = "ana@exemplo.com";
        var user = (await provider.GetAuthenticationStateAsync()).User;
        Assert.True(user.Identity!.IsAuthenticated);
        Assert.Equal("ana@exemplo.com", user.Identity.Name);
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void The_add_user_entry_shows_only_for_an_admin(bool admin)
    {
        var claims = admin ? new[] { new Claim(ClaimTypes.Name, "ana"), new Claim("Admin", "") } : [new Claim(ClaimTypes.Name, "ana")];
        // Registered after the base constructor's provider, so this one is the provider that gets
        // resolved.
        Services.AddScoped<AuthenticationStateProvider>(_ => new FixedAuthenticationStateProvider(new ClaimsPrincipal(new ClaimsIdentity(claims, "Test"))));

        var cut = Render<NavMenu>();

        // An admin sees exactly one link and anyone else sees none. The Admin claim's value is
        // empty, so its presence alone decides.
        Assert.Equal(admin, cut.FindAll("a[href='Account/AddUser']").Count == 1);
    }

    private sealed class FixedAuthenticationStateProvider(ClaimsPrincipal user) : AuthenticationStateProvider
    {
        public override Task<AuthenticationState> GetAuthenticationStateAsync() => Task.FromResult(new AuthenticationState(user));
    }
}
