/*
 * Saves and lists auction searches through the API's RicercheSalvate endpoint using the named
 * "AuthenticatedClient". Both calls throw HttpRequestException carrying the reason phrase on a
 * non-success status.
 */
using APIModels.Aste;
using APIModels.Aste.Ricerca;
using GridSystemInfrastructure;
using GridSystemInfrastructure.Response;
using AsteCrawler.Service.Common;
using System.Net.Http.Json;
using System.Threading.Tasks;

namespace AsteCrawler.Service
{
    /// <summary>
    /// Servizio collegato alle API per ricerca aste
    /// </summary>
    public class RicercheAsteService
    {
        private readonly HttpClient _httpClient;
        public RicercheAsteService(IHttpClientFactory httpClientFactory)
        {
            _httpClient = httpClientFactory.CreateClient("AuthenticatedClient");
        }

        /// <summary>
        /// Salva ricerca aste
        /// </summary>
        /// <param name="ricerca">Oggetto di ricerca aste</param>
        /// <returns>Esito del salvataggio</returns>
        /// <exception cref="HttpRequestException"></exception>
        public async Task<ResponseResult> SaveRicercaAsteAsync(RicercaAsteGiudiziarie ricerca)
        {
            var response = await _httpClient.PostAsJsonAsync("api/RicercheSalvate", ricerca);

            if (response.IsSuccessStatusCode)
            {
                // On success a new, empty ResponseResult is returned, and the server's body is not
                // read.
                return new ResponseResult ();
            }
            else
            {
                throw new HttpRequestException($"Errore nella richiesta API: {response.ReasonPhrase}");
            }
        }

        /// <summary>
        /// Recupero ricercha aste
        /// </summary>
        /// <param name="query"></param>
        /// <returns></returns>
        /// <exception cref="HttpRequestException"></exception>
        public async Task<QueryResultResponse<RicercaAsteGiudiziarie>> GetRicercaAsteAsync(RicercaAsteQuery query)
        {
            // The query string is built by hand and only Comune is URL-encoded; the other values
            // go in as their default text, and booleans appear as "True" or "False". For example,
            // Comune "San Vito" with Page 1 gives "?Comune=San+Vito&...&Page=1". A null Comune
            // gives an empty "Comune=", because UrlEncode returns null.
            var par = $"?Comune={System.Net.WebUtility.UrlEncode(query.Comune)}&PrezzoDa={query.PrezzoDa}&SortBy={query.SortBy}&IsSortAscending={query.IsSortAscending}&Page={query.Page}&PageSize={query.PageSize}";
            var response = await _httpClient.GetAsync($"api/RicercheSalvate{par}");

            if (response.IsSuccessStatusCode)
            {
                // Result properties are matched case-insensitively; a JSON null body returns null.
                return await response.Content.ReadFromJsonAsync<QueryResultResponse<RicercaAsteGiudiziarie>>(
                       new System.Text.Json.JsonSerializerOptions
                       {
                           PropertyNameCaseInsensitive = true
                       });
            }
            else
            {
                throw new HttpRequestException($"Errore nella richiesta API: {response.ReasonPhrase}");
            }
        }
    }
}
