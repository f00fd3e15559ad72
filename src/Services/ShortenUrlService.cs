/*
 * Creates a short link for a URL and title by posting them to a configured shortening endpoint.
 * Settings come from an options snapshot, so the endpoint and key are read as configured for the
 * current scope rather than fixed once. Only a 200 OK reply is parsed; any other status, or a
 * reply that yields no object, gives null.
 */
using valdaRia.Delivery.Domain.ViewModels;
using Microsoft.Extensions.Options;
using valdaRia.Delivery.Domain.Interfaces;
using valdaRia.Core.Domain.Models;
using Exceptionless;
using Newtonsoft.Json.Linq;

namespace valdaRia.Delivery.Application.Services
{
    public class ShortenUrlService : IShortenUrlService
    {
        private readonly HttpClient httpClient;
        private readonly IOptionsSnapshot<AppSettings> appSettingsOptions;
        /// <summary>
        /// Read on each use, so the snapshot's current value is taken every time.
        /// </summary>
        private AppSettings AppSettings => appSettingsOptions.Value;

        public ShortenUrlService(IOptionsSnapshot<AppSettings> appSettingsOptions, IHttpClientFactory clientFactory)
        {
            this.appSettingsOptions = appSettingsOptions;
            httpClient = clientFactory.CreateClient();
        }
        
        public async Task<string> GenerateShortenUrl(string url, string title)
        {
            ShortenUrlRequest shortenUrlRequest = new()
            {
                Url = url,
                Title = title
            };
            
            // The key is sent as the code query parameter, not as a header.
            using var generaterRequest = new HttpRequestMessage(
                HttpMethod.Post,
                $"{AppSettings.SolrabexShortenUrl.GeneraterEndpoint}?code={AppSettings.SolrabexShortenUrl.Key}")
            {
                Content = new StringContent(JObject.FromObject(shortenUrlRequest).ToString(Newtonsoft.Json.Formatting.None), System.Text.Encoding.UTF8, "application/json"),
            };
            
            // With headers-read completion the call returns once the headers arrive; the body is
            // then read in full whatever the status.
            using var generaterResponseMessage = await httpClient.SendAsync(generaterRequest, HttpCompletionOption.ResponseHeadersRead);
            var result = await generaterResponseMessage.Content.ReadAsStringAsync();

            // Other success codes such as 201 also end in null.
            if (generaterResponseMessage.StatusCode == System.Net.HttpStatusCode.OK)
            {
                var shortenUrlResult = JObject.Parse(result).ToObject<ShortenUrlResponse>();
                if (shortenUrlResult != null)
                {
                    return shortenUrlResult.ShortUrl;
                }
            }
            
            return null;
        }
    }
}
