/*
 * Message handler for the document API client: it reads the key from configuration on every send,
 * so a reloaded value applies without rebuilding the client.
 */
using Microsoft.Extensions.Configuration;
using System;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace valdaRia.Delivery.Application.Configuration
{
    public class ValdaRiaTOneAuthenticationHandler : DelegatingHandler
    {
        /// <summary>
        /// ApplicationBootstrapper registers the named client under this key, so callers must use
        /// the same constant to get a client with this handler attached.
        /// </summary>
        public const string HttpClientName = @"valdaRia.TOne.API";
        private readonly IConfiguration _configuration;
        public ValdaRiaTOneAuthenticationHandler(IConfiguration configuration)
        {
            _configuration = configuration;
        }

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            request.Headers.Add("X-Api-Key", _configuration["valdaRia-TOne-Api-Key"]);
            var result = await base.SendAsync(request, cancellationToken);
            return result;
        }
    }
}
