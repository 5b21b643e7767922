/*
 * Maps /authentication/{action} to RemoteAuthenticatorView and passes the action segment from the
 * URL, so that view runs the matching authentication step.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.WebAssembly.Authentication;

namespace AsteCrawler.Pages
{
    [Route("/authentication/{action}")]
    public class Authentication : ComponentBase
    {
        [Parameter]
        public string Action { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<RemoteAuthenticatorView>(0);
            builder.AddComponentParameter(1, "Action", Action);
            builder.CloseComponent();
        }
    }
}
