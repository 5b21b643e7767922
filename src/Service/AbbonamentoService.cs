/*
 * Performs create, read, update and delete calls for subscriptions against the api/abbonamenti
 * endpoints, using the named AuthenticatedClient from the factory. Every method calls
 * EnsureSuccessStatusCode, so a non-success status reaches the caller as an HttpRequestException
 * rather than as a return value.
 */
using APIModels.CYNOREN;
using System.Net.Http;
using System.Text;
using System.Text.Json;

namespace AsteCrawler.Service
{
    public class AbbonamentoService
    {
        private readonly HttpClient _httpClient;

        public AbbonamentoService(IHttpClientFactory httpClientFactory)
        {
            // The paths used below are relative, so this named client must be registered with a
            // base address.
            _httpClient = httpClientFactory.CreateClient("AuthenticatedClient");
        }

        public async Task<List<AbbonamentoVm>> GetAbbonamenti()
        {
            var response = await _httpClient.GetAsync("api/abbonamenti");
            response.EnsureSuccessStatusCode();
            var content = await response.Content.ReadAsStringAsync();
            // Reading is case-insensitive so camelCase JSON maps onto the declared properties. The
            // result can be null if the body is the JSON literal null.
            return JsonSerializer.Deserialize<List<AbbonamentoVm>>(content, new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
        }

        public async Task<AbbonamentoVm> GetAbbonamentoById(Guid id)
        {
            var response = await _httpClient.GetAsync($"api/abbonamenti/{id}");
            response.EnsureSuccessStatusCode();
            var content = await response.Content.ReadAsStringAsync();
            return JsonSerializer.Deserialize<AbbonamentoVm>(content, new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
        }

        public async Task CreateAbbonamento(AbbonamentoVm abbonamento)
        {
            // Serialised with default options, so property names are sent exactly as declared on
            // AbbonamentoVm.
            var json = JsonSerializer.Serialize(abbonamento);
            var content = new StringContent(json, Encoding.UTF8, "application/json");
            var response = await _httpClient.PostAsync("api/abbonamenti", content);
            response.EnsureSuccessStatusCode();
        }

        public async Task UpdateAbbonamento(AbbonamentoVm abbonamento)
        {
            var json = JsonSerializer.Serialize(abbonamento);
            var content = new StringContent(json, Encoding.UTF8, "application/json");
            // The route id is taken from the object itself, so Id must be set before calling.
            var response = await _httpClient.PutAsync($"api/abbonamenti/{abbonamento.Id}", content);
            response.EnsureSuccessStatusCode();
        }

        public async Task DeleteAbbonamento(Guid id)
        {
            var response = await _httpClient.DeleteAsync($"api/abbonamenti/{id}");
            response.EnsureSuccessStatusCode();
        }
    }
}
