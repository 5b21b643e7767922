/*
 * Root page. It sets the browser title to "Dashboard" and uses AuthorizeView to choose content
 * from the current authentication state. An authenticated user sees the Dashboard component, and
 * anyone else sees the Login component.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace AsteCrawler.Pages
{
    [Route("/")]
    public class Home : ComponentBase
    {
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageTitle>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, "Dashboard")));
            builder.CloseComponent();
            builder.AddMarkupContent(3, "\r\n\r\n\r\n");

            builder.OpenComponent<AuthorizeView>(4);
            // Both fragments ignore the AuthenticationState they receive. They only decide which
            // component to render.
            builder.AddAttribute(5, "Authorized", (RenderFragment<AuthenticationState>)(context => authorized =>
            {
                authorized.OpenComponent<AsteCrawler.Components.Dashboard>(6);
                authorized.CloseComponent();
            }));
            builder.AddAttribute(7, "NotAuthorized", (RenderFragment<AuthenticationState>)(context => notAuthorized =>
            {
                notAuthorized.OpenComponent<AsteCrawler.Components.Login>(8);
                notAuthorized.CloseComponent();
            }));
            builder.CloseComponent();
        }
    }
}
