/*
 * Search page for authorised users. At initialisation it reads Comune and PrezzoDa from the query
 * string and passes them to RicercaAsteForm with AutoSearch on. It then shows whatever results the
 * form reports in RicercaAsteListComponent. The form's callback stores the results in a field.
 * Because the EventCallback is bound to this component, it re-renders once the handler returns,
 * and the list then receives the new results.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using APIModels.Aste.Ricerca.Response;
using AsteCrawler.Components.Aste;
using System.Web;
using System.Collections.Specialized;

namespace AsteCrawler.Pages
{
    [Authorize]
    [Route("/ricerca-aste-giudiziarie")]
    public class RicercaAste : ComponentBase
    {
        [Parameter]
        public string Comune { get; set; }

        [Parameter]
        public int? PrezzoDa { get; set; }

        [Inject]
        private NavigationManager NavigationManager { get; set; }

        /// <summary>
        /// Stays null until the first search completes, so the list component starts with null.
        /// </summary>
        private IEnumerable<AstaResponseData> asteRisultati;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.AddMarkupContent(0, "<h3>Ricerca Aste Giudiziarie</h3>\r\n\r\n");

            builder.OpenComponent<RicercaAsteForm>(1);
            builder.AddComponentParameter(2, "OnRicercaCompletata", EventCallback.Factory.Create<IEnumerable<AstaResponseData>>(this, HandleRicercaCompletata));
            builder.AddComponentParameter(3, "Comune", Comune);
            builder.AddComponentParameter(4, "PrezzoDa", PrezzoDa);
            builder.AddComponentParameter(5, "AutoSearch", true);
            builder.CloseComponent();
            builder.AddMarkupContent(6, "\r\n");

            builder.OpenComponent<RicercaAsteListComponent>(7);
            builder.AddComponentParameter(8, "Aste", asteRisultati);
            builder.CloseComponent();
        }

        protected override void OnInitialized()
        {
            var uri = new Uri(NavigationManager.Uri);
            NameValueCollection queryParams = HttpUtility.ParseQueryString(uri.Query);

            // An absent Comune key yields null.
            Comune = queryParams["Comune"];
            // A missing or non-numeric value, for example ?PrezzoDa=abc, leaves PrezzoDa as it
            // was.
            if (int.TryParse(queryParams["PrezzoDa"], out int prezzoDa))
            {
                PrezzoDa = prezzoDa;
            }
        }



        private void HandleRicercaCompletata(IEnumerable<AstaResponseData> aste)
        {
            asteRisultati = aste;
        }
    }
}
