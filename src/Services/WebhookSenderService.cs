/*
 * Posts one webhook notification to a URL with retries and records the outcome as a
 * WebHookActivity. SendWebhookAsync builds the activity first, then serializes a small JSON
 * payload from the activity's event string and creation time. It posts that payload up to
 * maxRetries times with growing delays, updating the retry count, status code, response body and
 * error text on the activity as it goes. Each success, failed attempt and final failure is
 * reported to Exceptionless. Once the activity exists, the finally block passes it to the
 * repository whatever happened inside, so a call that gets that far stores one record.
 */
using System;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using valdaRia.Delivery.Domain.Interfaces.Webhooks;
using valdaRia.Domain.Core.Enums;
using valdaRia.Domain.Core.Helpers;
using valdaRia.Domain.Core.Models;
using valdaRia.Core.Domain.Interfaces;
using Exceptionless;
using Microsoft.Extensions.Logging;
using TKSLibrary;
using ZonedDateTime;

namespace valdaRia.Delivery.Application.Services
{
    public class WebhookSenderService : IWebhookSenderService
    {
        private readonly IHttpClientFactory _httpClientFactory;
        private readonly IWebHookActivityRepository _webhookActivityRepository;
        private readonly ILogger<WebhookSenderService> _logger;

        public WebhookSenderService(
            IHttpClientFactory httpClientFactory,
            IWebHookActivityRepository webhookActivityRepository,
            ILogger<WebhookSenderService> logger)
        {
            _httpClientFactory = httpClientFactory;
            _webhookActivityRepository = webhookActivityRepository;
            _logger = logger;
        }

        public async Task SendWebhookAsync(string etaxNo, string documentNo, string companyCode, Uri webhookUrl, WebhookEventType eventType, int maxRetries = 3)
        {
            // The activity is built before any I/O, so DateCreated marks the start of the send and
            // the finally block has a record to save even if building the payload fails. Because
            // RetryCount starts at 0 and IsSuccess starts false, a record saved without a
            // successful attempt shows a failure.
            var activity = new WebHookActivity
            {
                EtaxNo = etaxNo,
                DocumentNo = documentNo,
                CompanyCode = companyCode,
                EventType = WebhookTopicEvent.GetTopicEventString(eventType),
                WebhookUrl = webhookUrl.ToString(),
                RetryCount = 0,
                IsSuccess = false,
                DateCreated = ZonedDateTimeHelper.Now
            };

            try
            {
                try
                {
                    // The client is taken from the factory under the name "WebhookClient", so its
                    // timeout and handlers come from however that name is registered.
                    var httpClient = _httpClientFactory.CreateClient("WebhookClient");

                    // The payload status is always "Success". The timestamp is the activity's
                    // creation time, formatted as "yyyy-MM-dd HH:mm:ss" with an English culture,
                    // so the formatting does not depend on the server's culture.
                    var payload = new
                    {
                       webhookEventName = activity.EventType,
                        documentNumber = documentNo,
                        status = "Success",
                    dateCreated = activity.DateCreated.ToString("yyyy-MM-dd HH:mm:ss", CultureInfoHelper.CultureInfoEN)
                    };

                    var jsonPayload = JsonSerializer.Serialize(payload);
                    // The exact JSON that was sent is stored on the activity for the audit record.
                    activity.RequestPayload = jsonPayload;

                    // The same StringContent instance is passed to every attempt.
                    var content = new StringContent(jsonPayload, Encoding.UTF8, "application/json");

                    HttpResponseMessage response = null;
                    // lastException keeps only the most recent thrown exception. A later attempt
                    // that returns a non-success status does not clear it.
                    Exception lastException = null;

                    // Retry logic
                    for (int attempt = 1; attempt <= maxRetries; attempt++)
                    {
                        // RetryCount counts retries, not attempts. The first attempt stores 0, and
                        // with the default maxRetries of 3 a run that fails throughout stores 2.
                        // If maxRetries is 0 or less the loop never runs: no request is sent, and
                        // the record is saved as failed with RetryCount 0 and no error message.
                        activity.RetryCount = attempt - 1;

                        try
                        {
                            response = await httpClient.PostAsync(webhookUrl, content);
                            // The response body and status code are overwritten on each attempt,
                            // so the saved record shows the last response received.
                            activity.ResponseBody = await response.Content.ReadAsStringAsync();
                            activity.HttpStatusCode = (int)response.StatusCode;

                            // Any 2xx status counts as success. The break skips the backoff and
                            // any remaining attempts.
                            if (response.IsSuccessStatusCode)
                            {
                                activity.IsSuccess = true;
                                activity.ErrorMessage = null;
                                activity.DateCompleted = ZonedDateTimeHelper.Now;

                                Exceptionless.ExceptionlessClient.Default.CreateLog($"Webhook sent successfully: {eventType} for {documentNo} (Status: {response.StatusCode})", Exceptionless.Logging.LogLevel.Info)
                                    .SetProperty("EventType", eventType.ToString())
                                    .SetProperty("DocumentNo", documentNo)
                                    .SetProperty("StatusCode", (int)response.StatusCode)
                                    .SetProperty("ETaxNo", etaxNo)
                                    .SetProperty("WebhookUrl", webhookUrl.ToString())
                                    .AddTags("webhook", "success")
                                    .Submit();
                                break;
                            }

                            // A non-success status does not throw; it only logs and falls through
                            // to the backoff and the next attempt. ErrorMessage is not set on this
                            // path, so a run that only gets non-2xx responses keeps an earlier
                            // exception's message, or none.
                            Exceptionless.ExceptionlessClient.Default.CreateLog($"Webhook attempt {attempt}/{maxRetries} failed with status {response.StatusCode} for {documentNo}", Exceptionless.Logging.LogLevel.Warn)
                                .SetProperty("Attempt", attempt)
                                .SetProperty("MaxRetries", maxRetries)
                                .SetProperty("StatusCode", (int)response.StatusCode)
                                .SetProperty("DocumentNo", documentNo)
                                .SetProperty("ETaxNo", etaxNo)
                                .SetProperty("EventType", eventType.ToString())
                                .SetProperty("WebhookUrl", webhookUrl.ToString())
                                .AddTags("webhook", "attempt-failed")
                                .Submit();
                        }
                        catch (Exception ex)
                        {
                            // ErrorMessage is cleared again by a later success.
                            lastException = ex;
                            activity.ErrorMessage = ex.Message;
                            ex.ToExceptionless()
                                .SetProperty("Attempt", attempt)
                                .SetProperty("MaxRetries", maxRetries)
                                .SetProperty("DocumentNo", documentNo)
                                .SetProperty("ETaxNo", etaxNo)
                                .SetProperty("EventType", eventType.ToString())
                                .SetProperty("WebhookUrl", webhookUrl.ToString())
                                .AddTags("webhook", "attempt-exception")
                                .Submit();
                        }

                        // Wait before retry (exponential backoff)
                        if (!activity.IsSuccess && attempt < maxRetries)
                        {
                            // The wait is 2 to the power of the attempt number, in seconds: 2 s
                            // after attempt 1 and 4 s after attempt 2. No wait follows the last
                            // attempt, so the default 3 attempts wait at most 6 s in total, plus
                            // request time.
                            var delaySeconds = (int)Math.Pow(2, attempt);
                            await Task.Delay(delaySeconds * 1000);
                        }
                    }

                    // This runs once the loop ends without a success. DateCompleted is set here
                    // because only the success path sets it inside the loop.
                    if (!activity.IsSuccess)
                    {
                        activity.DateCompleted = ZonedDateTimeHelper.Now;
                        Exceptionless.ExceptionlessClient.Default.CreateLog($"Webhook failed after {maxRetries} retries: {eventType} for {documentNo}", Exceptionless.Logging.LogLevel.Error)
                            .SetProperty("MaxRetries", maxRetries)
                            .SetProperty("EventType", eventType.ToString())
                            .SetProperty("DocumentNo", documentNo)
                            .SetProperty("ETaxNo", etaxNo)
                            .SetProperty("WebhookUrl", webhookUrl.ToString())
                            .AddTags("webhook", "all-retries-failed")
                            .Submit();

                        // The last exception is submitted a second time, tagged send-failed, but
                        // only if at least one attempt threw.
                        if (lastException != null)
                        {
                            lastException.ToExceptionless()
                                .SetProperty("ETaxNo", etaxNo)
                                .SetProperty("DocumentNo", documentNo)
                                .SetProperty("WebhookUrl", webhookUrl.ToString())
                                .SetProperty("EventType", eventType.ToString())
                                .SetProperty("Attempts", maxRetries)
                                .AddTags("webhook", "send-failed")
                                .Submit();
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Errors outside the per-attempt catch, such as from CreateClient or
                    // serialization, land here. The activity is marked failed and the exception is
                    // not rethrown, so the caller gets a completed task whether or not the webhook
                    // was delivered.
                    activity.ErrorMessage = ex.Message;
                    activity.IsSuccess = false;
                    activity.DateCompleted = ZonedDateTimeHelper.Now;

                    ex.ToExceptionless()
                        .SetProperty("ETaxNo", etaxNo)
                        .SetProperty("DocumentNo", documentNo)
                        .SetProperty("WebhookUrl", webhookUrl.ToString())
                        .AddTags("webhook", "fatal-error")
                        .Submit();
                }
            }
            finally
            {
                // Save activity to database (complete audit trail)
                await _webhookActivityRepository.AddAsync(activity);
            }
        }
    }
}
