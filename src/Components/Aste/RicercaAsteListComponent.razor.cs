/*
 * Shows a list of auctions as selectable cards. The user can filter the cards by a search term,
 * sort them by category or base price, tick several cards, open a detail modal for one, and send
 * the ticked ones off for full retrieval. Selection state lives in a dictionary keyed by IdAsta,
 * which the lifecycle methods fill and which every render reads. Filtering and sorting are
 * recomputed on each render from searchTerm, sortedBy and ascending. The "Processa" action turns
 * the ticked rows into requests for AsteService, stores any non-empty result in AstaStateService,
 * and navigates to "/asteComplete".
 */
namespace AsteCrawler.Components.Aste
{
    using APIModels.Aste;
    using APIModels.Aste.Ricerca.Response;

    using AsteCrawler.Service;

    using CommonComponents.Modal;

    using GridSystemInfrastructure.Response;

    using Microsoft.AspNetCore.Components;
    using Microsoft.AspNetCore.Components.Web;

    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Net.Http.Json;
    using System.Threading.Tasks;

    [Route("/aste-list")]
    public partial class RicercaAsteListComponent : ComponentBase
    {
        /// <summary>
        /// Auctions to display, usually passed by a parent. OnInitialized and OnParametersSet
        /// replace null with an empty collection, so the rest of the code can enumerate it without
        /// null checks.
        /// </summary>
        [Parameter]
        public IEnumerable<AstaResponseData> Aste { get; set; }

        /// <summary>
        /// Filled by the component reference capture when the modal is rendered; ShowModal depends
        /// on it having been set by a prior render.
        /// </summary>
        private Modal modalRef;

        /// <summary>
        /// Maps each IdAsta to its ticked state. Keys are added by the lifecycle methods and never
        /// removed, and the indexer lookups in GetCardClass, GetSelectedAste and ToggleSelectRow
        /// depend on every displayed id already being registered here.
        /// </summary>
        private Dictionary<int, bool> selectedRows = [];

        /// <summary>
        /// Recomputed on every access; nothing is cached between renders.
        /// </summary>
        private IEnumerable<AstaResponseData> FilteredAste
        {
            get
            {
                // An empty search term keeps every auction. Otherwise a match is a
                // case-insensitive substring of either Categoria or Indirizzo, so "roma" matches
                // an address containing "Roma".
                var filteredResults = Aste.Where(asta => string.IsNullOrEmpty(searchTerm) ||
                                                         asta.Categoria.Contains(searchTerm, StringComparison.OrdinalIgnoreCase) ||
                                                         asta.Indirizzo.Contains(searchTerm, StringComparison.OrdinalIgnoreCase));

                // Ordinamento
                if (sortedBy == "Categoria")
                {
                    // Any other value of sortedBy leaves the filtered order as it came from Aste.
                    filteredResults = ascending ? filteredResults.OrderBy(asta => asta.Categoria) :
                                                  filteredResults.OrderByDescending(asta => asta.Categoria);
                }
                else if (sortedBy == "PrezzoBase")
                {
                    filteredResults = ascending ? filteredResults.OrderBy(asta => asta.PrezzoBase) :
                                                  filteredResults.OrderByDescending(asta => asta.PrezzoBase);
                }

                // Materialised so the render loop enumerates a fixed snapshot rather than
                // re-running the query.
                return filteredResults.ToList();
            }
        }

        private AstaResponseData astaDettaglio = new();

        /// <summary>
        /// The integer passed to each builder call marks that frame's position for render diffing,
        /// so a given number must stay on the same element from one render to the next.
        /// </summary>
        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            // With nothing to show, only the message is rendered; the toolbar, the cards, the
            // Processa button and the modal are all skipped.
            if (Aste == null || !Aste.Any())
            {
                __builder.AddMarkupContent(0, "<p>Nessuna asta disponibile.</p>");
                return;
            }
            __builder.OpenElement(1, "div");
            __builder.AddMarkupContent(2, "<h4>Riepilogo Aste Selezionate</h4> ");
            __builder.OpenElement(3, "button");
            __builder.AddAttribute(4, "type", "button");
            __builder.AddAttribute(5, "onclick", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () =>
            {
                ToggleSelectAll();
            }));
            __builder.AddAttribute(6, "class", "btn btn-link");
            __builder.AddMarkupContent(7, "☑️");
            __builder.CloseElement();
            // GetSelectedAste is lazy, so it is evaluated twice here: once for the check and once
            // for the loop.
            if (GetSelectedAste().Any())
            {
                __builder.OpenElement(8, "ul");
                foreach (var asta in GetSelectedAste())
                {
                    __builder.OpenElement(9, "li");
                    __builder.AddContent(10, asta.Categoria);
                    __builder.AddContent(11, " - ");
                    __builder.AddContent(12, asta.Indirizzo);
                    __builder.AddContent(13, " - ");
                    // A null PrezzoBase renders nothing. Otherwise Italian currency formatting
                    // applies, e.g. 1234.5 becomes "1.234,50 €".
                    __builder.AddContent(14, asta.PrezzoBase?.ToString("C2", CultureInfo.CreateSpecificCulture("it-IT")));
                    __builder.CloseElement();
                }
                __builder.CloseElement();
            }
            else
            {
                __builder.AddMarkupContent(15, "<p>Nessuna asta selezionata.</p>");
            }
            __builder.CloseElement();
            __builder.OpenElement(16, "div");
            __builder.AddAttribute(17, "class", "mb-3");
            __builder.OpenElement(18, "input");
            __builder.AddAttribute(19, "type", "text");
            __builder.AddAttribute(20, "class", "form-control");
            __builder.AddAttribute(21, "placeholder", "Cerca...");
            // FilterAste updates searchTerm on every keystroke, so the cards re-filter while
            // typing. The onchange binder below writes the same field once the input loses focus.
            __builder.AddAttribute(22, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, FilterAste));
            __builder.AddAttribute(23, "value", BindConverter.FormatValue(searchTerm));
            __builder.AddAttribute(24, "onchange", EventCallback.Factory.CreateBinder(this, __value => searchTerm = __value, searchTerm));
            __builder.SetUpdatesAttributeName("value");
            __builder.CloseElement();
            __builder.AddMarkupContent(25, "\r\n        ");
            __builder.OpenElement(26, "button");
            __builder.AddAttribute(27, "class", "btn btn-secondary mt-2");
            __builder.AddAttribute(28, "onclick", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () =>
            {
                SortAsteBy("Categoria");
            }));
            // The icon shows the current direction only on the button whose criterion is active.
            // The other button gets the neutral sort icon.
            if (sortedBy == "Categoria" && ascending)
            {
                __builder.AddMarkupContent(29, "<i class=\"fa fa-sort-up\"></i>");
            }
            else if (sortedBy == "Categoria" && !ascending)
            {
                __builder.AddMarkupContent(30, "<i class=\"fa fa-sort-down\"></i>");
            }
            else
            {
                __builder.AddMarkupContent(31, "<i class=\"fa fa-sort\"></i>");
            }
            __builder.AddMarkupContent(32, "            Ordina per Titolo\r\n        ");
            __builder.CloseElement();
            __builder.AddMarkupContent(33, "\r\n        ");
            __builder.OpenElement(34, "button");
            __builder.AddAttribute(35, "class", "btn btn-secondary mt-2");
            __builder.AddAttribute(36, "onclick", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () =>
            {
                SortAsteBy("PrezzoBase");
            }));
            if (sortedBy == "PrezzoBase" && ascending)
            {
                __builder.AddMarkupContent(37, "<i class=\"fa fa-sort-up\"></i>");
            }
            else if (sortedBy == "PrezzoBase" && !ascending)
            {
                __builder.AddMarkupContent(38, "<i class=\"fa fa-sort-down\"></i>");
            }
            else
            {
                __builder.AddMarkupContent(39, "<i class=\"fa fa-sort\"></i>");
            }
            __builder.AddMarkupContent(40, "            Ordina per Costo\r\n        ");
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.OpenElement(41, "div");
            __builder.AddAttribute(42, "class", "row");
            foreach (var asta in FilteredAste)
            {
                __builder.OpenElement(43, "div");
                __builder.AddAttribute(44, "class", "col-md-4 mb-3");
                __builder.OpenElement(45, "div");
                // Adds "selected" to the card's class when its row is ticked, so the card
                // highlight follows the dictionary.
                __builder.AddAttribute(46, "class", $"card {GetCardClass(asta.IdAsta)}");
                // A click anywhere on the card toggles its selection; the checkbox inside has no
                // handler of its own.
                __builder.AddAttribute(47, "onclick", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () =>
                {
                    ToggleSelectRow(asta.IdAsta);
                }));
                __builder.OpenElement(48, "div");
                __builder.AddAttribute(49, "class", "position-relative");
                __builder.OpenElement(50, "div");
                __builder.AddAttribute(51, "class", "semaforo");
                // Semaforo is read without a null check, so each auction is expected to carry one.
                __builder.AddAttribute(52, "style", $"background-color:{asta.Semaforo.Color};");
                __builder.AddAttribute(53, "title", asta.Semaforo.Descrizione);
                __builder.CloseElement();
                __builder.AddMarkupContent(54, "\r\n                        ");
                __builder.OpenElement(55, "input");
                __builder.AddAttribute(56, "type", "checkbox");
                __builder.AddAttribute(57, "class", "custom-checkbox");
                // Shows the dictionary state but does not write to it; the card's click handler
                // does the toggling.
                __builder.AddAttribute(58, "checked", selectedRows[asta.IdAsta]);
                __builder.CloseElement();
                __builder.AddMarkupContent(59, "\r\n                        ");
                __builder.OpenElement(60, "img");
                // UrlPhoto is a relative path appended to a fixed site root.
                __builder.AddAttribute(61, "src", "https://www.astegiudiziarie.it" + asta.UrlPhoto);
                __builder.AddAttribute(62, "class", "card-img-top");
                __builder.AddAttribute(63, "alt", "Immagine Asta");
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.AddMarkupContent(64, "\r\n                    ");
                __builder.OpenElement(65, "div");
                __builder.AddAttribute(66, "class", "card-body row");
                __builder.OpenElement(67, "div");
                __builder.AddAttribute(68, "class", "col-12");
                __builder.OpenElement(69, "h5");
                __builder.AddAttribute(70, "class", "card-title");
                __builder.AddContent(71, asta.Categoria);
                __builder.CloseElement();
                __builder.AddMarkupContent(72, "\r\n                            ");
                __builder.OpenElement(73, "p");
                __builder.AddAttribute(74, "class", "card-text");
                __builder.AddMarkupContent(75, "<strong>Prezzo Base:</strong> ");
                __builder.AddContent(76, asta.PrezzoBase?.ToString("C2", CultureInfo.CreateSpecificCulture("it-IT")));
                __builder.AddMarkupContent(77, "<br>\r\n                                ");
                __builder.AddMarkupContent(78, "<strong>Indirizzo:</strong> ");
                __builder.AddContent(79, asta.Indirizzo);
                __builder.AddMarkupContent(80, "<br>\r\n                                ");
                __builder.AddMarkupContent(81, "<strong>Comune:</strong> ");
                __builder.AddContent(82, asta.Comune);
                __builder.AddMarkupContent(83, "<br>\r\n                                ");
                __builder.AddMarkupContent(84, "<strong>Tribunale:</strong> ");
                __builder.AddContent(85, asta.Tribunale);
                __builder.AddMarkupContent(86, "<br>\r\n                                ");
                __builder.AddMarkupContent(87, "<strong>Ruolo:</strong> ");
                __builder.AddContent(88, asta.Ruolo);
                __builder.AddMarkupContent(89, "<br>\r\n                                ");
                __builder.AddMarkupContent(90, "<strong>Data Udienza:</strong> ");
                // A null DataUdienza renders nothing; otherwise it appears as day/month/year, e.g.
                // "05/03/2024".
                __builder.AddContent(91, asta.DataUdienza?.ToString("dd/MM/yyyy"));
                __builder.AddMarkupContent(92, "<br>\r\n                                ");
                __builder.AddMarkupContent(93, "<strong>Numero Lotto:</strong> ");
                __builder.AddContent(94, asta.NumeroLotto);
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.AddMarkupContent(95, "\r\n                        ");
                __builder.OpenElement(96, "div");
                __builder.AddAttribute(97, "class", "col-12");
                __builder.OpenElement(98, "button");
                __builder.AddAttribute(99, "class", "btn btn-primary");
                // Stops the click from reaching the card, so opening the detail does not also
                // toggle the row's selection.
                __builder.AddEventStopPropagationAttribute(100, "onclick", true);
                __builder.AddAttribute(101, "onclick", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () =>
                {
                    OpenDetail(asta);
                }));
                __builder.AddContent(102, "Dettaglio");
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.CloseElement();
            }
            __builder.CloseElement();
            __builder.OpenElement(103, "button");
            __builder.AddAttribute(104, "class", "btn btn-primary process-button");
            __builder.AddAttribute(105, "onclick", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => RecuperoAsteCompleteAsync()));
            __builder.AddContent(106, "Processa");
            __builder.CloseElement();
            __builder.OpenComponent<CommonComponents.Modal.Modal>(107);
            __builder.AddComponentParameter(108, "Title", "Esempio Modal");
            __builder.AddComponentParameter(109, "ShowCloseButton", true);
            // The detail modal receives the current astaDettaglio as a parameter each time the
            // component renders, so it shows whichever auction OpenDetail last chose.
            __builder.AddAttribute(110, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) =>
            {
                __builder2.OpenComponent<AsteCrawler.Components.Modal.RicercaDettaglioModal>(111);
                __builder2.AddComponentParameter(112, "astaDettaglio", astaDettaglio);
                __builder2.CloseComponent();
            }
            ));
            __builder.AddComponentReferenceCapture(113, (__value) =>
            {
                modalRef = (CommonComponents.Modal.Modal)__value;
            }
            );
            __builder.CloseComponent();
        }
        /// <summary>
        /// Runs once before the first OnParametersSet, registering every initial auction as
        /// unticked.
        /// </summary>
        protected override void OnInitialized()
        {
            Aste ??= [];
            foreach (AstaResponseData asta in Aste)
            {
                selectedRows.Add(asta.IdAsta, false);
            }
        }

        /// <summary>
        /// Runs on each parameter update. New ids are added as unticked, while existing entries
        /// keep their ticked state across parameter changes.
        /// </summary>
        protected override void OnParametersSet()
        {
            Aste ??= [];

            foreach (AstaResponseData asta in Aste)
            {
                if (!selectedRows.ContainsKey(asta.IdAsta))
                {
                    selectedRows.Add(asta.IdAsta, false);
                }
            }
        }

        private void ShowModal()
        {
            modalRef.Show();
        }

        /// <summary>
        /// astaDettaglio is assigned before the modal is shown, and the re-render after the click
        /// passes that auction to the modal's content.
        /// </summary>
        private void OpenDetail(AstaResponseData asta)
        {
            astaDettaglio = asta;
            ShowModal();
        }

        private async Task RecuperoAsteCompleteAsync()
        {
            // Lazy query over the dictionary, re-evaluated for each Contains call below.
            IEnumerable<int> selected = selectedRows.Where(x => x.Value).Select(y => y.Key);

            // Only auctions still present in Aste are sent, even if the dictionary holds ticked
            // ids from earlier parameter sets. Each request carries the detail page path, prefixed
            // with the same site root as the photos, plus the auction's SearchId.
            List<GetAsteRequest> aste = Aste.Where(x => selected.Contains(x.IdAsta)).Select(x => new GetAsteRequest
            {
                IdAsta = x.IdAsta,
                Url = $"https://www.astegiudiziarie.it{x.UrlSchedaDettagliata}",
                SearchId = x.SearchId,
            })
            .ToList();  

            QueryResultResponse<Asta> items = await AsteService.RecuperoAsteCompleteAsync(aste);

            // Navigation happens only when the service returns at least one item. A null or empty
            // result leaves the user on this page and changes no state.
            if (items is not null && items.Items is not null && items.Items.Any())
            { 
                AstaState.SetAste(items?.Items?.ToList());
                NavigationManager.NavigateTo("/asteComplete");
            }
        }

        [Inject]
        private NavigationManager NavigationManager { get; set; }

        [Inject]
        private AstaStateService AstaState { get; set; }

        [Inject]
        private AsteService AsteService { get; set; }

        /// <summary>
        /// Empty by default, which makes FilteredAste return every auction.
        /// </summary>
        private string searchTerm = string.Empty;
        /// <summary>
        /// Together with ascending, starts the list sorted by category A to Z.
        /// </summary>
        private string sortedBy = "Categoria";
        private bool ascending = true;

        /// <summary>
        /// Tracks whether the last action left every row ticked. ToggleSelectAll reads it to decide
        /// whether the next press ticks or clears.
        /// </summary>
        private bool selectAll = false;

        /// <summary>
        /// Flips the flag and applies it to every auction in Aste. For example, with two of three
        /// rows ticked and selectAll false, one press ticks all three; a second press clears all
        /// three.
        /// </summary>
        private void ToggleSelectAll()
        {
            selectAll = !selectAll;

            foreach (AstaResponseData selected in Aste)
            {
                selectedRows[selected.IdAsta] = selectAll;
            }
        }
        private void ToggleSelectRow(int idAsta)
        {
            selectedRows[idAsta] = !selectedRows[idAsta];

            // Checks every dictionary entry, including ids not in the current Aste. Ticking the
            // last unticked row sets the flag true, and unticking any row sets it false.
            selectAll = selectedRows.Values.All(value => value == true);
        }

        /// <summary>
        /// Walks a snapshot of the keys so the loop does not enumerate the dictionary while
        /// assigning to it.
        /// </summary>
        private void ResetCheckbox()
        {
            foreach (int idAsta in selectedRows.Keys.ToList())
            {
                selectedRows[idAsta] = false;
            }

            selectAll = false;
        }

        /// <summary>
        /// Throws KeyNotFoundException for an id never registered by the lifecycle methods.
        /// </summary>
        private string GetCardClass(int idAsta)
        {
            return selectedRows[idAsta] ? "selected" : "";
        }

        private void FilterAste(ChangeEventArgs e)
        {
            // Takes the raw input value as text; the next render applies it through FilteredAste.
            searchTerm = e.Value.ToString();
        }

        /// <summary>
        /// Pressing the active criterion reverses the direction, while choosing a new one starts
        /// ascending. From Categoria ascending, Categoria gives descending, and then PrezzoBase
        /// gives PrezzoBase ascending.
        /// </summary>
        private void SortAsteBy(string criteria)
        {
            if (sortedBy == criteria)
                ascending = !ascending;
            else
            {
                sortedBy = criteria;

                ascending = true;
            }
        }

        /// <summary>
        /// Follows the order of Aste rather than the current filter and sort, so the summary lists
        /// ticked auctions even when the search hides them.
        /// </summary>
        private IEnumerable<AstaResponseData> GetSelectedAste()
        {
            return Aste.Where(asta => selectedRows[asta.IdAsta]);
        }
    }
}
