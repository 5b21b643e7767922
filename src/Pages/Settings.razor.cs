/*
 * Settings page whose render tree is built in code. One form edits the Idealista connection
 * (client id, secret, feed key and default contact), and a second form edits an extra title and
 * description setting. OnInitializedAsync fetches the connection, the contact list and the setting
 * from GACService and replaces the placeholder models that the fields start with. Each form
 * validates its own model with data annotations. On a valid submit it saves through the service
 * and returns to the home page only if the save reports success. AddTextInput emits the repeated
 * label-plus-input blocks for both forms.
 */
using APIModels.GAC;
using APIModels.Idealista;
using AsteCrawler.Service;
using IdealistaApi.Models.Get;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace AsteCrawler.Pages
{
    [Route("/settings")]
    public class Settings : ComponentBase
    {

        [Inject] private NavigationManager Navigation { get; set; } = default!;
        [Inject] private GACService SettingsService { get; set; } = default!;

        /// <summary>
        /// Starts as an empty model so that the first render, which happens before
        /// OnInitializedAsync finishes its awaits, still gives EditForm a model; the loaded value
        /// replaces it.
        /// </summary>
        private IdealistaConnectionVm connection = new IdealistaConnectionVm();
        private SettingVm setting = new SettingVm();
        /// <summary>
        /// Null until loaded; while null or empty, the connection form shows a warning instead of
        /// the contact picker and its submit button is disabled.
        /// </summary>
        private Contact[] contacts;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.AddMarkupContent(0, "<h3>Gestione Connessione Idealista</h3>\r\n\r\n");
            builder.OpenComponent<EditForm>(1);
            builder.AddComponentParameter(2, "Model", connection);
            builder.AddComponentParameter(3, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, HandleValidSubmit));
            // The EditContext argument is unused because inputs bind straight to the connection
            // fields; sequence numbers are literal constants so the render diff stays stable
            // between renders.
            builder.AddAttribute(4, "ChildContent", (RenderFragment<EditContext>)(context => form =>
            {
                form.OpenComponent<DataAnnotationsValidator>(5);
                form.CloseComponent();
                form.AddMarkupContent(6, "\r\n    ");
                form.OpenComponent<ValidationSummary>(7);
                form.CloseComponent();
                form.AddMarkupContent(8, "\r\n\r\n    ");
                // AddTextInput consumes nine sequence numbers from its start, so each call leaves
                // a gap: 9 uses 9 to 17 and the next markup resumes at 18, 19 uses 19 to 27 then
                // 28, and 29 uses 29 to 37 then 38.
                AddTextInput<InputText>(form, 9, "clientId", "Client ID",
                    connection.ClientId, value => connection.ClientId = value, () => connection.ClientId);
                form.AddMarkupContent(18, "\r\n\r\n    ");
                AddTextInput<InputText>(form, 19, "clientSecret", "Client Secret",
                    connection.ClientSecret, value => connection.ClientSecret = value, () => connection.ClientSecret);
                form.AddMarkupContent(28, "\r\n\r\n    ");
                AddTextInput<InputText>(form, 29, "feedKey", "Feed Key",
                    connection.FeedKey, value => connection.FeedKey = value, () => connection.FeedKey);

                if (contacts != null && contacts.Length != 0)
                {
                    form.OpenElement(38, "div");
                    form.AddAttribute(39, "class", "form-group");
                    form.AddMarkupContent(40, "<label for=\"DefaultContactId\">Default Contact</label>\r\n            ");
                    // A nullable long lets the select hold no choice; the placeholder option with
                    // an empty value binds back as null.
                    form.OpenComponent<InputSelect<long?>>(41);
                    form.AddComponentParameter(42, "id", "DefaultContactId");
                    form.AddComponentParameter(43, "class", "form-control");
                    form.AddComponentParameter(44, "Value", connection.DefaultContactId);
                    form.AddComponentParameter(45, "ValueChanged", EventCallback.Factory.Create<long?>(this, value => connection.DefaultContactId = value));
                    // ValueExpression lets the EditContext identify DefaultContactId as the bound
                    // field, which validation needs to attach messages to it.
                    form.AddComponentParameter(46, "ValueExpression", (Expression<Func<long?>>)(() => connection.DefaultContactId));
                    form.AddComponentParameter(47, "ChildContent", (RenderFragment)(options =>
                    {
                        options.AddMarkupContent(48, "<option value>Select a contact</option>");
                        foreach (var contact in contacts)
                        {
                            // Marks the option matching the stored default so the saved choice
                            // appears selected; the two branches differ only in that attribute and
                            // use separate sequence numbers.
                            if (contact.ContactId == connection.DefaultContactId)
                            {
                                options.OpenElement(49, "option");
                                options.AddAttribute(50, "selected");
                                options.AddAttribute(51, "value", contact.ContactId);
                                options.AddContent(52, contact.Name);
                                options.AddContent(53, " ");
                                options.AddContent(54, contact.LastName);
                                options.CloseElement();
                            }
                            else
                            {
                                options.OpenElement(55, "option");
                                options.AddAttribute(56, "value", contact.ContactId);
                                options.AddContent(57, contact.Name);
                                options.AddContent(58, " ");
                                options.AddContent(59, contact.LastName);
                                options.CloseElement();
                            }
                        }
                    }));
                    form.CloseComponent();
                    form.CloseElement();
                }
                else
                {
                    // Shown both when the list is empty and when contacts is still null, for
                    // example if loading never assigned it.
                    form.AddMarkupContent(60, "<div class=\"alert alert-warning mt-2\" role=\"alert\">\r\n            Non ci sono contatti disponibili. Aggiungi contatti sul sito di Idealista.\r\n        </div>");
                }

                form.OpenElement(61, "button");
                form.AddAttribute(62, "type", "submit");
                form.AddAttribute(63, "class", "btn btn-primary");
                // When the value is false Blazor omits the disabled attribute, so the button is
                // enabled only when at least one contact exists.
                form.AddAttribute(64, "disabled", contacts == null || !contacts.Any());
                form.AddContent(65, "Salva");
                form.CloseElement();
            }));
            builder.CloseComponent();
            builder.AddMarkupContent(66, "\r\n\r\n");
            builder.OpenComponent<EditForm>(67);
            builder.AddComponentParameter(68, "Model", setting);
            builder.AddComponentParameter(69, "class", "mt-2");
            builder.AddComponentParameter(70, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, HandleValidSubmitSetting));
            // Independent second form with its own model and validator, so submitting it neither
            // validates nor saves the connection form.
            builder.AddAttribute(71, "ChildContent", (RenderFragment<EditContext>)(context => form =>
            {
                form.OpenComponent<DataAnnotationsValidator>(72);
                form.CloseComponent();
                form.AddMarkupContent(73, "\r\n    ");
                form.OpenComponent<ValidationSummary>(74);
                form.CloseComponent();
                form.AddMarkupContent(75, "\r\n\r\n    ");
                AddTextInput<InputText>(form, 76, "titoloAggiuntivo", "Titolo aggiuntivo",
                    setting.TitoloAggiuntivo, value => setting.TitoloAggiuntivo = value, () => setting.TitoloAggiuntivo);
                form.AddMarkupContent(85, "\r\n\r\n    ");
                // InputTextArea also derives from InputBase<string>, so the same helper gives the
                // description a multi-line field.
                AddTextInput<InputTextArea>(form, 86, "descrizioneAggiuntiva", "Descrizione aggiuntiva",
                    setting.DescrizioneAggiuntiva, value => setting.DescrizioneAggiuntiva = value, () => setting.DescrizioneAggiuntiva);
                form.AddMarkupContent(95, "   \r\n   \r\n\r\n    ");
                form.AddMarkupContent(96, "<button type=\"submit\" class=\"btn btn-primary mt-2\">Salva</button>");
            }));
            builder.CloseComponent();
        }

        // Renders a labelled form-group with a bound text input; uses nine sequence numbers from the given start
        private void AddTextInput<TInput>(RenderTreeBuilder builder, int sequence, string id, string label,
            string value, Action<string> setValue, Expression<Func<string>> valueExpression)
            where TInput : InputBase<string>
        {
            // The same id is used for the label's for attribute and for the input's id, which
            // links the label to the field.
            builder.OpenElement(sequence, "div");
            builder.AddAttribute(sequence + 1, "class", "form-group");
            builder.AddMarkupContent(sequence + 2, $"<label for=\"{id}\">{label}</label>\r\n        ");
            builder.OpenComponent<TInput>(sequence + 3);
            builder.AddComponentParameter(sequence + 4, "id", id);
            builder.AddComponentParameter(sequence + 5, "class", "form-control");
            builder.AddComponentParameter(sequence + 6, "Value", value);
            // ValueChanged writes the typed text back into the model through setValue, and because
            // the callback targets this component the page re-renders afterwards.
            builder.AddComponentParameter(sequence + 7, "ValueChanged", EventCallback.Factory.Create<string>(this, setValue));
            builder.AddComponentParameter(sequence + 8, "ValueExpression", valueExpression);
            builder.CloseComponent();
            builder.CloseElement();
        }

        /// <summary>
        /// The three calls run one after another; if one throws, the later ones never run and their
        /// fields keep their initial values.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            connection = await SettingsService.GetConnectionAsync();
            contacts = await SettingsService.GetContactsAsync();
            setting = await SettingsService.GetSettingAsync();
        }

        private async Task HandleValidSubmit()
        {
            // On a false result the page stays as it is with no message; on success, navigation to
            // the root happens inside the app without a full reload.
            var connectionStatus = await SettingsService.SaveConnectionAsync(connection);
            if (connectionStatus) 
                Navigation.NavigateTo("/", forceLoad: false);
        }

        private async Task HandleValidSubmitSetting()
        {
            // Uses the same save-then-navigate rule as the connection form, applied to the setting
            // model.
            var settingStatus = await SettingsService.SaveSettingAsync(setting);
            if (settingStatus)
                Navigation.NavigateTo("/", forceLoad: false);
        }
    }
}
