/*
 * Client for the backend REST API: account sign-up, sign-in, password and email-confirmation
 * calls, chat completion, two-stage initial petition creation and history retrieval. Authorized
 * calls read the bearer token from local storage and set it on the shared HttpClient's default
 * headers before sending. When a petition or history call gets 401, it repeats the request through
 * RefreshTokenPost or RefreshTokenGet, which send the stored refresh token in a header and, on
 * success, hand the new tokens from the response headers to the custom authentication state
 * provider. Typed calls return null when the final response is not a success, while the account
 * calls return the raw response.
 */
using CyraLia.Shared.ViewModel;
using System.Net.Http.Json;
using System.Text.Json;
using Microsoft.AspNetCore.Components;
using CyraLia.Shared.GenericModels;
using System;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using CyraLia.Shared.DTOs;
using Blazored.LocalStorage;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Microsoft.AspNetCore.Components.Web;
using System.Linq;
using CyraLia.Web.Authentication;
using Microsoft.AspNetCore.Components.Authorization;
using Polly;
using System.Net;
using System.Net.Http;

namespace CyraLia.Web.Services
{
    public class JuridicoApiService : IJuridicoApiService
    {
        /// <summary>
        /// Shared client; headers set on DefaultRequestHeaders stay on every later request sent
        /// through it.
        /// </summary>
        private readonly HttpClient _httpClient;
        private readonly ILocalStorageService _localStorageService;
        private readonly AuthenticationStateProvider _authenticationStateProvider;
        public JuridicoApiService(
            HttpClient httpClient,
            ILocalStorageService localStorageService,
            AuthenticationStateProvider authenticationStateProvider)
        {
            _httpClient = httpClient;
            _localStorageService = localStorageService;
            _authenticationStateProvider = authenticationStateProvider;
        }

        public async Task<HttpResponseMessage?> CreateAccount(SignUpViewModel viewModel)
        {
            // Returns the raw response, error statuses included, so the caller decides what a
            // failure means.
            var data = Generics.GenerateStringContent(Generics.SerializeObj(viewModel));
            var response = await _httpClient.PostAsync($"api/v1/Security/Account/SignUp", data);
            return response;
        }

        public async Task<HttpResponseMessage?> LoginAccount(SignInViewModel viewModel)
        {
            var data = Generics.GenerateStringContent(Generics.SerializeObj(viewModel));
            var response = await _httpClient.PostAsync($"api/v1/Security/Account/SignIn", data);
            return response;
        }

        public async Task<HttpResponseMessage?> ForgotPassword(string email)
        {
            var response = await _httpClient.GetAsync($"api/v1/Security/Account/ForgotPassword/{Uri.EscapeDataString(email)}");
            return response;
        }

        public async Task<HttpResponseMessage?> ResendEmailConfirmation(string email)
        {
            var response = await _httpClient.GetAsync($"api/v1/Security/Account/ResendEmailConfirmation/{Uri.EscapeDataString(email)}");
            return response;
            
        }

        public async Task<HttpResponseMessage?> ConfirmEmail(string verificationCode, string userId)
        {
            // Sends the code and user ID together as a JSON body.
            var data = Generics.GenerateStringContent(Generics.SerializeObj(new ConfirmEmailDTO { VerificationCode = verificationCode, UserId = userId }));
            var response = await _httpClient.PostAsync($"api/v1/Security/Account/ConfirmEmail", data);
            return response;
        }
        public async Task<ChatResultResponse?> CreateChatCompletionAsync(List<ChatMessageDTO> data)
        {
            // Has no refresh on 401, unlike the petition and history calls, so any non-success
            // status gives null.
            string? token = await _localStorageService.GetItemAsStringAsync("Token");
            // Overwrites the default Authorization header; a null token still sends the Bearer
            // scheme, with no value after it.
            _httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
            var dataSend = Generics.GenerateStringContent(Generics.SerializeObj(data));
            var response = await _httpClient.PostAsync($"api/v1/OpenAi", dataSend);

            if (!response.IsSuccessStatusCode)
                return null;
            var result = await response.Content.ReadFromJsonAsync<ChatResultResponse>();
            return result;
        }

        /// <summary>
        /// Repeats a POST to the same url with the data serialized again and the stored refresh
        /// token in a RefreshToken header; the Authorization header still carries the token that
        /// failed.
        /// </summary>
        public async Task<HttpResponseMessage?> RefreshTokenPost(string url, object data)
        {
            var token = await _localStorageService.GetItemAsStringAsync("RefreshToken");
            // Removed before adding because Add appends, and without the removal a second refresh
            // would send two RefreshToken values.
            _httpClient.DefaultRequestHeaders.Remove("RefreshToken");
            _httpClient.DefaultRequestHeaders.Add("RefreshToken", token);
            var response = await _httpClient.PostAsync(url, Generics.GenerateStringContent(Generics.SerializeObj(data)));


            var customAuthenticationStateProvider = (CustomAuthenticationStateProvider)_authenticationStateProvider;
            // On success the response must carry NT and NRT headers; GetValues throws
            // InvalidOperationException when either is absent.
            if (response.IsSuccessStatusCode)
            {
                //Atualiza o token e o refreshtoken
                await customAuthenticationStateProvider.UpdateToken(response.Headers.GetValues("NT").First(), response.Headers.GetValues("NRT").First());
                return response;
            }

            // Any failed retry, a server error included, passes null to UpdateAuthenticationState
            // before the failed response goes back to the caller, which then gives null.
            await customAuthenticationStateProvider.UpdateAuthenticationState(null);
            return response;
        }
        public async Task<HttpResponseMessage?> RefreshTokenGet(string url)
        {
            // Same flow as RefreshTokenPost for a GET with no body.
            var token = await _localStorageService.GetItemAsStringAsync("RefreshToken");
            _httpClient.DefaultRequestHeaders.Remove("RefreshToken");
            _httpClient.DefaultRequestHeaders.Add("RefreshToken", token);
            var response = await _httpClient.GetAsync(url);


            var customAuthenticationStateProvider = (CustomAuthenticationStateProvider)_authenticationStateProvider;
            if (response.IsSuccessStatusCode)
            {
                // Only writes that header's values to the console; it does not change the result.
                if (response.Headers.TryGetValues("Your-Header-Name", out var headerValues))
                {
                    var joinedValue = string.Join(", ", headerValues);
                    Console.WriteLine($"Header Value: {joinedValue}");
                }
                //Atualiza o token e o refreshtoken
                await customAuthenticationStateProvider.UpdateToken(response.Headers.GetValues("NT").First(), response.Headers.GetValues("NRT").First());
                return response;
            }

            await customAuthenticationStateProvider.UpdateAuthenticationState(null);
            return response;
        }
        public async Task<InitialPetitionResponseDTO?> CreateInitialPetition(InitialPetitionPart1DTO data)
        {
            string? token = await _localStorageService.GetItemAsStringAsync("Token");
            _httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
            string url = $"api/v1/OpenAi/CreateInitialPetition";
            HttpResponseMessage response = await _httpClient.PostAsync(url, Generics.GenerateStringContent(Generics.SerializeObj(data)));

            // Only 401 starts a refresh; the retry's response replaces the first, so its status
            // decides whether a result is read.
            if (response.StatusCode == HttpStatusCode.Unauthorized)
            {
                response = await RefreshTokenPost(url, data);
            }

            if (!response.IsSuccessStatusCode)
                return null;

            // Deserializes the JSON body; a JSON null body gives null.
            var result = await response.Content.ReadFromJsonAsync<InitialPetitionResponseDTO>();
            return result;
        }

        /// <summary>
        /// Second stage: posts the response object from CreateInitialPetition back as its input.
        /// </summary>
        public async Task<InitialPetitionPart2ResponseDTO?> CreateInitialPetitionFinal(InitialPetitionResponseDTO data)
        {
            string? token = await _localStorageService.GetItemAsStringAsync("Token");
            _httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);

            string url = $"api/v1/OpenAi/CreateInitialPetitionFinal";
            HttpResponseMessage response = await _httpClient.PostAsync(url, Generics.GenerateStringContent(Generics.SerializeObj(data)));

            if (response.StatusCode == HttpStatusCode.Unauthorized)
            {
                response = await RefreshTokenPost(url, data);
            }


            if (!response.IsSuccessStatusCode)
                return null;

            var result = await response.Content.ReadFromJsonAsync<InitialPetitionPart2ResponseDTO>();
            return result;
        }

        public async Task<List<HistoryDTO>?> GetHistoryAsync()
        {
            string? token = await _localStorageService.GetItemAsStringAsync("Token");
            _httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
            string url = $"api/v1/History";
            HttpResponseMessage response = await _httpClient.GetAsync(url);
            if (response.StatusCode == HttpStatusCode.Unauthorized)
            {
                // Retries as a GET because history is read without a body.
                response = await RefreshTokenGet(url);
            }


            if (!response.IsSuccessStatusCode)
                return null;

            // An empty JSON array gives an empty list, not null.
            var result = await response.Content.ReadFromJsonAsync<List<HistoryDTO>>();
            return result;
        }
    }
}
