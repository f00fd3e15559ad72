/*
 * Wraps HTTP calls to a remote platform. Each method creates a named client, attaches either the
 * caller's bearer token from the system user or an integration API key from app settings, sends or
 * requests JSON, and maps the reply. The methods that return a response envelope turn a non-200
 * reply into a status built from the body's statusCode and message. The integration-setting
 * methods instead log failures to Exceptionless or return null. No state is shared between calls
 * beyond the injected dependencies, and both setting readers expand each detail's JSON
 * platform-setting string into a typed object before returning.
 */
using valdaRia.Core.Domain.Models;
using valdaRia.Core.Domain.ViewModels;
using valdaRia.Core.Domain.ViewModels.OpenApi;
using valdaRia.Delivery.Domain.Interfaces.SolrabexCore;
using valdaRia.Delivery.Domain.ViewModels.SolrabexCore;
using Microsoft.Extensions.Options;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using valdaRia.Domain.Core.Helpers;
using valdaRia.Domain.Core.Interfaces;
using Exceptionless;

namespace valdaRia.Delivery.Application.Services
{
    /// <summary>
    /// Client for the central platform. Every call creates its client by the name
    /// "SolrabexCoreClient", so the base address and handlers come from that registration, and
    /// request paths here are relative to it.
    /// </summary>
    public  class SolrabexCoreService : ISolrabexCoreService
    {
        /// <summary>
        /// Source of the caller's bearer token, asked for anew in each token-authenticated method
        /// rather than cached here.
        /// </summary>
        private readonly ISystemUser systemUser;
        private readonly IHttpClientFactory httpClientFactory;
        /// <summary>
        /// Settings value read once in the constructor; its SolrabexCoreIntegrationApiKey
        /// authenticates the integration-setting endpoints in place of a bearer token.
        /// </summary>
        private readonly AppSettings _appSettings;

        public SolrabexCoreService(ISystemUser systemUser,
                                 IHttpClientFactory httpClientFactory,
                                 IOptions<AppSettings> appSettings)
        {
            this.systemUser = systemUser;
            this.httpClientFactory = httpClientFactory;
            _appSettings = appSettings.Value;
        }

        public async Task<ServiceResponseViewModel<List<UserViewModel>>> GetUserInformationList(List<string> userIds)
        {
            // Requests all listed ids in one POST, asking for both userInfo and permissions
            // fields.
            var body = new
            {
                ids = userIds,
                fields = "userInfo,permissions"
            };
            var jsonContent = JsonConvertNoNull.SerializeObject(body, Formatting.None);
            var httpContent = new StringContent(jsonContent, Encoding.UTF8, "application/json");

            var client = httpClientFactory.CreateClient("SolrabexCoreClient");
            //set header validate
            var bearerToken = systemUser.GetBearerToken();
            // A null token sends the request without Authorization. The header is set only on this
            // client instance, since the factory returns a new HttpClient for each CreateClient
            // call.
            if (bearerToken != null)
            {
                client.DefaultRequestHeaders
                  .Add("Authorization", bearerToken);
            }
            using var responseMessage = await client.PostAsync("users", httpContent);
            var json = await responseMessage.Content.ReadAsStringAsync();
            // Only an exact 200 counts as success, so other 2xx codes such as 201 or 204 take the
            // error branch.
            if (responseMessage.StatusCode == System.Net.HttpStatusCode.OK)
            {
                // The body must already be the full response envelope, with status and Data, and
                // it is returned as parsed.
                return JsonConvert.DeserializeObject<ServiceResponseViewModel<List<UserViewModel>>>(json);
            }
            else
            {
                // On a non-200 reply the body is read loosely. Its statusCode and message fields
                // become the returned status, and Data is left unset. An empty body or missing
                // fields fall back to "Unknown" and a generic message.
                dynamic data = JsonConvert.DeserializeObject(json);
                return new ServiceResponseViewModel<List<UserViewModel>>
                {
                    Status = new ServiceResponseStatusViewModel
                    {
                        Code = data?.statusCode ?? "Unknown",
                        Description = data?.message ?? "An error occurred."
                    }
                };
            }
        }

        public async Task<ServiceResponseViewModel<List<RoleViewModel>>> GetAllRole()
        {
            var client = httpClientFactory.CreateClient("SolrabexCoreClient");
            //set header validate
            var bearerToken = systemUser.GetBearerToken();
            if (bearerToken != null)
            {
                client.DefaultRequestHeaders
                  .Add("Authorization", bearerToken);
            }
            using var responseMessage = await client.GetAsync("roles");
            var json = await responseMessage.Content.ReadAsStringAsync();
            if (responseMessage.StatusCode == System.Net.HttpStatusCode.OK)
            {
                return JsonConvert.DeserializeObject<ServiceResponseViewModel<List<RoleViewModel>>>(json);
            }
            else
            {
                // Same loose error mapping as GetUserInformationList: statusCode and message from
                // the body, or Unknown and a generic message when the body is empty or lacks them.
                dynamic data = JsonConvert.DeserializeObject(json);
                return new ServiceResponseViewModel<List<RoleViewModel>>
                {
                    Status = new ServiceResponseStatusViewModel
                    {
                        Code = data?.statusCode ?? "Unknown",
                        Description = data?.message ?? "An error occurred."
                    }
                };
            }
        }

        public async Task<ServiceDataResponseViewModel> SendPlatFormSettingOpenApiValdaRiaAsync(PlatFormSettingModel platformSettingModel)
        {         
                var client = httpClientFactory.CreateClient("SolrabexCoreClient");
                //set header validate
                var bearerToken = systemUser.GetBearerToken();
                // Here an empty token is skipped as well, unlike the null-only checks in the user
                // and role calls.
                if (!string.IsNullOrEmpty(bearerToken))
                {
                    client.DefaultRequestHeaders.Add("Authorization", bearerToken ?? "");
                }
                var urlRequest = "v1/integration/400025/detail-settings";
                // The model is wrapped under a PlatFormSetting property, so the server receives an
                // object with that single key.
                var httpContent = new StringContent(JsonConvert.SerializeObject(new { PlatFormSetting = platformSettingModel }), Encoding.UTF8, "application/json");
                using var responseMessage = await client.PostAsync(urlRequest, httpContent);
            {
                var json = await responseMessage.Content.ReadAsStringAsync();
                if (responseMessage.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    ServiceResponseOpenApiViewModel resultConvert = JsonConvert.DeserializeObject<ServiceResponseOpenApiViewModel>(json);
                    // Whatever status the server sent is replaced by a fixed 200 and Success, and
                    // only Data and Result are kept from the parsed body.
                    return new ServiceResponseOpenApiViewModel
                    {
                        Status = new ServiceResponseStatusViewModel
                        {
                            Code = "200",
                            Description = "Success",
                        },
                        Data = resultConvert.Data,
                        Result = resultConvert.Result
                    };
                }
                else
                {
                    dynamic data = JsonConvert.DeserializeObject(json);
                    // Errors come back with no Data or Result, using the same statusCode and
                    // message fallback as the other envelope calls.
                    return new ServiceDataResponseViewModel
                    {
                        Status = new ServiceResponseStatusViewModel
                        {
                            Code = data?.statusCode ?? "Unknown",
                            Description = data?.message ?? "An error occurred."
                        }
                    };
                }
            }
        }

        /// <summary>
        /// Looks up integration settings that match a platform group, a key and value pair and a
        /// module, and returns them with platform settings expanded, or null on any failure.
        /// </summary>
        public async Task<List<IntegrationSettingViewModel>> GetIntegrationSettingsByPlatformSetting(string platformGroupId, string key, string value, string moduleId)
        {
            var client = httpClientFactory.CreateClient("SolrabexCoreClient");
            // This endpoint is authenticated by the integration API key header from app settings,
            // not by the user's bearer token.
            client.DefaultRequestHeaders
                    .Add("X-API-KEY-INTEGRATION-CONTROLLER", _appSettings.SolrabexCoreIntegrationApiKey);

            var url = $"v1/integration/settings/platform-settings";
            var body = new
            {
                platformGroupId = platformGroupId,
                key = key,
                value = value,
                moduleId = moduleId
            };
            // Serialized through JObject into compact JSON carrying the four fields under the
            // names shown.
            var jsonContent = JObject.FromObject(body).ToString(Newtonsoft.Json.Formatting.None);
            var httpContent = new StringContent(jsonContent, Encoding.UTF8, "application/json");

            using var responseMessage = await client.PostAsync(url, httpContent);
            var json = await responseMessage.Content.ReadAsStringAsync();

            // A 200 with an empty body is treated as failure and falls through to the log at the
            // end of the method.
            if (responseMessage.StatusCode == System.Net.HttpStatusCode.OK && !string.IsNullOrEmpty(json))
            {
                // JObject.Parse accepts only a JSON object at the top level, so the reply must be
                // the envelope; ToObject then maps it to the typed response.
                var resultConvert = JObject.Parse(json).ToObject<ServiceResponseViewModel<List<IntegrationSettingViewModel>>>();
                // An envelope without Data is logged with both the raw body and the parsed result,
                // and null is returned rather than an empty list.
                if (resultConvert?.Data == null)
                {
                    Exceptionless.ExceptionlessClient.Default.CreateLog($"GetIntegrationSettingsByPlatformSetting failed {platformGroupId}", "Request to SolrabexCore failed", Exceptionless.Logging.LogLevel.Error)
                        .AddObject(new { platformGroupId, key, value, moduleId }, "request")
                        .AddObject(json, "response")
                        .AddObject(resultConvert)
                        .AddTags("integration")
                        .Submit();

                    return null;
                }

                // Each detail setting holds its platform setting as a JSON string. This fills the
                // typed PlatFormSetting from it, so callers can read it without parsing. A missing
                // detail list is skipped, and a detail with no JSON keeps PlatFormSetting unset.
                resultConvert.Data.ForEach(f =>
                {
                    f.IntegrationDetailSettings?.ForEach(a =>
                    {
                        if (!string.IsNullOrEmpty(a.JsonPlatformSetting))
                        {
                            a.PlatFormSetting = JsonConvert.DeserializeObject<PlatformSettingViewModel>(a.JsonPlatformSetting);
                        }
                    });
                });
                return resultConvert.Data ?? new List<IntegrationSettingViewModel>();
            }

            // Reached on a non-200 status or an empty body. It logs the request fields and the raw
            // response, then returns null, so callers must read null as failure.
            Exceptionless.ExceptionlessClient.Default.CreateLog($"GetIntegrationSettingsByPlatformSetting failed {platformGroupId}", "Request to SolrabexCore failed", Exceptionless.Logging.LogLevel.Error)
                        .AddObject(new { platformGroupId, key, value, moduleId }, "request")
                        .AddObject(json, "response")
                        .AddTags("integration")
                        .Submit();
            return null;
        }

        /// <summary>
        /// Sends one detail-setting update as a PUT and reports failure only through logging.
        /// </summary>
        public async Task EditIntegrationDetailSetting(string userId, IntegrationDetailSettingDto detailSetting)
        {
            // A null dto or a null id stops before any request: only a warning is logged and
            // nothing is thrown.
            if (detailSetting?.IntegrationDetailSettingId == null)
            {
                Exceptionless.ExceptionlessClient.Default.CreateLog("Integration Detail Setting Id is null.", Exceptionless.Logging.LogLevel.Warn)
                    .AddTags("integration", "edit integration")
                    .Submit();
                return;
            }

            var client = httpClientFactory.CreateClient("SolrabexCoreClient");
            client.DefaultRequestHeaders
                    .Add("X-API-KEY-INTEGRATION-CONTROLLER", _appSettings.SolrabexCoreIntegrationApiKey);

            // Example: id 42 and userId u1 give v1/integration/detail-settings/42?userId=u1, and
            // the whole dto goes as the PUT body.
            var url = $"v1/integration/detail-settings/{detailSetting.IntegrationDetailSettingId}?userId={userId}";
            var jsonContent = JObject.FromObject(detailSetting).ToString(Newtonsoft.Json.Formatting.None);
            var httpContent = new StringContent(jsonContent, Encoding.UTF8, "application/json");

            using var responseMessage = await client.PutAsync(url, httpContent);

            // The body is read before the status check so that it can be attached to the error
            // log.
            string json = await responseMessage.Content.ReadAsStringAsync();

            // Any 2xx counts here, unlike the exact-200 checks elsewhere. Failures are only
            // logged, so the caller gets no signal either way.
            if (responseMessage.IsSuccessStatusCode) return;

            Exceptionless.ExceptionlessClient.Default.CreateLog($"EditIntegrationDetailSetting failed {detailSetting.IntegrationDetailSettingId}", "Request to SolrabexCore failed", Exceptionless.Logging.LogLevel.Error)
                        .AddObject(new { userId, detailSetting }, "request")
                        .AddObject(json, "response")
                        .AddTags("integration", "edit integration")
                        .Submit();
        }

        public async Task<List<IntegrationSettingViewModel>> GetWebhookSettingsAsync()
        {
            var client = httpClientFactory.CreateClient("SolrabexCoreClient");
            //set header validate
            var bearerToken = systemUser.GetBearerToken();
            if (!string.IsNullOrEmpty(bearerToken))
            {
                client.DefaultRequestHeaders.Add("Authorization", bearerToken ?? "");
            }

            // The platform group is fixed in the query string, so this always fetches that one
            // group's settings.
            var urlRequest = $"v1/integration/settings?platformGroup=400017";
            using var responseMessage = await client.GetAsync(urlRequest);
            {
                var json = await responseMessage.Content.ReadAsStringAsync();
                if (responseMessage.StatusCode == System.Net.HttpStatusCode.OK && !string.IsNullOrEmpty(json))
                {
                    // Unlike the platform-setting lookup, this reply is a bare JSON array of
                    // settings, not a response envelope.
                    var result = JsonConvert.DeserializeObject<List<IntegrationSettingViewModel>>(json);
                    // A body holding the JSON literal null deserializes to null, which is passed
                    // on as null.
                    if(result == null)
                    {
                        return null;
                    }

                    // Expands each detail's JSON platform setting into PlatFormSetting the same
                    // way as GetIntegrationSettingsByPlatformSetting, skipping null detail lists
                    // and empty strings.
                    result.ForEach(s =>
                    {
                        s.IntegrationDetailSettings?.ForEach(d =>
                        {
                            if (!string.IsNullOrEmpty(d.JsonPlatformSetting))
                            {
                                d.PlatFormSetting = JsonConvert.DeserializeObject<PlatformSettingViewModel>(d.JsonPlatformSetting);
                            }
                        });
                    });

                    return result;
                }
                else
                {
                    // Non-200 or empty replies return null without any logging, unlike the
                    // platform-setting lookup.
                    return null;
                }
            }
        }
    }
}
