/*
 * Derives the Blazor sign-in state from browser local storage. A stored "Email" entry becomes a
 * principal with a single Name claim, and a missing entry or any read error gives the shared
 * anonymous principal. UpdateAuthenticationState stores or removes the four session entries and
 * pushes the new principal to subscribers. UpdateToken rewrites only the two token entries and
 * sends no notification.
 */
using Blazored.LocalStorage;
using CyraLia.Shared.ViewModel;
using Microsoft.AspNetCore.Components.Authorization;
using System.Net.Http.Json;
using System.Security.Claims;
using System.Text.Json;



namespace CyraLia.Web.Authentication
{
    

    public class CustomAuthenticationStateProvider : AuthenticationStateProvider
    {

        private readonly ILocalStorageService localStorageService;
        /// <summary>
        /// An identity built without an authentication type reports IsAuthenticated as false, so
        /// this one instance serves every signed-out state.
        /// </summary>
        private ClaimsPrincipal anonymous = new ClaimsPrincipal(new ClaimsIdentity());

        public CustomAuthenticationStateProvider(ILocalStorageService localStorageService)
        {

            this.localStorageService = localStorageService;
        }

        public override async Task<AuthenticationState> GetAuthenticationStateAsync()
        {
            try
            {

                // Only the Email entry decides whether the user is signed in; the token and expiry
                // entries are not read here.
                string serializeModel = await localStorageService.GetItemAsStringAsync("Email");
                if (string.IsNullOrEmpty(serializeModel))
                    return await Task.FromResult(new AuthenticationState(anonymous));

                var model = SetClaims(serializeModel);

                return await Task.FromResult(new AuthenticationState(model));
            }
            catch
            {
                return await Task.FromResult(new AuthenticationState(anonymous));
            }
        }

        public async Task UpdateAuthenticationState(AuthenticatedUser authenticatedUser)
        {
            try
            {
                ClaimsPrincipal claimsPrincipal = new ClaimsPrincipal();
                // A null user means sign-out, and the else branch clears every entry the sign-in
                // branch writes.
                if (authenticatedUser is not null)
                {
                    claimsPrincipal = SetClaims(authenticatedUser.Email);
                    await localStorageService.SetItemAsStringAsync("Token", authenticatedUser.Token);
                    await localStorageService.SetItemAsStringAsync("RefreshToken", authenticatedUser.RefreshToken);
                    // ToShortDateString drops the time of day and formats by the current culture.
                    await localStorageService.SetItemAsStringAsync("Expires", authenticatedUser.Expires.ToShortDateString());
                    // Email is written last, so GetAuthenticationStateAsync sees a signed-in user
                    // only after the token entries are stored.
                    await localStorageService.SetItemAsStringAsync("Email", authenticatedUser.Email);
                }
                else
                {
                    await localStorageService.RemoveItemAsync("Token");
                    await localStorageService.RemoveItemAsync("RefreshToken");
                    await localStorageService.RemoveItemAsync("Expires");
                    await localStorageService.RemoveItemAsync("Email");
                    claimsPrincipal = anonymous;
                }
                // Subscribers such as AuthorizeView re-evaluate with this principal without
                // re-reading storage.
                NotifyAuthenticationStateChanged(Task.FromResult(new AuthenticationState(claimsPrincipal)));
            }
            catch
            {
                await Task.FromResult(new AuthenticationState(anonymous));
            }
        }

        /// <summary>
        /// Email and Expires are left unchanged, and the current principal stays the same.
        /// </summary>
        public async Task UpdateToken(string token, string refreshToken) {
            await localStorageService.SetItemAsStringAsync("Token", token);
            await localStorageService.SetItemAsStringAsync("RefreshToken", refreshToken);
        }

        private ClaimsPrincipal SetClaims(string email)
        {
            // The non-empty authentication type "CustomAuth" makes IsAuthenticated return true.
            return new ClaimsPrincipal(new ClaimsIdentity(new List<Claim>()
                {
                    new Claim(ClaimTypes.Name, email)
                }, "CustomAuth"));
        }
        private AuthenticatedUser Deserialize(string serializeString) => JsonSerializer.Deserialize<AuthenticatedUser>(serializeString);
        private string Serialize(AuthenticatedUser model) => JsonSerializer.Serialize(model);
    }
    public class UserDetails
    {
        public string Email { get; set; }
        public bool IsEmailConfirmed { get; set; }
    }
}
