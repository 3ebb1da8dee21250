/*
 * Renders the account sign-up page and sends the entered email and password to the account API.
 * The EditForm validates Input through data annotations, and only a valid submit runs
 * RegisterUser. RegisterUser disables the button, calls CreateAccount and picks one of three
 * outcomes: a success toast plus a delayed redirect to /login, the response body shown inline as
 * an error, or a generic error toast. Toasts build up in the messages list that BuildRenderTree
 * passes to the Toasts component. The one-shot timer is shared by RegisterUser, NavigateToNewPage
 * and Dispose.
 */
using System.ComponentModel.DataAnnotations;
using System.Linq.Expressions;
using System.Timers;
using BlazorBootstrap;
using CyraLia.Shared.Resources;
using CyraLia.Shared.Validations;
using CyraLia.Shared.ViewModel;
using CyraLia.Web.Extensions;
using CyraLia.Web.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using static System.Net.HttpStatusCode;

namespace CyraLia.Web.Pages;

/// <summary>
/// AllowAnonymous takes precedence over Authorize in ASP.NET Core authorization, so visitors who
/// are not signed in can open this page.
/// </summary>
[Authorize]
[AllowAnonymous]
[Layout(typeof(CyraLia.Web.Layout.EmptyLayout))]
[Route("/registrar")]
public class Register : ComponentBase, IDisposable
{
    [Inject] private IJuridicoApiService JuridicoApiService { get; set; } = default!;

    [Inject]
    NavigationManager NavManager {get;set;}

    /// <summary>
    /// Bound from a posted form named "register". The initializer supplies an empty model when
    /// nothing is posted, so the Value bindings below never read a null Input.
    /// </summary>
    [SupplyParameterFromForm] private InputModel Input { get; set; } = new InputModel();

    /// <summary>
    /// Holds text returned by the API for an error status. It is cleared at the start of each
    /// submit and rendered above the fields only when non-empty.
    /// </summary>
    private string errorMessage;

    /// <summary>
    /// Drives the submit button's disabled attribute. It is true only while a CreateAccount call is
    /// pending.
    /// </summary>
    private bool isButtonDisable { get; set; }

    /// <summary>
    /// Runs only through OnValidSubmit, after validation passes. ConfirmPassword and
    /// TermoAndConditions are checked by validation but never sent; only Email and Password go into
    /// SignUpViewModel.
    /// </summary>
    public async Task RegisterUser()
    {
        try
        {
            // Cleared first so an error from an earlier attempt does not stay on screen during a
            // new submit.
            errorMessage = "";
            // Set before the await, so any render while the call is pending shows the button
            // disabled.
            isButtonDisable = true;
            var response = await JuridicoApiService.CreateAccount(new SignUpViewModel { Email = Input.Email, Password = Input.Password });

            // The checks run in order: a success status first, then statuses matched by
            // IsErrorStatusCode, then everything else. Any status not caught by the first two
            // falls through to the generic toast.
            if (response.IsSuccessStatusCode)
            {
                // This toast has a title and keeps autoHide false, so it stays visible, unlike the
                // error toasts below.
                ShowMessage(ToastType.Success, "Em breve você receberá um email com as informações pra confirmar seu email", "Conta criada com sucesso!");
                // One-shot 8000 ms timer gives the user time to read the success toast before
                // leaving the page. A second successful submit disposes the earlier timer first.
                _timer?.Dispose();
                _timer = new System.Timers.Timer(8000);
                // Elapsed is raised on a thread-pool thread when the 8000 ms interval ends.
                // NavigateToNewPage then performs the redirect.
                _timer.Elapsed += NavigateToNewPage;
                // AutoReset false makes Elapsed fire once. Setting Enabled true starts the
                // countdown.
                _timer.AutoReset = false;
                _timer.Enabled = true;
            }
            else if(response.IsErrorStatusCode())
            {
                // The raw response body becomes the inline message, so the API's text is shown
                // exactly as returned.
                errorMessage = await response.Content.ReadAsStringAsync();
            }
            else
            {
                // Error toasts auto-hide, unlike the success toast, which stays until dismissed.
                ShowMessage(ToastType.Danger, Resource.Error,autoHide: true);
            }
        }
        catch(Exception)
        {
            ShowMessage(ToastType.Danger, Resource.Error, autoHide: true);
        }
        finally
        {
            // Runs on every path, so the button is re-enabled even after a success, while the
            // redirect timer is still counting down.
            isButtonDisable = false;
        } 

    }

    /// <summary>
    /// Passed to the Toasts component as the same list instance. Entries are only ever added, never
    /// removed here.
    /// </summary>
    private List<ToastMessage> messages = new List<ToastMessage>();

    /// <summary>
    /// Title defaults to empty and autoHide to false, so a caller that omits them gets an untitled
    /// toast that stays visible.
    /// </summary>
    private void ShowMessage(ToastType toastType, string content, string title = "", bool autoHide = false)
    {
        messages.Add(CreateToastMessage(toastType, content, title, autoHide));
    }

    /// <summary>
    /// Copies the arguments one-to-one onto a new ToastMessage with no defaults or formatting
    /// applied.
    /// </summary>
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
    /// Null until the first successful submit. Dispose and the null-conditional call in
    /// RegisterUser both allow for that.
    /// </summary>
    private System.Timers.Timer _timer;

    /// <summary>
    /// Stops and disposes the timer before navigating. forceLoad true makes the browser perform a
    /// full load of /login instead of routing within the running app.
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

    /// <summary>
    /// Builds the Toasts host, the page title and a card holding the form. Each integer argument is
    /// a sequence number that Blazor's diff uses to match frames between renders. Each number must
    /// stay a unique constant in source order, so renumbering or reusing one changes how updates
    /// are applied.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<Toasts>(0);
        builder.AddComponentParameter(1, "class", "p-3");
        // Passing the list instance means toasts added by ShowMessage appear on the next render
        // without being reassigned.
        builder.AddComponentParameter(2, "Messages", messages);
        builder.AddComponentParameter(3, "Placement", ToastsPlacement.TopRight);
        builder.CloseComponent();
        builder.AddMarkupContent(4, "\r\n\r\n\r\n\r\n");
        builder.OpenComponent<PageTitle>(5);
        builder.AddAttribute(6, "ChildContent", (RenderFragment)(titleBuilder => titleBuilder.AddContent(7, "Cadastre-se")));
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
        builder.AddMarkupContent(24, "<div class=\"pt-4 pb-2\"><h5 class=\"card-title text-center pb-0 fs-4\">Cadastre-se</h5>\r\n                                <p class=\"text-center small\">Informe seu dados</p></div>\r\n\r\n                            ");
        builder.OpenComponent<EditForm>(25);
        builder.AddComponentParameter(26, "class", "row g-3 needs-validation");
        // Model ties the form's EditContext to Input, so validation and field state refer to this
        // object.
        builder.AddComponentParameter(27, "Model", Input);
        // Together with FormName "register", this lets a posted form be matched to this EditForm
        // and bound into Input through SupplyParameterFromForm.
        builder.AddComponentParameter(28, "method", "post");
        // OnValidSubmit is invoked only when validation succeeds. An invalid submit only updates
        // the ValidationMessage texts.
        builder.AddComponentParameter(29, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, RegisterUser));
        builder.AddComponentParameter(30, "FormName", "register");
        builder.AddAttribute(31, "ChildContent", (RenderFragment<EditContext>)(context => formBuilder =>
        {
            // d-block shows the invalid-feedback text, which Bootstrap otherwise hides unless a
            // sibling input is marked invalid.
            if (!string.IsNullOrEmpty(errorMessage))
            {
                formBuilder.OpenElement(32, "div");
                formBuilder.AddAttribute(33, "class", "invalid-feedback d-block");
                formBuilder.AddContent(34, errorMessage);
                formBuilder.CloseElement();
            }
            // Reads the attributes on InputModel, so Required, EmailAddress, Compare and
            // MustBeTrue decide both the field messages and whether OnValidSubmit fires.
            formBuilder.OpenComponent<DataAnnotationsValidator>(35);
            formBuilder.CloseComponent();
            formBuilder.AddMarkupContent(36, "\r\n                                ");

            formBuilder.OpenElement(37, "div");
            formBuilder.AddAttribute(38, "class", "col-12");
            formBuilder.AddMarkupContent(39, "<label for=\"yourUsername\" class=\"form-label\">Email</label>\r\n                                    ");
            formBuilder.OpenComponent<InputText>(40);
            formBuilder.AddComponentParameter(41, "class", "form-control");
            formBuilder.AddComponentParameter(42, "aria-required", "true");
            formBuilder.AddComponentParameter(43, "placeholder", "name@exemplo.com");
            // Value, ValueChanged and ValueExpression make up the two-way binding. ValueExpression
            // tells the EditContext which model field to validate and mark.
            formBuilder.AddComponentParameter(44, "Value", Input.Email);
            formBuilder.AddComponentParameter(45, "ValueChanged", EventCallback.Factory.Create<string>(this, value => Input.Email = value));
            formBuilder.AddComponentParameter(46, "ValueExpression", (Expression<Func<string>>)(() => Input.Email));
            formBuilder.CloseComponent();
            formBuilder.AddMarkupContent(47, "\r\n                                    ");
            formBuilder.OpenComponent<ValidationMessage<string>>(48);
            formBuilder.AddComponentParameter(49, "For", (Expression<Func<string>>)(() => Input.Email));
            formBuilder.AddComponentParameter(50, "class", "invalid-feedback");
            formBuilder.CloseComponent();
            formBuilder.CloseElement();
            formBuilder.AddMarkupContent(51, "\r\n\r\n                                ");

            formBuilder.OpenElement(52, "div");
            formBuilder.AddAttribute(53, "class", "col-12");
            formBuilder.AddMarkupContent(54, "<label for=\"yourPassword\" class=\"form-label\">Senha</label>\r\n                                    ");
            formBuilder.OpenComponent<InputText>(55);
            formBuilder.AddComponentParameter(56, "type", "password");
            formBuilder.AddComponentParameter(57, "class", "form-control");
            formBuilder.AddComponentParameter(58, "autocomplete", "current-password");
            formBuilder.AddComponentParameter(59, "aria-required", "true");
            // maxlength limits typing to 20 characters in the browser. The requirements listed
            // below are plain text, and InputModel checks only that Password is present.
            formBuilder.AddComponentParameter(60, "maxlength", "20");
            formBuilder.AddComponentParameter(61, "placeholder", "senha");
            formBuilder.AddComponentParameter(62, "Value", Input.Password);
            formBuilder.AddComponentParameter(63, "ValueChanged", EventCallback.Factory.Create<string>(this, value => Input.Password = value));
            formBuilder.AddComponentParameter(64, "ValueExpression", (Expression<Func<string>>)(() => Input.Password));
            formBuilder.CloseComponent();
            formBuilder.AddMarkupContent(65, "\r\n                                    ");
            formBuilder.OpenComponent<ValidationMessage<string>>(66);
            formBuilder.AddComponentParameter(67, "For", (Expression<Func<string>>)(() => Input.Password));
            formBuilder.AddComponentParameter(68, "class", "invalid-feedback");
            formBuilder.CloseComponent();
            formBuilder.CloseElement();
            formBuilder.AddMarkupContent(69, "\r\n\r\n                                ");
            formBuilder.AddMarkupContent(70, "<div class=\"col-12\"><p>Sua senha deve conter:</p>\r\n                                    <p class=\"m-0\">Pelo menos 6 caracteres</p>\r\n                                    <p class=\"m-0\">Pelo menos 1 letra minúsculas (a-z)</p>\r\n                                    <p class=\"m-0\">Pelo menos 1 letra maiúsculas (A-Z)</p>\r\n                                    <p class=\"m-0\">Pelo menos 1 numero (0-9)</p>\r\n                                    <p class=\"m-0\">Pelo menos 1 caracter especial ex:(- . _ @ + !)</p></div>\r\n\r\n                                ");

            formBuilder.OpenElement(71, "div");
            formBuilder.AddAttribute(72, "class", "col-12");
            formBuilder.AddMarkupContent(73, "<label for=\"yourPassword\" class=\"form-label\">Confirmar senha</label>\r\n                                    ");
            formBuilder.OpenComponent<InputText>(74);
            formBuilder.AddComponentParameter(75, "type", "password");
            formBuilder.AddComponentParameter(76, "class", "form-control");
            formBuilder.AddComponentParameter(77, "aria-required", "true");
            formBuilder.AddComponentParameter(78, "maxlength", "20");
            formBuilder.AddComponentParameter(79, "placeholder", "confirmar senha");
            // Bound to ConfirmPassword, which the Compare attribute checks against Password.
            formBuilder.AddComponentParameter(80, "Value", Input.ConfirmPassword);
            formBuilder.AddComponentParameter(81, "ValueChanged", EventCallback.Factory.Create<string>(this, value => Input.ConfirmPassword = value));
            formBuilder.AddComponentParameter(82, "ValueExpression", (Expression<Func<string>>)(() => Input.ConfirmPassword));
            formBuilder.CloseComponent();
            formBuilder.AddMarkupContent(83, "\r\n                                    ");
            formBuilder.OpenComponent<ValidationMessage<string>>(84);
            formBuilder.AddComponentParameter(85, "For", (Expression<Func<string>>)(() => Input.ConfirmPassword));
            formBuilder.AddComponentParameter(86, "class", "invalid-feedback");
            formBuilder.CloseComponent();
            formBuilder.CloseElement();
            formBuilder.AddMarkupContent(87, "\r\n\r\n                                ");

            formBuilder.OpenElement(88, "div");
            formBuilder.AddAttribute(89, "class", "col-12");
            formBuilder.OpenElement(90, "div");
            formBuilder.AddAttribute(91, "class", "form-check");
            formBuilder.OpenComponent<InputCheckbox>(92);
            formBuilder.AddComponentParameter(93, "class", "form-check-input");
            // The ticked state is stored in TermoAndConditions and validated by the MustBeTrue
            // attribute on that property.
            formBuilder.AddComponentParameter(94, "Value", Input.TermoAndConditions);
            formBuilder.AddComponentParameter(95, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => Input.TermoAndConditions = value));
            formBuilder.AddComponentParameter(96, "ValueExpression", (Expression<Func<bool>>)(() => Input.TermoAndConditions));
            formBuilder.CloseComponent();
            formBuilder.AddMarkupContent(97, "\r\n                                        ");
            formBuilder.AddMarkupContent(98, "<label class=\"form-check-label\" for=\"acceptTerms\">Concordo e aceito os <a href=\"#\">termos e condições</a></label>\r\n                                        ");
            formBuilder.OpenComponent<ValidationMessage<bool>>(99);
            formBuilder.AddComponentParameter(100, "For", (Expression<Func<bool>>)(() => Input.TermoAndConditions));
            formBuilder.AddComponentParameter(101, "class", "invalid-feedback");
            formBuilder.CloseComponent();
            formBuilder.CloseElement();
            formBuilder.CloseElement();
            formBuilder.AddMarkupContent(102, "\r\n\r\n                                ");

            formBuilder.OpenElement(103, "div");
            formBuilder.AddAttribute(104, "class", "col-12");
            formBuilder.OpenElement(105, "button");
            // Blazor leaves out the disabled attribute entirely when isButtonDisable is false.
            formBuilder.AddAttribute(106, "disabled", isButtonDisable);
            formBuilder.AddAttribute(107, "class", "btn btn-primary w-100");
            formBuilder.AddAttribute(108, "type", "submit");
            formBuilder.AddContent(109, "Registrar");
            formBuilder.CloseElement();
            formBuilder.CloseElement();
        }));
        // Closes the EditForm, then the seven elements opened above, in reverse order of opening.
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }


    /// <summary>
    /// The form model is used only by this page for binding and validation.
    /// </summary>
    private sealed class InputModel
    {
        /// <summary>
        /// Email starts as "" so the binding never reads null. Required rejects empty strings by
        /// default. EmailAddress has no custom message, so its default text is shown.
        /// </summary>
        [Required(ErrorMessage = "Email é obrigatório")]
        [EmailAddress] public string Email { get; set; } = "";

        [Required(ErrorMessage = "Senha é obrigatório")]
        [DataType(DataType.Password)]
        public string Password { get; set; } = "";

        /// <summary>
        /// Compare looks up the other property by the string "Password". Renaming that property
        /// without updating this string breaks the check.
        /// </summary>
        [Required(ErrorMessage = "Confirmar senha é obrigatório")]
        [DataType(DataType.Password)]
        [Compare("Password", ErrorMessage = "A senha e a senha de confirmação não coincidem.")]
        public string ConfirmPassword { get; set; } = "";

        /// <summary>
        /// Starts false, which is the unticked state shown when the page first renders.
        /// </summary>
        [MustBeTrue(ErrorMessage = "Você deve concordar com os termos e condições.")]
        public bool TermoAndConditions { get; set; }
    }
}
