/*
 * Shows a full-page spinner overlay while LoadingService signals loading, switching the overlay's
 * display style from its OnShow and OnHide events.
 */
using AsteCrawler.Implementation.Loader;
using Microsoft.AspNetCore.Components;

namespace AsteCrawler.Components;

public class Loader : ComponentBase, IDisposable
{
    [Inject] private LoadingService LoadingService { get; set; }

    private bool IsLoading { get; set; } = false;

    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "loader-overlay");
        // The overlay is always rendered; only its display style flips between flex and none.
        __builder.AddAttribute(2, "style", IsLoading ? "display: flex;" : "display: none;");
        __builder.AddAttribute(3, "b-ly4fpprcq5");
        __builder.AddMarkupContent(4, "<div class=\"loader\" b-ly4fpprcq5><div class=\"spinner-border\" role=\"status\" b-ly4fpprcq5><span class=\"sr-only\" b-ly4fpprcq5>Loading...</span></div></div>");
        __builder.CloseElement();
    }

    protected override void OnInitialized()
    {
        LoadingService.OnShow += Show;
        LoadingService.OnHide += Hide;
    }

    private void Show()
    {
        IsLoading = true;
        InvokeAsync(StateHasChanged);
    }

    private void Hide()
    {
        IsLoading = false;
        InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Detaches both handlers so the service no longer calls into this component after it is
    /// removed.
    /// </summary>
    public void Dispose()
    {
        LoadingService.OnShow -= Show;
        LoadingService.OnHide -= Hide;
    }
}
