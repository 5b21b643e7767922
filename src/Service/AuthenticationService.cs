/*
 * Logs users in and out against the API through the named "Auth" client, keeping ClientUserSession
 * in line with the outcome. Login only stores the returned user model in the session and writes
 * nothing to TokenManager. LogoutAsync removes the stored token and clears the session.
 */
using APIModels.Account;
using AsteCrawler.Implementation;
using GridSystemInfrastructure.Response;
using System.Net.Http.Json;
using System.Security.Authentication;
using System.Text.Json.Nodes;

namespace AsteCrawler.Service
{
    public class AuthenticationService
    {
        private readonly IHttpClientFactory _httpClient;
        private readonly TokenManager _tokenManager;
        private readonly ClientUserSession _userSession;

        public AuthenticationService(IHttpClientFactory httpClient, TokenManager tokenManager, ClientUserSession userSession)
        {
            _httpClient = httpClient;
            _tokenManager = tokenManager;
            _userSession = userSession;
        }

        public async Task<AuthStateModelToken> Login(LoginModel loginModel)
        {
            // Uses the "Auth" client, not the "AuthenticatedClient" used by the data services.
            var authClient = _httpClient.CreateClient("Auth");
            var response = await authClient.PostAsJsonAsync("api/Authenticate/login", loginModel);

            if (response.IsSuccessStatusCode )
            {
                var content = await response.Content.ReadFromJsonAsync<ResponseResult<AuthStateModelToken>>(new System.Text.Json.JsonSerializerOptions
                {
                    PropertyNameCaseInsensitive = true,
                    DefaultIgnoreCondition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull
                });

                

                // A success status alone is not enough. A missing body, or one with Warning set,
                // also counts as a failed login. Every failure throws the same
                // AuthenticationException, so callers cannot tell the cases apart.
                if(content!=null && !content.Warning)
                {
                    _userSession.CurrentUser = content.Data;
                    return _userSession.CurrentUser;
                }
                else
                {
                    throw new AuthenticationException("Errore di autenticazione");
                }
            }
            else
            {
                throw new AuthenticationException("Errore di autenticazione");
            }
        }

        public async Task LogoutAsync()
        {
            // Raises no authentication-state notification.
            // CustomAuthenticationStateProvider.SignOutAsync performs these same two steps and
            // also pushes the anonymous state.
            await _tokenManager.RemoveTokenAsync();
            _userSession.CurrentUser = null;
        }

        // Chiamata API per registrazione
        public async Task<AuthStateModelToken> RegisterAsync(string email, string password)
        {
            var authClient = _httpClient.CreateClient("Auth");
            var response = await authClient.PostAsync("api/Authenticate/login", new StringContent(System.Text.Json.JsonSerializer.Serialize(new
            {
                Email = email,
                Password = password
            })));

            return new AuthStateModelToken();
        }

        // Metodi aggiuntivi per il controllo dell'autenticazione se necessario
        public Task<bool> CheckAuthenticatedAsync()
        {
            return Task.FromResult(true);
        }
    }
}
