/*
 * Renders a searchable, sortable list of auction cards from the Aste parameter, building the
 * markup by hand in BuildRenderTree. The text box writes searchTerm, and the sort buttons change
 * sortedBy and ascending through SortAsteBy. Every render reads FilteredAste, which filters by
 * title or description and orders by GetSortValue. Photo thumbnails and the camera button fill
 * Images and then call Show on one shared modal whose carousel receives that list. modalRef is
 * captured during rendering, so those click handlers depend on the modal having been rendered
 * first.
 */
using APIModels.Aste;
using APIModels.Aste.Allegati;
using CommonComponents.Modal;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace AsteCrawler.Components.Aste
{
    /// <summary>
    /// Reached by route, the component receives no Aste value, so BuildRenderTree falls back to an
    /// empty list.
    /// </summary>
    [Route("/aste")]
    public class AsteView : ComponentBase
    {
        [Parameter]
        public List<Asta> Aste { get; set; }

        [Parameter]
        public Func<Asta, bool>? Predicate { get; set; }

        /// <summary>
        /// Optional per-auction template, rendered inside each card's action container with that
        /// card's Asta as context.
        /// </summary>
        [Parameter]
        public RenderFragment<Asta>? ChildContent { get; set; }
        /// <summary>
        /// Current filter text, where an empty string disables filtering; both the oninput and
        /// onchange handlers write it.
        /// </summary>
        private string searchTerm = string.Empty;
        /// <summary>
        /// Must match a case in GetSortValue, that is "Titolo" or "PrezzoBase"; any other value
        /// sorts by title.
        /// </summary>
        private string sortedBy = "Titolo";
        private bool ascending = true;
        /// <summary>
        /// Assigned by the reference capture at the end of BuildRenderTree and null before that.
        /// </summary>
        private CommonComponents.Modal.Modal modalRef;
        /// <summary>
        /// Handed to the carousel inside the modal; the handlers replace the whole list before
        /// opening the modal, so the next render shows the new set.
        /// </summary>
        public List<string> Images { get; set; }
        /// <summary>
        /// Recomputed on every access, including each read in BuildRenderTree. Matching is
        /// case-insensitive on title or description, so searchTerm "villa" keeps an auction titled
        /// "Villa al mare".
        /// </summary>
        private IEnumerable<Asta> FilteredAste
        {
            get
            {
                var filtered = Aste
                    .Where(asta => string.IsNullOrEmpty(searchTerm) ||
                                   asta.AnnuncioAsta.Titolo.Contains(searchTerm, StringComparison.OrdinalIgnoreCase) ||
                                   asta.AnnuncioAsta.Descrizione.Contains(searchTerm, StringComparison.OrdinalIgnoreCase));
                // Keys are typed as object, but every item uses the same criterion, so the default
                // comparer always compares values of the same type, such as strings for Titolo.
                return ascending
                    ? filtered.OrderBy(asta => GetSortValue(asta, sortedBy))
                    : filtered.OrderByDescending(asta => GetSortValue(asta, sortedBy));
            }
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Replaces a missing parameter so the Where in FilteredAste never runs over null.
            Aste ??= [];
            builder.AddMarkupContent(0, "<h3>Ricerca e Ordinamento Aste</h3>");

            builder.OpenElement(1, "div");
            builder.AddAttribute(2, "class", "mb-3");
            builder.OpenElement(3, "input");
            builder.AddAttribute(4, "type", "text");
            builder.AddAttribute(5, "class", "form-control");
            builder.AddAttribute(6, "placeholder", "Cerca...");
            // oninput updates searchTerm on every keystroke, so the cards narrow while typing. The
            // value attribute, the onchange binder and SetUpdatesAttributeName together form the
            // usual two-way binding shape.
            builder.AddAttribute(7, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, FilterAste));
            builder.AddAttribute(8, "value", BindConverter.FormatValue(searchTerm));
            builder.AddAttribute(9, "onchange", EventCallback.Factory.CreateBinder(this, (string value) => searchTerm = value, searchTerm));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            // Sequences 10 and 11 each open a region in AddSortButton, so the numbering inside can
            // restart at 0 without colliding.
            AddSortButton(builder, 10, "Titolo", "Titolo");
            AddSortButton(builder, 11, "PrezzoBase", "Prezzo");
            builder.CloseElement();

            // With no matching auctions, rendering stops here, so neither the card container nor
            // the modal is emitted on that render.
            if (FilteredAste == null || !FilteredAste.Any())
            {
                builder.AddMarkupContent(12, "<p><em>Nessuna asta disponibile.</em></p>");
                return;
            }

            builder.OpenElement(13, "div");
            builder.AddAttribute(14, "class", "card-container");
            // Every card reuses the same sequence numbers and no keys are set, so Blazor matches
            // cards by position when the order or filter changes.
            foreach (var asta in FilteredAste)
            {
                builder.OpenElement(15, "div");
                builder.AddAttribute(16, "class", "card asta-card " + GetCardClass(asta));
                builder.OpenElement(17, "div");
                builder.AddAttribute(18, "class", "card-body");

                builder.OpenElement(19, "h5");
                builder.AddAttribute(20, "class", "card-title");
                builder.AddContent(21, asta.AnnuncioAsta.Titolo);
                // Each click lambda captures its own foto, because a foreach variable is fresh per
                // iteration, so a thumbnail opens only its own URL.
                foreach (var foto in asta.Foto)
                {
                    builder.OpenElement(22, "img");
                    builder.AddAttribute(23, "src", foto.Url);
                    builder.AddAttribute(24, "class", "img-thumbnail");
                    builder.AddAttribute(25, "style", "width: 50px; height: 50px; cursor: pointer;");
                    builder.AddAttribute(26, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ShowImage(foto.Url)));
                    builder.CloseElement();
                }
                builder.OpenElement(27, "button");
                builder.AddAttribute(28, "class", "btn btn-link");
                // Opens the modal with the FilePath of every photo of this auction.
                builder.AddAttribute(29, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SetImages(asta)));
                builder.AddMarkupContent(30, "📸");
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(31, "div");
                builder.AddAttribute(32, "class", "card-content");

                builder.OpenElement(33, "div");
                builder.AddAttribute(34, "class", "card-left");
                // "C" and "g" use the current culture's currency and short date-time patterns.
                AddCardText(builder, 35, "Prezzo Base", asta.AnnuncioAsta.Vendita.PrezzoBase.ToString("C"));
                AddCardText(builder, 36, "Offerta minima", asta.AnnuncioAsta.Vendita.OffertaMinima.ToString("C"));
                AddCardText(builder, 37, "Data Udienza", asta.AnnuncioAsta.Vendita.DataOraUdienza.ToString("g"));
                AddCardText(builder, 38, "Termine Presentazione Offerte", asta.AnnuncioAsta.Vendita.TerminePresentazioneOfferte.ToString("g"));
                AddCardText(builder, 39, "Indirizzo Bene", asta.AnnuncioAsta.Bene.Indirizzo);
                AddCardText(builder, 40, "Vani", asta.AnnuncioAsta.Bene.Vani);
                AddCardText(builder, 41, "Metri Quadri", asta.AnnuncioAsta.Bene.MetriQuadri);
                AddCardText(builder, 42, "Disponibilità", asta.AnnuncioAsta.Bene.Disponibilita);
                builder.CloseElement();

                builder.OpenElement(43, "div");
                builder.AddAttribute(44, "class", "card-right");
                AddCardText(builder, 45, "Tribunale", asta.AnnuncioAsta.Procedura.Tribunale);
                AddCardText(builder, 46, "Tipo Procedura", asta.AnnuncioAsta.Procedura.TipoProcedura);
                AddCardText(builder, 47, "Foglio Catastale", asta.AnnuncioAsta.Bene.Catastali.Foglio);
                AddCardText(builder, 48, "Particella Catastale", asta.AnnuncioAsta.Bene.Catastali.Particella);
                AddCardText(builder, 49, "Subalterno Catastale", asta.AnnuncioAsta.Bene.Catastali.Subalterno);
                AddCardText(builder, 50, "Contatti Delegato Vendita", FormatContatti(asta.AnnuncioAsta.Procedura.DelegatoVendita));
                AddCardText(builder, 51, "Contatti Giudice", FormatContatti(asta.AnnuncioAsta.Procedura.Giudice));
                AddCardText(builder, 52, "Contatti IVG", FormatContatti(asta.AnnuncioAsta.Procedura.IVG));
                builder.CloseElement();

                builder.CloseElement();

                builder.OpenElement(53, "div");
                builder.AddAttribute(54, "class", "card-description");
                AddCardText(builder, 55, "Descrizione", asta.AnnuncioAsta.Descrizione);
                builder.CloseElement();

                if (ChildContent != null)
                {
                    builder.OpenElement(56, "div");
                    builder.AddAttribute(57, "class", "action-container");
                    builder.AddContent(58, ChildContent(asta));
                    builder.CloseElement();
                }

                // The footer appears only when there is at least one sale detail, and each detail
                // is shown through its ToString.
                if (asta.DettagliVendita != null && asta.DettagliVendita.Count > 0)
                {
                    builder.OpenElement(59, "div");
                    builder.AddAttribute(60, "class", "card-footer");
                    builder.AddMarkupContent(61, "<h6>Dati di Vendita</h6>");
                    builder.OpenElement(62, "ul");
                    foreach (var dettaglio in asta.DettagliVendita)
                    {
                        builder.OpenElement(63, "li");
                        builder.AddContent(64, dettaglio.ToString());
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                    builder.CloseElement();
                }

                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();

            // A single modal serves every card. Its child content reads Images when it renders,
            // which is why both handlers assign Images before calling Show.
            builder.OpenComponent<CommonComponents.Modal.Modal>(65);
            builder.AddComponentParameter(66, "Title", "Foto");
            builder.AddComponentParameter(67, "ShowCloseButton", true);
            builder.AddComponentParameter(68, "Size", "modal-lg");
            builder.AddComponentParameter(69, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenComponent<Carousel>(0);
                content.AddComponentParameter(1, "Images", Images);
                content.CloseComponent();
            }));
            builder.AddComponentReferenceCapture(70, component => modalRef = (CommonComponents.Modal.Modal)component);
            builder.CloseComponent();
        }

        /// <summary>
        /// The outer sequence opens a region with its own numbering. The icon is neutral for the
        /// inactive column and shows the direction for the active one. With sortedBy "Titolo" and
        /// ascending true, the Titolo button gets fa-sort-up and the Prezzo button gets fa-sort.
        /// </summary>
        private void AddSortButton(RenderTreeBuilder builder, int sequence, string criteria, string label)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "button");
            builder.AddAttribute(1, "class", "btn btn-secondary mt-2");
            builder.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SortAsteBy(criteria)));
            string icon = sortedBy != criteria ? "fa fa-sort" : ascending ? "fa fa-sort-up" : "fa fa-sort-down";
            builder.AddMarkupContent(3, $"<i class=\"{icon}\"></i>");
            builder.AddContent(4, $" Ordina per {label}");
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// The label is inserted as raw markup, while the value goes through AddContent and is
        /// rendered as text.
        /// </summary>
        private void AddCardText(RenderTreeBuilder builder, int sequence, string label, object? value)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "p");
            builder.AddAttribute(1, "class", "card-text");
            builder.AddMarkupContent(2, $"<strong>{label}:</strong> ");
            builder.AddContent(3, value);
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Supplies the key for FilteredAste; an unknown criterion falls back to the title.
        /// </summary>
        private object GetSortValue(Asta asta, string criteria)
        {
            switch (criteria)
            {
                case "Titolo":
                    return asta.AnnuncioAsta.Titolo;
                case "PrezzoBase":
                    return asta.AnnuncioAsta.Vendita.PrezzoBase;
                default:
                    return asta.AnnuncioAsta.Titolo;
            }
        }
        /// <summary>
        /// A null Foto collection yields an empty list, so the carousel still receives a non-null
        /// value.
        /// </summary>
        async Task SetImages(Asta asta)
        {
            Images = asta.Foto?.Select(x => x.FilePath).ToList() ?? new();
            modalRef.Show();
        }
        private void ShowImage(string imagePath)
        {
            Images = new List<string>() { imagePath };
            modalRef.Show();
        }

        private void FilterAste(ChangeEventArgs e)
        {
            searchTerm = e.Value.ToString();
        }
        /// <summary>
        /// Clicking the active column flips the direction, and a new column always starts
        /// ascending. From Titolo ascending, clicking Titolo gives Titolo descending; clicking
        /// Prezzo then gives PrezzoBase ascending.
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

        /// <summary>
        /// The checks run in order of priority: an expired auction is red even if it is also
        /// published, a published one is green, and any other with a non-empty Id is blue. Anything
        /// else gets no extra class.
        /// </summary>
        private string GetCardClass(Asta asta)
        {
            if (asta.Scaduta)
            {
                return "shadow-red";
            }
            else if (asta.Pubblicato)
            {
                return "shadow-green";
            }
            else if (asta.Id != Guid.Empty)
            {
                return "shadow-blue";
            }
            return string.Empty;
        }

        /// <summary>
        /// A missing contact shows "N/A". Otherwise name, phone and email are joined with " - ",
        /// and a null field becomes empty in the interpolated string.
        /// </summary>
        private string FormatContatti(Contatti contatto)
        {
            if (contatto == null)
            {
                return "N/A";
            }
            return $"{contatto.Nome} - {contatto.Telefono} - {contatto.Email}";
        }
    }
}
