/*
 * Idealista contact with a nullable id and name parts, plus a response wrapping an array of
 * contacts.
 */
namespace IdealistaApi.Models.Get
{
    public class Contact
    {
        public long? ContactId { get; set; }
        public string Name { get; set; }
        public string LastName { get; set; }
    }

    public class ContactResponse
    {
        /// <summary>
        /// The array is not initialized, so it stays null unless it is assigned.
        /// </summary>
        public Contact[] contacts { get; set; }
    }
}
