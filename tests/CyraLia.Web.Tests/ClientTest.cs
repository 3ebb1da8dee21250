/*
 * Gives every client test one shared setup: a bUnit context whose container holds the HTTP client,
 * local storage, authorization and API service. The fake handler and the in-memory storage are
 * kept as fields so a test can script answers and inspect state. A test sets Api.Respond and any
 * stored session before rendering, because the client reads them only when the component runs.
 * Requests from the rendered component then reach FakeApi, which records each one with its body.
 * SignIn seeds a session, SubmitLogin drives the Login form, and Json and Text build canned
 * responses.
 */
using System.Net;
using System.Net.Http.Json;
using Blazored.LocalStorage;
using Bunit;
using CyraLia.Web.Pages;
using CyraLia.Web.Authentication;
using CyraLia.Web.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace CyraLia.Web.Tests;

/// <summary>
/// A bUnit context with the client's services registered as src/Program.cs registers them, over
/// an in-memory local storage and an API handler that each test answers.
/// </summary>
public abstract class ClientTest : BunitContext
{
    /// <summary>
    /// Passed below as the HttpClient's handler, so every request the client makes ends in this one
    /// instance and can be read back from Api.Requests.
    /// </summary>
    protected readonly FakeApi Api = new();
    /// <summary>
    /// Registered as a singleton instance, so a test's writes to Storage.Items are what the client
    /// reads, and the client's writes are visible to assertions.
    /// </summary>
    protected readonly MemoryLocalStorage Storage = new();

    protected ClientTest()
    {
        // Each HttpClient this factory builds wraps the same FakeApi. The base address turns
        // relative paths such as api/v1/... into absolute URIs, which the tests compare by
        // AbsolutePath.
        Services.AddScoped(sp => new HttpClient(Api) { BaseAddress = new Uri("http://localhost/") });
        Services.AddSingleton<ILocalStorageService>(Storage);
        // bUnit puts a placeholder authorization service in first; the client's own takes its place.
        Services.RemoveAll<IAuthorizationService>();
        Services.AddAuthorizationCore();
        Services.AddCascadingAuthenticationState();
        // For a single resolve the last registration wins, so a test may register another provider
        // after this constructor has run.
        Services.AddScoped<AuthenticationStateProvider, CustomAuthenticationStateProvider>();
        Services.AddScoped<IJuridicoApiService, JuridicoApiService>();
    }

    protected NavigationManager Navigation => Services.GetRequiredService<NavigationManager>();

    /// <summary>
    /// Seeds a signed-in session without calling the API. The default token pair is what the
    /// refresh tests expect to see sent, and ShellTests shows that only the Email key decides
    /// whether the user counts as signed in.
    /// </summary>
    protected void SignIn(string email = "ana@exemplo.com")
    {
        Storage.Items["Token"] = "token-1";
        Storage.Items["RefreshToken"] = "refresh-1";
        Storage.Items["Email"] = email;
    }

    /// <summary>
    /// Finds the fields by the username autocomplete attribute and the password type, so both must
    /// stay in the Login markup. Change then Submit runs the page's validation and, if it passes,
    /// its sign-in request.
    /// </summary>
    protected IRenderedComponent<Login> SubmitLogin(string email, string password)
    {
        var cut = Render<Login>();
        cut.Find("input[autocomplete=username]").Change(email);
        cut.Find("input[type=password]").Change(password);
        cut.Find("form").Submit();
        return cut;
    }

    /// <summary>
    /// Serializes body with System.Text.Json, giving a response with a status and a JSON payload in
    /// one call.
    /// </summary>
    protected static HttpResponseMessage Json<T>(T body, HttpStatusCode status = HttpStatusCode.OK) =>
        new(status) { Content = JsonContent.Create(body) };

    /// <summary>
    /// Gives a plain-text body, for cases where the page shows the server's message as received,
    /// such as the unconfirmed-account sign-in.
    /// </summary>
    protected static HttpResponseMessage Text(string body, HttpStatusCode status) =>
        new(status) { Content = new StringContent(body) };
}

/// <summary>
/// Answers the client's requests with Respond, as the API would, and keeps each request with its body.
/// </summary>
public class FakeApi : HttpMessageHandler
{
    /// <summary>
    /// Defaults to an empty 200, so a test that sets no answer still gets a response.
    /// </summary>
    public Func<HttpRequestMessage, HttpResponseMessage> Respond { get; set; } = _ => new HttpResponseMessage(HttpStatusCode.OK);

    public List<(HttpRequestMessage Request, string Body)> Requests { get; } = [];

    protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
    {
        // The body is read before Respond runs, because the tests keep only the request and assert
        // on its content text afterwards. A request without content records an empty string.
        var body = request.Content == null ? "" : await request.Content.ReadAsStringAsync(cancellationToken);
        Requests.Add((request, body));
        return Respond(request);
    }
}

/// <summary>
/// Local storage kept in a dictionary; only the string calls that the client makes are served.
/// </summary>
public class MemoryLocalStorage : ILocalStorageService
{
    public Dictionary<string, string> Items { get; } = [];

    /// <summary>
    /// Handlers are accepted and dropped; nothing here raises these events.
    /// </summary>
    public event EventHandler<ChangingEventArgs> Changing { add { } remove { } }
    public event EventHandler<ChangedEventArgs> Changed { add { } remove { } }

    /// <summary>
    /// GetValueOrDefault gives null for a missing key, which is how an absent session entry reads.
    /// </summary>
    public ValueTask<string> GetItemAsStringAsync(string key, CancellationToken cancellationToken = default) =>
        ValueTask.FromResult(Items.GetValueOrDefault(key));

    public ValueTask SetItemAsStringAsync(string key, string data, CancellationToken cancellationToken = default)
    {
        Items[key] = data;
        return ValueTask.CompletedTask;
    }

    public ValueTask RemoveItemAsync(string key, CancellationToken cancellationToken = default)
    {
        Items.Remove(key);
        return ValueTask.CompletedTask;
    }

    /// <summary>
    /// Each remaining member throws NotSupportedException, so a client call to any of them fails
    /// the test at once instead of returning a quiet default.
    /// </summary>
    public ValueTask ClearAsync(CancellationToken cancellationToken = default) => throw new NotSupportedException();
    public ValueTask<T> GetItemAsync<T>(string key, CancellationToken cancellationToken = default) => throw new NotSupportedException();
    public ValueTask<string> KeyAsync(int index, CancellationToken cancellationToken = default) => throw new NotSupportedException();
    public ValueTask<IEnumerable<string>> KeysAsync(CancellationToken cancellationToken = default) => throw new NotSupportedException();
    public ValueTask<bool> ContainKeyAsync(string key, CancellationToken cancellationToken = default) => throw new NotSupportedException();
    public ValueTask<int> LengthAsync(CancellationToken cancellationToken = default) => throw new NotSupportedException();
    public ValueTask RemoveItemsAsync(IEnumerable<string> keys, CancellationToken cancellationToken = default) => throw new NotSupportedException();
    public ValueTask SetItemAsync<T>(string key, T data, CancellationToken cancellationToken = default) => throw new NotSupportedException();
}
