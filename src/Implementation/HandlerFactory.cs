/*
 * Resolves the loading and bearer-token delegating handlers from the dependency injection
 * container on request. Each call asks the container again, so the instance returned follows how
 * that handler is registered.
 */
using AsteCrawler.Implementation.Loader;
using Microsoft.Extensions.DependencyInjection;
using System.Net.Http;

namespace AsteCrawler.Implementation
{
    public class HandlerFactory
    {
        private readonly IServiceProvider _serviceProvider;

        public HandlerFactory(IServiceProvider serviceProvider)
        {
            _serviceProvider = serviceProvider;
        }

        public DelegatingHandler CreateLoadingHandler()
        {
            // GetRequiredService throws InvalidOperationException when the type is not registered.
            return _serviceProvider.GetRequiredService<LoadingHandler>();
        }

        public DelegatingHandler CreateBearerTokenHandler()
        {
            return _serviceProvider.GetRequiredService<BearerTokenHandler>();
        }
    }

}
