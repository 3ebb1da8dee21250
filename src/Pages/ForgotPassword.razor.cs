/*
 * Renders a password-reset request page with an email form; it asks the API service to send a
 * reset message and reports the result through toast messages. BuildRenderTree draws a Toasts area
 * bound to the messages list, then an EditForm over Input whose valid submit runs
 * ForgotPasswordHandler. On a success status the handler adds a toast and starts a one-shot
 * 8-second timer, and that timer's Elapsed handler disposes it and forces a full load of /login.
 * On a failed status or an exception the handler re-enables the button and adds an auto-hiding
 * error toast. Dispose releases the timer if the page is left before it fires.
 */
using BlazorBootstrap;
using CyraLia.Shared.Resources;
using CyraLia.Web.Layout;
using CyraLia.Web.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System.ComponentModel.DataAnnotations;
using System.Linq.Expressions;

namespace CyraLia.Web.Pages;

/// <summary>
/// AllowAnonymous takes precedence over Authorize in ASP.NET Core authorization, so users who are
/// not signed in can reach this page.
/// </summary>
[Authorize]
[AllowAnonymous]
[Layout(typeof(EmptyLayout))]
[Route("/esqueci-senha")]
public class ForgotPassword : ComponentBase, IDisposable
{
    /// <summary>
    /// The Toasts component receives this same list instance, so each entry that ShowMessage
    /// appends shows up on the next render.
    /// </summary>
    List<ToastMessage> messages = new();

    /// <summary>
    /// The initializer gives EditForm a model on first render; when a form post is bound, its
    /// values fill this property.
    /// </summary>
    [SupplyParameterFromForm]
	private InputModel Input { get; set; } = new();

    [Inject] private NavigationManager NavManager { get; set; }

    [Inject] private AuthenticationStateProvider AuthStateProvider { get; set; }

    [Inject] private IJuridicoApiService JuridicoApiService { get; set; }

    [SupplyParameterFromQuery] private string ReturnUrl { get; set; }

    private string errorMessage;

    /// <summary>
    /// Set to true before the API call and reset to false only on failure, so after a success the
    /// button stays disabled while the redirect timer runs.
    /// </summary>
    private bool isButtonDisable { get; set; }

    /// <summary>
    /// Stays null until a successful request creates it, which is why Dispose uses a
    /// null-conditional call.
    /// </summary>
    System.Timers.Timer _timer;

    /// <summary>
    /// The fixed sequence numbers let Blazor's diff match each node across renders, so they must
    /// stay unique and in a stable order inside each builder.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<Toasts>(0);
        builder.AddComponentParameter(1, "class", "p-3");
        builder.AddComponentParameter(2, "Messages", messages);
        builder.AddComponentParameter(3, "Placement", ToastsPlacement.TopRight);
        builder.CloseComponent();
        builder.AddMarkupContent(4, "\r\n\r\n\r\n\r\n\r\n");

        builder.OpenComponent<PageTitle>(5);
        builder.AddAttribute(6, "ChildContent", (RenderFragment)(title => title.AddContent(7, "Login")));
        builder.CloseComponent();
        builder.AddMarkupContent(8, "\r\n\r\n");

        builder.OpenElement(9, "div");
        builder.AddAttribute(10, "class", "container");
        builder.OpenElement(11, "section");
        builder.AddAttribute(12, "class", "section register min-vh-100 d-flex flex-column align-items-center justify-content-center py-4");
        builder.OpenElement(13, "div");
        builder.AddAttribute(14, "class", "container");
        builder.OpenElement(15, "div");
        builder.AddAttribute(16, "class", "row justify-content-center");
        builder.OpenElement(17, "div");
        builder.AddAttribute(18, "class", "col-lg-4 col-md-6 d-flex flex-column align-items-center justify-content-center");
        builder.AddMarkupContent(19, "<div class=\"d-flex justify-content-center py-4\"><a href=\"index.html\" class=\"logo d-flex align-items-center w-auto\"><img src=\"assets/img/logo.png\" alt>\r\n                            <span class=\"d-none d-lg-block\">Juris Pronto</span></a></div>\r\n\r\n                    ");
        builder.OpenElement(20, "div");
        builder.AddAttribute(21, "class", "card mb-3");
        builder.OpenElement(22, "div");
        builder.AddAttribute(23, "class", "card-body");
        builder.AddMarkupContent(24, "<div class=\"pt-4 pb-2\"><h5 class=\"card-title text-center pb-0 fs-4\">Esqueu sua senha?</h5>\r\n                                <p class=\"text-center small\">Informe seu email para trocar a senha</p></div>\r\n\r\n                            ");

        builder.OpenComponent<EditForm>(25);
        builder.AddComponentParameter(26, "class", "row g-3 needs-validation");
        builder.AddComponentParameter(27, "Model", Input);
        // OnValidSubmit calls the handler only after DataAnnotationsValidator accepts Input, so an
        // empty or badly formatted email never reaches the API.
        builder.AddComponentParameter(28, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, ForgotPasswordHandler));
        builder.AddComponentParameter(29, "FormName", "login");
        // The fragment gets the form's EditContext and reads errorMessage and isButtonDisable on
        // every render, so changes to those fields take effect when the component re-renders.
        builder.AddAttribute(30, "ChildContent", (RenderFragment<EditContext>)(context => form =>
        {
            // Skipped when errorMessage is null or empty; ForgotPasswordHandler sets it to empty
            // before each attempt.
            if (!string.IsNullOrEmpty(errorMessage))
            {
                form.OpenElement(31, "p");
                form.AddAttribute(32, "class", "invalid-feedback");
                form.AddContent(33, errorMessage);
                form.CloseElement();
            }

            form.OpenComponent<DataAnnotationsValidator>(34);
            form.CloseComponent();
            form.AddMarkupContent(35, "\r\n                                ");

            form.OpenElement(36, "div");
            form.AddAttribute(37, "class", "col-12");
            form.AddMarkupContent(38, "<label for=\"yourUsername\" class=\"form-label\">Email</label>\r\n                                    ");
            form.OpenComponent<InputText>(39);
            form.AddComponentParameter(40, "class", "form-control");
            form.AddComponentParameter(41, "autocomplete", "username");
            form.AddComponentParameter(42, "aria-required", "true");
            form.AddComponentParameter(43, "placeholder", "name@exemplo.com");
            form.AddComponentParameter(44, "Value", Input.Email);
            // ValueChanged writes each edit back into Input.Email. ValueExpression tells the
            // validator which field the input belongs to, so ValidationMessage below can show that
            // field's errors.
            form.AddComponentParameter(45, "ValueChanged", EventCallback.Factory.Create<string>(this, value => Input.Email = value));
            form.AddComponentParameter(46, "ValueExpression", (Expression<Func<string>>)(() => Input.Email));
            form.CloseComponent();
            form.AddMarkupContent(47, "\r\n                                    ");
            form.OpenComponent<ValidationMessage<string>>(48);
            form.AddComponentParameter(49, "For", (Expression<Func<string>>)(() => Input.Email));
            form.AddComponentParameter(50, "class", "invalid-feedback");
            form.CloseComponent();
            form.CloseElement();
            form.AddMarkupContent(51, "\r\n\r\n                                ");

            form.OpenElement(52, "div");
            form.AddAttribute(53, "class", "col-12");
            form.OpenElement(54, "button");
            // A boolean attribute value makes Blazor emit disabled when it is true and leave it
            // out when it is false.
            form.AddAttribute(55, "disabled", isButtonDisable);
            form.AddAttribute(56, "class", "btn btn-primary w-100");
            form.AddAttribute(57, "type", "submit");
            form.AddMarkupContent(58, "\r\n                                        Enviar\r\n                                    ");
            form.CloseElement();
            form.CloseElement();
        }));
        builder.CloseComponent();

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    public async Task ForgotPasswordHandler()
    {
        try
        {
            errorMessage = "";
            // Disabling before the await matters because Blazor renders once the handler yields at
            // the first incomplete await, so the button appears disabled while the request is in
            // flight.
            isButtonDisable = true;
            var result = await JuridicoApiService.ForgotPassword(Input.Email);

            if (result.IsSuccessStatusCode)
            {
                ShowMessage(ToastType.Success, "Em breve você receberá um email com as informações pra redefinir sua senha"); 
                // 8000 ms gives the success toast about eight seconds on screen. AutoReset false
                // makes the timer fire once, and setting Enabled starts it after the Elapsed
                // handler is attached.
                _timer = new System.Timers.Timer(8000);
                _timer.Elapsed += NavigateToNewPage;
                _timer.AutoReset = false;
                _timer.Enabled = true;
                return;
            }
            else
            {
                isButtonDisable = false;
                ShowMessage(ToastType.Danger, Resource.Error, autoHide: true);
                return;
            }
        }
        catch (Exception ex)
        {
            // Any exception from the call ends here with the same result as a failed status: the
            // button is enabled again and the generic error toast is added.
            isButtonDisable = false;
            ShowMessage(ToastType.Danger, Resource.Error, autoHide: true);
            return;
        }
    }

    /// <summary>
    /// With no synchronizing object, System.Timers.Timer raises Elapsed on a thread-pool thread.
    /// The handler stops and disposes the timer, then navigates with forceLoad true, which bypasses
    /// client-side routing and loads /login fresh.
    /// </summary>
    private void NavigateToNewPage(object source, System.Timers.ElapsedEventArgs e)
    {
        _timer.Stop();
        _timer.Dispose();
        NavManager.NavigateTo("/login", true);
    }

    /// <summary>
    /// The title defaults to empty. With autoHide left false, the success toast stays until the
    /// user closes it, while the error paths pass true.
    /// </summary>
    private void ShowMessage(ToastType toastType, string content, string title = "", bool autoHide = false)
    {
        messages.Add(CreateToastMessage(toastType, content, title, autoHide));
    }

    private ToastMessage CreateToastMessage(ToastType toastType, string content, string title, bool autoHide)
    {
        return new ToastMessage
        {
            Title = title,
            Type = toastType,
            Message = content,
            AutoHide = autoHide,
        };
    }

    /// <summary>
    /// Called by the renderer when the page is left, so a pending timer no longer fires.
    /// </summary>
    public void Dispose()
    {
        // If NavigateToNewPage has already disposed the timer, this second Dispose does nothing
        // harmful.
        _timer?.Dispose();
    }

    /// <summary>
    /// Required rejects null, empty and whitespace-only input with the given message. EmailAddress
    /// lets null through and checks the format of anything else, so the two rules together cover
    /// both cases.
    /// </summary>
    private sealed class InputModel
    {
        [Required(ErrorMessage = "Email é obrigatório")]
        [EmailAddress]
        public string Email { get; set; }
    }
}
