/*
 * Displays an error banner over the page when ErrorNotificationService raises OnShow and clears it
 * on OnHide. It also hides itself five seconds after the latest show, and showCount keeps an older
 * timer from hiding a newer message.
 */
using AsteCrawler.Implementation.ErrorNotification;
using Microsoft.AspNetCore.Components;

namespace AsteCrawler.Components;

[Route("/error-notification")]
public class ErrorNotification : ComponentBase, IDisposable
{
    [Inject] private ErrorNotificationService ErrorService { get; set; }

    private bool IsVisible { get; set; } = false;
    private string ErrorMessage { get; set; }
    private int showCount;

    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "loader-overlay");
        __builder.AddAttribute(2, "style", IsVisible ? "display: flex;" : "display: none;");
        __builder.AddAttribute(3, "b-g3s4vsshzw");
        __builder.OpenElement(4, "div");
        __builder.AddAttribute(5, "class", "alert alert-danger mt-2");
        __builder.AddAttribute(6, "role", "alert");
        __builder.AddAttribute(7, "b-g3s4vsshzw");
        __builder.AddContent(8, ErrorMessage);
        __builder.CloseElement();
        __builder.CloseElement();
    }

    protected override void OnInitialized()
    {
        ErrorService.OnShow += Show;
        ErrorService.OnHide += Hide;
    }

    private void Show(string errorMessage)
    {
        // Messages longer than 250 characters are cut to their first 250.
        ErrorMessage = errorMessage.Length > 250 ? errorMessage.Substring(0,250) : errorMessage;
        IsVisible = true;
        // InvokeAsync runs the re-render on the component's dispatcher, since the service event
        // may be raised from elsewhere.
        InvokeAsync(StateHasChanged);
        
        HideAfterDelay();
    }

    private void Hide()
    {
        IsVisible = false;
        ErrorMessage = string.Empty;
        InvokeAsync(StateHasChanged);
    }

    private async Task HideAfterDelay()
    {
        // Each show takes a new token. Shows at 0 s and 2 s get 1 and 2, so at 5 s the first timer
        // sees 2 and does nothing, and the second hides the banner at 7 s.
        var current = ++showCount;
        await Task.Delay(5000);
        if (current == showCount)
            Hide();
    }

    public void Dispose()
    {
        ErrorService.OnShow -= Show;
        ErrorService.OnHide -= Hide;
    }
}
