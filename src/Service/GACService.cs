/*
 * Calls the API endpoints for the Idealista connection, Idealista contacts, and GAC settings and
 * metrics through the named "AuthenticatedClient". Save methods report the status as a bool and
 * never throw because of it. Read methods call EnsureSuccessStatusCode, so any non-success
 * response throws HttpRequestException. Bodies are read with ReadFromJsonAsync's web defaults,
 * which match property names case-insensitively.
 */
using IdealistaApi.Models.Get;
using System.Collections.Generic;
using System.Net.Http.Json;
using System.Text.Json;

namespace AsteCrawler.Service
{
    public class GACService
    {
        private readonly HttpClient _httpClient;
        public GACService(IHttpClientFactory httpClientFactory)
        {
            _httpClient = httpClientFactory.CreateClient("AuthenticatedClient");
        }

        /// <summary>
        /// Salvataggio connessione per idealista
        /// </summary>
        /// <param name="connection"></param>
        /// <returns></returns>
        public async Task<bool> SaveConnectionAsync(APIModels.Idealista.IdealistaConnectionVm connection)
        {
            // Returns false on any non-success status; the response body is not read.
            var response = await _httpClient.PostAsJsonAsync("api/idealista/connection", connection);
            return response.IsSuccessStatusCode;
        }

        /// <summary>
        /// Recuperae connessione per idealista
        /// </summary>
        /// <returns></returns>
        public async Task<APIModels.Idealista.IdealistaConnectionVm> GetConnectionAsync()
        {
            var response = await _httpClient.GetAsync("api/idealista/connection");
            response.EnsureSuccessStatusCode();

            // A JSON null body returns null here rather than throwing.
            var connection = await response.Content.ReadFromJsonAsync<APIModels.Idealista.IdealistaConnectionVm>();

            return connection;
        }

        /// <summary>
        /// Recupera contatti idealista
        /// </summary>
        /// <returns></returns>
        public async Task<IdealistaApi.Models.Get.Contact[]> GetContactsAsync()
        {
            // Page and size are fixed in the URL, so only the first page of at most 100 contacts
            // is fetched.
            var response = await _httpClient.GetAsync("api/idealista/contacts?page=1&size=100");
            response.EnsureSuccessStatusCode();

            var contacts = await response.Content.ReadFromJsonAsync<IdealistaApi.Models.Get.ContactResponse>();

            // Returns null when the body is JSON null; otherwise returns the response's contacts
            // array, which may itself be null.
            return contacts?.contacts;
        }



        /// <summary>
        /// Salvataggio impostazioni
        /// </summary>
        /// <param name="setting"></param>
        /// <returns></returns>
        public async Task<bool> SaveSettingAsync(APIModels.GAC.SettingVm setting)
        {
            // Same contract as SaveConnectionAsync: true only for a success status.
            var response = await _httpClient.PostAsJsonAsync("api/GAC/Setting", setting);
            return response.IsSuccessStatusCode;
        }

        /// <summary>
        /// Recupero impostazioni
        /// </summary>
        /// <returns></returns>
        public async Task<APIModels.GAC.SettingVm> GetSettingAsync()
        {
            var response = await _httpClient.GetAsync("api/GAC/Setting");
            response.EnsureSuccessStatusCode();

            var setting = await response.Content.ReadFromJsonAsync<APIModels.GAC.SettingVm>();

            return setting;
        }

        /// <summary>
        /// Recupero metriche
        /// </summary>
        /// <returns></returns>
        public async Task<List<APIModels.GAC.GacMetricsVm>> GetMetricsAsync()
        {
            var response = await _httpClient.GetAsync("api/GAC/Metrics");
            response.EnsureSuccessStatusCode();

            var metrics = await response.Content.ReadFromJsonAsync<List<APIModels.GAC.GacMetricsVm>>();

            return metrics;
        }
    }
}
