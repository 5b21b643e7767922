/*
 * Tests the auction search flow by rendering bUnit pages and components after SignIn and checking
 * markup, navigation, services and Store. Searches start either from the query string, from a
 * submitted form, or from a direct AsteService call whose items are passed to a list component.
 * Later tests build on data the earlier assertions pin down: a Milano search yields three results
 * and a Roma search yields two. Most checks use WaitForAssertion because searches and saves finish
 * asynchronously after the first render.
 */
using APIModels.Aste.Ricerca;
using AsteCrawler.Components;
using AsteCrawler.Components.Aste;
using AsteCrawler.Pages;
using AsteCrawler.Service;
using Bunit;
using Microsoft.AspNetCore.Components;
using System.Text.Json;
using Xunit;

namespace AsteCrawler.Tests;

public class RicercaTests : AppTestContext
{
    [Fact]
    public async Task Search_page_runs_the_search_of_its_query_string()
    {
        await SignIn();
        // The filters are put in the URI before rendering, so the page has to read Comune and
        // PrezzoDa from the query string when it initializes; with PrezzoDa=20000 the expected
        // titles are exactly Appartamento and Villa, in that order.
        Service<NavigationManager>().NavigateTo("ricerca-aste-giudiziarie?Comune=Milano&PrezzoDa=20000");

        var page = Render<RicercaAste>();

        page.WaitForAssertion(() => Assert.Equal(["Appartamento", "Villa"], page.FindAll(".card-title").Select(t => t.TextContent)));
    }

    [Fact]
    public async Task Search_form_saves_the_search_with_its_dates()
    {
        await SignIn();
        var page = Render<RicercaAste>();
        await page.Find("#comune").ChangeAsync("Roma");
        // Ticking salvaRicerca is what should make the submit persist the search, which the single
        // saved entry checked below depends on.
        await page.Find("#salvaRicerca").ChangeAsync(true);
        await page.Find("#end").ChangeAsync("2027-01-31");
        await page.Find("form").SubmitAsync();

        page.WaitForAssertion(() => Assert.Equal(2, page.FindAll(".card-title").Count));
        // Assert.Single fails on zero or on several saved searches, so this also proves one submit
        // stores exactly one record.
        var ricerca = Assert.Single((await Service<RicercheAsteService>().GetRicercaAsteAsync(new RicercaAsteQuery { Page = 1, PageSize = 10 })).Items);
        // End must come back as the date typed in yyyy-MM-dd form, and the stored result count
        // must match the two cards rendered.
        Assert.Equal(("Roma", new DateTime(2027, 1, 31), 2), (ricerca.Comune, ricerca.End, ricerca.Results.Count));
    }

    [Fact]
    public async Task Results_are_selected_detailed_and_processed_into_complete_aste()
    {
        await SignIn();
        var risultati = await Service<AsteService>().RicercaAsteAsync(new RicercaAsteGiudiziarie { Comune = "Milano" });
        // The service's items are passed straight in as the Aste parameter, so the list is tested
        // without the search page around it.
        var list = Render<RicercaAsteListComponent>(p => p.Add(x => x.Aste, risultati.Items));

        await list.Find("button.btn-link").ClickAsync();
        Assert.Equal(3, list.FindAll("ul li").Count);
        // The clicked card is one already marked selected, and two selected cards are expected
        // afterwards; processing later yields exactly those two aste.
        await list.Find(".card.selected").ClickAsync();
        Assert.Equal(2, list.FindAll(".card.selected").Count);

        // Index 1 opens the details of the second result, whose modal must show its address.
        await list.FindAll("button.btn-primary")[1].ClickAsync();
        Assert.Contains("Viale Monza 220", list.Find(".modal-body").TextContent);

        // Processing must both navigate to asteComplete and fill AstaStateService.Aste, one entry
        // per selected card, in the order listed.
        await list.Find(".process-button").ClickAsync();
        list.WaitForAssertion(() => Assert.Equal("http://localhost/asteComplete", Service<NavigationManager>().Uri));
        Assert.Equal(["Box auto in Viale Monza", "Villa con giardino"], Service<AstaStateService>().Aste.Select(a => a.AnnuncioAsta.Titolo));
    }

    [Fact]
    public async Task Saved_searches_show_results_edit_and_search_again()
    {
        await SignIn();
        // Saving through the service seeds one saved search before the page renders, so no form is
        // involved.
        await Service<AsteService>().RicercaAsteAsync(new RicercaAsteGiudiziarie { Comune = "Milano", SalvaRicerca = true, Start = DateTime.Today });
        var page = Render<RicercheSalvate>();
        page.WaitForAssertion(() => Assert.Equal("Milano", page.Find(".card-title").TextContent));

        await page.Find(".card-text button").ClickAsync();
        Assert.Equal(3, page.FindAll(".modal .card").Count);
        // The results modal is closed first so the later .modal selectors hit only the edit modal.
        await page.Find(".modal .btn-close").ClickAsync();

        await page.Find("button.btn-secondary").ClickAsync();
        await page.Find(".modal #comune").ChangeAsync("Torino");
        // The modal's secondary button leaves without submitting, so the Torino edit must be
        // discarded and the title stays Milano.
        await page.Find(".modal button.btn-secondary").ClickAsync();
        Assert.Equal("Milano", page.Find(".card-title").TextContent);

        await page.Find("button.btn-secondary").ClickAsync();
        await page.Find(".modal #prezzoDa").ChangeAsync("20000");
        await page.Find(".modal form").SubmitAsync();
        Assert.Contains("20000", page.Find(".card-text").TextContent);
        // The submitted edit must reach both the card text and the stored search.
        Assert.Equal(20000, Store.Ricerche.Single().PrezzoDa);

        await page.Find(".card-body > button.btn-link").ClickAsync();
        // Searching again navigates to the search page with the saved filters as query string,
        // Comune before PrezzoDa.
        Assert.Equal("http://localhost/ricerca-aste-giudiziarie?Comune=Milano&PrezzoDa=20000", Service<NavigationManager>().Uri);
    }

    [Fact]
    public async Task Results_without_processing_filter_sort_and_show_details()
    {
        await SignIn();
        var risultati = await Service<AsteService>().RicercaAsteAsync(new RicercaAsteGiudiziarie { Comune = "Milano" });
        var list = Render<RicercaAsteListComponentNoProcess>(p => p.Add(x => x.Aste, risultati.Items));

        // The second secondary button changes the order to Box, Appartamento, Villa.
        await list.FindAll("button.btn-secondary")[1].ClickAsync();
        Assert.Equal(["Box", "Appartamento", "Villa"], list.FindAll(".card-title").Select(t => t.TextContent));

        // InputAsync raises oninput, so filtering happens while typing; cipressi is not in any
        // title, so the filter must match text beyond the title.
        await list.Find("input").InputAsync("cipressi");
        Assert.Equal("Villa", list.Find(".card-title").TextContent);

        await list.Find("button.btn-primary").ClickAsync();
        Assert.Contains("Tribunale di Milano", list.Find(".modal-body").TextContent);
    }

    [Fact]
    public async Task Metrics_chart_draws_six_series_per_day()
    {
        await SignIn();
        await Service<AsteService>().RicercaAsteAsync(new RicercaAsteGiudiziarie { Comune = "Roma" });

        var dashboard = Render<MetricsDashboard>();

        dashboard.WaitForState(() => JSInterop.Invocations["createLineChart"].Count == 1);
        var chart = JSInterop.VerifyInvoke("createLineChart");
        Assert.Equal("metricsChart", chart.Arguments[0]);
        // The chart data argument is serialized to a JsonElement so labels and datasets can be
        // read by name whatever CLR type the component passes.
        var series = JsonSerializer.SerializeToElement(chart.Arguments[1]);
        Assert.Equal(DateTime.Today.ToString("dd/MM/yyyy"), series.GetProperty("labels")[0].GetString());
        // Each dataset label maps to its first data point, today's value; a repeated label would
        // make ToDictionary throw.
        var datasets = series.GetProperty("datasets").EnumerateArray().ToDictionary(d => d.GetProperty("label").GetString(), d => d.GetProperty("data")[0].GetInt32());
        Assert.Equal(6, datasets.Count);
        // One unsaved Roma search today gives one search and two results.
        Assert.Equal((1, 2), (datasets["Numero Ricerche"], datasets["Risultati Ricerche"]));
    }
}
