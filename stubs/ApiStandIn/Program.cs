// Stand-in for the backend API that the client's JuridicoApiService calls, which is not part of
// this repository: accounts, tokens and history kept in memory, emails written to the console,
// and a plain drafting stand-in (Drafting.cs) in place of the language model.
using System.Collections.Concurrent;
using System.Security.Cryptography;
using ApiStandIn;
using CyraLia.Shared.DTOs;
using CyraLia.Shared.Resources;
using CyraLia.Shared.ViewModel;

var builder = WebApplication.CreateBuilder(args);
var clientUrl = builder.Configuration["ClientUrl"]!.TrimEnd('/');
var tokenLifetime = TimeSpan.FromSeconds(builder.Configuration.GetValue<int>("TokenLifetimeSeconds"));
// The client runs on another origin and must read the refreshed tokens from NT and NRT.
builder.Services.AddCors(options => options.AddDefaultPolicy(policy => policy
    .WithOrigins(clientUrl).AllowAnyHeader().AllowAnyMethod().WithExposedHeaders("NT", "NRT")));

var app = builder.Build();
app.UseCors();

var accounts = new ConcurrentDictionary<string, Account>(StringComparer.OrdinalIgnoreCase);

IResult Refuse(string message, int status = StatusCodes.Status400BadRequest) =>
    Results.Text(message, "text/plain; charset=utf-8", statusCode: status);

static string NewToken() => Convert.ToHexString(RandomNumberGenerator.GetBytes(32));

AuthenticatedUser IssueTokens(Account user)
{
    user.Token = NewToken();
    user.RefreshToken = NewToken();
    user.TokenExpires = DateTime.UtcNow + tokenLifetime;
    return new AuthenticatedUser { Email = user.Email, Token = user.Token, RefreshToken = user.RefreshToken, Expires = user.TokenExpires };
}

void SendConfirmation(Account user)
{
    user.VerificationCode = NewToken();
    Console.WriteLine($"Email de confirmação para {user.Email}: {clientUrl}/confirmar-email?verificationCode="
        + $"{Uri.EscapeDataString(user.VerificationCode)}&userId={Uri.EscapeDataString(user.Id)}");
}

static IEnumerable<string> BrokenPasswordRules(string password)
{
    if (password.Length < 6) yield return "pelo menos 6 caracteres";
    if (!password.Any(char.IsLower)) yield return "pelo menos 1 letra minúscula (a-z)";
    if (!password.Any(char.IsUpper)) yield return "pelo menos 1 letra maiúscula (A-Z)";
    if (!password.Any(char.IsDigit)) yield return "pelo menos 1 número (0-9)";
    if (password.All(char.IsLetterOrDigit)) yield return "pelo menos 1 caracter especial";
}

var account = app.MapGroup("api/v1/Security/Account");

account.MapPost("SignUp", (SignUpViewModel model) =>
{
    if (string.IsNullOrWhiteSpace(model.Email))
        return Refuse("Email é obrigatório.");
    var broken = BrokenPasswordRules(model.Password ?? "").ToList();
    if (broken.Count > 0)
        return Refuse("A senha deve conter " + string.Join(", ", broken) + ".");
    var user = new Account { Email = model.Email.Trim(), Password = model.Password };
    if (!accounts.TryAdd(user.Email, user))
        return Refuse("Este email já está cadastrado.");
    SendConfirmation(user);
    return Results.Ok();
});

account.MapPost("SignIn", (SignInViewModel model) =>
{
    if (!accounts.TryGetValue(model.Email?.Trim() ?? "", out var user) || user.Password != model.Password)
        return Refuse("Email ou senha inválidos.");
    if (!user.Confirmed)
        return Refuse(Resource.UserAccountConfirmation);
    return Results.Ok(IssueTokens(user));
});

account.MapGet("ForgotPassword/{email}", (string email) =>
{
    if (!accounts.TryGetValue(email, out var user))
        return Refuse("Email não encontrado.", StatusCodes.Status404NotFound);
    Console.WriteLine($"Email de redefinição de senha enviado para {user.Email}.");
    return Results.Ok();
});

account.MapGet("ResendEmailConfirmation/{email}", (string email) =>
{
    if (!accounts.TryGetValue(email, out var user) || user.Confirmed)
        return Refuse("Não há conta aguardando confirmação para este email.");
    SendConfirmation(user);
    return Results.Ok();
});

account.MapPost("ConfirmEmail", (ConfirmEmailDTO model) =>
{
    var user = accounts.Values.FirstOrDefault(a => a.Id == model.UserId);
    if (user == null || user.Confirmed || model.VerificationCode == null || user.VerificationCode != model.VerificationCode)
        return Refuse("Código de verificação inválido.");
    user.Confirmed = true;
    user.VerificationCode = null;
    return Results.Ok();
});

// A valid Bearer token passes. An expired or unknown one passes only with the RefreshToken header
// holding the user's current refresh token: a new pair then goes back in the NT and NRT headers.
var secured = app.MapGroup("api/v1").AddEndpointFilter(async (context, next) =>
{
    var http = context.HttpContext;
    var header = http.Request.Headers.Authorization.ToString();
    var token = header.StartsWith("Bearer ") ? header["Bearer ".Length..] : "";
    var user = accounts.Values.FirstOrDefault(a => a.Token != null && a.Token == token);
    if (user == null || user.TokenExpires <= DateTime.UtcNow)
    {
        var refreshToken = http.Request.Headers["RefreshToken"].ToString();
        var owner = accounts.Values.FirstOrDefault(a => a.RefreshToken != null && a.RefreshToken == refreshToken);
        if (owner == null || (user != null && user != owner))
            return Results.Unauthorized();
        var pair = IssueTokens(owner);
        http.Response.Headers["NT"] = pair.Token;
        http.Response.Headers["NRT"] = pair.RefreshToken;
        user = owner;
    }
    http.Items[nameof(Account)] = user;
    return await next(context);
});

Account CurrentUser(HttpContext http) => (Account)http.Items[nameof(Account)]!;

secured.MapPost("OpenAi", (List<ChatMessageDTO> messages) => Drafting.Reply(messages));

secured.MapPost("OpenAi/CreateInitialPetition", (InitialPetitionPart1DTO data) => Drafting.Fields(data));

secured.MapPost("OpenAi/CreateInitialPetitionFinal", (InitialPetitionResponseDTO data, HttpContext http) =>
{
    var result = Drafting.Petition(data);
    var history = CurrentUser(http).History;
    lock (history)
        history.Add(new HistoryDTO { Title = data.TipoAcao, CreatedOn = DateTime.UtcNow });
    return result;
});

secured.MapGet("History", (HttpContext http) =>
{
    var history = CurrentUser(http).History;
    lock (history)
        return history.OrderByDescending(h => h.CreatedOn).ToList();
});

app.Run();
