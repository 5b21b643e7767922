/*
 * Stores, reads and removes a JWT under one localStorage key through JS interop, and checks expiry
 * locally by decoding the payload without verifying the signature.
 */
using Microsoft.JSInterop;
using System.Text.Json;

namespace AsteCrawler.Implementation
{
    /// <summary>
    /// Conserva il JWT nel localStorage del browser
    /// </summary>
    public class TokenManager
    {
        private const string TokenKey = "authToken";
        private readonly IJSRuntime _jsRuntime;

        public TokenManager(IJSRuntime jsRuntime)
        {
            _jsRuntime = jsRuntime;
        }

        public async Task<string> GetTokenAsync()
        {
            return await _jsRuntime.InvokeAsync<string>("localStorage.getItem", TokenKey);
        }

        public async Task SaveTokenAsync(string token)
        {
            await _jsRuntime.InvokeVoidAsync("localStorage.setItem", TokenKey, token);
        }

        public async Task RemoveTokenAsync()
        {
            await _jsRuntime.InvokeVoidAsync("localStorage.removeItem", TokenKey);
        }

        public bool IsTokenExpired(string token)
        {
            // The payload is the second dot-separated segment, in base64url; swapping '-' and '_'
            // gives the standard base64 alphabet. A string with no dot throws here.
            var payload = token.Split('.')[1].Replace('-', '+').Replace('_', '/');
            // Pads to a multiple of 4. For example, length 22 gives (4 - 2) % 4 = 2 '='
            // characters, and length 24 gives (4 - 0) % 4 = 0, so nothing is added.
            payload = payload.PadRight(payload.Length + (4 - payload.Length % 4) % 4, '=');
            using var json = JsonDocument.Parse(Convert.FromBase64String(payload));
            // A token without an exp claim is treated as never expiring.
            if (!json.RootElement.TryGetProperty("exp", out var exp))
            {
                return false;
            }
            // exp is in Unix seconds; a token whose exp equals the current instant already counts
            // as expired.
            return DateTimeOffset.FromUnixTimeSeconds(exp.GetInt64()) <= DateTimeOffset.UtcNow;
        }
    }
}
