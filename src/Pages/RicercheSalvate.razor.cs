/*
 * Shows a paged list of saved auction searches, filtered by comune and minimum price. From each
 * saved search the user can edit it, view its found results, or rerun it on the search page. The
 * render tree is built by hand. BuildRenderTree always draws a metrics dashboard and the filter
 * bar. It adds the result cards and pager only once risultati is set, and the edit or detail modal
 * according to the isEditing and openDetail flags. Every handler mutates the shared query,
 * currentItem and flags, and EffettuaRicerca reloads risultati and recomputes totalPages. Both
 * modals read currentItem: the edit modal works on a JSON copy, the detail modal on the listed
 * instance itself.
 */
using System.Globalization;
using System.Net;
using System.Text.Json;
using APIModels.Aste.Ricerca;
using APIModels.Aste.Ricerca.Response;
using AsteCrawler.Components;
using AsteCrawler.Components.Aste;
using AsteCrawler.Service;
using GridSystemInfrastructure.Response;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace AsteCrawler.Pages
{
    /// <summary>
    /// Registers the component with the router, so navigating to /ricerche_salvate renders it.
    /// </summary>
    [Route("/ricerche_salvate")]
    public class RicercheSalvate : ComponentBase
    {
        /// <summary>
        /// Used only by AvviaRicerca to move to the search page.
        /// </summary>
        [Inject]
        private NavigationManager NavigationManager { get; set; }
        /// <summary>
        /// Filter and paging state sent to the service on every search; the filter inputs write
        /// straight into it, and the pager changes Page.
        /// </summary>
        private RicercaAsteQuery query;
        /// <summary>
        /// Stays null until the first search returns, and again if the service returns null; while
        /// null, the cards and pager are not drawn.
        /// </summary>
        private QueryResultResponse<RicercaAsteGiudiziarie> risultati;
        /// <summary>
        /// Item shown by whichever modal is open; it is never null, because the constructor and
        /// AnnullaModifiche both assign a fresh instance.
        /// </summary>
        private RicercaAsteGiudiziarie currentItem;
        private bool isEditing = false;
        private bool openDetail = false;
        /// <summary>
        /// Derived from TotalItems and PageSize in EffettuaRicerca; it keeps its previous value
        /// when the service returns null.
        /// </summary>
        private int totalPages;
        [Inject]
        private RicercheAsteService RicercheAsteService { get; set; } = null!;
        public RicercheSalvate()
        {
            // Page starts at 1 and PageSize at 10, so the first request asks for items 1 to 10.
            query = new RicercaAsteQuery
            {
                Page = 1,
                PageSize = 10
            };
            currentItem = new RicercaAsteGiudiziarie();
        }

        /// <summary>
        /// The integer passed with each frame is the sequence number Blazor's diff uses to match
        /// frames between renders. Each source position needs its own constant, and reusing the
        /// same one for every loop iteration is expected.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.AddMarkupContent(0, "<h3>Ricerca Aste Giudiziarie</h3>\r\n");
            builder.OpenElement(1, "div");
            builder.AddAttribute(2, "class", "row");
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "col-12");
            builder.AddAttribute(5, "style", "max-height: 300px");
            builder.OpenComponent<MetricsDashboard>(6);
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(7, "\r\n\r\n");

            RenderFiltri(builder);

            // OnInitializedAsync awaits the service, so the first render usually happens with
            // risultati still null; this check keeps that render from dereferencing it.
            if (risultati != null)
            {
                RenderRisultati(builder);
                RenderPaginazione(builder);
            }

            // The two flags are independent; Modifica and OpenDetail each set one, and
            // AnnullaModifiche clears both.
            if (isEditing)
            {
                RenderModifica(builder);
            }

            if (openDetail)
            {
                RenderDettaglio(builder);
            }
        }

        private void RenderFiltri(RenderTreeBuilder builder)
        {
            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "m-5");

            builder.OpenElement(10, "input");
            builder.AddAttribute(11, "class", "form-control");
            builder.AddAttribute(12, "placeholder", "Comune");
            builder.AddAttribute(13, "value", BindConverter.FormatValue(query.Comune));
            // The binder only updates query.Comune on change; no search runs until the button
            // below is clicked.
            builder.AddAttribute(14, "onchange", EventCallback.Factory.CreateBinder(this, value => query.Comune = value, query.Comune));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.AddMarkupContent(15, "\r\n    ");

            builder.OpenElement(16, "input");
            builder.AddAttribute(17, "class", "form-control");
            builder.AddAttribute(18, "placeholder", "Prezzo Da");
            builder.AddAttribute(19, "type", "number");
            builder.AddAttribute(20, "value", BindConverter.FormatValue(query.PrezzoDa, CultureInfo.InvariantCulture));
            // Parsed with the invariant culture, so a value such as 1500.50 uses a dot regardless
            // of the browser's locale.
            builder.AddAttribute(21, "onchange", EventCallback.Factory.CreateBinder(this, (decimal value) => query.PrezzoDa = value, query.PrezzoDa, CultureInfo.InvariantCulture));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.AddMarkupContent(22, "\r\n    ");

            builder.OpenElement(23, "button");
            builder.AddAttribute(24, "class", "btn btn-primary mt-2");
            // Page is reset before searching, so a narrower filter does not leave the user past
            // the last page. For example, if the user is on page 5 and the new filter yields 12
            // items, the search asks for page 1 of 2.
            builder.AddAttribute(25, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { query.Page = 1; return EffettuaRicerca(); }));
            builder.AddContent(26, "Effettua Ricerca");
            builder.CloseElement();

            builder.CloseElement();
        }

        /// <summary>
        /// Draws one card per returned item, three to a row on medium screens, followed by the
        /// total count reported by the service.
        /// </summary>
        private void RenderRisultati(RenderTreeBuilder builder)
        {
            builder.OpenElement(27, "div");
            builder.AddAttribute(28, "class", "row");
            foreach (var item in risultati.Items)
            {
                builder.OpenElement(29, "div");
                builder.AddAttribute(30, "class", "col-md-4 mb-3");
                builder.OpenElement(31, "div");
                builder.AddAttribute(32, "class", "card");
                builder.OpenElement(33, "div");
                builder.AddAttribute(34, "class", "card-body");

                builder.OpenElement(35, "h5");
                builder.AddAttribute(36, "class", "card-title");
                builder.AddContent(37, item.Comune);
                builder.CloseElement();
                builder.AddMarkupContent(38, "\r\n                        ");

                builder.OpenElement(39, "p");
                builder.AddAttribute(40, "class", "card-text");
                builder.AddMarkupContent(41, "<strong>Prezzo Da:</strong> ");
                builder.AddContent(42, item.PrezzoDa);
                builder.AddMarkupContent(43, " <br>\r\n                            ");
                builder.AddMarkupContent(44, "<strong>Start:</strong> ");
                builder.AddContent(45, item.Start.ToShortDateString());
                builder.AddMarkupContent(46, " <br>\r\n                            ");
                builder.AddMarkupContent(47, "<strong>End:</strong> ");
                // End is nullable; the null-conditional leaves the text empty for a search without
                // an end date.
                builder.AddContent(48, item.End?.ToShortDateString());
                builder.AddMarkupContent(49, " <br>\r\n                            ");

                builder.OpenElement(50, "button");
                builder.AddAttribute(51, "class", "btn btn-link");
                // Each foreach iteration has its own item variable, so each card's button captures
                // its own search.
                builder.AddAttribute(52, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenDetail(item)));
                builder.AddMarkupContent(53, "<strong>Trovate:</strong>  ");
                // When Results is null the count renders as empty text rather than zero.
                builder.AddContent(54, item.Results?.Count());
                builder.CloseElement();
                builder.AddMarkupContent(55, " <br>");
                builder.CloseElement();
                builder.AddMarkupContent(56, "\r\n                        ");

                builder.OpenElement(57, "button");
                builder.AddAttribute(58, "class", "btn btn-secondary");
                builder.AddAttribute(59, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Modifica(item)));
                builder.AddContent(60, "Modifica");
                builder.CloseElement();
                builder.AddMarkupContent(61, "\r\n                        ");

                builder.OpenElement(62, "button");
                builder.AddAttribute(63, "class", "btn btn-link");
                // Reruns the saved search by navigating with its comune and price; the saved
                // record is not changed.
                builder.AddAttribute(64, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => AvviaRicerca(item.Comune, item.PrezzoDa)));
                builder.AddMarkupContent(65, "🔎");
                builder.CloseElement();

                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.AddMarkupContent(66, "\r\n    ");

            builder.OpenElement(67, "p");
            builder.AddContent(68, "Total Items: ");
            builder.AddContent(69, risultati.TotalItems);
            builder.CloseElement();
            builder.AddMarkupContent(70, "\r\n    ");
        }

        /// <summary>
        /// Draws Previous, one button per page from 1 to totalPages, and Next; the active class
        /// marks query.Page.
        /// </summary>
        private void RenderPaginazione(RenderTreeBuilder builder)
        {
            builder.OpenElement(71, "nav");
            builder.OpenElement(72, "ul");
            builder.AddAttribute(73, "class", "pagination");

            builder.OpenElement(74, "li");
            // The disabled class only changes the look; PrevPage checks the bound itself before
            // changing the page.
            builder.AddAttribute(75, "class", "page-item " + (query.Page == 1 ? "disabled" : ""));
            builder.OpenElement(76, "button");
            builder.AddAttribute(77, "class", "page-link");
            builder.AddAttribute(78, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, PrevPage));
            builder.AddContent(79, "Previous");
            builder.CloseElement();
            builder.CloseElement();

            for (int i = 1; i <= totalPages; i++)
            {
                // The copy is needed because the for variable is shared across iterations. Without
                // it, every lambda would see totalPages + 1 once the loop ends.
                var pageNumber = i;
                builder.OpenElement(80, "li");
                builder.AddAttribute(81, "class", "page-item " + (query.Page == pageNumber ? "active" : ""));
                builder.OpenElement(82, "button");
                builder.AddAttribute(83, "class", "page-link");
                builder.AddAttribute(84, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => GoToPage(pageNumber)));
                builder.AddContent(85, pageNumber);
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.OpenElement(86, "li");
            // With no items totalPages is 0, so Next is not styled disabled on page 1, but
            // NextPage's check 1 < 0 fails and nothing happens.
            builder.AddAttribute(87, "class", "page-item " + (query.Page == totalPages ? "disabled" : ""));
            builder.OpenElement(88, "button");
            builder.AddAttribute(89, "class", "page-link");
            builder.AddAttribute(90, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, NextPage));
            builder.AddContent(91, "Next");
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// The modal is shown with display:block plus a backdrop element, so it is opened and
        /// closed purely by re-rendering, without script.
        /// </summary>
        private void RenderModifica(RenderTreeBuilder builder)
        {
            builder.OpenElement(92, "div");
            builder.AddAttribute(93, "class", "modal show");
            builder.AddAttribute(94, "tabindex", "-1");
            builder.AddAttribute(95, "style", "display: block;");
            builder.OpenElement(96, "div");
            builder.AddAttribute(97, "class", "modal-dialog");
            builder.OpenElement(98, "div");
            builder.AddAttribute(99, "class", "modal-content");

            builder.OpenElement(100, "div");
            builder.AddAttribute(101, "class", "modal-header");
            builder.AddMarkupContent(102, "<h5 class=\"modal-title\">Modifica Ricerca Asta</h5>\r\n                    ");
            builder.OpenElement(103, "button");
            builder.AddAttribute(104, "type", "button");
            builder.AddAttribute(105, "class", "btn-close");
            builder.AddAttribute(106, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, AnnullaModifiche));
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(107, "\r\n                ");

            builder.OpenElement(108, "div");
            builder.AddAttribute(109, "class", "modal-body");
            builder.OpenComponent<EditForm>(110);
            // EditForm builds its EditContext around this instance; because Modifica assigned a
            // copy, typing here does not alter the card in the list until the save and reload.
            builder.AddComponentParameter(111, "Model", currentItem);
            // OnValidSubmit runs only when the validators registered in the form report no errors.
            builder.AddComponentParameter(112, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, SalvaModifiche));
            // The fragment ignores the EditContext argument and always renders the same fields
            // from currentItem.
            builder.AddAttribute(113, "ChildContent", (RenderFragment<EditContext>)(context => RenderCampiModifica));
            builder.CloseComponent();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            // The sequence continues after the range used by RenderCampiModifica, which keeps
            // every sequence number in the component distinct.
            builder.AddMarkupContent(163, "\r\n    <div class=\"modal-backdrop show\"></div>");
        }

        private void RenderCampiModifica(RenderTreeBuilder builder)
        {
            // DataAnnotationsValidator applies the model's validation attributes, and
            // ValidationSummary lists any messages they produce.
            builder.OpenComponent<DataAnnotationsValidator>(114);
            builder.CloseComponent();
            builder.AddMarkupContent(115, "\r\n                        ");
            builder.OpenComponent<ValidationSummary>(116);
            builder.CloseComponent();
            builder.AddMarkupContent(117, "\r\n                        ");

            builder.OpenElement(118, "div");
            builder.AddAttribute(119, "class", "mb-3");
            builder.AddMarkupContent(120, "<label for=\"comune\" class=\"form-label\">Comune</label>\r\n                            ");
            builder.OpenElement(121, "input");
            builder.AddAttribute(122, "id", "comune");
            builder.AddAttribute(123, "class", "form-control");
            builder.AddAttribute(124, "value", BindConverter.FormatValue(currentItem.Comune));
            builder.AddAttribute(125, "onchange", EventCallback.Factory.CreateBinder(this, value => currentItem.Comune = value, currentItem.Comune));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(126, "\r\n                        ");

            builder.OpenElement(127, "div");
            builder.AddAttribute(128, "class", "mb-3");
            builder.AddMarkupContent(129, "<label for=\"prezzoDa\" class=\"form-label\">Prezzo Da</label>\r\n                            ");
            builder.OpenElement(130, "input");
            builder.AddAttribute(131, "id", "prezzoDa");
            builder.AddAttribute(132, "class", "form-control");
            builder.AddAttribute(133, "type", "number");
            builder.AddAttribute(134, "value", BindConverter.FormatValue(currentItem.PrezzoDa, CultureInfo.InvariantCulture));
            // This binder parses the edit field as an int, while the filter bar binds its price as
            // a decimal.
            builder.AddAttribute(135, "onchange", EventCallback.Factory.CreateBinder(this, (int value) => currentItem.PrezzoDa = value, currentItem.PrezzoDa, CultureInfo.InvariantCulture));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(136, "\r\n                        ");

            builder.OpenElement(137, "div");
            builder.AddAttribute(138, "class", "mb-3");
            builder.AddMarkupContent(139, "<label for=\"start\" class=\"form-label\">Start</label>\r\n                            ");
            builder.OpenElement(140, "input");
            builder.AddAttribute(141, "id", "start");
            builder.AddAttribute(142, "class", "form-control");
            builder.AddAttribute(143, "type", "date");
            // yyyy-MM-dd is the value format a date input reads and writes, so the same pattern is
            // used both to format and to parse.
            builder.AddAttribute(144, "value", BindConverter.FormatValue(currentItem.Start, "yyyy-MM-dd", CultureInfo.InvariantCulture));
            builder.AddAttribute(145, "onchange", EventCallback.Factory.CreateBinder(this, (DateTime value) => currentItem.Start = value, currentItem.Start, "yyyy-MM-dd", CultureInfo.InvariantCulture));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(146, "\r\n                        ");

            builder.OpenElement(147, "div");
            builder.AddAttribute(148, "class", "mb-3");
            builder.AddMarkupContent(149, "<label for=\"end\" class=\"form-label\">End</label>\r\n                            ");
            builder.OpenElement(150, "input");
            builder.AddAttribute(151, "id", "end");
            builder.AddAttribute(152, "class", "form-control");
            builder.AddAttribute(153, "type", "date");
            builder.AddAttribute(154, "value", BindConverter.FormatValue(currentItem.End, "yyyy-MM-dd", CultureInfo.InvariantCulture));
            // Bound as DateTime?, so clearing the date sets End to null instead of failing to
            // parse.
            builder.AddAttribute(155, "onchange", EventCallback.Factory.CreateBinder(this, (DateTime? value) => currentItem.End = value, currentItem.End, "yyyy-MM-dd", CultureInfo.InvariantCulture));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(156, "\r\n                        ");

            // A submit button inside the EditForm triggers validation and then OnValidSubmit.
            builder.AddMarkupContent(157, "<button type=\"submit\" class=\"btn btn-primary\">Salva</button>\r\n                        ");
            builder.OpenElement(158, "button");
            builder.AddAttribute(159, "type", "button");
            builder.AddAttribute(160, "class", "btn btn-secondary");
            // Cancel drops the edited copy; the listed item was never modified.
            builder.AddAttribute(161, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, AnnullaModifiche));
            builder.AddContent(162, "Annulla");
            builder.CloseElement();
        }

        /// <summary>
        /// Read-only view of the found auctions of currentItem, passed to the list component as its
        /// Aste parameter.
        /// </summary>
        private void RenderDettaglio(RenderTreeBuilder builder)
        {
            builder.OpenElement(164, "div");
            builder.AddAttribute(165, "class", "modal show ");
            builder.AddAttribute(166, "tabindex", "-1");
            builder.AddAttribute(167, "style", "display: block;");
            builder.OpenElement(168, "div");
            builder.AddAttribute(169, "class", "modal-dialog modal-xl");
            builder.OpenElement(170, "div");
            builder.AddAttribute(171, "class", "modal-content");

            builder.OpenElement(172, "div");
            builder.AddAttribute(173, "class", "modal-header");
            builder.AddMarkupContent(174, "<h5 class=\"modal-title\">Modifica Ricerca Asta</h5>\r\n                    ");
            builder.OpenElement(175, "button");
            builder.AddAttribute(176, "type", "button");
            builder.AddAttribute(177, "class", "btn-close");
            // Closing goes through AnnullaModifiche, which clears both flags and replaces
            // currentItem, leaving the listed instance untouched.
            builder.AddAttribute(178, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, AnnullaModifiche));
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(179, "\r\n                ");

            builder.OpenElement(180, "div");
            builder.AddAttribute(181, "class", "modal-body");
            builder.OpenComponent<RicercaAsteListComponentNoProcess>(182);
            builder.AddComponentParameter(183, "Aste", currentItem.Results);
            builder.CloseComponent();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(184, "\r\n    <div class=\"modal-backdrop show\"></div>");
        }

        /// <summary>
        /// Loads the first page with the default query before the user interacts.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            await EffettuaRicerca();
        }

        private async Task EffettuaRicerca()
        {
            // Replaces the whole result set, so the cards always reflect the current query and
            // page.
            risultati = await RicercheAsteService.GetRicercaAsteAsync(query);
            if (risultati != null)
            {
                // The double cast avoids integer division. For example, 23 items with PageSize 10
                // give 23 / 10 = 2.3, and the ceiling yields 3 pages, where int division would
                // give 2.
                totalPages = (int)Math.Ceiling((double)risultati.TotalItems / query.PageSize);
            }
        }
        private void Modifica(RicercaAsteGiudiziarie item)
        {
            // The JSON round trip produces a separate copy, including nested Results, so unsaved
            // edits do not appear on the card and cancelling needs no undo.
            currentItem = JsonSerializer.Deserialize<RicercaAsteGiudiziarie>(JsonSerializer.Serialize(item));
            isEditing = true;
        }
        private void OpenDetail(RicercaAsteGiudiziarie item)
        {
            // The detail only reads the item, so it is shown without copying.
            currentItem = item;
            openDetail = true;
        }

        private async Task SalvaModifiche()
        {
            // If the save throws, the lines below do not run and the edit modal stays open with
            // the user's changes.
            await RicercheAsteService.SaveRicercaAsteAsync(currentItem);
            isEditing = false;
            await EffettuaRicerca(); // Rinfresca i risultati dopo il salvataggio
        }

        /// <summary>
        /// Shared by the edit cancel button, the edit close button and the detail close button.
        /// </summary>
        private void AnnullaModifiche()
        {
            currentItem = new RicercaAsteGiudiziarie();
            isEditing = false;
            openDetail = false;
        }
        /// <summary>
        /// No bounds check here; the pager only offers numbers from 1 to totalPages.
        /// </summary>
        private async Task GoToPage(int pageNumber)
        {
            query.Page = pageNumber;
            await EffettuaRicerca();
        }

        private async Task PrevPage()
        {
            // Page never drops below 1, so a click on a disabled Previous does nothing.
            if (query.Page > 1)
            {
                query.Page--;
                await EffettuaRicerca();
            }
        }

        private async Task NextPage()
        {
            // Page never goes past totalPages, the value computed by the last successful search.
            if (query.Page < totalPages)
            {
                query.Page++;
                await EffettuaRicerca();
            }
        }

        private void AvviaRicerca(string comune, int prezzoDa)
        {
            // The comune is URL-encoded so spaces or ampersands in the name do not break the query
            // string; the int price needs no encoding.
            var url = $"/ricerca-aste-giudiziarie?Comune={WebUtility.UrlEncode(comune)}&PrezzoDa={prezzoDa}";
            // NavigateTo moves within the app, where the target page reads Comune and PrezzoDa
            // from the query string.
            NavigationManager.NavigateTo(url);
        }
    }

}
