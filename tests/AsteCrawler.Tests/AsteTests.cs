/*
 * Component tests for the auction pages and cards, run through AppTestContext against the
 * in-memory API. Each test drives the UI with the awaited event helpers, then checks both the
 * rendered markup and the server's ApiStore (saved auctions, publications, metrics) to confirm
 * that each action reached the API. NuovaAsta builds auctions in memory for rendering tests that
 * need no server.
 */
using APIModels.Aste;
using APIModels.Aste.Allegati;
using AsteCrawler.Components;
using AsteCrawler.Components.Aste;
using AsteCrawler.Pages;
using AsteCrawler.Service;
using Bunit;
using IdealistaApi.Models.Enums;
using Microsoft.AspNetCore.Components.Forms;
using Xunit;

namespace AsteCrawler.Tests;

public class AsteTests : AppTestContext
{
    [Fact]
    public async Task Dashboard_creates_saves_publishes_and_deletes_aste()
    {
        await SignIn();
        var dashboard = Render<Dashboard>();
        // The 2030 hearing date keeps both auctions unexpired, because AggiornaScadenza marks an
        // auction expired only when its hearing is before now.
        foreach (var titolo in new[] { "Casa A", "Casa B" })
        {
            await dashboard.Find("h3 button").ClickAsync();
            await dashboard.Find("#titolo").ChangeAsync(titolo);
            await dashboard.Find("#dataOraUdienza").ChangeAsync("2030-05-01");
            await dashboard.Find("form").SubmitAsync();
            await dashboard.Find(".action-container button").ClickAsync();
        }

        // WaitForAssertion retries until the render after the API response lands; the camera emoji
        // is stripped so that only the titles are compared.
        dashboard.WaitForAssertion(() => Assert.Equal(["Casa A", "Casa B"], dashboard.FindAll(".card-title").Select(t => t.TextContent.Replace("📸", ""))));
        Assert.All(dashboard.FindAll(".asta-card"), c => Assert.Contains("shadow-blue", c.ClassName));
        Assert.Equal(2, Store.AsteSalvate.Count);

        // Buttons 5 and 7 act on the second card (Casa B): the first is counted as an update, and
        // the second turns card index 1 green and adds a publication.
        await dashboard.FindAll(".action-container button")[5].ClickAsync(new());
        // Single holds because Conta keys counters by DateTime.Today and neither auction has
        // expired, so no hearing-day entry is added.
        Assert.Equal(1, Store.Metriche().Single().AsteAggiornate);
        await dashboard.FindAll(".action-container button")[7].ClickAsync(new());
        dashboard.WaitForAssertion(() => Assert.Contains("shadow-green", dashboard.FindAll(".asta-card")[1].ClassName));
        Assert.Equal(["Casa A", "Casa B"], dashboard.FindAll(".card-title").Select(t => t.TextContent.Replace("📸", "")));
        Assert.Contains("shadow-blue", dashboard.Find(".asta-card").ClassName);
        Assert.Single(Store.Pubblicazioni);

        // Button 6 deletes Casa B, leaving only Casa A both on screen and in the store.
        await dashboard.FindAll(".action-container button")[6].ClickAsync();
        dashboard.WaitForAssertion(() => Assert.Equal("Casa A📸", Assert.Single(dashboard.FindAll(".card-title")).TextContent));
        Assert.Equal("Casa A", Assert.Single(Store.AsteSalvate.Values).AnnuncioAsta.Titolo);
    }

    [Fact]
    public async Task Cards_filter_sort_colour_by_status_and_open_the_photos()
    {
        // The four auctions cover each card state: a hearing yesterday (expired), a published one,
        // a saved unpublished one with an Id, and one with Guid.Empty.
        var aste = new List<Asta>
        {
            NuovaAsta("Villa al mare", 300000, DateTime.Now.AddDays(-1), Guid.NewGuid(), pubblicato: false),
            NuovaAsta("Box auto", 15000, DateTime.Now.AddDays(40), Guid.NewGuid(), pubblicato: true),
            NuovaAsta("Appartamento", 120000, DateTime.Now.AddDays(40), Guid.NewGuid(), pubblicato: false),
            NuovaAsta("Negozio", 80000, DateTime.Now.AddDays(40), Guid.Empty, pubblicato: false),
        };
        var view = Render<AsteView>(p => p.Add(x => x.Aste, aste).Add(x => x.Predicate, _ => true));

        // By default the cards are sorted by title alphabetically, not by price.
        Assert.Equal(["Appartamento", "Box auto", "Negozio", "Villa al mare"], view.FindAll(".card-title").Select(t => t.TextContent.Replace("📸", "")));
        // Expected classes follow the data: unpublished saved gives blue, published gives green,
        // an empty Id gives none, and an expired hearing gives red.
        Assert.Equal(["shadow-blue", "shadow-green", "", "shadow-red"], view.FindAll(".asta-card").Select(c => c.ClassName.Replace("card asta-card", "").Trim()));

        // The second secondary button sorts by base price: 15000, 80000, 120000, 300000.
        await view.FindAll("button.btn-secondary")[1].ClickAsync();
        Assert.Equal(["Box auto", "Negozio", "Appartamento", "Villa al mare"], view.FindAll(".card-title").Select(t => t.TextContent.Replace("📸", "")));

        await view.Find("input").InputAsync("mare");
        Assert.Equal("Villa al mare📸", view.Find(".card-title").TextContent);

        // The photo URL comes from NuovaAsta, lowercasing the title and hyphenating spaces: "Villa
        // al mare" becomes villa-al-mare.png.
        await view.Find(".card-title img").ClickAsync();
        Assert.Equal("http://foto/villa-al-mare.png", view.Find(".carousel img").GetAttribute("src"));
    }

    [Fact]
    public void Lists_without_aste_say_so()
    {
        // Rendered with no parameters, so every list is empty.
        Assert.Contains("Nessuna asta disponibile.", Render<AsteView>().Markup);
        Assert.Contains("Nessuna asta disponibile.", Render<RicercaAsteListComponent>().Markup);
        Assert.Contains("Nessuna asta disponibile.", Render<RicercaAsteListComponentNoProcess>().Markup);
    }

    [Fact]
    public async Task Asta_form_sends_fields_features_and_photos()
    {
        await SignIn();
        Asta returned = null;
        var form = Render<AstaForm>(p => p.Add(x => x.OnAstaReturn, a => returned = a));
        await form.Find("#titolo").ChangeAsync("Attico in centro");
        await form.Find("#prezzoBase").ChangeAsync("99000");
        await form.Find("button.accordion-button").ClickAsync();
        Assert.Contains("show", form.Find("#collapseFeatures").ClassName);
        await form.Find("#balcone").ChangeAsync(true);
        await form.Find("select").ChangeAsync("C");
        // After both uploads there are two previews; deleting with the second danger button leaves
        // only uno.png, as the byte check below shows.
        form.FindComponent<InputFile>().UploadFiles(
            InputFileContent.CreateFromBinary([1, 2, 3], "uno.png", null, "image/png"),
            InputFileContent.CreateFromBinary(new byte[600_000], "due.png", null, "image/png"));
        form.WaitForAssertion(() => Assert.Equal(2, form.FindAll("img").Count));
        await form.FindAll("button.btn-danger")[1].ClickAsync();
        await form.Find("form").SubmitAsync();

        form.WaitForAssertion(() => Assert.NotNull(returned));
        // The Id is assigned by the server when it creates the auction.
        Assert.NotEqual(Guid.Empty, returned.Id);
        Assert.Equal(99000, returned.AnnuncioAsta.Vendita.PrezzoBase);
        Assert.True(returned.AnnuncioAsta.Features.Balcony);
        Assert.Equal(EnergyCertificateRating.C, returned.AnnuncioAsta.Features.EnergyCertificateRating);
        var foto = Assert.Single(returned.Foto);
        // FilePath points to files/{id}, which is mapped outside the authorized group, so a plain
        // test client can fetch it without a token.
        Assert.Equal([1, 2, 3], await Api.CreateClient().GetByteArrayAsync(foto.FilePath));
    }

    [Fact]
    public async Task Complete_list_saves_edits_and_deletes_the_processed_aste()
    {
        await SignIn();
        var complete = await Service<AsteService>().RecuperoAsteCompleteAsync([new GetAsteRequest { IdAsta = 1001 }, new GetAsteRequest { IdAsta = 2001 }]);
        Service<AstaStateService>().SetAste(complete.Items);
        var page = Render<AsteCompleteList>();
        Assert.Equal(2, page.FindAll(".asta-card").Count);
        // An unsaved card has three action buttons; saving adds a fourth.
        Assert.Equal(3, page.FindAll(".asta-card")[0].QuerySelectorAll(".action-container button").Length);

        await page.FindAll(".action-container button")[1].ClickAsync();
        page.WaitForAssertion(() => Assert.Equal(4, page.FindAll(".asta-card")[0].QuerySelectorAll(".action-container button").Length));
        Assert.Single(Store.AsteSalvate);

        await page.FindAll(".action-container button")[0].ClickAsync();
        // The first button opens a modal prefilled from the catalogue data.
        Assert.Equal("Quadrilocale a Cinecittà", page.Find(".modal #titolo").GetAttribute("value"));

        // After the save, index 3 is the first card's fourth button, which removes the card and
        // the stored auction.
        await page.FindAll(".action-container button")[3].ClickAsync();
        page.WaitForAssertion(() => Assert.Single(page.FindAll(".asta-card")));
        Assert.Empty(Store.AsteSalvate);
    }

    /// <summary>
    /// Scaduta is set here with the same rule as AggiornaScadenza: a hearing before now means
    /// expired.
    /// </summary>
    private static Asta NuovaAsta(string titolo, decimal prezzo, DateTime udienza, Guid id, bool pubblicato) => new()
    {
        Id = id,
        Pubblicato = pubblicato,
        Scaduta = udienza < DateTime.Now,
        AnnuncioAsta = new AnnuncioAsta
        {
            Titolo = titolo,
            Descrizione = "Descrizione di " + titolo,
            Vendita = new DettagliVendita { PrezzoBase = prezzo, DataOraUdienza = udienza },
            Bene = new DettagliBene { Catastali = new DatiCatastali() },
            Procedura = new DettagliProcedura()
        },
        Foto = [new FotoAsta { Url = $"http://foto/{titolo.ToLower().Replace(' ', '-')}.png" }]
    };
}
