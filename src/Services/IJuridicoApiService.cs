/*
 * Declares the web client's calls to the backend. Account operations return the raw HTTP response
 * for callers to inspect, while chat, petition and history calls return typed results.
 */
using CyraLia.Shared;
using CyraLia.Shared.DTOs;
using CyraLia.Shared.ViewModel;
using System.Net.Http.Json;



namespace CyraLia.Web.Services
{
    public interface IJuridicoApiService
    {
		Task<HttpResponseMessage> CreateAccount(SignUpViewModel viewModel);

        Task<HttpResponseMessage> LoginAccount(SignInViewModel viewModel);

        Task<HttpResponseMessage> ForgotPassword(string email);

        Task<HttpResponseMessage> ResendEmailConfirmation(string email);

        Task<HttpResponseMessage> ConfirmEmail(string verificationCode, string userId);

        Task<ChatResultResponse> CreateChatCompletionAsync(List<ChatMessageDTO> data);

        Task<InitialPetitionResponseDTO> CreateInitialPetition(InitialPetitionPart1DTO data);

        /// <summary>
        /// Takes the result of CreateInitialPetition as input, so the two petition calls must run
        /// in that order.
        /// </summary>
        Task<InitialPetitionPart2ResponseDTO> CreateInitialPetitionFinal(InitialPetitionResponseDTO data);

        Task<List<HistoryDTO>> GetHistoryAsync();
    }
}
