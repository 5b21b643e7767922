/*
 * Plain data objects: per-day counters of searches, results, and auctions created, published,
 * updated and expired, plus a pair of extra title and description settings.
 */
namespace APIModels.GAC
{
    public class GacMetricsVm
    {
        public DateTime Giorno { get; set; }
        public int NumeroRicerche { get; set; }
        public int RisultatiRicerche { get; set; }
        public int AsteCreate { get; set; }
        public int AstePubblicate { get; set; }
        public int AsteAggiornate { get; set; }
        public int AsteScadute { get; set; }
    }

    public class SettingVm
    {
        public string TitoloAggiuntivo { get; set; }
        public string DescrizioneAggiuntiva { get; set; }
    }
}
