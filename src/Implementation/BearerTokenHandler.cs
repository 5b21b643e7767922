/*
 * Attaches the token from TokenManager as a Bearer Authorization header to each request that
 * passes through this delegating handler, then forwards the request down the handler chain.
 * Failures go to ErrorNotificationService. A non-success response has its body text shown but is
 * still returned unchanged, so the caller decides what the status means. Any exception, from token
 * retrieval or from sending, is shown by its message and then rethrown with its original stack.
 */
using AsteCrawler.Implementation.ErrorNotification;
using System.Net.Http.Headers;

namespace AsteCrawler.Implementation
{
    public class BearerTokenHandler : DelegatingHandler
    {
        private readonly TokenManager _tokenManager;
        private readonly ErrorNotificationService _errorNotificationService;
        public BearerTokenHandler(TokenManager tokenManager, ErrorNotificationService errorNotificationService)
        {
            _tokenManager = tokenManager;
            _errorNotificationService = errorNotificationService;
        }

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            try
            {
                var token = await _tokenManager.GetTokenAsync();
                // A null or empty token leaves the request without an Authorization header, so the
                // request is still sent instead of failing here.
                if (!string.IsNullOrEmpty(token))
                {
                    request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
                }

                var response = await base.SendAsync(request, cancellationToken);

                if (!response.IsSuccessStatusCode)
                {
                    // The response body is read as the notification text, so the user sees the
                    // error payload the server returned.
                    _errorNotificationService.Show(await response.Content.ReadAsStringAsync());
                }

                return response;
            }
            catch (Exception ex)
            {
                _errorNotificationService.Show(ex.Message);
                throw;
            }
        }
    }
}
