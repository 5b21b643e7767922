/*
 * Renders no markup; as soon as it initializes it sends the user to the login flow at the /login
 * path, so placing it anywhere triggers a redirect.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.WebAssembly.Authentication;

namespace AsteCrawler.Layout
{
    public class RedirectToLogin : ComponentBase
    {
        [Inject] NavigationManager Navigation { get; set; } = default!;

        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
        }

        protected override void OnInitialized()
        {
            Navigation.NavigateToLogin("/login");
        }
    }
}
