/*
 * Tells Blazor who the user is by reading the JWT held by TokenManager. A missing, blank or
 * expired token gives an anonymous principal; otherwise each payload field becomes a claim on a
 * "jwt" identity. Parsing also copies the payload's "currentUser" field into the shared
 * ClientUserSession, so every state query refreshes that session. NotifyUserAuthentication stores
 * a new token and pushes the matching state, NotifyUserLogout pushes an anonymous one, and the
 * remote-authentication methods map /authentication/{action} onto the app's /login page and token
 * removal.
 */
using APIModels.Account;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.WebAssembly.Authentication;
using Microsoft.JSInterop;
using System.Security.Claims;
using System.Text.Json;

namespace AsteCrawler.Implementation
{
    public class CustomAuthenticationStateProvider : AuthenticationStateProvider, IRemoteAuthenticationService<RemoteAuthenticationState>
    {
        private readonly TokenManager _tokenManager;
        private ClientUserSession _userSession;
        private readonly NavigationManager _navigation;

        public CustomAuthenticationStateProvider(TokenManager tokenManager, ClientUserSession userSession, NavigationManager navigation)
        {
            _tokenManager = tokenManager;
            _userSession = userSession;
            _navigation = navigation;
        }

        public override async Task<AuthenticationState> GetAuthenticationStateAsync()
        {
            var token = await _tokenManager.GetTokenAsync();
            // The blank check runs first, so IsTokenExpired never receives an empty token. An
            // identity built with no authentication type reports IsAuthenticated as false.
            if (string.IsNullOrWhiteSpace(token) || _tokenManager.IsTokenExpired(token))
            {
                // Se non c'è token o è scaduto, l'utente non è autenticato
                var anonymous = new ClaimsPrincipal(new ClaimsIdentity());
                return new AuthenticationState(anonymous);
            }


            // Crea un ClaimsIdentity da un vero token JWT
            var identity = new ClaimsIdentity(ParseClaimsFromJwt(token), "jwt");
            // The "jwt" authentication type is what makes this identity report IsAuthenticated as
            // true; any non-empty type would do the same.
            var user = new ClaimsPrincipal(identity);

            return new AuthenticationState(user);
        }

        public async Task NotifyUserAuthentication(string token)
        {

            // The token is saved before the state is pushed, so a subscriber that re-queries
            // GetAuthenticationStateAsync reads the new token.
            await _tokenManager.SaveTokenAsync(token);
            var identity = new ClaimsIdentity(ParseClaimsFromJwt(token), "jwt");
            var user = new ClaimsPrincipal(identity);
            NotifyAuthenticationStateChanged(Task.FromResult(new AuthenticationState(user)));
        }

        /// <summary>
        /// Builds one claim per top-level payload field, in payload order, using the value's text;
        /// a null value becomes an empty string.
        /// </summary>
        private IEnumerable<Claim> ParseClaimsFromJwt(string jwt)
        {
            var claims = new List<Claim>();
            // The payload is the second dot-separated segment of the JWT. A string with no dot
            // makes index 1 out of range and throws IndexOutOfRangeException.
            var payload = jwt.Split('.')[1];

            var jsonBytes = ParseBase64WithoutPadding(payload);
            var keyValuePairs = JsonSerializer.Deserialize<Dictionary<string, object>>(jsonBytes);

            if (keyValuePairs != null)
            {
                foreach (var kvp in keyValuePairs)
                {
                    if (kvp.Key == "currentUser")
                    {
                        // The value is a JsonElement, and its text is passed on whether the field
                        // is a JSON object or a string holding JSON. A null value makes
                        // Deserialize throw ArgumentNullException. The field is still added as an
                        // ordinary claim below.
                        _userSession.CurrentUser = JsonSerializer.Deserialize<AuthStateModelToken>(kvp.Value?.ToString());
                    }

                    claims.Add(new Claim(kvp.Key, kvp.Value?.ToString() ?? string.Empty));
                }
            }

            return claims;
        }

        /// <summary>
        /// Converts base64url back to base64 by mapping '-' and '_' to '+' and '/' and restoring
        /// padding. A 10-character segment (10 % 4 = 2) gets "==" and becomes 12 characters; an
        /// 11-character segment gets "=". A remainder of 1 is not valid base64, so FromBase64String
        /// throws FormatException.
        /// </summary>
        private byte[] ParseBase64WithoutPadding(string base64)
        {
            base64 = base64.Replace('-', '+').Replace('_', '/');
            switch (base64.Length % 4)
            {
                case 2: base64 += "=="; break;
                case 3: base64 += "="; break;
            }
            return Convert.FromBase64String(base64);
        }

        /// <summary>
        /// Changes only what subscribers see; the stored token is left in place.
        /// </summary>
        public void NotifyUserLogout()
        {
            var anonymousUser = new ClaimsPrincipal(new ClaimsIdentity());
            NotifyAuthenticationStateChanged(Task.FromResult(new AuthenticationState(anonymousUser)));
        }

        // Pagina /authentication/{action}: il login è quello dell'app (pagina /login), il logout rimuove il token
        public async Task<RemoteAuthenticationResult<RemoteAuthenticationState>> SignInAsync(RemoteAuthenticationContext<RemoteAuthenticationState> context)
        {
            // A user who is already signed in finishes at once with the incoming state. Anyone
            // else is sent to /login, and the result reports a redirect.
            var state = await GetAuthenticationStateAsync();
            if (state.User.Identity?.IsAuthenticated == true)
            {
                return new() { Status = RemoteAuthenticationStatus.Success, State = context.State };
            }

            _navigation.NavigateTo("/login");
            return new() { Status = RemoteAuthenticationStatus.Redirect };
        }

        public async Task<RemoteAuthenticationResult<RemoteAuthenticationState>> SignOutAsync(RemoteAuthenticationContext<RemoteAuthenticationState> context)
        {
            // The token is removed and the session cleared before the anonymous state is pushed,
            // so any re-query also finds no user.
            await _tokenManager.RemoveTokenAsync();
            _userSession.CurrentUser = null;
            NotifyUserLogout();
            return new() { Status = RemoteAuthenticationStatus.Success, State = context.State };
        }

        /// <summary>
        /// Both completion steps report OperationCompleted and do no other work.
        /// </summary>
        public Task<RemoteAuthenticationResult<RemoteAuthenticationState>> CompleteSignInAsync(RemoteAuthenticationContext<RemoteAuthenticationState> context)
            => Task.FromResult(new RemoteAuthenticationResult<RemoteAuthenticationState> { Status = RemoteAuthenticationStatus.OperationCompleted });

        public Task<RemoteAuthenticationResult<RemoteAuthenticationState>> CompleteSignOutAsync(RemoteAuthenticationContext<RemoteAuthenticationState> context)
            => Task.FromResult(new RemoteAuthenticationResult<RemoteAuthenticationState> { Status = RemoteAuthenticationStatus.OperationCompleted });
    }
}
