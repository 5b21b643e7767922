/*
 * Holds the criteria and results of a judicial auction search, along with a separate sort and
 * paging query. The enums start at 1.
 */
using APIModels.Aste.Ricerca.Response;

namespace APIModels.Aste.Ricerca
{
    public class RicercaAsteGiudiziarie
    {
        public string Comune { get; set; }
        /// <summary>
        /// PrezzoDa is an int here but a decimal in RicercaAsteQuery, so copying from the query
        /// truncates the fraction.
        /// </summary>
        public int PrezzoDa { get; set; }
        public List<TipologiaAsta> TipologiaAsta { get; set; }
        public List<CategoriaAsta> IdCategorie { get; set; }
        public int TipoRicerca { get; set; }
        public bool SalvaRicerca { get; set; }
        public DateTime Start { get; set; }
        /// <summary>
        /// End is nullable while Start is not, so a search can stay open-ended.
        /// </summary>
        public DateTime? End { get; set; }
        public List<AstaResponseData> Results { get; set; }
    }

    public class RicercaAsteQuery
    {
        public string Comune { get; set; }
        public decimal PrezzoDa { get; set; }
        public string SortBy { get; set; }
        public bool IsSortAscending { get; set; }
        public int Page { get; set; }
        public int PageSize { get; set; }
    }

    public enum TipologiaAsta
    {
        /// <summary>
        /// Because the values start at 1, a default of 0 matches no member.
        /// </summary>
        Vendita = 1,
        Asta = 2
    }

    public enum CategoriaAsta
    {
        Immobili = 1,
        Mobili = 2
    }
}
