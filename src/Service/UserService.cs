/*
 * Manages users through the API's api/user endpoints using the named "AuthenticatedClient", and
 * defines ExportResult for downloaded exports. On a non-success status, create, get-by-id and
 * export return null, update and delete return false, and GetUsers throws. List and export filters
 * are turned into a query string by QueryHelpers.ToQueryString.
 */
using APIModels.User;
using AsteCrawler.Service.Common;
using GridSystemInfrastructure.Response;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace AsteCrawler.Service
{
    public class UserService
    {
        private readonly HttpClient _httpClient;

        public UserService(IHttpClientFactory httpClientFactory)
        {
            _httpClient = httpClientFactory.CreateClient("AuthenticatedClient");
        }

       

        /// <summary>
        /// Crea utente
        /// </summary>
        /// <param name="userModel"></param>
        /// <returns>User id creato</returns>
        public async Task<Guid?> CreateUser(UserModelResource userModel)
        {
            // A missing UserName falls back to the Email, and that value is written into the
            // passed model before it is sent.
            userModel.UserName = userModel.UserName ?? userModel.Email;

            var response = await _httpClient.PostAsJsonAsync("api/user/create", userModel);

            if (response.IsSuccessStatusCode)
            {
                var createdUserResponse = await response.Content.ReadFromJsonAsync<JsonElement>();
                // The new id is read from the "userId" property, matched case-sensitively.
                // GetProperty throws KeyNotFoundException if the property is absent, and
                // Guid.Parse throws FormatException for text that is not a GUID.
                var userId = Guid.Parse(createdUserResponse.GetProperty("userId").ToString());

                return userId;
            }
            return null;
        }

        /// <summary>
        /// Aggiornamento utente
        /// </summary>
        /// <param name="userModel"></param>
        /// <returns></returns>
        public async Task<bool> UpdateUser(UserModelBase userModel)
        {
            // Only the status is reported; the response body is ignored.
            var response = await _httpClient.PutAsJsonAsync("api/user/update", userModel);
            return response.IsSuccessStatusCode;
        }

        /// <summary>
        /// Cancellazione utente
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public async Task<bool> DeleteUser(Guid id)
        {
            var response = await _httpClient.DeleteAsync($"api/user/delete/{id}");
            return response.IsSuccessStatusCode;
        }

        /// <summary>
        /// Recupero utente da id
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public async Task<UserModelResource?> GetUserById(Guid id)
        {
            var response = await _httpClient.GetAsync($"api/user/get/{id}");
            if (response.IsSuccessStatusCode)
            {
                // This can still return null when the body is JSON null.
                var user = await response.Content.ReadFromJsonAsync<UserModelResource>();
                return user;
            }
            return null;
        }

        /// <summary>
        /// Recupero lista utenti
        /// </summary>
        /// <param name="query"></param>
        /// <returns></returns>
        public async Task<QueryResultResponse<UserModelResource>> GetUsers(UserModelQuery query)
        {
            var options = new JsonSerializerOptions
            {
                PropertyNameCaseInsensitive = true,
                DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull
            };

            // Null filter properties are left out of the URL, and list-valued ones repeat their
            // key.
            var queryString = QueryHelpers.ToQueryString(query);
            // Unlike GetUserById, a non-success status throws HttpRequestException here instead of
            // returning null.
            return await _httpClient.GetFromJsonAsync<QueryResultResponse<UserModelResource>>($"api/user?{queryString}", options);
            
        }

        /// <summary>
        /// Esportazione utenti
        /// </summary>
        /// <param name="query"></param>
        /// <returns></returns>
        public async Task<ExportResult?> ExportUsers(UserModelQuery query)
        {
            var queryString = QueryHelpers.ToQueryString(query);
            var response = await _httpClient.GetAsync($"api/user/export?{queryString}");

            if (response.IsSuccessStatusCode)
            {
                var content = await response.Content.ReadAsByteArrayAsync();
                // The file name comes from Content-Disposition with surrounding quotes trimmed.
                // The content type is the full header text, including any parameters such as
                // charset. Either stays null when its header is absent; the ! operators do not
                // change that.
                var fileName = response.Content.Headers.ContentDisposition?.FileName?.Trim('"');
                var contentType = response.Content.Headers.ContentType?.ToString();

                return new ExportResult(content, fileName!, contentType!);
            }
            return null; 

        }
    }

    /// <summary>
    /// Immutable holder for an exported file's bytes, name and media type, set once in the
    /// constructor.
    /// </summary>
    public class ExportResult
    {
        public byte[] FileContents { get; }
        public string FileName { get; }
        public string ContentType { get; }

        public ExportResult(byte[] fileContents, string fileName, string contentType)
        {
            FileContents = fileContents;
            FileName = fileName;
            ContentType = contentType;
        }
    }
}
