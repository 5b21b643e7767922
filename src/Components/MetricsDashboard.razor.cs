/*
 * Draws a line chart of daily activity metrics. On initialization it fetches the rows from
 * GACService and sums six counters per day. It then hands labels, datasets and options to a page
 * JavaScript function that draws into the canvas rendered here.
 */
using APIModels.GAC;
using AsteCrawler.Service;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;

namespace AsteCrawler.Components;

[Route("/metrics-dashboard")]
public class MetricsDashboard : ComponentBase
{
    [Inject]
    private IJSRuntime JSRuntime { get; set; }
    [Inject]
    private GACService GACService { get; set; }

    private List<GacMetricsVm> metrics = new();

    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder builder)
    {
        // Its id must match the one passed to createLineChart in LoadChart.
        builder.AddMarkupContent(0, "<canvas id=\"metricsChart\"></canvas>");
    }
    protected override async Task OnInitializedAsync()
    {
        // Retrieve the metrics data from the GACService
        metrics = await GACService.GetMetricsAsync();
        await LoadChart();
    }

    private async Task LoadChart()
    {
        // Labels and every data array line up by position because Distinct and GroupBy both keep
        // the order in which each day first appears. For example, rows (day 1, 3 searches), (day
        // 1, 2) and (day 2, 4) give labels [day 1, day 2] and Numero Ricerche [5, 4].
        string[] labels = metrics.Select(m => m.Giorno.ToString("dd/MM/yyyy")).Distinct().ToArray();
        var datasets = new[]
        {
            new { label = "Numero Ricerche", data = metrics.GroupBy(m=>m.Giorno)
                .Select(g => g.Sum(m => m.NumeroRicerche))
                .ToArray(), fill = false, borderColor = "rgba(75, 192, 192, 1)", tension = .1 },
            new { label = "Risultati Ricerche", data = metrics.GroupBy(m=>m.Giorno)
                .Select(g => g.Sum(m => m.RisultatiRicerche))
                .ToArray(), fill = false, borderColor = "rgba(153, 102, 255, 1)", tension = .1 },
            new { label = "Aste Create", data = metrics.GroupBy(m=>m.Giorno)
                .Select(g => g.Sum(m => m.AsteCreate))
                .ToArray(), fill = false, borderColor = "rgba(255, 159, 64, 1)", tension = .1 },
            new { label = "Aste Pubblicate", data = metrics.GroupBy(m=>m.Giorno)
                .Select(g => g.Sum(m => m.AstePubblicate))
                .ToArray(), fill = false, borderColor = "rgba(54, 162, 235, 1)", tension = .1 },
            new { label = "Aste Aggiornate", data = metrics.GroupBy(m=>m.Giorno)
                .Select(g => g.Sum(m => m.AsteAggiornate))
                .ToArray(), fill = false, borderColor = "rgba(255, 206, 86, 1)", tension = .1 },
            new { label = "Aste Scadute", data = metrics.GroupBy(m=>m.Giorno)
                .Select(g => g.Sum(m => m.AsteScadute))
                .ToArray(), fill = false, borderColor = "rgba(255, 99, 132, 1)", tension = .1 },
        };

        var series = new { labels, datasets };
        // Forces the y axis to start at zero.
        var options = new { scales = new { y = new { beginAtZero = true } } };

        // Calls the page's createLineChart function with the canvas id and the two objects, which
        // JS interop passes as JSON.
        await JSRuntime.InvokeVoidAsync("createLineChart", "metricsChart", series, options);
    }
}
