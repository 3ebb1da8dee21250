/*
 * Renders a form that asks the account API to resend the email confirmation message for an entered
 * address. A valid submit runs ResendEmailHandler, which disables the button and calls
 * ResendEmailConfirmation. On success it adds a toast and starts a one-shot 8000 ms timer whose
 * handler navigates to /login. Any failure re-enables the button and shows a generic error toast.
 * Toasts build up in the messages list that BuildRenderTree passes to the Toasts component, and
 * Dispose releases a pending timer when the page is left.
 */
using System.ComponentModel.DataAnnotations;
using System.Linq.Expressions;
using System.Timers;
using BlazorBootstrap;
using CyraLia.Shared.Resources;
using CyraLia.Web.Extensions;
using CyraLia.Web.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using static System.Net.HttpStatusCode;

namespace CyraLia.Web.Pages;

/// <summary>
/// AllowAnonymous takes precedence over Authorize, so this page opens without sign-in.
/// </summary>
[Authorize]
[AllowAnonymous]
[Layout(typeof(CyraLia.Web.Layout.EmptyLayout))]
[Route("/reenviar-email")]
public class ResendEmail : ComponentBase, IDisposable
{
    [Inject] private IJuridicoApiService JuridicoApiService { get; set; } = default!;

    [Inject]
    NavigationManager NavManager {get;set;}

    /// <summary>
    /// The initializer gives an empty model when nothing is posted, so the bindings never read a
    /// null Input.
    /// </summary>
    [SupplyParameterFromForm] private InputModel Input { get; set; } = new InputModel();

    /// <summary>
    /// Reset at the start of each submit and rendered above the field only when non-empty.
    /// </summary>
    private string errorMessage;

    [SupplyParameterFromQuery]
    private string ReturnUrl { get; set; }

    /// <summary>
    /// No finally resets this flag, so after a success the button stays disabled until the
    /// redirect.
    /// </summary>
    private bool isButtonDisable { get; set; }
    
    /// <summary>
    /// Runs only through OnValidSubmit after the Email field passes validation.
    /// </summary>
    public async Task ResendEmailHandler()
    {
        
        try
        {
            errorMessage ="";
            isButtonDisable = true;
            // Only the email string is sent. There is no password or other identifying data on
            // this form.
            var response = await JuridicoApiService.ResendEmailConfirmation(Input.Email);

            // Any status other than success takes the same generic-toast path; this handler has no
            // inline error message.
            if(response.IsSuccessStatusCode)
            {
                // No title and autoHide false, so this toast stays visible until dismissed or the
                // page changes.
                ShowMessage(ToastType.Success, "Em breve você receberá um email com as informações pra confirmar seu email");
                _timer = new System.Timers.Timer(8000);
                _timer.Elapsed += NavigateToNewPage;
                // One-shot: Elapsed fires once, on a thread-pool thread, after 8000 ms, and
                // NavigateToNewPage performs the redirect.
                _timer.AutoReset = false;
                _timer.Enabled = true;
            }
            
            else
            {
                // The button is re-enabled here and in the catch block, the only paths that keep
                // the user on the page.
                isButtonDisable = false;
                ShowMessage(ToastType.Danger, Resource.Error ,autoHide: true);
            }
                
            
        }
        catch(Exception)
        {
            isButtonDisable = false;
            // Any exception from the call is discarded and reported with the same generic toast.
            ShowMessage(ToastType.Danger, Resource.Error, autoHide: true);
        }
        
    }


    /// <summary>
    /// Passed as the same instance to Toasts; entries are only added, never removed.
    /// </summary>
    private List<ToastMessage> messages = new List<ToastMessage>();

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
    /// Null until a successful call. Dispose uses a null-conditional call for that reason.
    /// </summary>
    private System.Timers.Timer _timer;

    /// <summary>
    /// Stops and disposes the timer, then forceLoad true makes the browser fully load /login.
    /// </summary>
    private void NavigateToNewPage(Object source, ElapsedEventArgs e)
    {
        _timer.Stop();
        _timer.Dispose();
        NavManager.NavigateTo("/login", true);
    }

    /// <summary>
    /// Called by the renderer when the page is left, so a pending timer no longer fires.
    /// </summary>
    public void Dispose()
    {
        _timer?.Dispose();
    }

    [Inject]
    AuthenticationStateProvider AuthStateProvider {get;set;} = default!;

    /// <summary>
    /// Each integer is a Blazor sequence number used to match frames between renders, so each must
    /// stay a unique constant in source order.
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
        builder.AddAttribute(6, "ChildContent", (RenderFragment)(titleBuilder => titleBuilder.AddContent(7, "Reenviar email")));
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
        builder.AddMarkupContent(24, "<div class=\"pt-4 pb-2\"><h5 class=\"card-title text-center pb-0 fs-4\">Reenviar email de confirmação</h5>\r\n                                <p class=\"text-center small\">Informe seu email abaixo</p></div>\r\n\r\n                            ");
        builder.OpenComponent<EditForm>(25);
        builder.AddComponentParameter(26, "class", "row g-3 needs-validation");
        builder.AddComponentParameter(27, "Model", Input);
        // OnValidSubmit fires only when the DataAnnotationsValidator finds no errors on Input.
        builder.AddComponentParameter(28, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, ResendEmailHandler));
        builder.AddAttribute(29, "ChildContent", (RenderFragment<EditContext>)(context => formBuilder =>
        {
            if (!string.IsNullOrEmpty(errorMessage))
            {
                formBuilder.OpenElement(30, "p");
                formBuilder.AddAttribute(31, "class", "invalid-feedback");
                formBuilder.AddContent(32, errorMessage);
                formBuilder.CloseElement();
            }
            formBuilder.OpenComponent<DataAnnotationsValidator>(33);
            formBuilder.CloseComponent();
            formBuilder.AddMarkupContent(34, "\r\n                                ");

            formBuilder.OpenElement(35, "div");
            formBuilder.AddAttribute(36, "class", "col-12");
            formBuilder.AddMarkupContent(37, "<label for=\"yourUsername\" class=\"form-label\">Email</label>\r\n                                    ");
            formBuilder.OpenComponent<InputText>(38);
            formBuilder.AddComponentParameter(39, "class", "form-control");
            formBuilder.AddComponentParameter(40, "autocomplete", "username");
            formBuilder.AddComponentParameter(41, "aria-required", "true");
            formBuilder.AddComponentParameter(42, "placeholder", "name@exemplo.com");
            formBuilder.AddComponentParameter(43, "Value", Input.Email);
            formBuilder.AddComponentParameter(44, "ValueChanged", EventCallback.Factory.Create<string>(this, value => Input.Email = value));
            formBuilder.AddComponentParameter(45, "ValueExpression", (Expression<Func<string>>)(() => Input.Email));
            formBuilder.CloseComponent();
            formBuilder.AddMarkupContent(46, "\r\n                                    ");
            formBuilder.OpenComponent<ValidationMessage<string>>(47);
            formBuilder.AddComponentParameter(48, "For", (Expression<Func<string>>)(() => Input.Email));
            formBuilder.AddComponentParameter(49, "class", "invalid-feedback");
            formBuilder.CloseComponent();
            formBuilder.CloseElement();
            formBuilder.AddMarkupContent(50, "\r\n\r\n                                ");

            formBuilder.OpenElement(51, "div");
            formBuilder.AddAttribute(52, "class", "col-12");
            formBuilder.OpenElement(53, "button");
            // Blazor omits the disabled attribute when isButtonDisable is false.
            formBuilder.AddAttribute(54, "disabled", isButtonDisable);
            formBuilder.AddAttribute(55, "class", "btn btn-primary w-100");
            formBuilder.AddAttribute(56, "type", "submit");
            formBuilder.AddMarkupContent(57, "\r\n                                        Enviar\r\n                                    ");
            formBuilder.CloseElement();
            formBuilder.CloseElement();
        }));
        // Closes the EditForm, then the seven elements opened above, in reverse order.
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }


    private sealed class InputModel
    {
        /// <summary>
        /// Email has no initializer, so it starts null. Required rejects both null and empty
        /// strings before any API call is made.
        /// </summary>
        [Required(ErrorMessage = "Email é obrigatório")]
        [EmailAddress] public string Email { get; set; }
    }
}
