/*
 * Show passes the message to every OnShow subscriber and does nothing when there are none.
 */
namespace AsteCrawler.Implementation.ErrorNotification
{
    public class ErrorNotificationService
    {
        public event Action<string> OnShow;
        public event Action OnHide;

        public void Show(string message) => OnShow?.Invoke(message);
    }
}
