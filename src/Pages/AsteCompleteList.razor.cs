/*
 * Shows a page of auction items taken from the injected shared state service. Each item gets edit,
 * save, publish and, when it has a non-empty Id, delete buttons, and a modal holds an edit form.
 * Save, publish and the form's return all pass the resulting item to RefreshAsta, which puts it
 * into the shared list and hands the list back to the state service. Delete instead removes
 * matching items and hands the list back the same way. The page subscribes StateHasChanged to the
 * service's OnChange when initialised and removes it on Dispose, so shared-state changes re-render
 * the page.
 */
using APIModels.Aste;
using AsteCrawler.Components.Aste;
using AsteCrawler.Service;
using CommonComponents.Modal;
using GridSystemInfrastructure.Response;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace AsteCrawler.Pages
{
    [Route("/asteComplete")]
    public class AsteCompleteList : ComponentBase, IDisposable
    {
        /// <summary>
        /// Filled by the reference capture at the end of BuildRenderTree. The modal renders only
        /// when the list is non-empty, and that is also the only case in which edit buttons exist,
        /// so Edit always finds it set.
        /// </summary>
        private Modal modalRef;

        [Parameter]
        public List<Asta> Aste { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.AddMarkupContent(0, "<h3>Lista Dettagliata delle Aste</h3>\r\n\r\n\r\n");
            builder.AddMarkupContent(1, "<div class=\"alert alert-warning\" role=\"alert\">\r\n    -mettere una leggenda di colori scelti\r\n    -mettere tasto per carousel immagini (non ci sono ancora)\r\n    -link url al sito aste\r\n</div>");

            // With a null or empty list, only the headings and a message render. The AsteView and
            // the Modal are both skipped.
            if (AstaState.Aste == null || !AstaState.Aste.Any())
            {
                builder.AddMarkupContent(2, "<p><em>Nessuna asta disponibile.</em></p>");
                return;
            }

            builder.OpenComponent<AsteView>(3);
            builder.AddComponentParameter(4, "Aste", AstaState.Aste);
            // This predicate returns true for every item, so nothing is excluded.
            builder.AddComponentParameter(5, "Predicate", new Func<Asta, bool>(x => true));
            // This template receives one Asta. Each button's handler closes over that asta, so a
            // click acts on the row it was rendered for.
            builder.AddAttribute(6, "ChildContent", (RenderFragment<Asta>)(asta => actions =>
            {
                actions.OpenElement(7, "button");
                actions.AddAttribute(8, "class", "btn btn-link");
                actions.AddAttribute(9, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Edit(asta)));
                actions.AddMarkupContent(10, "✏️");
                actions.CloseElement();
                actions.AddMarkupContent(11, "\r\n            ");

                actions.OpenElement(12, "button");
                actions.AddAttribute(13, "class", "btn btn-link");
                actions.AddAttribute(14, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Salva(asta)));
                actions.AddMarkupContent(15, "💾");
                actions.CloseElement();
                actions.AddMarkupContent(16, "\r\n            ");

                actions.OpenElement(17, "button");
                actions.AddAttribute(18, "class", "btn btn-link");
                actions.AddAttribute(19, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Pubblica(asta)));
                actions.AddMarkupContent(20, "🔌");
                actions.CloseElement();

                // Cancella deletes by Id, so items whose Id is Guid.Empty get no delete button.
                if (asta.Id != Guid.Empty)
                {
                    actions.OpenElement(21, "button");
                    actions.AddAttribute(22, "class", "btn btn-link");
                    actions.AddAttribute(23, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Cancella(asta.Id)));
                    actions.AddMarkupContent(24, "🗑️");
                    actions.CloseElement();
                }
            }));
            builder.CloseComponent();

            builder.OpenComponent<Modal>(25);
            builder.AddComponentParameter(26, "Title", "Modifica");
            builder.AddComponentParameter(27, "ShowCloseButton", true);
            builder.AddAttribute(28, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenComponent<AstaForm>(29);
                // astaSelected is read each time this fragment renders. That is why Edit sets it
                // and then calls StateHasChanged to give the form the chosen item.
                content.AddComponentParameter(30, "asta", astaSelected);
                content.AddComponentParameter(31, "OnAstaReturn", EventCallback.Factory.Create<Asta>(this, Callback));
                content.CloseComponent();
            }));
            builder.AddComponentReferenceCapture(32, value => modalRef = (Modal)value);
            builder.CloseComponent();
        }

        /// <summary>
        /// Returns "N/A" for a null contact. Otherwise it joins name, phone and email with " - ",
        /// and null parts become empty text.
        /// </summary>
        private string FormatContatti(APIModels.Aste.Contatti contatto)
        {
            if (contatto == null)
                return "N/A";

            return $"{contatto.Nome} - {contatto.Telefono} - {contatto.Email}";
        }

        protected override void OnInitialized()
        {
            // Must be matched by the removal in Dispose. Otherwise the service keeps calling
            // StateHasChanged on this component after it is gone.
            AstaState.OnChange += StateHasChanged;
        }

        public void Dispose()
        {
            AstaState.OnChange -= StateHasChanged;
        }
        #region Action Menu
        private void Edit(Asta asta)
        {
            // The form gets this item only on the re-render triggered just below.
            astaSelected = asta;
            modalRef.Show();
            StateHasChanged();
        }

        private async Task Salva(Asta asta)
        {
            ResponseResult<Asta> response = await AsteService.CreateOrEditAste(asta);
            // Only a response with no warning and non-null data changes the list. Any other
            // response leaves the shown items as they were.
            if (!response.Warning && response.Data != null)
            {
                RefreshAsta(response.Data);
            }
        }

        private async Task Pubblica(Asta asta)
        {
            ResponseResult<Asta> response = await AsteService.Pubblica(asta);
            if (!response.Warning && response.Data != null)
            {
                RefreshAsta(response.Data);
            }
        }

        /// <summary>
        /// Matches on IdAsta, not Id. Example: with items whose IdAsta are A and B, a result with
        /// IdAsta B replaces index 1, while a result with IdAsta C is appended as a third item. In
        /// both cases the same list instance is then passed to SetAste.
        /// </summary>
        private void RefreshAsta(Asta result)
        {
            int index = AstaState.Aste.FindIndex(x => x.IdAsta == result.IdAsta);
            if (index != -1)
            {
                AstaState.Aste[index] = result;
            }
            else
            {
                AstaState.Aste.Add(result);
            }
            AstaState.SetAste(AstaState.Aste);
        }

        private async Task Cancella(Guid id)
        {
            var del = await AsteService.Delete(id);
            // On a warning nothing is removed. On success every item with that Id is dropped, not
            // just the first.
            if (!del.Warning)
            {
                AstaState.Aste.RemoveAll(x => x.Id == id);
                AstaState.SetAste(AstaState.Aste);
            }
        }
        #endregion

        #region Modal Events
        [Inject]
        private AsteService AsteService { get; set; }

        [Inject]
        private AstaStateService AstaState { get; set; }

        /// <summary>
        /// Receives the item returned by AstaForm and merges it like a save.
        /// </summary>
        private void Callback(Asta obj)
        {
            RefreshAsta(obj);
        }

        /// <summary>
        /// Every nested object is created up front, so the form has non-null sub-objects even
        /// before any Edit selects an item.
        /// </summary>
        public Asta astaSelected = new Asta()
        {
            AnnuncioAsta = new AnnuncioAsta()
            {
                Vendita = new DettagliVendita(),
                Bene = new DettagliBene()
                {
                    Catastali = new DatiCatastali(),
                },
                Procedura = new DettagliProcedura()
            },
            Foto = new List<APIModels.Aste.Allegati.FotoAsta>()
        };
        #endregion
    }
}
