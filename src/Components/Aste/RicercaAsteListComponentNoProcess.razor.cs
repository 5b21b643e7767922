/*
 * Shows a list of auctions that can be searched, sorted and selected, then sends the selected ones
 * off for full retrieval. FilteredAste is rebuilt from Aste, searchTerm, sortedBy and ascending on
 * every read, and FilterAste and SortAsteBy only change those fields. selectedRows maps each
 * IdAsta to its checkbox state and is filled as parameters arrive. RecuperoAsteCompleteAsync reads
 * selectedRows to build the request, stores the result in AstaStateService and navigates away.
 */
using AsteCrawler.Service;
using APIModels.Aste;
using Microsoft.AspNetCore.Components;
using CommonComponents.Modal;
using AsteCrawler.Components.Modal;
using APIModels.Aste.Ricerca.Response;

namespace AsteCrawler.Components.Aste
{
    [Route("/aste-listnoprocess")]
    public partial class RicercaAsteListComponentNoProcess
    {
        [Parameter]
        public IEnumerable<AstaResponseData> Aste { get; set; }

        [Inject]
        private NavigationManager NavigationManager { get; set; }

        [Inject]
        private AstaStateService AstaState { get; set; }

        [Inject]
        private AsteService AsteService { get; set; }

        /// <summary>
        /// Keyed by IdAsta, where true marks a row chosen for retrieval. The code here only adds
        /// entries, so ids no longer in Aste may linger, but they are ignored when the request is
        /// built.
        /// </summary>
        private Dictionary<int, bool> selectedRows = new Dictionary<int, bool>();
        private AstaResponseData astaDettaglio = new AstaResponseData();
        private CommonComponents.Modal.Modal modalRef;
        private string searchTerm = string.Empty;
        private string sortedBy = "Categoria";
        private bool ascending = true;
        private bool selectAll;

        // Proprietà per astaResponseData filtrato e ordinato
        private IEnumerable<AstaResponseData> FilteredAste
        {
            get
            {
                // An empty search term keeps every auction. Otherwise a case-insensitive match in
                // either Categoria or Indirizzo is enough, so "roma" matches an Indirizzo
                // containing "Roma".
                var filteredData = Aste
                    .Where(asta => string.IsNullOrEmpty(searchTerm) ||
                                   asta.Categoria.Contains(searchTerm, StringComparison.OrdinalIgnoreCase) ||
                                   asta.Indirizzo.Contains(searchTerm, StringComparison.OrdinalIgnoreCase));

                // Only the two known criteria sort. Any other value of sortedBy leaves the
                // filtered items in their original order.
                if (sortedBy == "Categoria")
                {
                    filteredData = ascending
                        ? filteredData.OrderBy(asta => asta.Categoria)
                        : filteredData.OrderByDescending(asta => asta.Categoria);
                }
                else if (sortedBy == "PrezzoBase")
                {
                    filteredData = ascending
                        ? filteredData.OrderBy(asta => asta.PrezzoBase)
                        : filteredData.OrderByDescending(asta => asta.PrezzoBase);
                }

                // ToList materialises the query, so each read yields a fixed snapshot computed
                // from the current fields.
                return filteredData.ToList();
            }
        }

        protected override void OnInitialized()
        {
            // Inizializza aste se nullo
            Aste ??= new List<AstaResponseData>();

   
            foreach (var asta in Aste)
            {
                selectedRows.Add(asta.IdAsta, false);
            }
        }

        /// <summary>
        /// Runs after OnInitialized and on every parameter update. The ContainsKey check keeps
        /// existing selections and avoids adding an id twice, while new auctions start unselected.
        /// </summary>
        protected override void OnParametersSet()
        {
            if (this.Aste == null)
            {
                 this.Aste = new List<AstaResponseData>();
            }
            foreach (var asta in this.Aste)
            {
                if (!selectedRows.ContainsKey(asta.IdAsta))
                {
                    selectedRows.Add(asta.IdAsta, false);
                }
            }
        }
        // Metodo per mostrare la modal
        private void ShowModal()
        {
            this.modalRef.Show();
        }

        // Metodo che apre i dettagli dell'asta e mostra la modal
        private void OpenDetail(AstaResponseData asta)
        {
            // The auction is stored before the modal opens so the modal shows the chosen item.
            astaDettaglio = asta;
            ShowModal();  
        }

        async Task RecuperoAsteCompleteAsync()
        {
            // This is a lazy query over selectedRows, evaluated again for each auction tested in
            // the next step.
            var selected = selectedRows.Where(x => x.Value).Select(y => y.Key);
            // Going through Aste drops stale ids that are no longer listed. Each request gets an
            // absolute URL by putting the site host in front of the relative UrlSchedaDettagliata.
            var request = Aste.Where(x => selected.Contains(x.IdAsta))
                               .Select(x => new GetAsteRequest()
                               {
                                   IdAsta = x.IdAsta,
                                   Url = "https://www.astegiudiziarie.it" + x.UrlSchedaDettagliata,
                                   SearchId = x.SearchId
                               })
                               .ToList();

            var result = await AsteService.RecuperoAsteCompleteAsync(request);

            // Navigation happens only when at least one item comes back. A null or empty result
            // leaves the user on this page with the selection intact.
            if (result != null && result.Items != null && result.Items.Any())
            {
                // The items go to the shared state service so they are still available after this
                // component is left.
                AstaState.SetAste(result?.Items?.ToList());
                NavigationManager.NavigateTo("/asteComplete");
            }
        }

        private void FilterAste(ChangeEventArgs e)
        {
            searchTerm = e.Value.ToString();
        }

        /// <summary>
        /// Choosing the current criterion flips the direction, and choosing another one switches to
        /// it in ascending order. For example, Categoria ascending followed by Categoria gives
        /// descending, and then PrezzoBase gives PrezzoBase ascending.
        /// </summary>
        private void SortAsteBy(string criteria)
        {
            if (sortedBy == criteria)
            {
                ascending = !ascending;
            }
            else
            {
                sortedBy = criteria;
                ascending = true;
            }
        }
    }
}
