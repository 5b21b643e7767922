/*
 * Shows the auctions (Asta) held in AstaStateService and lets the user create, edit, save, delete
 * and publish them. On initialization it loads the list from AsteService into the shared state.
 * The markup renders a header with a create button, a modal hosting AstaForm bound to
 * astaSelected, and an AsteView over the list with four action buttons per item. Create and edit
 * choose what astaSelected points at and open the modal. The form's returned object and the
 * results of save and publish all go through RefreshAsta, which updates the shared list by IdAsta
 * and republishes it with SetAste.
 */
using APIModels.Aste;
using APIModels.Aste.Allegati;
using AsteCrawler.Service;
using CommonComponents.Modal;
using GridSystemInfrastructure.Response;
using IdealistaApi.IdealistaModels.Publication;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;

namespace AsteCrawler.Components;

public class Dashboard : ComponentBase
{
    [Inject] private AstaStateService AstaStateService { get; set; }

    /// <summary>
    /// Builds the UI in three parts: the header with its create button, the modal wrapping
    /// AstaForm, and the AsteView list whose per-item template carries the action buttons.
    /// </summary>
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "h3");
        __builder.AddMarkupContent(1, "\r\n    Dashboard ");
        __builder.OpenElement(2, "button");
        __builder.AddAttribute(3, "class", "btn btn-link");
        __builder.AddAttribute<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(4, "onclick",
            Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(
                this, this.CreaAsta));
        __builder.AddMarkupContent(5, " crea asta ➕");
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.AddMarkupContent(6, "\r\n\r\n\r\n");
        // The modal's content is rendered with the current astaSelected, so pointing that field at
        // another object and re-rendering is how the form switches between a new and an existing
        // asta.
        __builder.OpenComponent<CommonComponents.Modal.Modal>(7);
        __builder.AddComponentParameter(8, "Title", "Esempio Modal");
        __builder.AddComponentParameter(9, "ShowCloseButton", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(true));
        __builder.AddAttribute(10, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) =>
        {
            __builder2.OpenComponent<AsteCrawler.Components.Aste.AstaForm>(11);
            __builder2.AddComponentParameter(12, "asta",
                Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<APIModels.Aste.Asta>(this.astaSelected));
            __builder2.AddComponentParameter(13, "OnAstaReturn",
                Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<APIModels.Aste.Asta>>(
                    Microsoft.AspNetCore.Components.EventCallback.Factory.Create<APIModels.Aste.Asta>(this,
                        this.Callback)));
            __builder2.CloseComponent();
        }));
        // Stores the rendered Modal instance in modalRef; Edit and CreaAsta call Show on it, so
        // they rely on this capture having run.
        __builder.AddComponentReferenceCapture(14, (__value) =>
        {
            this.modalRef = (CommonComponents.Modal.Modal)__value;
        });
        __builder.CloseComponent();
        __builder.AddMarkupContent(15, "\r\n\r\n\r\n");
        __builder.OpenComponent<AsteCrawler.Components.Aste.AsteView>(16);
        // This predicate returns true for every asta, so it excludes none.
        __builder.AddComponentParameter(17, "Predicate", (Func<Asta, bool>)((x) => true));
        __builder.AddComponentParameter(18, "Aste",
            Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Collections.Generic.List<APIModels.Aste.Asta>>(AstaStateService.Aste));
        // Runs once per asta; each of the four buttons closes over that asta and calls Edit,
        // Salva, Cancella (with its Id) or Pubblica.
        __builder.AddAttribute(19, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment<APIModels.Aste.Asta>)((asta) =>
            new Microsoft.AspNetCore.Components.RenderFragment(__builder2 =>
            {
                __builder2.OpenElement(20, "button");
                __builder2.AddAttribute(21, "class", "btn btn-link");
                __builder2.AddAttribute<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(22, "onclick",
                    Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this,
                        () => Edit(asta)));
                __builder2.AddMarkupContent(23, "✏️");
                __builder2.CloseElement();
                __builder2.AddMarkupContent(24, "\r\n        ");
                __builder2.OpenElement(25, "button");
                __builder2.AddAttribute(26, "class", "btn btn-link");
                __builder2.AddAttribute<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(27, "onclick",
                    Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this,
                        () => Salva(asta)));
                __builder2.AddMarkupContent(28, "💾");
                __builder2.CloseElement();
                __builder2.AddMarkupContent(29, "\r\n        ");
                __builder2.OpenElement(30, "button");
                __builder2.AddAttribute(31, "class", "btn btn-link");
                __builder2.AddAttribute<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(32, "onclick",
                    Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this,
                        () => Cancella(asta.Id)));
                __builder2.AddMarkupContent(33, "🗑️");
                __builder2.CloseElement();
                __builder2.AddMarkupContent(34, "\r\n\r\n        ");
                __builder2.OpenElement(35, "button");
                __builder2.AddAttribute(36, "class", "btn btn-link");
                __builder2.AddAttribute<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(37, "onclick",
                    Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this,
                        () => Pubblica(asta)));
                __builder2.AddMarkupContent(38, "🔌");
                __builder2.CloseElement();
            })));
        __builder.CloseComponent();
    }


    /// <summary>
    /// If the response has no Items, the shared list is left as it was; otherwise it is replaced by
    /// a list built from them.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        var asteResponse = await AsteService.GetAsteDb();
        if (asteResponse.Items != null)
            AstaStateService.SetAste(asteResponse.Items.ToList());
    }

    /// <summary>
    /// Starts with every nested part present (AnnuncioAsta with Vendita, Bene with Catastali, and
    /// Procedura, plus an empty Foto list), so code reaching into these members finds objects
    /// instead of null.
    /// </summary>
    public Asta astaSelected = new()
    {
        AnnuncioAsta = new AnnuncioAsta
        {
            Vendita = new DettagliVendita(),
            Bene = new DettagliBene()
            {
                Catastali = new DatiCatastali()
            },
            Procedura = new DettagliProcedura()
        },
        Foto = new List<FotoAsta>()
    };


    /// <summary>
    /// Matches on IdAsta and replaces the entry when found, otherwise appends. For example, with
    /// IdAsta values [A, B], a result with B overwrites position 1 and one with C becomes the third
    /// item. The list is changed in place and then handed to SetAste.
    /// </summary>
    private void RefreshAsta(Asta result)
    {
        var index = AstaStateService.Aste.FindIndex(x => x.IdAsta == result.IdAsta);
        if (index != -1)
        {
            AstaStateService.Aste[index] = result;
        }
        else
        {
            AstaStateService.Aste.Add(result);
        }

        AstaStateService.SetAste(AstaStateService.Aste);
    }

    /// <summary>
    /// Receives the asta that AstaForm returns through OnAstaReturn and merges it into the shared
    /// list.
    /// </summary>
    private void Callback(Asta obj)
    {
        RefreshAsta(obj);
    }

    /// <summary>
    /// astaSelected becomes the very object held in the shared list, not a copy, before the modal
    /// opens.
    /// </summary>
    private void Edit(Asta asta)
    {
        astaSelected = asta;
        modalRef.Show();
        StateHasChanged();
    }

    private async Task Salva(Asta asta)
    {
        var response = await AsteService.CreateOrEditAste(asta);
        // Only a response with Warning false and non-null Data touches the list; any other outcome
        // leaves local state unchanged.
        if (response.Warning == false && response.Data != null)
        {
            RefreshAsta(response.Data);
        }
    }

    /// <summary>
    /// Removal matches on Id, whereas RefreshAsta matches on IdAsta.
    /// </summary>
    private async Task Cancella(Guid id)
    {
        var result = await AsteService.Delete(id);
        if (result.Warning == false)
        {
            // Builds a new list without the entries whose Id equals id; Except compares with
            // Asta's default equality and yields each remaining element only once.
            var items = AstaStateService.Aste.Except(AstaStateService.Aste.Where(x => x.Id == id)).ToList();
            AstaStateService.SetAste(items);
        }
    }

    private async Task Pubblica(Asta asta)
    {
        // Follows the same rule as Salva: the list is refreshed with the published asta only when
        // Warning is false and Data is present.
        var response = await AsteService.Pubblica(asta);
        if (response.Warning == false && response.Data != null)
        {
            RefreshAsta(response.Data);
        }
    }

    /// <summary>
    /// A fresh object each time, so values left in a previous form don't carry over into the new
    /// asta.
    /// </summary>
    private void CreaAsta(MouseEventArgs obj)
    {
        astaSelected = new()
        {
            AnnuncioAsta = new AnnuncioAsta
            {
                Vendita = new DettagliVendita(),
                Bene = new DettagliBene()
                {
                    Catastali = new DatiCatastali()
                },
                Procedura = new DettagliProcedura()
            },
            Foto = new List<FotoAsta>()
        };
        modalRef.Show();
    }


    [Inject] private AsteService AsteService { get; set; }

    /// <summary>
    /// Null until the reference capture in BuildRenderTree runs.
    /// </summary>
    private CommonComponents.Modal.Modal modalRef;
}
