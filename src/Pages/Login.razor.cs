/*
 * Code-behind for the anonymous /login page. It sends the form's email and password to the API
 * service; on a success status it reads an AuthenticatedUser from the JSON body, passes it to the
 * custom authentication state provider and reloads the app at the root. Other responses either
 * show the returned text as an inline error or add a danger toast. isButtonDisable stays true
 * while the request is in flight.
 */
using Blazored.LocalStorage;
using BlazorBootstrap;
using CyraLia.Shared.Resources;
using CyraLia.Shared.ViewModel;
using CyraLia.Web.Authentication;
using CyraLia.Web.Extensions;
using CyraLia.Web.Layout;
using CyraLia.Web.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using System.ComponentModel.DataAnnotations;
using System.Net.Http.Json;

namespace CyraLia.Web.Pages;

[Authorize]
[AllowAnonymous]
[Layout(typeof(EmptyLayout))]
[Route("/login")]
public partial class Login
{
    #region Injects
    [Inject] private IJuridicoApiService JuridicoApiService { get; set; } = null!;
    [Inject] private NavigationManager NavManager { get; set; } = null!;
    [Inject] private AuthenticationStateProvider AuthStateProvider { get; set; } = null!;
    #endregion Injects
    #region Members

    private string errorMessage;
    private List<ToastMessage> messages = [];
    [SupplyParameterFromForm]
    private InputModel Input { get; set; } = new();
    private bool isButtonDisable { get; set; }
    private bool showResendEmailConfirmation { get; set; }
    [SupplyParameterFromQuery]
    private string ReturnUrl { get; set; }

    #endregion Members

    #region Constructor

    public Login()
    {
    }

    #endregion Constructor

    #region Methods
    public async Task LoginUser()
    {

        try
        {
            // Clears the previous attempt's error first, so an old message doesn't stay on screen
            // after a success or a toast.
            errorMessage = "";
            isButtonDisable = true;
            HttpResponseMessage result = await JuridicoApiService.LoginAccount(new SignInViewModel
            {
                Email = Input.Email,
                Password = Input.Password
            });

            if (result.IsSuccessStatusCode)
            {
                AuthenticatedUser data = await result.Content.ReadFromJsonAsync<AuthenticatedUser>();
                // The cast needs the registered provider to be the custom type; otherwise the
                // InvalidCastException goes to the catch below and shows the generic error toast.
                await ((CustomAuthenticationStateProvider)AuthStateProvider).UpdateAuthenticationState(data);
                // Passing true forces a full page load, so the app restarts with the new
                // authentication state.
                NavManager.NavigateTo("/", true);
            }
            else
            {
                if (result.IsErrorStatusCode())
                {
                    errorMessage = await result.Content.ReadAsStringAsync();
                    // The resend-confirmation option appears only when the body text exactly
                    // equals the account-confirmation resource string.
                    showResendEmailConfirmation = Resource.UserAccountConfirmation == errorMessage;
                }
                else
                {
                    ShowMessage(ToastType.Danger, Resource.Error, autoHide: true);
                }
            }
        }
        catch (Exception ex)
        {
            ShowMessage(ToastType.Danger, Resource.Error, autoHide: true);
        }
        finally
        {
            // Runs on every path, exceptions included, so the button is always re-enabled.
            isButtonDisable = false;
        }



    }

    private void ShowMessage(ToastType toastType, string content, string title = "", bool autoHide = false)
    {
        // Toasts are only appended here, never removed; autoHide lets each one close itself.
        messages.Add(CreateToastMessage(toastType, content, title, autoHide));
    }

    private ToastMessage CreateToastMessage(ToastType toastType, string content, string title, bool autoHide)
    {
        return new ToastMessage { Title = title, Type = toastType, Message = content, AutoHide = autoHide };
    }

    /// <summary>
    /// Filled from the posted form; both fields are required and Email must be a well-formed
    /// address.
    /// </summary>
    private sealed class InputModel
    {
        [Required(ErrorMessage = "Email é obrigatório")]
        [EmailAddress]
        public string Email { get; set; }

        [DataType(DataType.Password)]
        [Required(ErrorMessage = "Senha é obrigatório")]
        public string Password { get; set; }
    }



    #endregion Methods

}
