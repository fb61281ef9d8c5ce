using Microsoft.Extensions.DependencyInjection;
using JalreTro.Application.Common.Contracts.Infrastructure.Logging;

namespace JalreTro.Application.Helpers.APILog
{
    /// <summary>
    /// Logs each outgoing request together with its response, for any HttpClient this handler is
    /// attached to.
    /// </summary>
    public class APILogDelegatingHandler : DelegatingHandler
    {
        private readonly IApiLoggerFactory _loggerFactory;

        public APILogDelegatingHandler(IApiLoggerFactory loggerFactory)
        {
            _loggerFactory = loggerFactory;
        }

        /// <summary>
        /// The request is cloned before sending because sending can consume the content stream. The
        /// copy keeps a buffered body that the logger can still read afterwards.
        /// </summary>
        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            //Before request url is hit
            var originalContent = request.Content;

            //Clone the request based on new request to be send
            var requestCopy = await request.CloneAsync();

            //Send the request back to original base handler call to hit the API url
            var response = await base.SendAsync(request, cancellationToken);

            //logging
            var logger = _loggerFactory.CreateLogger();

            // Logging runs after the response arrives, so its time is added to the call. An
            // exception from the logger reaches the caller instead of the response.
            await logger.LogOutgoingRequest(requestCopy, response);

            // Dispose of the original content to release referenced network resources
            originalContent?.Dispose();

            return response;
        }
    }

    public class ApiLoggerFactory : IApiLoggerFactory
    {
        private readonly IServiceProvider _serviceProvider;

        public ApiLoggerFactory(IServiceProvider serviceProvider)
        {
            _serviceProvider = serviceProvider;
        }

        /// <summary>
        /// Each logger is resolved from a new scope, so scoped dependencies such as a DbContext are
        /// fresh instances, not the caller's.
        /// </summary>
        public IApiLogger CreateLogger()
        {
            var scope = _serviceProvider.CreateScope();

            return scope.ServiceProvider.GetRequiredService<IApiLogger>();
        }
    }

    public static class HttpRequestMessageExtensions
    {
        /// <summary>
        /// Clone HttpRequestMessage based on the new HTTP request to hit the outgoing url
        /// </summary>
        /// <param name="req"></param>
        /// <returns></returns>
        public static async Task<HttpRequestMessage> CloneAsync(this HttpRequestMessage req)
        {
            // Copies the method, URI, version, properties and headers. An extension method can run
            // on a null Content, in which case the clone gets no body.
            var clone = new HttpRequestMessage(req.Method, req.RequestUri)
            {
                Content = await req.Content.CloneContentAsync(),
                Version = req.Version
            };

            foreach (KeyValuePair<string, object?> prop in req.Properties)
            {
                clone.Properties.Add(prop);
            }

            foreach (KeyValuePair<string, IEnumerable<string>> header in req.Headers)
            {
                // TryAddWithoutValidation copies header values as they are, without parsing them
                // again.
                clone.Headers.TryAddWithoutValidation(header.Key, header.Value);
            }

            return clone;
        }

        /// <summary>
        /// Clone content for HttpRequestMessage and HttpResponseMessage
        /// </summary>
        /// <param name="content"></param>
        /// <returns></returns>
        private static async Task<HttpContent?> CloneContentAsync(this HttpContent content)
        {
            if (content == null)
            {
                return null;
            }

            // The whole body is held in memory, so a large upload exists twice while it is logged.
            var memStream = new MemoryStream();
            await content.CopyToAsync(memStream).ConfigureAwait(false);

            // Reset the position of the memory stream to the beginning before reading it to clone
            memStream.Position = 0;

            var cloneContent = new StreamContent(memStream);

            if (content.Headers != null)
            {
                foreach (var h in content.Headers)
                {
                    // Content headers such as Content-Type are carried over, because a new
                    // StreamContent starts with none.
                    cloneContent.Headers.Add(h.Key, h.Value);
                }
            }
            return cloneContent;
        }
    }
}
