/*
 * Renders an auction search form and sends its contents to AsteService, passing the returned items
 * to the parent through OnRicercaCompletata. Every input, the address picked in the autocomplete
 * and the incoming Comune and PrezzoDa parameters all write into the one ricercaAsteGiudiziarie
 * object the component holds. A valid EditForm submit and the one-time automatic search in
 * OnParametersSetAsync both run through HandleValidSubmit, which sends that same object. The date
 * fields are rendered only while SalvaRicerca is checked.
 */
using APIModels.Aste.Ricerca;
using APIModels.Aste.Ricerca.Response;
using AsteCrawler.Service;
using CommonComponents.MapBox;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace AsteCrawler.Components.Aste;

[Authorize]
public class RicercaAsteForm : ComponentBase
{
    /// <summary>
    /// Receives result?.Items as an enumerable, so handlers must accept null when the service
    /// returns null or a result without Items.
    /// </summary>
    [Parameter] public EventCallback<IEnumerable<AstaResponseData>> OnRicercaCompletata { get; set; }
    [Inject] private AsteService AsteService { get; set; } = null!;

    [Parameter] public string? Comune { get; set; }
    [Parameter] public int? PrezzoDa { get; set; }
    [Parameter] public bool AutoSearch { get; set; }

    /// <summary>
    /// The single model shared by the form bindings and the search call; it is never replaced, so
    /// typed values survive between submissions. Start defaults to the time the component instance
    /// is created, and both lists begin empty.
    /// </summary>
    private RicercaAsteGiudiziarie ricercaAsteGiudiziarie = new RicercaAsteGiudiziarie
    {
        TipologiaAsta = [],
        IdCategorie = [],
        Start = DateTime.Now,
    };

    /// <summary>
    /// Becomes true once the automatic search has run, so later parameter updates from the parent
    /// do not repeat it.
    /// </summary>
    private bool _initialized = false;

    /// <summary>
    /// Sequence numbers must stay constant per call site so the renderer can match frames between
    /// renders; new elements need new unique numbers rather than a renumbering.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<EditForm>(0);
        builder.AddComponentParameter(1, "Model", ricercaAsteGiudiziarie);
        // EditForm invokes this only after DataAnnotationsValidator reports no errors for the
        // model.
        builder.AddComponentParameter(2, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, HandleValidSubmit));
        builder.AddAttribute(3, "ChildContent", (RenderFragment<EditContext>)(context => formBuilder =>
        {
            formBuilder.OpenComponent<DataAnnotationsValidator>(4);
            formBuilder.CloseComponent();
            formBuilder.AddMarkupContent(5, "\r\n\r\n    ");

            formBuilder.OpenElement(6, "div");
            formBuilder.AddAttribute(7, "class", "form-group");
            formBuilder.AddMarkupContent(8, "<label for=\"comune\">Comune</label>\r\n        ");
            formBuilder.OpenComponent<MapboxAutocomplete>(9);
            formBuilder.AddComponentParameter(10, "ElementId", "comune");
            formBuilder.AddComponentParameter(11, "AccessToken", "YOUR_MAPBOX_ACCESS_TOKEN");
            // The selected address string is stored as Comune through OnSelectedAddressChanged;
            // the form has no other input for Comune.
            formBuilder.AddComponentParameter(12, "OnAddressSelected", EventCallback.Factory.Create<string>(this, OnSelectedAddressChanged));
            formBuilder.CloseComponent();
            formBuilder.CloseElement();
            formBuilder.AddMarkupContent(13, "\r\n\r\n    ");

            formBuilder.OpenElement(14, "div");
            formBuilder.AddAttribute(15, "class", "form-group");
            formBuilder.AddMarkupContent(16, "<label for=\"prezzoDa\">Prezzo Da</label>\r\n        ");
            // Value, ValueChanged and ValueExpression together form a two-way binding;
            // ValueExpression lets the EditContext identify the PrezzoDa field for validation
            // state.
            formBuilder.OpenComponent<InputNumber<int>>(17);
            formBuilder.AddComponentParameter(18, "id", "prezzoDa");
            formBuilder.AddComponentParameter(19, "class", "form-control");
            formBuilder.AddComponentParameter(20, "Value", ricercaAsteGiudiziarie.PrezzoDa);
            formBuilder.AddComponentParameter(21, "ValueChanged", EventCallback.Factory.Create<int>(this, value => ricercaAsteGiudiziarie.PrezzoDa = value));
            formBuilder.AddComponentParameter(22, "ValueExpression", (Expression<Func<int>>)(() => ricercaAsteGiudiziarie.PrezzoDa));
            formBuilder.CloseComponent();
            formBuilder.CloseElement();
            formBuilder.AddMarkupContent(23, "\r\n\r\n    ");

            formBuilder.OpenElement(24, "div");
            formBuilder.AddAttribute(25, "class", "form-group form-check");
            formBuilder.OpenComponent<InputCheckbox>(26);
            formBuilder.AddComponentParameter(27, "id", "salvaRicerca");
            formBuilder.AddComponentParameter(28, "class", "form-check-input");
            formBuilder.AddComponentParameter(29, "Value", ricercaAsteGiudiziarie.SalvaRicerca);
            // Because the callback is created with this as receiver, invoking it re-renders the
            // component, which is what makes the date section below appear or disappear.
            formBuilder.AddComponentParameter(30, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => ricercaAsteGiudiziarie.SalvaRicerca = value));
            formBuilder.AddComponentParameter(31, "ValueExpression", (Expression<Func<bool>>)(() => ricercaAsteGiudiziarie.SalvaRicerca));
            formBuilder.CloseComponent();
            formBuilder.AddMarkupContent(32, "\r\n        ");
            formBuilder.AddMarkupContent(33, "<label for=\"salvaRicerca\" class=\"form-check-label\">Salva Ricerca</label>");
            formBuilder.CloseElement();

            // Checked on every render, so unchecking SalvaRicerca removes the date inputs but
            // keeps the Start and End values already in the model.
            if (ricercaAsteGiudiziarie.SalvaRicerca)
            {
                formBuilder.OpenElement(34, "div");
                formBuilder.AddAttribute(35, "class", "form-group");
                formBuilder.AddMarkupContent(36, "<label for=\"start\">Data Inizio</label>\r\n            ");
                formBuilder.OpenComponent<InputDate<DateTime>>(37);
                formBuilder.AddComponentParameter(38, "id", "start");
                formBuilder.AddComponentParameter(39, "class", "form-control");
                formBuilder.AddComponentParameter(40, "Value", ricercaAsteGiudiziarie.Start);
                formBuilder.AddComponentParameter(41, "ValueChanged", EventCallback.Factory.Create<DateTime>(this, value => ricercaAsteGiudiziarie.Start = value));
                formBuilder.AddComponentParameter(42, "ValueExpression", (Expression<Func<DateTime>>)(() => ricercaAsteGiudiziarie.Start));
                formBuilder.CloseComponent();
                formBuilder.AddMarkupContent(43, "\r\n            ");
                formBuilder.OpenComponent<ValidationMessage<DateTime>>(44);
                formBuilder.AddComponentParameter(45, "For", (Expression<Func<DateTime>>)(() => ricercaAsteGiudiziarie.Start));
                formBuilder.CloseComponent();
                formBuilder.CloseElement();

                formBuilder.OpenElement(46, "div");
                formBuilder.AddAttribute(47, "class", "form-group");
                formBuilder.AddMarkupContent(48, "<label for=\"end\">Data Fine</label>\r\n            ");
                // End is nullable, so clearing this input sets End to null, while Start above is
                // non-nullable.
                formBuilder.OpenComponent<InputDate<DateTime?>>(49);
                formBuilder.AddComponentParameter(50, "id", "end");
                formBuilder.AddComponentParameter(51, "class", "form-control");
                formBuilder.AddComponentParameter(52, "Value", ricercaAsteGiudiziarie.End);
                formBuilder.AddComponentParameter(53, "ValueChanged", EventCallback.Factory.Create<DateTime?>(this, value => ricercaAsteGiudiziarie.End = value));
                formBuilder.AddComponentParameter(54, "ValueExpression", (Expression<Func<DateTime?>>)(() => ricercaAsteGiudiziarie.End));
                formBuilder.CloseComponent();
                formBuilder.AddMarkupContent(55, "\r\n            ");
                formBuilder.OpenComponent<ValidationMessage<DateTime?>>(56);
                formBuilder.AddComponentParameter(57, "For", (Expression<Func<DateTime?>>)(() => ricercaAsteGiudiziarie.End));
                formBuilder.CloseComponent();
                formBuilder.CloseElement();

                // Static notice shown alongside the date fields whenever saving is selected.
                formBuilder.AddMarkupContent(58, "<div class=\"alert alert-warning\" role=\"alert\">\r\n            Se il comune già esiste, le date di inizio e fine verranno sovrascritte.\r\n        </div>");
            }

            formBuilder.AddMarkupContent(59, "<button type=\"submit\" class=\"btn btn-primary\">Cerca</button>");
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Runs after each parameter set, but the automatic search fires at most once: only when
    /// AutoSearch is true and at least one of Comune or PrezzoDa is supplied. For example
    /// AutoSearch true, Comune "Roma" and PrezzoDa null copies only Comune and keeps the model's
    /// current PrezzoDa. With neither value supplied, _initialized stays false, so a later
    /// parameter set that brings one can still trigger the search.
    /// </summary>
    protected override async Task OnParametersSetAsync()
    {
        if (!_initialized && AutoSearch)
        {
            if (!string.IsNullOrEmpty(Comune) || PrezzoDa.HasValue)
            {
                if (!string.IsNullOrEmpty(Comune))
                {
                    // An empty string is skipped, so it never clears a Comune already in the
                    // model.
                    ricercaAsteGiudiziarie.Comune = Comune;
                }
                if (PrezzoDa.HasValue)
                {
                    ricercaAsteGiudiziarie.PrezzoDa = PrezzoDa.Value;
                }
                // Set before awaiting, so a parameter set arriving while the search is in flight
                // does not start a second one.
                _initialized = true;
                await HandleValidSubmit();
            }
        }
    }

    private async Task HandleValidSubmit()
    {
        // Overwrites TipoRicerca with 1 on every search, whatever value it held before.
        ricercaAsteGiudiziarie.TipoRicerca = 1;
        var result = await AsteService.RicercaAsteAsync(ricercaAsteGiudiziarie);
        // Null-conditional access turns a missing result or missing Items into a null argument
        // instead of an exception.
        await OnRicercaCompletata.InvokeAsync(result?.Items?.AsEnumerable());
        Console.WriteLine("Form submitted and event raised");
        // Requests a re-render after the awaited search and callback have completed.
        StateHasChanged();
    }

    /// <summary>
    /// Only records the address; no search starts until the form is submitted.
    /// </summary>
    private Task OnSelectedAddressChanged(string newAddress)
    {
        ricercaAsteGiudiziarie.Comune = newAddress;
        return Task.CompletedTask;
    }

    /// <summary>
    /// Adds the value when absent and removes it when present, so two calls with the same value
    /// leave the list as it was; matching relies on the equality of TipologiaAsta.
    /// </summary>
    private void ToggleTipologia(TipologiaAsta tipologia)
    {
        if (ricercaAsteGiudiziarie.TipologiaAsta.Contains(tipologia))
        {
            ricercaAsteGiudiziarie.TipologiaAsta.Remove(tipologia);
        }
        else
        {
            ricercaAsteGiudiziarie.TipologiaAsta.Add(tipologia);
        }
    }

    /// <summary>
    /// Same add-or-remove toggle as ToggleTipologia, applied to the IdCategorie list and relying on
    /// the equality of CategoriaAsta.
    /// </summary>
    private void ToggleCategoria(CategoriaAsta categoria)
    {
        if (ricercaAsteGiudiziarie.IdCategorie.Contains(categoria))
        {
            ricercaAsteGiudiziarie.IdCategorie.Remove(categoria);
        }
        else
        {
            ricercaAsteGiudiziarie.IdCategorie.Add(categoria);
        }
    }
}
