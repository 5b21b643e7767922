/*
 * Models a judicial auction as a tree of plain objects: Asta holds the identifiers, the
 * AnnuncioAsta announcement, photos, sale notes and the Scaduta and Pubblicato flags. AnnuncioAsta
 * nests sale, property and procedure details together with the Idealista Features object.
 * DatiCatastali sits inside DettagliBene, and Contatti is reused for the sale delegate, the judge
 * and the IVG. GetAsteRequest carries the IdAsta, Url and SearchId needed to ask for one full
 * auction.
 */
using APIModels.Aste.Allegati;
using IdealistaApi.IdealistaModels.Publication;
using Microsoft.AspNetCore.Components.Forms;
using System.Text.Json.Serialization;

namespace APIModels.Aste
{
    public class Asta
    {
        public Guid Id { get; set; }
        public int IdAsta { get; set; }
        public AnnuncioAsta AnnuncioAsta { get; set; }
        public List<FotoAsta> Foto { get; set; }
        public List<string> DettagliVendita { get; set; }
        public bool Scaduta { get; set; }
        public bool Pubblicato { get; set; }

        /// <summary>
        /// System.Text.Json skips this property in both directions, so browser file handles never
        /// appear in a serialized Asta.
        /// </summary>
        [JsonIgnore]
        public List<IBrowserFile> UploadedFiles { get; set; }
    }

    public class AnnuncioAsta
    {
        public string Titolo { get; set; }
        public string Descrizione { get; set; }
        public DettagliVendita Vendita { get; set; }
        public DettagliBene Bene { get; set; }
        public DettagliProcedura Procedura { get; set; }
        /// <summary>
        /// This is the same Features type used for Idealista publication, so its field names and
        /// nullability apply here too.
        /// </summary>
        public Features Features { get; set; }
    }

    public class DettagliVendita
    {
        /// <summary>
        /// DateTime is not nullable here, so a missing value stays DateTime.MinValue rather than
        /// null.
        /// </summary>
        public DateTime DataOraUdienza { get; set; }
        public string TipoVendita { get; set; }
        public string ModalitaVendita { get; set; }
        public DateTime TerminePresentazioneOfferte { get; set; }
        public decimal PrezzoBase { get; set; }
        public decimal OffertaMinima { get; set; }
    }

    public class DettagliBene
    {
        public string Indirizzo { get; set; }
        public string Piano { get; set; }
        public string Disponibilita { get; set; }
        public string Vani { get; set; }
        /// <summary>
        /// MetriQuadri is nullable, so an unknown surface stays null instead of reading as 0.
        /// </summary>
        public decimal? MetriQuadri { get; set; }
        public DatiCatastali Catastali { get; set; }
    }

    public class DatiCatastali
    {
        public string Foglio { get; set; }
        public string Particella { get; set; }
        public string Subalterno { get; set; }
    }

    public class DettagliProcedura
    {
        public string Tribunale { get; set; }
        public string TipoProcedura { get; set; }
        public string Ruolo { get; set; }
        public Contatti DelegatoVendita { get; set; }
        public Contatti Giudice { get; set; }
        public Contatti IVG { get; set; }
    }

    public class Contatti
    {
        public string Nome { get; set; }
        public string Telefono { get; set; }
        public string Email { get; set; }
    }

    /// <summary>
    /// Richiesta dell'asta completa di un risultato di ricerca
    /// </summary>
    public class GetAsteRequest
    {
        /// <summary>
        /// These fields have the same names as IdAsta, SearchId and UrlSchedaDettagliata in
        /// AstaResponseData.
        /// </summary>
        public int IdAsta { get; set; }
        public string Url { get; set; }
        public Guid SearchId { get; set; }
    }
}
