extern alias Api;

using APIModels.Account;
using AsteCrawler.Service;
using Bunit;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Http;

namespace AsteCrawler.Tests;

/// <summary>
/// bUnit con i servizi registrati come in Program.cs; l'API è lo stand-in di stubs/ ospitato in processo
/// e il localStorage del browser è un dizionario.
/// </summary>
public abstract class AppTestContext : BunitContext
{
    protected readonly WebApplicationFactory<Api::AsteCrawler.Api.ApiStore> Api = new();
    protected readonly Dictionary<string, string> LocalStorage = new();

    protected AppTestContext()
    {
        // Loose mode makes JS calls with no setup return defaults instead of failing the test.
        JSInterop.Mode = JSRuntimeMode.Loose;
        JSInterop.AddInvocationHandler(new LocalStorageHandler(LocalStorage));
        // The match predicate calls Done, which applies the write to the dictionary and returns
        // true, so each matched invocation also changes LocalStorage.
        JSInterop.SetupVoid(i => i.Identifier == "localStorage.setItem" && Done(() => LocalStorage[(string)i.Arguments[0]] = (string)i.Arguments[1])).SetVoidResult();
        JSInterop.SetupVoid(i => i.Identifier == "localStorage.removeItem" && Done(() => LocalStorage.Remove((string)i.Arguments[0]))).SetVoidResult();
        // Removes any earlier registrations of these services, so only those added by AddServices
        // remain.
        Services.RemoveAll<IAuthorizationService>();
        Services.RemoveAll<IAuthorizationPolicyProvider>();
        Services.RemoveAll<AuthenticationStateProvider>();
        Program.AddServices(Services, Api.Server.BaseAddress);
        // ConfigureAll applies to every named client. Replacing only the primary handler keeps the
        // app's delegating handlers in the chain while requests go to the in-memory server instead
        // of the network.
        Services.ConfigureAll<HttpClientFactoryOptions>(options =>
            options.HttpMessageHandlerBuilderActions.Add(handlers => handlers.PrimaryHandler = Api.Server.CreateHandler()));
    }

    private static bool Done(Action change)
    {
        change();
        return true;
    }

    /// <summary>
    /// Resolves the server's ApiStore singleton, so tests can inspect the state that API calls
    /// changed.
    /// </summary>
    protected Api::AsteCrawler.Api.ApiStore Store => Api.Services.GetRequiredService<Api::AsteCrawler.Api.ApiStore>();

    protected T Service<T>() => Services.GetRequiredService<T>();

    /// <summary>Accede come un utente e conserva il token come fa il form di login.</summary>
    protected async Task SignIn(string email = "admin@astecrawler.local", string password = "Admin!2024")
    {
        var user = await Service<AuthenticationService>().Login(new LoginModel { Email = email, Password = password });
        // Uses the same "authToken" key as TokenManager, so later authenticated requests find the
        // token.
        LocalStorage["authToken"] = user.Token;
    }

    private sealed class LocalStorageHandler(Dictionary<string, string> storage)
        : JSRuntimeInvocationHandlerBase<string>(i => i.Identifier == "localStorage.getItem", false)
    {
        /// <summary>
        /// A key that was never set returns null, just as localStorage.getItem does.
        /// </summary>
        protected override Task<string> HandleAsync(JSRuntimeInvocation invocation) =>
            Task.FromResult(storage.GetValueOrDefault((string)invocation.Arguments[0]));
    }

    protected override void Dispose(bool disposing)
    {
        // The server is disposed before the base context.
        Api.Dispose();
        base.Dispose(disposing);
    }
}

/// <summary>Eventi che attendono il proprio render, anche quando il renderer è occupato da una risposta dell'API.</summary>
internal static class ElementEvents
{
    public static Task ClickAsync(this AngleSharp.Dom.IElement element) => element.ClickAsync(new Microsoft.AspNetCore.Components.Web.MouseEventArgs());

    public static Task SubmitAsync(this AngleSharp.Dom.IElement element) => element.SubmitAsync(EventArgs.Empty);

    /// <summary>
    /// Called in static form because the instance syntax would bind first to this class's own
    /// ChangeAsync(object) and call itself.
    /// </summary>
    public static Task ChangeAsync(this AngleSharp.Dom.IElement element, object value) => EventHandlerDispatchExtensions.ChangeAsync(element, new Microsoft.AspNetCore.Components.ChangeEventArgs { Value = value });

    public static Task InputAsync(this AngleSharp.Dom.IElement element, string value) => element.InputAsync(new Microsoft.AspNetCore.Components.ChangeEventArgs { Value = value });
}
