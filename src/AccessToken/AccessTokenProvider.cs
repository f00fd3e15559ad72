/*
 * Requests an OAuth client-credentials access token from the token endpoint named in app settings,
 * using the configured client id and secret, and returns the token response or null on failure.
 */
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using valdaRia.Core.Domain.Interfaces;
using valdaRia.Core.Domain.Models;
using IdentityModel.Client;
using Microsoft.Extensions.Options;

namespace valdaRia.Delivery.Application.AccessToken
{
    public class AccessTokenProvider : IAccessTokenProvider
    {
        private readonly AppSettings _appSettings;
        private readonly HttpClient _httpClient;

        public AccessTokenProvider(IOptionsSnapshot<AppSettings> appSettingsOptions, IHttpClientFactory clientFactory)
        {
            _appSettings = appSettingsOptions.Value;
            _httpClient = clientFactory.CreateClient();
        }

        public async Task<TokenResponse> GetAccessToken(CancellationToken cancellationToken)
        {
            var req = new ClientCredentialsTokenRequest
                      {
                          Address = _appSettings.AddressGetToken,
                          ClientId = _appSettings.WelsatixClientId,
                          ClientSecret = _appSettings.WelsatixClientSecret,
                      };
            // Posts a client_credentials grant with the id and secret; the cancellation token lets
            // callers abort the HTTP call.
            var authResponse = await _httpClient.RequestClientCredentialsTokenAsync(req, cancellationToken);
            // Any error the response reports yields null, so callers must null-check and never see
            // the error details.
            if (authResponse.IsError)
            {
                return null;
            }

            return authResponse;
        }
    }
}
