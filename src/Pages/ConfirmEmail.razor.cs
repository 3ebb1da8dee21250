/*
 * A Blazor page for confirming an email address, reached at /confirmar-email, with
 * verificationCode and userId taken from the query string. On initialization it sends both values
 * to the API service and stores either a success text in message or a failure text in
 * errorMessage. BuildRenderTree reads those two fields to pick one of three headings under a toast
 * area and page title. Blazor renders once when the service call first awaits, showing the
 * confirming text, and again after OnInitializedAsync finishes with the result.
 */
using BlazorBootstrap;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using CyraLia.Shared.Resources;
using CyraLia.Web.Layout;
using CyraLia.Web.Services;

namespace CyraLia.Web.Pages;

/// <summary>
/// AllowAnonymous overrides Authorize, so visitors who are not signed in can open this page from
/// the confirmation link.
/// </summary>
[Authorize]
[AllowAnonymous]
[Route("/confirmar-email")]
[Layout(typeof(EmptyLayout))]
public class ConfirmEmail : ComponentBase
{
    [Inject] private IJuridicoApiService JuridicoApiService { get; set; } = null!;

    [Inject] private NavigationManager NavManager { get; set; } = null!;

    [Inject] private AuthenticationStateProvider AuthStateProvider { get; set; } = null!;

    /// <summary>
    /// Bound from the query string key of the same name, matched case-insensitively; it stays null
    /// when the key is absent.
    /// </summary>
    [SupplyParameterFromQuery] 
    [Parameter] public string? verificationCode { get; set; }

    [SupplyParameterFromQuery] 
    [Parameter] public string? userId { get; set; }
    
    /// <summary>
    /// Handed to the Toasts component as its Messages list, so toasts added through ShowMessage
    /// show up on the next render.
    /// </summary>
    private List<ToastMessage> messages = [];
    /// <summary>
    /// Empty means no outcome yet; both fields are set only in OnInitializedAsync.
    /// </summary>
    private string message = "";
    private string errorMessage = "";

    /// <summary>
    /// The sequence numbers are fixed literals so the renderer can match each node between renders;
    /// keep each one tied to its position when editing.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<Toasts>(0);
        builder.AddComponentParameter(1, "class", "p-3");
        builder.AddComponentParameter(2, nameof(Toasts.Messages), messages);
        builder.AddComponentParameter(3, nameof(Toasts.Placement), ToastsPlacement.TopRight);
        builder.CloseComponent();
        builder.AddMarkupContent(4, "\r\n\r\n\r\n\r\n\r\n");

        builder.OpenComponent<PageTitle>(5);
        builder.AddAttribute(6, "ChildContent", (RenderFragment)(title => title.AddContent(7, "Login")));
        builder.CloseComponent();
        builder.AddMarkupContent(8, "\r\n\r\n");

        builder.OpenElement(9, "div");
        builder.AddAttribute(10, "class", "container");
        builder.AddAttribute(11, "style", "text-align: center;");

        builder.OpenElement(12, "section");
        builder.AddAttribute(13, "class", "section register min-vh-100 d-flex flex-column align-items-center justify-content-center py-4");

        builder.OpenElement(14, "div");
        builder.AddAttribute(15, "class", "container");

        builder.OpenElement(16, "div");
        builder.AddAttribute(17, "class", "row justify-content-center");

        builder.OpenElement(18, "div");
        builder.AddAttribute(19, "class", "col-lg-8 col-md-8 align-items-center justify-content-center");

        // errorMessage wins over message. For example, a failed call shows the error with a voltar
        // link to login, a success shows message with a Logar link, and with both empty the
        // confirming text stays, permanently if a query value was missing.
        if (!string.IsNullOrEmpty(errorMessage) || !string.IsNullOrEmpty(message))
        {
            if (!string.IsNullOrEmpty(errorMessage))
            {
                builder.OpenElement(20, "h3");
                builder.OpenElement(21, "span");
                builder.AddAttribute(22, "class", "error-message");
                builder.AddContent(23, errorMessage);
                builder.CloseElement();
                builder.AddMarkupContent(24, "\r\n                                ");
                builder.AddMarkupContent(25, "<a href=\"login\" class=\"btn btn-primary\">\r\n                                    voltar\r\n                                </a>");
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(26, "h3");
                builder.AddContent(27, message);
                builder.AddMarkupContent(28, "\r\n                                ");
                builder.AddMarkupContent(29, "<a href=\"login\" class=\"btn btn-primary\">\r\n                                    Logar\r\n                                </a>");
                builder.CloseElement();
            }
        }
        else
        {
            builder.OpenElement(30, "h3");
            builder.AddContent(31, Resource.ConfirmingEmail);
            builder.CloseElement();
        }

        // These five closes pair with the div, section, div, div and div opened above, innermost
        // first.
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// The title defaults to empty and autoHide to false unless the caller passes them.
    /// </summary>
    private void ShowMessage(ToastType toastType, string content, string title = "",
        bool autoHide = false)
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
    
    protected override async Task OnInitializedAsync()
    {
        // If either value is null or empty, no call is made and both fields stay empty.
        if (!string.IsNullOrEmpty(verificationCode) && !string.IsNullOrEmpty(userId))
        {
            try
            {
                var response = await JuridicoApiService.ConfirmEmail(verificationCode, userId);
                
                if (response.IsSuccessStatusCode)
                {
                    message = Resource.EmailConfirmedSuccess;
                } else
                {
                    // Whatever the body holds, the page shows the fixed resource text.
                    var error = await response.Content.ReadAsStringAsync();
                    
                    errorMessage = Resource.EmailConfirmedError;
                }
            }
            catch (Exception ex)
            {
                // A thrown exception, such as a failed request, puts its own message into the
                // error heading.
                errorMessage = ex.Message;
            }
        }
    }
}
