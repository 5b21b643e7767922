using System.ComponentModel.DataAnnotations;

namespace APIModels.Account
{
    /// <summary>
    /// Utente autenticato: risposta del login e claim "currentUser" del JWT
    /// </summary>
    public class AuthStateModelToken
    {
        public Guid Id { get; set; }
        public string Email { get; set; }
        public string UserName { get; set; }
        public string Token { get; set; }
    }

    public class LoginModel
    {
        [Required(ErrorMessage = "L'email è obbligatoria")]
        public string Email { get; set; }

        [Required(ErrorMessage = "La password è obbligatoria")]
        public string Password { get; set; }
    }
}
