/*
 * Code-behind for a form that edits an Asta and hands the saved result to its parent. Selected
 * files go both into UploadedFiles and into Foto as base64 data-URL previews, and removing a photo
 * drops both entries by matching names. A valid submit sends the Asta through AsteService and
 * raises OnAstaReturn only on a clean result. showFeatures drives the CSS classes of a collapsible
 * features panel.
 */
using APIModels.Aste;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.JSInterop;
using AsteCrawler.Service;
using Microsoft.AspNetCore.Components.Web;
using CommonComponents.Form;

namespace AsteCrawler.Components.Aste
{
    public partial class AstaForm { 
        
        [Parameter]public EventCallback<APIModels.Aste.Asta> OnAstaReturn { get; set; }

        [Inject]
        private IJSRuntime JSRuntime { get; set; } = default!;
        [Inject]
        AsteService AsteService { get; set; } = default!;

        /// <summary>
        /// Nested objects are created up front so deep properties can be reached without null
        /// checks.
        /// </summary>
        [Parameter]
        public Asta asta { get; set; } = new Asta()
        {
            AnnuncioAsta = new AnnuncioAsta()
            {
                Vendita = new(),
                Bene = new()
                {
                    Catastali = new()
                },
                Procedura = new()
                {
                    DelegatoVendita = new(),
                    Giudice = new(),
                    IVG = new()
                },
                Features = new()
            },
            Foto = new(),
            UploadedFiles = new()
        };

        private bool showFeatures = false;

        /// <summary>
        /// When showFeatures is false, the button gets "collapsed" and the panel gets "collapse".
        /// </summary>
        private string featuresButtonClass { get { return showFeatures ? "" : "collapsed"; } }
        private string featuresCollapseClass { get { return showFeatures ? "show" : "collapse"; } }

        private void ToggleFeatures()
        {
            showFeatures = !showFeatures;
        }

        private async Task HandleFileSelected(InputFileChangeEventArgs e)
        {            
            asta.UploadedFiles ??= [];

            // Selecting more than 10 files makes GetMultipleFiles throw.
            foreach (var file in e.GetMultipleFiles(10))
            {                
                asta.UploadedFiles.Add(file);
                
                var buffer = new byte[file.Size];
                // Files over 10,485,760 bytes (10 MiB) throw here; below that, ReadExactlyAsync
                // fills the whole file.Size buffer.
                await using var stream = file.OpenReadStream(10_485_760);
                await stream.ReadExactlyAsync(buffer);

                var dataUrl = "data:image/png;base64, " + Convert.ToBase64String(buffer);

                asta.Foto ??= [];

                asta.Foto.Add(new()
                {
                    Url = dataUrl,
                    Name = file.Name
                });
            }
        }

        private void RimuoviFoto(APIModels.Aste.Allegati.FotoAsta foto)
        {
            // With duplicate names, the first upload with that name is removed.
            var file = asta.UploadedFiles?.FirstOrDefault(f => f.Name == foto.Name);
            if (file != null)
            {
                asta.UploadedFiles.Remove(file);
            }

            asta.Foto?.Remove(foto);
        }

        private async Task HandleValidSubmit()
        {
            var response = await AsteService.CreateOrEditAste(asta);
            // A warning or null Data leaves the parent unnotified.
            if (!response.Warning  && response.Data != null)
            {
                await OnAstaReturn.InvokeAsync(response.Data);
            }
        }
    }
}
