/*
 * Drives a loading indicator through events. LoadingHandler sits in an HttpClient handler chain
 * and calls LoadingService.Show before each request and Hide once it ends. LoadingService raises
 * OnShow and OnHide for whoever subscribes, and the null-conditional invoke makes both calls
 * no-ops when nobody listens.
 */
namespace AsteCrawler.Implementation.Loader
{
    public class LoadingService
    {
        public event Action OnShow;
        public event Action OnHide;

        public void Show() => OnShow?.Invoke();

        public void Hide() => OnHide?.Invoke();
    }

    /// <summary>
    /// Mostra il loader durante ogni richiesta
    /// </summary>
    public class LoadingHandler : DelegatingHandler
    {
        private readonly LoadingService _loadingService;

        public LoadingHandler(LoadingService loadingService)
        {
            _loadingService = loadingService;
        }

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            _loadingService.Show();
            try
            {
                return await base.SendAsync(request, cancellationToken);
            }
            finally
            {
                _loadingService.Hide();
            }
        }
    }
}
