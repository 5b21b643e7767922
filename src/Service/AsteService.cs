/*
 * Client for the API's auction endpoints, sending every call through the named
 * "AuthenticatedClient". Search and bulk retrieval throw HttpRequestException on a non-success
 * status. Create, edit, delete and publish do not throw on a status; they return a ResponseResult
 * with Warning set, so callers must check that flag. Successful bodies are read with
 * case-insensitive property matching, and auction bodies are written in camelCase.
 */
using APIModels.Aste;
using APIModels.Aste.Ricerca;
using APIModels.Aste.Ricerca.Response;
using APIModels.Account;
using APIModels.GAC;
using APIModels.Idealista;
using APIModels.User;
using GridSystemInfrastructure;
using GridSystemInfrastructure.Response;
using System.Net.Http.Json;

namespace AsteCrawler.Service
{
    public class AsteService
    {
        private readonly HttpClient _httpClient;
        public AsteService(IHttpClientFactory httpClientFactory)
        {
            // One client is created per service instance and reused for every call; the relative
            // paths below resolve against that client's base address.
            _httpClient = httpClientFactory.CreateClient("AuthenticatedClient");
        }

        public async Task<QueryResultResponse<AstaResponseData>> RicercaAsteAsync(RicercaAsteGiudiziarie ricerca)
        {
            // The search criteria travel as a JSON POST body, not in the query string.
            var response = await _httpClient.PostAsJsonAsync("api/Aste/Ricerca", ricerca);

            if (response.IsSuccessStatusCode)
            {
                return await response.Content.ReadFromJsonAsync<QueryResultResponse<AstaResponseData>>(
                       new System.Text.Json.JsonSerializerOptions
                       {
                           PropertyNameCaseInsensitive = true
                       });
            }
            else
            {
                // The exception message carries only the reason phrase; the response body is not
                // read.
                throw new HttpRequestException($"Errore nella richiesta API: {response.ReasonPhrase}");
            }
        }

        /// <summary>
        /// Recupera aste complete da lista proprietà ricevuta
        /// </summary>
        /// <param name="ricercaAste"></param>
        /// <returns></returns>
        /// <exception cref="HttpRequestException"></exception>
        public async Task<QueryResultResponse<APIModels.Aste.Asta>> RecuperoAsteCompleteAsync(List<GetAsteRequest> ricercaAste)
        {
            // Sends the whole request list in one POST and returns all matching auctions in a
            // single paged result; a failure throws as in RicercaAsteAsync.
            var response = await _httpClient.PostAsJsonAsync("api/Aste/AsteSelezionate", ricercaAste);

            if (response.IsSuccessStatusCode)
            {
                return await response.Content.ReadFromJsonAsync<QueryResultResponse<APIModels.Aste.Asta>>(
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

        /// <summary>
        /// Aggiunge o modifica asta salvata in db
        /// </summary>
        /// <param name="asta"></param>
        /// <returns></returns>
        public async Task<ResponseResult<APIModels.Aste.Asta>> CreateOrEditAste(APIModels.Aste.Asta asta)
        {
            // Auction data and attachments go out as one multipart request. Disposing the form in
            // finally also disposes every part already added, even when an exception stops the
            // loop partway.
            var form = new MultipartFormDataContent();
            try
            {
                // JSON dell’asta
                var jsonContent = new StringContent(System.Text.Json.JsonSerializer.Serialize(asta, new System.Text.Json.JsonSerializerOptions
                {
                    PropertyNamingPolicy = System.Text.Json.JsonNamingPolicy.CamelCase
                }), System.Text.Encoding.UTF8, "application/json");

                // The JSON part is named "asta" and each file part is named "files", so the
                // endpoint gets one auction field and a repeated file field.
                form.Add(jsonContent, "asta");

                // Allegati
                if (asta.UploadedFiles != null)
                {
                    foreach (var file in asta.UploadedFiles)
                    {
                        // Each attachment stream is opened with a cap of 10_485_760 bytes, which
                        // is 10 × 1024 × 1024, or 10 MiB.
                        var stream = file.OpenReadStream(10_485_760);
                        var content = new StreamContent(stream);
                        content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue(file.ContentType);

                        // The file's Name becomes the part's file name, and its ContentType
                        // becomes the part's media type.
                        form.Add(content, "files", file.Name);
                    }
                }

                HttpResponseMessage response;
                // An empty Guid marks an auction that has not been saved yet, so it is created
                // with POST to api/Aste. Any other id replaces the existing auction with PUT to
                // api/Aste/{id}.
                if (asta.Id == Guid.Empty)
                {
                     response = await _httpClient.PostAsync("api/Aste", form);
                }
                else
                {
                    response = await _httpClient.PutAsync($"api/Aste/{asta.Id}", form);
                }


                if (response.IsSuccessStatusCode)
                {
                    var contentJson = await response.Content.ReadAsStringAsync();
                    // A JSON null body deserializes to a null result instead of throwing.
                    var risposta = System.Text.Json.JsonSerializer.Deserialize<ResponseResult<APIModels.Aste.Asta>>(
                        contentJson,
                        new System.Text.Json.JsonSerializerOptions { PropertyNameCaseInsensitive = true });

                    return risposta;
                }
                else
                {
                    // A failed status is not thrown; the caller gets an otherwise empty result
                    // with Warning set to true.
                    return new ResponseResult<APIModels.Aste.Asta>() { Warning = true };
                }
            }
            finally
            {
                // Assicura la chiusura dello stream e del form
                form?.Dispose();
            }
        }

        /// <summary>
        /// Elimina asta
        /// </summary>
        /// <param name="astaId"></param>
        /// <returns></returns>
        public async Task<ResponseResult> Delete(Guid astaId)
        {
            // Follows the same contract as CreateOrEditAste: the server's own ResponseResult on
            // success, and a new one with Warning set on failure.
            var response = await _httpClient.DeleteAsync($"api/Aste/{astaId}");
            if (response.IsSuccessStatusCode)
            {

                var contentJson = await response.Content.ReadAsStringAsync();
                var risposta = System.Text.Json.JsonSerializer.Deserialize<ResponseResult>(
                    contentJson,
                    new System.Text.Json.JsonSerializerOptions { PropertyNameCaseInsensitive = true });

                return risposta;
            }
            else
            {
                return new ResponseResult() { Warning = true };
            }

        }

        /// <summary>
        /// Pubblica asta e crea esportazione idealysta
        /// </summary>
        /// <param name="asta"></param>
        /// <returns></returns>
        public async Task<ResponseResult<APIModels.Aste.Asta>> Pubblica(APIModels.Aste.Asta asta)
        {
            

            //pubblicazione asta
            var jsonContent = new StringContent(System.Text.Json.JsonSerializer.Serialize(asta, new System.Text.Json.JsonSerializerOptions
            {
                PropertyNamingPolicy = System.Text.Json.JsonNamingPolicy.CamelCase,
                DefaultIgnoreCondition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull
            }), System.Text.Encoding.UTF8, "application/json");
            // Unlike CreateOrEditAste, this sends plain JSON with no attachments. WhenWritingNull
            // also drops null properties from the body entirely.
            var response = await _httpClient.PostAsync("api/Aste/Pubblica", jsonContent);

            if (response.IsSuccessStatusCode)
            {
                var contentJson = await response.Content.ReadAsStringAsync();
                var risposta = System.Text.Json.JsonSerializer.Deserialize<ResponseResult<APIModels.Aste.Asta>>(
                       contentJson,
                       new System.Text.Json.JsonSerializerOptions { PropertyNameCaseInsensitive = true });

                return risposta;
            }
            else
            {
                return new ResponseResult<APIModels.Aste.Asta>() { Warning = true };
            }
        }

        /// <summary>
        /// Recupera aste da database
        /// </summary>
        /// <returns></returns>
        public async Task<QueryResultResponse<Asta>> GetAsteDb()
        {
            // GetFromJsonAsync throws HttpRequestException on a non-success status. Its web
            // defaults match property names case-insensitively.
            return await _httpClient.GetFromJsonAsync<QueryResultResponse<Asta>>("api/Aste");
        }
    }
}
