namespace AsteCrawler.Service
{
    /// <summary>
    /// Accesso rifiutato. Nel browser System.Security.Authentication.AuthenticationException non si può creare
    /// (lancia PlatformNotSupportedException), per questo AuthenticationService usa questa.
    /// </summary>
    public class AuthenticationException : Exception
    {
        /// <summary>
        /// Only a message is carried; no inner exception is kept.
        /// </summary>
        public AuthenticationException(string message) : base(message)
        {
        }
    }
}
