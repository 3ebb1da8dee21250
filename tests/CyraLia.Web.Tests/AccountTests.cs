/*
 * Tests the account pages through bUnit: sign-up, email confirmation, forgotten password and
 * resending the confirmation. Each test sets the response in Api.Respond before the page acts,
 * drives the page's form or query string, and then reads back what the page sent from
 * Api.Requests, with its path and body. The tests then check what the page shows: inline server
 * text for a refused sign-up, Resource.Error in a danger toast for a failure, and a success toast
 * or heading otherwise.
 */
using System.Net;
using Bunit;
using CyraLia.Shared.Resources;
using CyraLia.Web.Pages;
using Xunit;

namespace CyraLia.Web.Tests;

public class AccountTests : ClientTest
{
    /// <summary>
    /// Fills the Register form by input position: email, password, then confirmation. The page's
    /// inputs must keep that order. The terms box is ticked only when acceptTerms is true.
    /// </summary>
    private IRenderedComponent<Register> SubmitRegister(string password, string confirmPassword, bool acceptTerms)
    {
        var cut = Render<Register>();
        cut.FindAll("input")[0].Change("ana@exemplo.com");
        cut.FindAll("input")[1].Change(password);
        cut.FindAll("input")[2].Change(confirmPassword);
        if (acceptTerms)
            cut.Find("input[type=checkbox]").Change(true);
        cut.Find("form").Submit();
        return cut;
    }

    [Fact]
    public void Signing_up_posts_email_and_password_and_shows_the_success_toast()
    {
        var cut = SubmitRegister("Senha1!", "Senha1!", acceptTerms: true);

        var (request, body) = Api.Requests.Single();
        Assert.Equal("/api/v1/Security/Account/SignUp", request.RequestUri!.AbsolutePath);
        // The body is compared as exact text, so property names, their casing and their order in
        // the serialized model all matter.
        Assert.Equal("{\"Email\":\"ana@exemplo.com\",\"Password\":\"Senha1!\"}", body);
        Assert.Contains("Conta criada com sucesso!", cut.Find(".toast-success").TextContent);
    }

    [Fact]
    public void A_refused_sign_up_shows_the_server_text()
    {
        // A 400 is expected to put the server's own text under the form and raise no toast at all.
        Api.Respond = _ => Text("Este email já está cadastrado.", HttpStatusCode.BadRequest);

        var cut = SubmitRegister("Senha1!", "Senha1!", acceptTerms: true);

        Assert.Equal("Este email já está cadastrado.", cut.Find("div.invalid-feedback.d-block").TextContent);
        Assert.Empty(cut.FindAll(".toast"));
    }

    /// <summary>
    /// Each case breaks one client-side rule, either a mismatched confirmation or the terms left
    /// unchecked. Either one must stop the form before anything is sent.
    /// </summary>
    [Theory]
    [InlineData("Senha1!", "Outra1!", true, "A senha e a senha de confirmação não coincidem.")]
    [InlineData("Senha1!", "Senha1!", false, "Você deve concordar com os termos e condições.")]
    public void Sign_up_form_rules_stop_the_request(string password, string confirmPassword, bool acceptTerms, string message)
    {
        var cut = SubmitRegister(password, confirmPassword, acceptTerms);

        Assert.Empty(Api.Requests);
        Assert.Contains(message, cut.FindAll(".invalid-feedback").Select(m => m.TextContent));
    }

    [Fact]
    public void A_server_error_takes_the_generic_error_toast_on_sign_up_and_sign_in()
    {
        // A 500 must not show the server's body "falha". Both pages fall back to Resource.Error in
        // a danger toast and show no inline message. Register's message is a div and Login's is a
        // p, hence the two selectors.
        Api.Respond = _ => Text("falha", HttpStatusCode.InternalServerError);

        var register = SubmitRegister("Senha1!", "Senha1!", acceptTerms: true);
        var login = SubmitLogin("ana@exemplo.com", "Senha1!");

        Assert.Equal(Resource.Error, register.Find(".toast-danger .toast-body").TextContent);
        Assert.Empty(register.FindAll("div.invalid-feedback"));
        Assert.Equal(Resource.Error, login.Find(".toast-danger .toast-body").TextContent);
        Assert.Empty(login.FindAll("p.invalid-feedback"));
    }

    [Theory]
    [InlineData(HttpStatusCode.OK, "EmailConfirmedSuccess")]
    [InlineData(HttpStatusCode.BadRequest, "EmailConfirmedError")]
    public void Confirming_the_email_shows_the_outcome(HttpStatusCode status, string resource)
    {
        Api.Respond = _ => new HttpResponseMessage(status);
        // The page takes verificationCode and userId from the query string, so the address is set
        // before rendering. The request is expected from rendering alone, with no user action.
        Navigation.NavigateTo("confirmar-email?verificationCode=c0de&userId=u1");

        var cut = Render<ConfirmEmail>();

        var (request, body) = Api.Requests.Single();
        Assert.Equal("/api/v1/Security/Account/ConfirmEmail", request.RequestUri!.AbsolutePath);
        Assert.Equal("{\"VerificationCode\":\"c0de\",\"UserId\":\"u1\"}", body);
        // The expected heading is looked up by resource name, so each case names the Resource
        // entry its outcome should show.
        Assert.Contains(Resource.ResourceManager.GetString(resource)!, cut.Find("h3").TextContent);
    }

    [Theory]
    [InlineData(HttpStatusCode.OK, ".toast-success", "Em breve você receberá um email com as informações pra redefinir sua senha")]
    [InlineData(HttpStatusCode.NotFound, ".toast-danger", null)]
    public void Forgot_password_shows_a_toast_for_the_outcome(HttpStatusCode status, string toast, string text)
    {
        Api.Respond = _ => new HttpResponseMessage(status);
        var cut = Render<ForgotPassword>();

        cut.Find("input").Change("ana@exemplo.com");
        cut.Find("form").Submit();

        // The email goes in the path escaped, so "@" is expected as "%40".
        Assert.Equal("/api/v1/Security/Account/ForgotPassword/ana%40exemplo.com", Api.Requests.Single().Request.RequestUri!.AbsolutePath);
        // A null text in the case means the generic Resource.Error message is expected in the
        // danger toast.
        Assert.Equal(text ?? Resource.Error, cut.Find(toast + " .toast-body").TextContent);
    }

    [Theory]
    [InlineData(HttpStatusCode.OK, ".toast-success", "Em breve você receberá um email com as informações pra confirmar seu email")]
    [InlineData(HttpStatusCode.BadRequest, ".toast-danger", null)]
    public void Resending_the_confirmation_shows_a_toast_for_the_outcome(HttpStatusCode status, string toast, string text)
    {
        Api.Respond = _ => new HttpResponseMessage(status);
        var cut = Render<ResendEmail>();

        cut.Find("input").Change("ana@exemplo.com");
        cut.Find("form").Submit();

        // Here a 400 also counts as failure, giving the danger toast with Resource.Error.
        Assert.Equal("/api/v1/Security/Account/ResendEmailConfirmation/ana%40exemplo.com", Api.Requests.Single().Request.RequestUri!.AbsolutePath);
        Assert.Equal(text ?? Resource.Error, cut.Find(toast + " .toast-body").TextContent);
    }
}
