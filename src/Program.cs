/*
 * Entry point for the Blazor WebAssembly app. It creates the host, mounts App on the #app element
 * and HeadOutlet after head, and registers services using the "ApiUrl" setting as the base
 * address. Then it runs the host. AddServices is public and static, so the same registrations can
 * be applied to any IServiceCollection.
 */
using AsteCrawler;
using AsteCrawler.Implementation;
using AsteCrawler.Implementation.ErrorNotification;
using AsteCrawler.Implementation.Loader;
using AsteCrawler.Service;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.WebAssembly.Authentication;
using Microsoft.AspNetCore.Components.WebAssembly.Hosting;

var builder = WebAssemblyHostBuilder.CreateDefault(args);
builder.RootComponents.Add<App>("#app");
builder.RootComponents.Add<HeadOutlet>("head::after");

// new Uri throws if "ApiUrl" is missing or is not a valid absolute URI, so the app fails at
// startup.
Program.AddServices(builder.Services, new Uri(builder.Configuration["ApiUrl"]));

await builder.Build().RunAsync();

public partial class Program
{
    /// <summary>
    /// Registra i servizi dell'app e i client HTTP verso l'API
    /// </summary>
    public static void AddServices(IServiceCollection services, Uri apiUrl)
    {
        // In WebAssembly a scope lasts as long as the app, so these scoped services behave as one
        // instance per browser tab.
        services.AddScoped<AsteService>();
        services.AddScoped<RicercheAsteService>();
        services.AddScoped<GACService>();
        services.AddScoped<UserService>();
        services.AddScoped<AuthenticationService>();
        services.AddScoped<AbbonamentoService>();
        services.AddScoped<AstaStateService>();
        services.AddScoped<ClientUserSession>();
        services.AddScoped<TokenManager>();
        // The message handlers are transient because each HttpClient pipeline needs its own
        // handler instances.
        services.AddTransient<HandlerFactory>();
        services.AddTransient<LoadingHandler>();
        services.AddTransient<BearerTokenHandler>();
        services.AddSingleton<LoadingService>();
        services.AddSingleton<ErrorNotificationService>();

        services.AddScoped<CustomAuthenticationStateProvider>();
        // Forwarding to the concrete provider means that the framework and the app code share a
        // single instance.
        services.AddScoped<AuthenticationStateProvider>(sp => sp.GetRequiredService<CustomAuthenticationStateProvider>());
        services.AddRemoteAuthentication<RemoteAuthenticationState, RemoteUserAccount, OidcProviderOptions>();
        services.AddAuthorizationCore();
        services.AddCascadingAuthenticationState();

        // The "Auth" client has no extra handlers, so its requests carry no bearer token and do
        // not trigger the loading handler.
        services.AddHttpClient("Auth", client => client.BaseAddress = apiUrl);
        // The first handler added is the outermost, so the loading handler wraps the bearer token
        // handler and sees each request before the token is attached.
        services.AddHttpClient("AuthenticatedClient", client => client.BaseAddress = apiUrl)
            .AddHttpMessageHandler(sp => sp.GetRequiredService<HandlerFactory>().CreateLoadingHandler())
            .AddHttpMessageHandler(sp => sp.GetRequiredService<HandlerFactory>().CreateBearerTokenHandler());
    }
}
