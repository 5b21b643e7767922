/*
 * In-memory holder of the current user model: set at login and during JWT parsing, cleared at
 * sign-out.
 */
using APIModels.Account;

namespace AsteCrawler.Implementation
{
    public class ClientUserSession
    {
        public AuthStateModelToken CurrentUser { get; set; }
    }
}
