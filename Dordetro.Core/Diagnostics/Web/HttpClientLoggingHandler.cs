/*
 * Sits in an HttpClient handler pipeline in front of the given inner handler. SendAsync forwards
 * each request unchanged and returns the inner handler's response. The constructor keeps an
 * ILoggingService in a field.
 */
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Dordetro.Core.Services.Interfaces;

namespace Dordetro.Core.Diagnostics.Web
{
    public class HttpClientLoggingHandler : DelegatingHandler
    {
        private readonly ILoggingService LoggerFacade;

        public HttpClientLoggingHandler(HttpMessageHandler innerHandler, ILoggingService loggerFacade) : base(innerHandler)
        {
            LoggerFacade = loggerFacade;
        }

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            return await base.SendAsync(request, cancellationToken);
        }
    }
}
