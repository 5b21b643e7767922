/*
 * Form model for the Idealista credentials. Required makes ClientId, ClientSecret and FeedKey
 * mandatory with Italian messages, while DefaultContactId stays optional.
 */
using System.ComponentModel.DataAnnotations;

namespace APIModels.Idealista
{
    public class IdealistaConnectionVm
    {
        [Required(ErrorMessage = "Il Client ID è obbligatorio")]
        public string ClientId { get; set; }

        [Required(ErrorMessage = "Il Client Secret è obbligatorio")]
        public string ClientSecret { get; set; }

        [Required(ErrorMessage = "La Feed Key è obbligatoria")]
        public string FeedKey { get; set; }

        /// <summary>
        /// long? matches the type of Contact.ContactId.
        /// </summary>
        public long? DefaultContactId { get; set; }
    }
}
