/*
 * Summarises one auction found by a search, with a nullable price and hearing date so results can
 * lack either. A Semaforo pairs a colour string with its description.
 */
namespace APIModels.Aste.Ricerca.Response
{
    /// <summary>
    /// Riepilogo di un'asta trovata dalla ricerca
    /// </summary>
    public class AstaResponseData
    {
        public int IdAsta { get; set; }
        public Guid SearchId { get; set; }
        public string Categoria { get; set; }
        public string Indirizzo { get; set; }
        public string Comune { get; set; }
        public string Tribunale { get; set; }
        public string Ruolo { get; set; }
        public decimal? PrezzoBase { get; set; }
        public DateTime? DataUdienza { get; set; }
        public string NumeroLotto { get; set; }
        public string UrlPhoto { get; set; }
        public string UrlSchedaDettagliata { get; set; }
        /// <summary>
        /// The initializer gives every newly constructed result a Semaforo object, so setting Color
        /// needs no null check.
        /// </summary>
        public Semaforo Semaforo { get; set; } = new();
    }

    public class Semaforo
    {
        public string Color { get; set; }
        public string Descrizione { get; set; }
    }
}
