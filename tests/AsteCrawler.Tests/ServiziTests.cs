/*
 * Tests the settings page, the loader, the error notification and the abbonamento service against
 * Store, mostly after SignIn. The loader and notification tests listen to service events and,
 * after disposing components, read the services' private event fields by reflection to check that
 * the components unsubscribed. The error test runs without SignIn so that its request is refused.
 */
using APIModels.CYNOREN;
using APIModels.GAC;
using AsteCrawler.Components;
using AsteCrawler.Implementation.ErrorNotification;
using AsteCrawler.Implementation.Loader;
using AsteCrawler.Pages;
using AsteCrawler.Service;
using Bunit;
using Microsoft.AspNetCore.Components;
using System.Reflection;
using Xunit;

namespace AsteCrawler.Tests;

public class ServiziTests : AppTestContext
{
    [Fact]
    public async Task Settings_validate_and_save_the_connection_and_the_setting()
    {
        await SignIn();
        await Service<GACService>().SaveSettingAsync(new SettingVm { TitoloAggiuntivo = "Asta giudiziaria" });
        var page = Render<Settings>();
        // The seeded setting must show up as the field's value once the page has loaded it.
        page.WaitForAssertion(() => Assert.Equal("Asta giudiziaria", page.Find("#titoloAggiuntivo").GetAttribute("value")));
        // The three options come from the contacts in Store, which the next test empties.
        Assert.Equal(3, page.FindAll("option").Count);

        await page.Find("form").SubmitAsync();
        // An empty submit must show three validation messages and save nothing.
        Assert.Equal(3, page.FindAll(".validation-message").Count);

        await page.Find("#clientId").ChangeAsync("client");
        await page.Find("#clientSecret").ChangeAsync("segreto");
        await page.Find("#feedKey").ChangeAsync("feed");
        // The option value 502 must be stored as the long DefaultContactId.
        await page.Find("select").ChangeAsync("502");
        await page.Find("form").SubmitAsync();
        // A valid connection save navigates back to the root.
        Assert.Equal("http://localhost/", Service<NavigationManager>().Uri);
        Assert.Equal(("client", 502L), (Store.Connessione.ClientId, Store.Connessione.DefaultContactId));

        await page.Find("textarea").ChangeAsync("Vendita giudiziaria");
        // The second form saves the setting on its own, separately from the connection.
        await page.FindAll("form")[1].SubmitAsync();
        Assert.Equal("Vendita giudiziaria", Store.Setting.DescrizioneAggiuntiva);
    }

    [Fact]
    public async Task Settings_without_contacts_warn_and_disable_saving()
    {
        await SignIn();
        // Contacts are cleared before rendering so the page finds none when it loads.
        Store.Contatti.Clear();

        var page = Render<Settings>();

        page.WaitForAssertion(() => Assert.Contains("Non ci sono contatti disponibili", page.Markup));
        Assert.True(page.Find("button[type=submit]").HasAttribute("disabled"));
    }

    [Fact]
    public async Task Loader_shows_during_a_request()
    {
        await SignIn();
        var loader = Render<Loader>();
        var styles = new List<string>();
        // This handler is added after the Loader's own, so it runs once the Loader has re-rendered
        // and records the visible style.
        Service<LoadingService>().OnShow += () => styles.Add(loader.Find("div").GetAttribute("style"));

        await Service<AbbonamentoService>().GetAbbonamenti();

        // Exactly one show is expected for a single request.
        Assert.Equal(["display: flex;"], styles);
        // Hiding is awaited because it can happen after the request returns.
        loader.WaitForAssertion(() => Assert.Equal("display: none;", loader.Find("div").GetAttribute("style")));

        await DisposeComponentsAsync();
        // Only OnHide is read, because the test's own handler still sits on OnShow; null means the
        // disposed Loader removed its handler.
        Assert.Null(typeof(LoadingService).GetField("OnHide", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Service<LoadingService>()));
    }

    [Fact]
    public async Task Failed_request_shows_the_error_cut_at_250_characters_for_five_seconds()
    {
        var notification = Render<ErrorNotification>();

        // With no token the request fails, and the notification must show the unauthorized
        // message.
        await Assert.ThrowsAsync<HttpRequestException>(() => Service<GACService>().GetSettingAsync());

        notification.WaitForAssertion(() => Assert.Equal("Accesso non autorizzato: token mancante, non valido o scaduto.", notification.Find(".alert").TextContent));
        Assert.Equal("display: flex;", notification.Find("div").GetAttribute("style"));

        // A 300-character message must be cut to 250 characters.
        Service<ErrorNotificationService>().Show(new string('x', 300));
        notification.WaitForAssertion(() => Assert.Equal(250, notification.Find(".alert").TextContent.Length));
        // The six-second timeout covers the five seconds the notification stays visible.
        notification.WaitForAssertion(() => Assert.Equal("display: none;", notification.Find("div").GetAttribute("style")), TimeSpan.FromSeconds(6));

        await DisposeComponentsAsync();
        Assert.Null(typeof(ErrorNotificationService).GetField("OnShow", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Service<ErrorNotificationService>()));
    }

    [Fact]
    public async Task Abbonamenti_are_created_read_updated_and_deleted()
    {
        await SignIn();
        var service = Service<AbbonamentoService>();

        await service.CreateAbbonamento(new AbbonamentoVm { Nome = "Base" });
        // Assert.Single also checks that one create adds exactly one abbonamento.
        var abbonamento = Assert.Single(await service.GetAbbonamenti());
        abbonamento.Nome = "Premium";
        await service.UpdateAbbonamento(abbonamento);
        Assert.Equal("Premium", (await service.GetAbbonamentoById(abbonamento.Id)).Nome);

        await service.DeleteAbbonamento(abbonamento.Id);
        Assert.Empty(await service.GetAbbonamenti());
    }
}
