/*
 * Starts the Blazor WebAssembly client: it mounts App at #app and HeadOutlet after the head,
 * registers a scoped HttpClient aimed at the configured API address, local storage, authorization
 * with a custom state provider and the API service, then runs the host.
 */
using Blazored.LocalStorage;
using CyraLia.Web;
using CyraLia.Web.Authentication;
using CyraLia.Web.Services;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.WebAssembly.Hosting;

var builder = WebAssemblyHostBuilder.CreateDefault(args);
builder.RootComponents.Add<App>("#app");
builder.RootComponents.Add<HeadOutlet>("head::after");

// The API's address comes from wwwroot/appsettings.json.
builder.Services.AddScoped(sp => new HttpClient { BaseAddress = new Uri(builder.Configuration["ApiBaseAddress"]!) });
builder.Services.AddBlazoredLocalStorage();
builder.Services.AddAuthorizationCore();
builder.Services.AddCascadingAuthenticationState();
// Registering the custom class as AuthenticationStateProvider makes the cascading authentication
// state and authorization read its answers instead of the default provider's.
builder.Services.AddScoped<AuthenticationStateProvider, CustomAuthenticationStateProvider>();
builder.Services.AddScoped<IJuridicoApiService, JuridicoApiService>();

await builder.Build().RunAsync();
