/*
 * User models: the base holds the id, the required email and the user name. The resource subclass
 * adds a password, and the query pairs paging with lists of emails and user names.
 */
using System.ComponentModel.DataAnnotations;

namespace APIModels.User
{
    public class UserModelBase
    {
        public Guid Id { get; set; }

        [Required(ErrorMessage = "L'email è obbligatoria")]
        public string Email { get; set; }

        public string UserName { get; set; }
    }

    public class UserModelResource : UserModelBase
    {
        public string Password { get; set; }
    }

    public class UserModelQuery
    {
        public int Page { get; set; }
        public int PageSize { get; set; }
        /// <summary>
        /// Using lists lets one query carry several emails or user names at once.
        /// </summary>
        public List<string> Email { get; set; }
        public List<string> UserName { get; set; }
    }
}
