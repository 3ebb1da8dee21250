/*
 * Checks the Login page against the fake API. A good sign-in stores the session under four keys,
 * makes the provider report an authenticated user and returns to the root address. A 400 carrying
 * the confirmation text shows that text with a resend link and stores nothing, and an empty
 * password stops the request.
 */
using System.Net;
using Bunit;
using CyraLia.Shared.Resources;
using CyraLia.Shared.ViewModel;
using CyraLia.Web.Pages;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace CyraLia.Web.Tests;

public class SignInTests : ClientTest
{
    [Fact]
    public async Task Signing_in_stores_the_session_and_goes_home()
    {
        var expires = new DateTime(2030, 5, 17, 13, 0, 0);
        Api.Respond = _ => Json(new AuthenticatedUser { Email = "ana@exemplo.com", Token = "t1", RefreshToken = "r1", Expires = expires });

        SubmitLogin("ana@exemplo.com", "Senha1!");

        // TrimStart drops the leading slash so the path matches the relative address the client
        // posts to.
        Assert.Equal("api/v1/Security/Account/SignIn", Api.Requests.Single().Request.RequestUri!.PathAndQuery.TrimStart('/'));
        Assert.Contains("\"Email\":\"ana@exemplo.com\"", Api.Requests.Single().Body);
        Assert.Contains("\"Password\":\"Senha1!\"", Api.Requests.Single().Body);
        Assert.Equal("t1", Storage.Items["Token"]);
        Assert.Equal("r1", Storage.Items["RefreshToken"]);
        // Expires is stored as the short date string, which follows the current culture's format.
        Assert.Equal(expires.ToShortDateString(), Storage.Items["Expires"]);
        Assert.Equal("ana@exemplo.com", Storage.Items["Email"]);
        var state = await Services.GetRequiredService<AuthenticationStateProvider>().GetAuthenticationStateAsync();
        Assert.True(state.User.Identity!.IsAuthenticated);
        Assert.Equal("http://localhost/", Navigation.Uri);
    }

    [Fact]
    public void An_unconfirmed_account_shows_the_server_text_and_the_resend_link()
    {
        // The plain-text body of the 400 is expected on the page exactly as sent.
        Api.Respond = _ => Text(Resource.UserAccountConfirmation, HttpStatusCode.BadRequest);

        var cut = SubmitLogin("ana@exemplo.com", "Senha1!");

        Assert.Equal(Resource.UserAccountConfirmation, cut.Find("p.invalid-feedback.d-block").TextContent);
        Assert.NotNull(cut.Find("a[href=reenviar-email]"));
        Assert.Empty(Storage.Items);
    }

    [Fact]
    public void An_empty_field_stops_the_sign_in_request()
    {
        var cut = SubmitLogin("ana@exemplo.com", "");

        Assert.Empty(Api.Requests);
        // The password rule's message shows, and it is the only invalid-feedback element found
        // first.
        Assert.Equal("Senha é obrigatório", cut.Find(".invalid-feedback").TextContent);
    }
}
