/*
 * Gives the delivery layer one service for document files, delivery tasks, SMS reports, templates,
 * API keys and signing certificates. Most of the work is JSON calls to a remote API, and part of
 * it is direct database reads. Nearly every public method builds a URL with GetPathUrl and sends
 * one request through the shared named HttpClient inside the static retry policy. It deserializes
 * the body only on 200 OK and returns null or false otherwise. Company feature flags decide
 * whether file searches and issue-date lists go to the remote API or to local tables and stored
 * procedures. SearchFileV3 joins both sources: it builds file names from the database, fetches
 * their records remotely, adds renamed records for referring documents and keeps one record per
 * name through GroupFile.
 */
using AutoMapper;
using Dapper;
using valdaRia.Core.Domain.Models;
using valdaRia.Core.Domain.ViewModels.ValdaRiaTone;
using valdaRia.Delivery.Domain.Interfaces;
using valdaRia.Delivery.Domain.Models.Constants;
using valdaRia.Delivery.Domain.Models.DocSign;
using valdaRia.Delivery.Domain.Models.TOne;
using valdaRia.Delivery.Domain.ViewModels;
using valdaRia.Domain.Core.Enums;
using valdaRia.Domain.Core.Models;
using LinqKit;
using Microsoft.Extensions.Options;
using Newtonsoft.Json.Linq;
using Polly;
using Polly.Retry;
using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using TKSLibrary;
using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore;
using valdaRia.Core.Domain.Helpers;

namespace valdaRia.Delivery.Application.Services
{
    /// <summary>
    /// Keeps no per-call state beyond its injected dependencies, and each method builds its own
    /// request. Every database branch goes through the one injected context, which EF Core does not
    /// let run two operations at once, so database-backed calls on one instance must be awaited one
    /// at a time.
    /// </summary>
    public class ValdaRiaToneService : IETaxGoToneService
    {
        /// <summary>
        /// Named client from the factory. Every remote call in this class goes through it, with
        /// URLs built by GetPathUrl from urlsConfig.ValdaRiaTOne.
        /// </summary>
        private readonly HttpClient httpClienteTaxGoTOne;
        /// <summary>
        /// Options value read once in the constructor. The only instance member used is
        /// ValdaRiaTOne, the prefix for every remote path; ValdaRiaToneOperations is reached
        /// through the type, not this instance.
        /// </summary>
        private readonly UrlsConfig urlsConfig;
        /// <summary>
        /// Database context used for the feature-flag lookup, for the LINQ queries in
        /// GetIssueDateListV2 and SearchFileV3, and for the Dapper calls that run stored procedures
        /// on its underlying connection.
        /// </summary>
        private readonly ValdaRiaDbContext valdaRiaDbContext;
        /// <summary>
        /// Used only in SearchFileV3, to turn a found remote record into the DocOneFile whose file
        /// name is then replaced and which is added to the results.
        /// </summary>
        private readonly IMapper mapper;
        /// <summary>
        /// Shared by every response deserialization. Case-insensitive matching lets camelCase JSON
        /// fill PascalCase properties, and one static instance lets System.Text.Json reuse its
        /// cached type metadata across calls.
        /// </summary>
        private static readonly JsonSerializerOptions defaultJsonSerializerOptions = new JsonSerializerOptions
        {
            PropertyNameCaseInsensitive = true,
        };

        /// <summary>
        /// Retries a call up to 10 more times, 11 attempts in all, when it throws
        /// TaskCanceledException (which HttpClient raises on timeout) or HttpRequestException with
        /// status 502 or higher. Waits grow as 2^attempt seconds: 2, 4, 8 and so on up to 1024, so
        /// a call that keeps failing waits 2046 seconds before the last exception escapes. An
        /// HttpRequestException with no status code compares false and is not retried. SendAsync
        /// returns non-success responses rather than throwing, so those reach the null or false
        /// branch at once. Lazy builds the policy on first use, and all instances share it.
        /// </summary>
        private static readonly Lazy<AsyncRetryPolicy> retryIfServiceUnavailableAsync = new Lazy<AsyncRetryPolicy>(() =>
            Policy.Handle<HttpRequestException>(it => it.StatusCode >= HttpStatusCode.BadGateway).Or<TaskCanceledException>().WaitAndRetryAsync(10, retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt))));

        /// <summary>
        /// The client's handlers, timeout and headers are whatever the factory registered under
        /// this name. Nothing here opens the database connection or sends a request.
        /// </summary>
        public ValdaRiaToneService(IHttpClientFactory httpClientFactory, IOptions<UrlsConfig> options, ValdaRiaDbContext valdaRiaDbContext, IMapper mapper)
        {
            httpClienteTaxGoTOne = httpClientFactory.CreateClient("valdaRia.TOne.API");
            urlsConfig = options.Value;
            this.valdaRiaDbContext = valdaRiaDbContext;
            this.mapper = mapper;
        }

        /// <summary>
        /// POSTs the file record as JSON and reads back a list of insert results. Newtonsoft writes
        /// the body with property names as declared, while System.Text.Json reads the reply with
        /// case-insensitive names, so the two sides need not agree on casing. Any status other than
        /// 200 OK, including other 2xx codes, yields null.
        /// </summary>
        public async Task<List<DocOne_InsertFile_valdaRiaResult>> InsertDocOneFile(DocOneFile docOneFile)
        {
            return await retryIfServiceUnavailableAsync.Value.ExecuteAsync(async () =>
                {
                    var url = GetPathUrl("DocOneFile/file");

                    // The request is built inside the retried lambda because HttpClient refuses to
                    // send the same HttpRequestMessage twice, so each attempt needs a fresh
                    // message.
                    var httpRequestMessage = new HttpRequestMessage(HttpMethod.Post, url);

                    httpRequestMessage.Content = new StringContent(JObject.FromObject(docOneFile).ToString(), Encoding.UTF8, "application/json");

                    var response = await httpClienteTaxGoTOne.SendAsync(httpRequestMessage);

                    if (response.StatusCode == System.Net.HttpStatusCode.OK)
                    {
                        return JsonSerializer.Deserialize<List<DocOne_InsertFile_valdaRiaResult>>(await response.Content.ReadAsStringAsync(), defaultJsonSerializerOptions);
                    }

                    return null;
                });
        }

        /// <summary>
        /// Lists the issue dates that have files for a company and product. With either search flag
        /// set, the dates come from the local job tables through GetIssueDateListV2. Otherwise the
        /// remote API is asked, with the flags sent as their integer value and the optional date
        /// passed on to the URL builder.
        /// </summary>
        public async Task<List<DateTime>> GetDocOneFileIssueDate(string companyCode, string productCode, string date = null, EnabledFeatures enabledFeatures = EnabledFeatures.None)
        {
            return await retryIfServiceUnavailableAsync.Value.ExecuteAsync(async () =>
                {
                    if (enabledFeatures.HasFlag(EnabledFeatures.SearchDocSubmitFiles) || enabledFeatures.HasFlag(EnabledFeatures.SearchDocSubmitFilesRdStatus))
                    {
                        // This database branch runs inside the retry, so a TaskCanceledException
                        // from the query reruns it with the same 2 to 1024 second waits.
                        return await GetIssueDateListV2(companyCode, productCode, date);
                    }

                    var url = GetPathUrl(UrlsConfig.ValdaRiaToneOperations.DocOneFileIssueDate(companyCode, productCode, (int)enabledFeatures, date));

                    var httpRequestMessage = new HttpRequestMessage(HttpMethod.Get, url);

                    var response = await httpClienteTaxGoTOne.SendAsync(httpRequestMessage);

                    if (response.StatusCode == System.Net.HttpStatusCode.OK)
                    {
                        return JsonSerializer.Deserialize<List<DateTime>>(await response.Content.ReadAsStringAsync(), defaultJsonSerializerOptions);
                    }

                    return null;
                });
        }

        /// <summary>
        /// Returns the task directly rather than awaiting it. Only SearchDocSubmitFiles switches to
        /// the stored procedure here, so a company with only SearchDocSubmitFilesRdStatus still
        /// uses the remote endpoint. GetDocOneFileIssueDate, by contrast, checks both flags.
        /// </summary>
        public Task<List<DocOneFile>> GetFileInfo(string companyCode, string productCode, string issueDate, string extension, EnabledFeatures enabledFeatures = EnabledFeatures.None)
        {
            if (enabledFeatures.HasFlag(EnabledFeatures.SearchDocSubmitFiles))
            {
                // This branch runs outside the retry policy, so a database error or a malformed
                // issueDate reaches the caller on the first failure.
                return GetFileInfoV2Internal(companyCode, productCode, issueDate, extension);
            }

            return retryIfServiceUnavailableAsync.Value.ExecuteAsync(async () =>
                {
                    var url = GetPathUrl(UrlsConfig.ValdaRiaToneOperations.DocOneFileInfo(companyCode, productCode, issueDate, extension));

                    var httpRequestMessage = new HttpRequestMessage(HttpMethod.Get, url);
                    var response = await httpClienteTaxGoTOne.SendAsync(httpRequestMessage);
                    if (response.StatusCode == System.Net.HttpStatusCode.OK)
                    {
                        return JsonSerializer.Deserialize<List<DocOneFile>>(await response.Content.ReadAsStringAsync(), defaultJsonSerializerOptions);
                    }

                    return null;
                });
        }

        /// <summary>
        /// Reads file records for one issue day through the DocOne_ReadV2 procedure. issueDate must
        /// be exactly yyyy-MM-dd in the English culture: any other form throws FormatException, and
        /// null throws ArgumentNullException before any query runs. Dapper maps each result column
        /// to the DocOneFile property of the same name and opens the connection for the call if it
        /// is closed.
        /// </summary>
        public async Task<List<DocOneFile>> GetFileInfoV2Internal(string companyCode, string productCode, string issueDate, string extension)
        {
            var parseIssueDate = DateTime.ParseExact(issueDate, "yyyy-MM-dd", CultureInfoHelper.CultureInfoEN);

            // The anonymous object's member names supply the @companyCode, @productCode,
            // @dateCycle and @extension parameters, so renaming a member breaks the binding.
            // dateCycle carries the parsed value at midnight.
            return (await valdaRiaDbContext.Database.GetDbConnection().QueryAsync<DocOneFile>("EXECUTE [dbo].[DocOne_ReadV2] @companyCode, @productCode, @dateCycle, @extension",
                new
                {
                    companyCode,
                    productCode,
                    dateCycle = parseIssueDate,
                    extension
                })).ToList();
        }

        public Task<List<DocOneFile>> GetFileInfoByName(string companyCode, string name, string issueDate = null)
        {
            return retryIfServiceUnavailableAsync.Value.ExecuteAsync(async () =>
                {
                    // The overload is chosen only by a null check, so an empty issueDate still
                    // goes to the three-argument builder as an issue date.
                    var path = issueDate == null ? UrlsConfig.ValdaRiaToneOperations.DocOneFileInfoByName(name, companyCode) : UrlsConfig.ValdaRiaToneOperations.DocOneFileInfoByName(name, companyCode, issueDate);
                    var url = GetPathUrl(path);

                    var httpRequestMessage = new HttpRequestMessage(HttpMethod.Get, url);

                    var response = await httpClienteTaxGoTOne.SendAsync(httpRequestMessage);

                    if (response.StatusCode == System.Net.HttpStatusCode.OK)
                    {
                        return JsonSerializer.Deserialize<List<DocOneFile>>(await response.Content.ReadAsStringAsync(), defaultJsonSerializerOptions);
                    }

                    return null;
                });
        }

        /// <summary>
        /// Deserializes a single object, not a list. Any non-OK status yields null, so the caller
        /// cannot tell a failed call from any other non-OK reply.
        /// </summary>
        public Task<DocOneFile> GetFileInfoById(int id, string companyCode)
        {
            return retryIfServiceUnavailableAsync.Value.ExecuteAsync(async () =>
                {
                    var url = GetPathUrl(UrlsConfig.ValdaRiaToneOperations.DocOneFileInfoById(id, companyCode));

                    var httpRequestMessage = new HttpRequestMessage(HttpMethod.Get, url);

                    var response = await httpClienteTaxGoTOne.SendAsync(httpRequestMessage);

                    if (response.StatusCode == System.Net.HttpStatusCode.OK)
                    {
                        return JsonSerializer.Deserialize<DocOneFile>(await response.Content.ReadAsStringAsync(), defaultJsonSerializerOptions);
                    }

                    return null;
                });
        }

        /// <summary>
        /// Looks up stored records for a set of file names in one file cycle. The same four values
        /// go both into the URL builder and into the POST body. Newtonsoft writes the anonymous
        /// members under the variable names companyCode, productCode, fileCycle and fileNames, with
        /// fileCycle in ISO 8601 form. SearchFileV3 passes on the null this returns for a non-OK
        /// reply.
        /// </summary>
        public Task<List<DocOneFile>> GetFileInfoV2(string companyCode, string productCode, DateTime fileCycle, List<string> fileNames)
        {
            return retryIfServiceUnavailableAsync.Value.ExecuteAsync(async () =>
            {
                var url = GetPathUrl(UrlsConfig.ValdaRiaToneOperations.DocOneFileInfoV2(companyCode, productCode, fileCycle, fileNames));

                var httpRequestMessage = new HttpRequestMessage(HttpMethod.Post, url);

                httpRequestMessage.Content = new StringContent(JObject.FromObject(new
                {
                    companyCode,
                    productCode,
                    fileCycle,
                    fileNames
                }).ToString(), Encoding.UTF8, "application/json");

                var response = await httpClienteTaxGoTOne.SendAsync(httpRequestMessage);

                if (response.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    return JsonSerializer.Deserialize<List<DocOneFile>>(await response.Content.ReadAsStringAsync(), defaultJsonSerializerOptions);
                }

                return null;
            });
        }

        /// <summary>
        /// Searches files for the company in searchDocFileDto, routed by that company's feature
        /// flags. The flag lookup sits inside the retry lambda, so each retry re-reads the flags
        /// and then reruns the chosen branch in full. SearchDocSubmitFilesRdStatus is checked
        /// first, so a company with both search flags takes SearchFileV3. With neither flag, the
        /// DTO is posted to the remote filter endpoint.
        /// </summary>
        public async Task<List<DocOneFile>> DocFileFilter(SearchDocFileDto searchDocFileDto)
        {
            return await retryIfServiceUnavailableAsync.Value.ExecuteAsync(async () =>
            {
                // AsNoTracking keeps this read out of the change tracker. An unknown company code
                // gives the enum's default value rather than an exception.
                var enabledFeatures =await valdaRiaDbContext.Companies
                    .AsNoTracking()
                    .Where(it => it.CompanyCode == searchDocFileDto.CompanyCode)
                    .Select(it => it.EnabledFeatures)
                    .FirstOrDefaultAsync();

                if(enabledFeatures.HasFlag(EnabledFeatures.SearchDocSubmitFilesRdStatus))
                {
                    // SearchFileV3 calls GetFileInfoV2, which has its own retry, so a lasting
                    // outage there is retried inside this retry too: up to 11 inner attempts for
                    // each of the 11 outer ones, 121 requests in all.
                    return await SearchFileV3(searchDocFileDto);
                }

                if (enabledFeatures.HasFlag(EnabledFeatures.SearchDocSubmitFiles))
                {
                    return await SearchFileV2Internal(searchDocFileDto);
                }
                
                var url = GetPathUrl(UrlsConfig.ValdaRiaToneOperations.DocOneFileFilter);

                var httpRequestMessage = new HttpRequestMessage(HttpMethod.Post, url);

                httpRequestMessage.Content = new StringContent(JObject.FromObject(searchDocFileDto).ToString(), Encoding.UTF8, "application/json");

                var response = await httpClienteTaxGoTOne.SendAsync(httpRequestMessage);

                if (response.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    return JsonSerializer.Deserialize<List<DocOneFile>>(await response.Content.ReadAsStringAsync(), defaultJsonSerializerOptions);
                }

                return null;
            });
        }

        /// <summary>
        /// Runs the DocOne_SearchV2 procedure with the search text and an optional issue-date
        /// range. It changes the caller's DTO, because Search is stored back without its edge
        /// asterisks.
        /// </summary>
        private async Task<List<DocOneFile>> SearchFileV2Internal(SearchDocFileDto searchDocFileDto)
        {
            if (!string.IsNullOrEmpty(searchDocFileDto.Search))
            {
                if (searchDocFileDto.Search.StartsWith('*') || searchDocFileDto.Search.EndsWith('*'))
                {
                    // Trim removes every leading and trailing '*', so **abc* becomes abc. An inner
                    // asterisk, as in a*c, is kept and sent to the procedure.
                    searchDocFileDto.Search = searchDocFileDto.Search.Trim('*');
                }
            }

            // Both bounds stay null when DateCycle is null or empty. Dapper then sends them as
            // database nulls and leaves the range to the procedure.
            DateTime? dateIssuedStart = null;
            DateTime? dateIssuedEnd = null;

            if(!string.IsNullOrEmpty(searchDocFileDto.DateCycle))
            {
                // This is a string extension method, not the private ToDateRange further down,
                // which has no this parameter and cannot be called in this form.
                searchDocFileDto.DateCycle.ToDateRange(out DateTime _dateIssuedStart, out DateTime _dateIssuedEnd);
                dateIssuedStart = _dateIssuedStart;
                dateIssuedEnd = _dateIssuedEnd;
            }

            // The parameter names come from the anonymous object below: dateCycle carries the
            // start bound and dateCycleEnd the end bound.
            var files = await valdaRiaDbContext.Database.GetDbConnection().QueryAsync<DocOneFile>("EXECUTE [dbo].[DocOne_SearchV2] @companyCode, @productCode ,@dateCycle, @dateCycleEnd, @search",
                new
                {
                    companyCode = searchDocFileDto.CompanyCode,
                    productCode = searchDocFileDto.ProductCode,
                    dateCycle = dateIssuedStart,
                    dateCycleEnd = dateIssuedEnd,
                    search = searchDocFileDto.Search,
                });

            return files.ToList();
        }

        /// <summary>
        /// Looks up an API key record by the key value, which the operations builder places in the
        /// URL. Any non-OK status gives null.
        /// </summary>
        public async Task<DocOneApisKey> GetApiKey(string apiKey)
        {
            return await retryIfServiceUnavailableAsync.Value.ExecuteAsync(async () =>
                {
                    var url = GetPathUrl(UrlsConfig.ValdaRiaToneOperations.DocOneApiKey(apiKey));

                    var httpRequestMessage = new HttpRequestMessage(HttpMethod.Get, url);

                    var response = await httpClienteTaxGoTOne.SendAsync(httpRequestMessage);

                    if (response.StatusCode == System.Net.HttpStatusCode.OK)
                    {
                        return JsonSerializer.Deserialize<DocOneApisKey>(await response.Content.ReadAsStringAsync(), defaultJsonSerializerOptions);
                    }

                    return null;
                });
        }

        /// <summary>
        /// Same lookup keyed by customer code. Any non-OK status gives null.
        /// </summary>
        public async Task<DocOneApisKey> GetApiKeyByCustomerCode(string customerCode)
        {
            return await retryIfServiceUnavailableAsync.Value.ExecuteAsync(async () =>
            {
                var url = GetPathUrl(UrlsConfig.ValdaRiaToneOperations.DocOneApiKeyByCustomerCode(customerCode));

                var httpRequestMessage = new HttpRequestMessage(HttpMethod.Get, url);

                var response = await httpClienteTaxGoTOne.SendAsync(httpRequestMessage);

                if (response.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    return JsonSerializer.Deserialize<DocOneApisKey>(await response.Content.ReadAsStringAsync(), defaultJsonSerializerOptions);
                }

                return null;
            });
        }

        /// <summary>
        /// Posts one access log entry and returns the entry deserialized from the reply, or null on
        /// any non-OK status.
        /// </summary>
        public async Task<DocOneAccessLog> InsertDocOneLog(DocOneAccessLog log)
        {
            return await retryIfServiceUnavailableAsync.Value.ExecuteAsync(async () =>
                {
                    var url = GetPathUrl("DocOneLog");

                    var httpRequestMessage = new HttpRequestMessage(HttpMethod.Post, url);

                    httpRequestMessage.Content = new StringContent(JObject.FromObject(log).ToString(), Encoding.UTF8, "application/json");

                    var response = await httpClienteTaxGoTOne.SendAsync(httpRequestMessage);

                    if (response.StatusCode == System.Net.HttpStatusCode.OK)
                    {
                        return JsonSerializer.Deserialize<DocOneAccessLog>(await response.Content.ReadAsStringAsync(), defaultJsonSerializerOptions);
                    }

                    return null;
                });
        }

        /// <summary>
        /// Returns the raw reply body as the job order number, without JSON decoding, so the caller
        /// gets exactly the text the API sends.
        /// </summary>
        public async Task<string> EDocGenerateJobOrderNo()
        {
            return await retryIfServiceUnavailableAsync.Value.ExecuteAsync(async () =>
                {
                    var url = GetPathUrl("EDoc/generate-no");

                    var httpRequestMessage = new HttpRequestMessage(HttpMethod.Get, url);
                    var response = await httpClienteTaxGoTOne.SendAsync(httpRequestMessage);
                    if (response.StatusCode == System.Net.HttpStatusCode.OK)
                    {
                        return await response.Content.ReadAsStringAsync();
                    }

                    return null;
                });
        }

        /// <summary>
        /// Posts the resend request and returns the request object read back from the reply, or
        /// null on any non-OK status.
        /// </summary>
        public async Task<EDocResendRequest> InsertEDocResendRequest(EDocResendRequest resendRequest)
        {
            return await retryIfServiceUnavailableAsync.Value.ExecuteAsync(async () =>
                {
                    var url = GetPathUrl("EDoc/resend-request");

                    var httpRequestMessage = new HttpRequestMessage(HttpMethod.Post, url);

                    httpRequestMessage.Content = new StringContent(JObject.FromObject(resendRequest).ToString(), Encoding.UTF8, "application/json");

                    var response = await httpClienteTaxGoTOne.SendAsync(httpRequestMessage);

                    if (response.StatusCode == System.Net.HttpStatusCode.OK)
                    {
                        return JsonSerializer.Deserialize<EDocResendRequest>(await response.Content.ReadAsStringAsync(), defaultJsonSerializerOptions);
                    }

                    return null;
                });
        }

        /// <summary>
        /// Insert and update share the EDocSms/report path and differ only in POST versus PUT.
        /// </summary>
        public async Task<EDocSmsreport> InsertSmsReport(EDocSmsreport smsreport)
        {
            return await retryIfServiceUnavailableAsync.Value.ExecuteAsync(async () =>
            {
                var url = GetPathUrl("EDocSms/report");

                var httpRequestMessage = new HttpRequestMessage(HttpMethod.Post, url);

                httpRequestMessage.Content = new StringContent(JObject.FromObject(smsreport).ToString(), Encoding.UTF8, "application/json");

                var response = await httpClienteTaxGoTOne.SendAsync(httpRequestMessage);

                if (response.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    return JsonSerializer.Deserialize<EDocSmsreport>(await response.Content.ReadAsStringAsync(), defaultJsonSerializerOptions);
                }

                return null;
            });
        }

        /// <summary>
        /// PUT counterpart of InsertSmsReport, with the same body and reply handling.
        /// </summary>
        public async Task<EDocSmsreport> UpdateSmsReport(EDocSmsreport smsreports)
        {
            return await retryIfServiceUnavailableAsync.Value.ExecuteAsync(async () =>
            {
                var url = GetPathUrl("EDocSms/report");

                var httpRequestMessage = new HttpRequestMessage(HttpMethod.Put, url);

                httpRequestMessage.Content = new StringContent(JObject.FromObject(smsreports).ToString(), Encoding.UTF8, "application/json");

                var response = await httpClienteTaxGoTOne.SendAsync(httpRequestMessage);

                if (response.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    return JsonSerializer.Deserialize<EDocSmsreport>(await response.Content.ReadAsStringAsync(), defaultJsonSerializerOptions);
                }

                return null;
            });
        }

        /// <summary>
        /// Returns the SMS reports the API lists for the given job order numbers, or null on any
        /// non-OK status.
        /// </summary>
        public async Task<List<EDocSmsreport>> GetSmsReportIncomplete(List<string> jobOrderNos)
        {
            return await retryIfServiceUnavailableAsync.Value.ExecuteAsync(async () =>
            {
                var url = GetPathUrl("EDocSms/report/incomplete");

                var httpRequestMessage = new HttpRequestMessage(HttpMethod.Post, url);

                // The list is wrapped in DelivertReportFilterDto because JObject.FromObject throws
                // when the value serializes to a JSON array.
                var filter = new DelivertReportFilterDto
                {
                    JobOrderNos = jobOrderNos
                };

                httpRequestMessage.Content = new StringContent(JObject.FromObject(filter).ToString(), Encoding.UTF8, "application/json");

                var response = await httpClienteTaxGoTOne.SendAsync(httpRequestMessage);

                if (response.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    return JsonSerializer.Deserialize<List<EDocSmsreport>>(await response.Content.ReadAsStringAsync(), defaultJsonSerializerOptions);
                }

                return null;
            });
        }

        public async Task<EDocTask> EDocTaskGetByJobOrderNo(string jobOrderNo)
        {
            return await retryIfServiceUnavailableAsync.Value.ExecuteAsync(async () =>
                {
                    var url = GetPathUrl(UrlsConfig.ValdaRiaToneOperations.EDocTaskGetByJobOrderNo(jobOrderNo));

                    var httpRequestMessage = new HttpRequestMessage(HttpMethod.Get, url);

                    var response = await httpClienteTaxGoTOne.SendAsync(httpRequestMessage);

                    if (response.StatusCode == System.Net.HttpStatusCode.OK)
                    {
                        return JsonSerializer.Deserialize<EDocTask>(await response.Content.ReadAsStringAsync(), defaultJsonSerializerOptions);
                    }

                    return null;
                });
        }

        /// <summary>
        /// Reports success only through the API's literal boolean reply. The body is trimmed so
        /// that surrounding whitespace such as a trailing newline still parses, and bool.TryParse
        /// accepts true or false in any letter case. A non-OK status or any other text gives false,
        /// the same as a real false.
        /// </summary>
        public async Task<bool> UpdateStatusTaskByAccountNoAsync(string jobOrderNo, UpdateTaskByAccountNoDto taskAccount)
        {
            return await retryIfServiceUnavailableAsync.Value.ExecuteAsync(async () =>
            {
                var url = GetPathUrl(UrlsConfig.ValdaRiaToneOperations.EDocTaskUpdateStatusByAccountNo(jobOrderNo));

                var httpRequestMessage = new HttpRequestMessage(HttpMethod.Put, url);

                httpRequestMessage.Content = new StringContent(JObject.FromObject(taskAccount).ToString(), Encoding.UTF8, "application/json");

                var response = await httpClienteTaxGoTOne.SendAsync(httpRequestMessage);

                if (response.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    if(bool.TryParse((await response.Content.ReadAsStringAsync()).Trim(), out var result))
                    {
                        return result;
                    }
                }

                return false;
            });
        }

        /// <summary>
        /// Same boolean handling as UpdateStatusTaskByAccountNoAsync, applied to the task's total
        /// quantity through its own URL builder.
        /// </summary>
        public async Task<bool> UpdateTotalQtyTaskAsync(string jobOrderNo, UpdateTotalQtyTaskDto totalQtyTaskDto)
        {
            return await retryIfServiceUnavailableAsync.Value.ExecuteAsync(async () =>
            {
                var url = GetPathUrl(UrlsConfig.ValdaRiaToneOperations.EDocTaskUpdateTotalQty(jobOrderNo));

                var httpRequestMessage = new HttpRequestMessage(HttpMethod.Put, url);

                httpRequestMessage.Content = new StringContent(JObject.FromObject(totalQtyTaskDto).ToString(), Encoding.UTF8, "application/json");

                var response = await httpClienteTaxGoTOne.SendAsync(httpRequestMessage);

                if (response.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    if (bool.TryParse((await response.Content.ReadAsStringAsync()).Trim(), out var result))
                    {
                        return result;
                    }
                }

                return false;
            });
        }

        /// <summary>
        /// POST creates the task, and UpdateEDocTask sends the same body to the same path with PUT.
        /// </summary>
        public async Task<EDocTask> InsertEDocTask(EDocTask task)
        {
            return await retryIfServiceUnavailableAsync.Value.ExecuteAsync(async () =>
                {
                    var url = GetPathUrl("EDocTask");

                    var httpRequestMessage = new HttpRequestMessage(HttpMethod.Post, url);

                    httpRequestMessage.Content = new StringContent(JObject.FromObject(task).ToString(), Encoding.UTF8, "application/json");

                    var response = await httpClienteTaxGoTOne.SendAsync(httpRequestMessage);

                    if (response.StatusCode == System.Net.HttpStatusCode.OK)
                    {
                        return JsonSerializer.Deserialize<EDocTask>(await response.Content.ReadAsStringAsync(), defaultJsonSerializerOptions);
                    }

                    return null;
                });
        }

        public async Task<EDocTask> UpdateEDocTask(EDocTask task)
        {
            return await retryIfServiceUnavailableAsync.Value.ExecuteAsync(async () =>
                {
                    var url = GetPathUrl("EDocTask");

                    var httpRequestMessage = new HttpRequestMessage(HttpMethod.Put, url);

                    httpRequestMessage.Content = new StringContent(JObject.FromObject(task).ToString(), Encoding.UTF8, "application/json");

                    var response = await httpClienteTaxGoTOne.SendAsync(httpRequestMessage);

                    if (response.StatusCode == System.Net.HttpStatusCode.OK)
                    {
                        return JsonSerializer.Deserialize<EDocTask>(await response.Content.ReadAsStringAsync(), defaultJsonSerializerOptions);
                    }

                    return null;
                });
        }

        /// <summary>
        /// The delivery type is sent as its integer value. All five values go to the URL builder,
        /// and the reply is one task or null.
        /// </summary>
        public async Task<EDocTask> GetTaskByCustomerProductCycle(string customerCode, string productCode, string templateNo, DateTime cycle, DeliveryType type)
        {
            return await retryIfServiceUnavailableAsync.Value.ExecuteAsync(async () =>
                 {
                     var url = GetPathUrl(UrlsConfig.ValdaRiaToneOperations.EDocTaskGetByCustomerProductCycle(customerCode, productCode, templateNo, cycle, (int)type));

                     var httpRequestMessage = new HttpRequestMessage(HttpMethod.Get, url);

                     var response = await httpClienteTaxGoTOne.SendAsync(httpRequestMessage);

                     if (response.StatusCode == System.Net.HttpStatusCode.OK)
                     {
                         return JsonSerializer.Deserialize<EDocTask>(await response.Content.ReadAsStringAsync(), defaultJsonSerializerOptions);
                     }

                     return null;
                 });
        }

        /// <summary>
        /// Returns the reply body text as the generated code, undecoded, or null on a non-OK
        /// status.
        /// </summary>
        public Task<string> GenerateProductCode(string productCode, string templateNo, DeliveryType type)
        {
            return retryIfServiceUnavailableAsync.Value.ExecuteAsync(async () =>
                    {
                        var url = GetPathUrl(UrlsConfig.ValdaRiaToneOperations.EDocTaskGenerateProductCode(productCode, templateNo, (int)type));

                        var httpRequestMessage = new HttpRequestMessage(HttpMethod.Get, url);

                        var response = await httpClienteTaxGoTOne.SendAsync(httpRequestMessage);

                        if (response.StatusCode == System.Net.HttpStatusCode.OK)
                        {
                            return await response.Content.ReadAsStringAsync();
                        }

                        return null;
                    });
        }

        /// <summary>
        /// True only when the API answers 200 with a boolean true. Every failure reads as no match.
        /// </summary>
        public Task<bool> DocTaskMatchType(string jobOrderNo, DeliveryType type)
        {
            return retryIfServiceUnavailableAsync.Value.ExecuteAsync(async () =>
            {
                var url = GetPathUrl(UrlsConfig.ValdaRiaToneOperations.EDocTaskMatchType(jobOrderNo, (int)type));

                var httpRequestMessage = new HttpRequestMessage(HttpMethod.Get, url);

                var response = await httpClienteTaxGoTOne.SendAsync(httpRequestMessage);

                if (response.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    if (bool.TryParse((await response.Content.ReadAsStringAsync()).Trim(), out bool result))
                        return result;
                }

                return false;
            });
        }

        /// <summary>
        /// Looks up one task detail by job order, account and document number, or returns null on
        /// any non-OK status.
        /// </summary>
        public async Task<EDocTaskDetail> DocTaskDetail(string jobOrderNo, string accountNo, string documentNo)
        {
            return await retryIfServiceUnavailableAsync.Value.ExecuteAsync(async () =>
                 {
                     var url = GetPathUrl(UrlsConfig.ValdaRiaToneOperations.EDocTaskGetDetail(jobOrderNo, accountNo, documentNo));

                     var httpRequestMessage = new HttpRequestMessage(HttpMethod.Get, url);
                     var response = await httpClienteTaxGoTOne.SendAsync(httpRequestMessage);
                     if (response.StatusCode == System.Net.HttpStatusCode.OK)
                     {
                         return JsonSerializer.Deserialize<EDocTaskDetail>(await response.Content.ReadAsStringAsync(), defaultJsonSerializerOptions);
                     }

                     return null;
                 });
        }

        /// <summary>
        /// accountNo and documentNo default to null and are passed on unchanged. The URL builder
        /// decides how a missing value is written.
        /// </summary>
        public Task<bool> DocTaskAnyDetail(string jobOrderNo, string accountNo = null, string documentNo = null)
        {
            return retryIfServiceUnavailableAsync.Value.ExecuteAsync(async () =>
            {
                var url = GetPathUrl(UrlsConfig.ValdaRiaToneOperations.EDocTaskGetAnyDetail(jobOrderNo, accountNo, documentNo));

                var httpRequestMessage = new HttpRequestMessage(HttpMethod.Get, url);

                var response = await httpClienteTaxGoTOne.SendAsync(httpRequestMessage);

                if (response.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    if (bool.TryParse((await response.Content.ReadAsStringAsync()).Trim(), out bool result))
                        return result;
                }

                return false;
            });
        }

        public async Task<List<EDocTaskDetail>> InsertTaskDetail(List<EDocTaskDetail> taskDetails)
        {
            return await retryIfServiceUnavailableAsync.Value.ExecuteAsync(async () =>
                {
                    var url = GetPathUrl("EDocTask/detail");

                    var httpRequestMessage = new HttpRequestMessage(HttpMethod.Post, url);

                    // JArray is used because the list serializes to a JSON array, which
                    // JObject.FromObject rejects. The reply is read back as a list.
                    httpRequestMessage.Content = new StringContent(JArray.FromObject(taskDetails).ToString(), Encoding.UTF8, "application/json");

                    var response = await httpClienteTaxGoTOne.SendAsync(httpRequestMessage);

                    if (response.StatusCode == System.Net.HttpStatusCode.OK)
                    {
                        return JsonSerializer.Deserialize<List<EDocTaskDetail>>(await response.Content.ReadAsStringAsync(), defaultJsonSerializerOptions);
                    }

                    return null;
                });
        }

        /// <summary>
        /// Sender lookup by customer and sender id. The email and SMS template lookups below follow
        /// the same pattern with their own URL builders.
        /// </summary>
        public async Task<SmsSender> GetSmsSenderName(string customerCode, int senderId)
        {
            return await retryIfServiceUnavailableAsync.Value.ExecuteAsync(async () =>
                {
                    var url = GetPathUrl(UrlsConfig.ValdaRiaToneOperations.SmsSenderName(customerCode, senderId));

                    var httpRequestMessage = new HttpRequestMessage(HttpMethod.Get, url);

                    var response = await httpClienteTaxGoTOne.SendAsync(httpRequestMessage);

                    if (response.StatusCode == System.Net.HttpStatusCode.OK)
                    {
                        return JsonSerializer.Deserialize<SmsSender>(await response.Content.ReadAsStringAsync(), defaultJsonSerializerOptions);
                    }

                    return null;
                });
        }

        public async Task<Template> GetTemplateEmail(string customerCode, int templateId)
        {
            return await retryIfServiceUnavailableAsync.Value.ExecuteAsync(async () =>
                {
                    var url = GetPathUrl(UrlsConfig.ValdaRiaToneOperations.TemplateEmail(customerCode, templateId));

                    var httpRequestMessage = new HttpRequestMessage(HttpMethod.Get, url);

                    var response = await httpClienteTaxGoTOne.SendAsync(httpRequestMessage);

                    if (response.StatusCode == System.Net.HttpStatusCode.OK)
                    {
                        return JsonSerializer.Deserialize<Template>(await response.Content.ReadAsStringAsync(), defaultJsonSerializerOptions);
                    }

                    return null;
                });
        }

        public async Task<Template> GetTemplateSms(string customerCode, int templateId)
        {
            return await retryIfServiceUnavailableAsync.Value.ExecuteAsync(async () =>
                {
                    var url = GetPathUrl(UrlsConfig.ValdaRiaToneOperations.TemplateSms(customerCode, templateId));

                    var httpRequestMessage = new HttpRequestMessage(HttpMethod.Get, url);

                    var response = await httpClienteTaxGoTOne.SendAsync(httpRequestMessage);

                    if (response.StatusCode == System.Net.HttpStatusCode.OK)
                    {
                        return JsonSerializer.Deserialize<Template>(await response.Content.ReadAsStringAsync(), defaultJsonSerializerOptions);
                    }

                    return null;
                });
        }

        /// <summary>
        /// Posts the request object as JSON to an endpoint whose path names a stored procedure, and
        /// reads back a single result object.
        /// </summary>
        public async Task<DocOneRequestDocOneIdResult> DocOneRequestDocOneId(DocOneRequestDocOneIdRequest docOneIdRequest)
        {
            return await retryIfServiceUnavailableAsync.Value.ExecuteAsync(async () =>
                {
                    var url = GetPathUrl("StoreProceduce/DocOneRequestDocOneId");

                    var httpRequestMessage = new HttpRequestMessage(HttpMethod.Post, url);

                    httpRequestMessage.Content = new StringContent(JObject.FromObject(docOneIdRequest).ToString(), Encoding.UTF8, "application/json");

                    var response = await httpClienteTaxGoTOne.SendAsync(httpRequestMessage);

                    if (response.StatusCode == System.Net.HttpStatusCode.OK)
                    {
                        return JsonSerializer.Deserialize<DocOneRequestDocOneIdResult>(await response.Content.ReadAsStringAsync(), defaultJsonSerializerOptions);
                    }

                    return null;
                });
        }

        /// <summary>
        /// Same pattern as DocOneRequestDocOneId, but for the insert endpoint. It returns one
        /// result, unlike InsertDocOneFile, which returns a list.
        /// </summary>
        public async Task<DocOne_InsertFile_valdaRiaResult> DocOneInsertFileValdaRiaAsync(DocOneInsertFileValdaRiaRequest docOneInsert)
        {
            return await retryIfServiceUnavailableAsync.Value.ExecuteAsync(async () =>
                {
                    var url = GetPathUrl("StoreProceduce/DocOneInsertFileValdaRiaAsync");

                    var httpRequestMessage = new HttpRequestMessage(HttpMethod.Post, url);

                    httpRequestMessage.Content = new StringContent(JObject.FromObject(docOneInsert).ToString(), Encoding.UTF8, "application/json");

                    var response = await httpClienteTaxGoTOne.SendAsync(httpRequestMessage);

                    if (response.StatusCode == System.Net.HttpStatusCode.OK)
                    {
                        return JsonSerializer.Deserialize<DocOne_InsertFile_valdaRiaResult>(await response.Content.ReadAsStringAsync(), defaultJsonSerializerOptions);
                    }

                    return null;
                });
        }

        /// <summary>
        /// Lists all signing certificates, with no filter.
        /// </summary>
        public async Task<List<Certificate>> DocsignCertificatesAsync()
        {
            return await retryIfServiceUnavailableAsync.Value.ExecuteAsync(async () =>
            {
                var url = GetPathUrl("Docsign/certificate");

                var httpRequestMessage = new HttpRequestMessage(HttpMethod.Get, url);

                var response = await httpClienteTaxGoTOne.SendAsync(httpRequestMessage);

                if (response.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    return JsonSerializer.Deserialize<List<Certificate>>(await response.Content.ReadAsStringAsync(), defaultJsonSerializerOptions);
                }

                return null;
            });
        }

        public async Task<Certificate> DocsignCertificatesByCompanyCodeAsync(string companyCode)
        {
            return await retryIfServiceUnavailableAsync.Value.ExecuteAsync(async () =>
            {
                var url = GetPathUrl(UrlsConfig.ValdaRiaToneOperations.DocSignCertificateByCompanyCode(companyCode));

                var httpRequestMessage = new HttpRequestMessage(HttpMethod.Get, url);

                var response = await httpClienteTaxGoTOne.SendAsync(httpRequestMessage);

                if (response.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    var text = await response.Content.ReadAsStringAsync();

                    // An OK reply with an empty or whitespace body means no certificate. The check
                    // is needed because System.Text.Json throws JsonException on empty input.
                    if(string.IsNullOrWhiteSpace(text))
                    {
                        return null;
                    }

                    return JsonSerializer.Deserialize<Certificate>(text, defaultJsonSerializerOptions);
                }

                return null;
            });
        }

        /// <summary>
        /// Same as the company lookup, keyed by customer code, with the same empty-body guard.
        /// </summary>
        public async Task<Certificate> DocsignCertificatesByCustomerCodeAsync(string customerCode)
        {
            return await retryIfServiceUnavailableAsync.Value.ExecuteAsync(async () =>
            {
                var url = GetPathUrl(UrlsConfig.ValdaRiaToneOperations.DocSignCertificateByCustomerCode(customerCode));

                var httpRequestMessage = new HttpRequestMessage(HttpMethod.Get, url);

                var response = await httpClienteTaxGoTOne.SendAsync(httpRequestMessage);

                if (response.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    var text = await response.Content.ReadAsStringAsync();

                    if (string.IsNullOrWhiteSpace(text))
                    {
                        return null;
                    }

                    return JsonSerializer.Deserialize<Certificate>(text, defaultJsonSerializerOptions);
                }

                return null;
            });
        }

        /// <summary>
        /// filterStatus, its company codes and statuses, is sent as the request body.
        /// </summary>
        public async Task<List<Certificate>> DocsignCertificatesByStatusAsync(CertificateFilterStatus filterStatus)
        {
            return await retryIfServiceUnavailableAsync.Value.ExecuteAsync(async () =>
            {
                var url = GetPathUrl("Docsign/certificate/status");

                var httpRequestMessage = new HttpRequestMessage(HttpMethod.Post, url);

                httpRequestMessage.Content = new StringContent(JObject.FromObject(filterStatus).ToString(), Encoding.UTF8, "application/json");

                var response = await httpClienteTaxGoTOne.SendAsync(httpRequestMessage);

                if (response.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    var text = await response.Content.ReadAsStringAsync();

                    // With the same empty-body guard, an empty OK reply gives null, not an empty
                    // list.
                    if (string.IsNullOrWhiteSpace(text))
                    {
                        return null;
                    }

                    return JsonSerializer.Deserialize<List<Certificate>>(text, defaultJsonSerializerOptions);
                }

                return null;
            });
        }

        /// <summary>
        /// Returns the grid wrapper with the certificate list inside. There is no empty-body guard
        /// here, so an empty OK body throws JsonException, which the retry policy does not handle.
        /// </summary>
        public async Task<DataGridDto<List<Certificate>>> DocsignCertificateFilterAsync(CertificateFilterDto filter)
        {
            return await retryIfServiceUnavailableAsync.Value.ExecuteAsync(async () =>
            {
                var url = GetPathUrl("Docsign/certificate/filter");

                var httpRequestMessage = new HttpRequestMessage(HttpMethod.Post, url);

                httpRequestMessage.Content = new StringContent(JObject.FromObject(filter).ToString(), Encoding.UTF8, "application/json");

                var response = await httpClienteTaxGoTOne.SendAsync(httpRequestMessage);

                if (response.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    return JsonSerializer.Deserialize<DataGridDto<List<Certificate>>>(await response.Content.ReadAsStringAsync(), defaultJsonSerializerOptions);
                }

                return null;
            });
        }

        /// <summary>
        /// Posts the filter to the fix-status endpoint and returns the delivery reports it sends
        /// back.
        /// </summary>
        public async Task<List<EDocDeliveryReport>> FixIssueStatusAsync(DelivertReportFilterDto filter)
        {
            return await retryIfServiceUnavailableAsync.Value.ExecuteAsync(async () =>
            {
                var url = GetPathUrl("EDocDeliveryReport/fix-status");

                var httpRequestMessage = new HttpRequestMessage(HttpMethod.Post, url);

                httpRequestMessage.Content = new StringContent(JObject.FromObject(filter).ToString(), Encoding.UTF8, "application/json");

                var response = await httpClienteTaxGoTOne.SendAsync(httpRequestMessage);

                if (response.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    return JsonSerializer.Deserialize<List<EDocDeliveryReport>>(await response.Content.ReadAsStringAsync(), defaultJsonSerializerOptions);
                }

                return null;
            });
        }

        /// <summary>
        /// Sends customerCode and replyEmail by PUT, with the body keys taken from those variable
        /// names, and returns the template list from the reply.
        /// </summary>
        public async Task<List<Template>> UpdateTemplateReplyToAsync(string customerCode, string replyEmail)
        {
            return await retryIfServiceUnavailableAsync.Value.ExecuteAsync(async () =>
            {
                var url = GetPathUrl("Template/reply-to");

                var httpRequestMessage = new HttpRequestMessage(HttpMethod.Put, url);

                httpRequestMessage.Content = new StringContent(JObject.FromObject(new
                {
                    customerCode,
                    replyEmail
                }).ToString(), Encoding.UTF8, "application/json");

                var response = await httpClienteTaxGoTOne.SendAsync(httpRequestMessage);

                if (response.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    return JsonSerializer.Deserialize<List<Template>>(await response.Content.ReadAsStringAsync(), defaultJsonSerializerOptions);
                }

                return null;
            });
        }

        /// <summary>
        /// Joins the configured base and the path with no separator, so the base must end with a
        /// slash. A base of X/ gives X/EDoc/generate-no, while X gives XEDoc/generate-no.
        /// </summary>
        private string GetPathUrl(string path)
        {
            return urlsConfig.ValdaRiaTOne + path;
        }

        /// <summary>
        /// Collects distinct non-null DateCycle values from JobTasks for a company and product,
        /// skipping tasks with status 9990. date may be a month in yyyy-MM form or a day in
        /// yyyy-MM-dd form. A value that matches neither format is ignored, and all dates are
        /// returned.
        /// </summary>
        private async Task<List<DateTime>> GetIssueDateListV2(string companyCode, string productCode, string date = null)
        {
            var predicate = PredicateBuilder.New<JobTask>(w => w.CompanyCode == companyCode
                    && w.ProductCode == productCode
                    && w.StatusId != 9990);

            if (!string.IsNullOrEmpty(date))
            {
                // The month form is tried first. It fails on a full day string, so those reach the
                // day form.
                if (DateTime.TryParseExact(date, "yyyy-MM", CultureInfoHelper.CultureInfoEN, System.Globalization.DateTimeStyles.None, out var dMonth))
                {
                    var bom = dMonth.Date;
                    // The month runs from day 1 at midnight to one second before the next month
                    // starts. For month 2 in a leap year the end is day 29 at 23:59:59.
                    var eom = bom.AddMonths(1).AddSeconds(-1);

                    predicate = predicate.And(it => it.DateCycle >= bom && it.DateCycle <= eom);
                }
                else if (DateTime.TryParseExact(date, "yyyy-MM-dd", CultureInfoHelper.CultureInfoEN, System.Globalization.DateTimeStyles.None, out var parsedDate))
                {
                    // This is exact equality with the parsed midnight value, so only cycles stored
                    // at midnight of that day match.
                    predicate = predicate.And(it => it.DateCycle == parsedDate);
                }
            }

            // Distinct runs in the database on the nullable column, and nulls are dropped
            // afterwards in memory.
            var issueDates = await valdaRiaDbContext.JobTasks
                .AsNoTracking()
                .Where(predicate)
                .Select(it => it.DateCycle)
                .Distinct()
                .ToListAsync();

            return issueDates
                    .Where(it => it.HasValue)
                    .Select(it => it.Value)
                    .ToList();
        }

        /// <summary>
        /// Builds the file list from local job data, then fetches the stored records from the
        /// remote API. It finds job numbers in the cycle, finds their details, builds the expected
        /// file names and asks GetFileInfoV2 for them. It then adds renamed records for documents
        /// that refer to another document and keeps one record per name. It rewrites the caller's
        /// Extension and Search values.
        /// </summary>
        private async Task<List<DocOneFile>> SearchFileV3(SearchDocFileDto searchDocFileDto)
        {
            var predicate = PredicateBuilder.New<JobTask>(it =>
                    it.CompanyCode == searchDocFileDto.CompanyCode
                    && it.ProductCode == searchDocFileDto.ProductCode
                    && it.StatusId != 9999);

            // This is the smallest SQL Server datetime. It is the cycle sent to the remote lookup
            // when there is no issue date and no detail row matches.
            var dateFileStart = SqlDateTime.MinValue.Value;

            if (string.IsNullOrEmpty(searchDocFileDto.IssueDate))
            {
                dateFileStart = SqlDateTime.MinValue.Value;
            }
            else
            {
                // Uses the private ToDateRange below. A year, month or day string becomes the
                // range applied to DateCycle, and its start is kept as dateFileStart.
                ToDateRange(searchDocFileDto.IssueDate, out DateTime dateIssuedStart, out DateTime dateIssuedEnd);

                predicate = predicate.And(it => it.DateCycle >= dateIssuedStart
                    && it.DateCycle <= dateIssuedEnd);

                dateFileStart = dateIssuedStart;
            }

            // Only the job numbers are loaded, and they become an IN list in the detail query.
            var jobInCycles = await valdaRiaDbContext.JobTasks.AsNoTracking()
                .Where(predicate)
                .Select(it => it.EtaxNo)
                .ToListAsync();

            // Contains on the in-memory list is translated to SQL IN. Details with status 9999 are
            // left out, as their tasks were.
            var predicateFile = PredicateBuilder.New<JobTaskDetail>(it => jobInCycles.Contains(it.EtaxNo)
                    && it.StatusId != 9999);

            if (!string.IsNullOrEmpty(searchDocFileDto.Extension))
            {
                // The extension is upper-cased without its dot in the caller's DTO, so ".xml"
                // and "XML" both become "XML". The "XML" and "PDF" checks that follow rely on this.
                searchDocFileDto.Extension = searchDocFileDto.Extension.TrimStart('.').ToUpper();
            }

            if (searchDocFileDto.Extension == "XML")
            {
                // Keeps detail rows with no RD status as well as those whose status is not 4009.
                // This filter applies only when XML files are asked for.
                predicateFile = predicateFile.And(it => it.RdstatusId == null || it.RdstatusId != 4009);
            }

            if (!string.IsNullOrEmpty(searchDocFileDto.Search))
            {
                // Unlike SearchFileV2Internal, this removes every asterisk, inner ones too, so a*c
                // searches for ac.
                searchDocFileDto.Search = searchDocFileDto.Search.Replace("*", "");

                // Matches the search text against both built names, type_number.pdf and
                // number.xml, so the text can hit either one. The match runs in SQL as part of the
                // detail query.
                predicateFile = predicateFile.And(it =>
                    (
                        (it.DocumentType + "_" + it.DocumentNo + ".pdf").Contains(searchDocFileDto.Search)
                        || (it.DocumentNo + ".xml").Contains(searchDocFileDto.Search)
                    ));
            }

            // Reads only the four columns needed to build names and follow references.
            var fileInfos = await valdaRiaDbContext.JobTaskDetails
            .AsNoTracking()
            .Where(predicateFile)
            .Select(it => new
            {
                it.RefDocumentNo,
                it.DocumentNo,
                it.DocumentType,
                it.DateCreated
            })
            .ToListAsync();

            // Sets the cycle sent to the remote lookup: the date part of the first returned row's
            // DateCreated, or dateFileStart when nothing matched. With several rows, which one
            // comes first depends on the database's row order.
            var dateDCycle = !fileInfos.Any() ? dateFileStart : fileInfos.Select(it => it.DateCreated).FirstOrDefault().Date;

            List<string> files;
            // With no extension, each document gives both names, XML names first. For type A and
            // number 100 that is 100.xml and A_100.pdf.
            if (string.IsNullOrEmpty(searchDocFileDto.Extension))
            {
                files = fileInfos.Select(it => it.DocumentNo + ".xml").Distinct().ToList();
                files.AddRange(fileInfos.Select(it => it.DocumentType + "_" + it.DocumentNo + ".pdf").Distinct().ToList());
            }
            else if (searchDocFileDto.Extension == "PDF")
            {
                // The normalized extension is used as it is, so the same document gives A_100.PDF
                // here, in upper case.
                files = fileInfos.Select(it => it.DocumentType + "_" + it.DocumentNo + "." + searchDocFileDto.Extension).Distinct().ToList();
            }
            else
            {
                // Any other extension gives number.extension, such as 100.XML.
                files = fileInfos.Select(it => it.DocumentNo + "." + searchDocFileDto.Extension).Distinct().ToList();
            }

            // Asks the remote API for the stored records of the built names. A failed call gives
            // null, as the remote filter does.
            var query = await GetFileInfoV2(searchDocFileDto.CompanyCode, searchDocFileDto.ProductCode, dateDCycle, files);
            if (query == null)
            {
                return null;
            }

            // Only details that point at another document take part in the renaming below.
            var queryFile = fileInfos.Where(it => it.RefDocumentNo != null).ToList();

            var extensionFiles = new List<string>();

            // With no extension, null or empty, both PDF and XML are wanted.
            if (!string.IsNullOrEmpty(searchDocFileDto.Extension))
                extensionFiles.Add(searchDocFileDto.Extension);
            else
            {
                extensionFiles.Add("PDF");
                extensionFiles.Add("XML");
            }

            foreach (var file in queryFile)
            {
                foreach (var extensionFile in extensionFiles)
                {
                    // For each referring document and wanted extension, the record stored under
                    // the referenced number is reused under this document's number. For example,
                    // RefDocumentNo 90 with DocumentNo 100 and extension PDF looks for 90.PDF,
                    // ignoring case, and adds a record named 100.PDF. This PDF name has no type
                    // prefix, unlike the names built above.
                    var filename = file.RefDocumentNo + "." + extensionFile;
                    // Find scans query, including records added in earlier passes of this loop.
                    var results = query.Find(it => filename.Equals(it.FileName, StringComparison.OrdinalIgnoreCase));
                    if (results != null)
                    {
                        var result = mapper.Map<DocOneFile>(results);
                        result.FileName = file.DocumentNo + "." + extensionFile;
                        query.Add(result);
                    }
                }
            }

            // Reduces duplicates from the remote reply and from the added records to one record
            // per file name.
            var docFiles = GroupFile(query);

            return docFiles;
        }

        /// <summary>
        /// Turns a year, month or day string into a start and an end one second before the next
        /// period. One part, Y, gives January 1 at midnight to December 31 at 23:59:59. Two parts,
        /// Y-M, give that month, and anything else must be yyyy-MM-dd and gives that day through
        /// 23:59:59. Non-numeric parts throw FormatException, and a month outside 1 to 12 throws
        /// ArgumentOutOfRangeException; SearchFileV3 catches neither.
        /// </summary>
        private static void ToDateRange(string date, out DateTime dateStart, out DateTime dateEnd)
        {
            var strings = date.Split('-');
            if (strings.Length == 1)
            {
                dateStart = new DateTime(int.Parse(strings[0]), 1, 1);
                dateEnd = new DateTime(int.Parse(strings[0]), 12, 31, 23, 59, 59);
            }
            else if (strings.Length == 2)
            {
                dateStart = new DateTime(int.Parse(strings[0]), int.Parse(strings[1]), 1);
                // Adding a month to day 1 keeps the end right for short months: month 2 of a
                // non-leap year ends on day 28 at 23:59:59.
                dateEnd = dateStart.AddMonths(1).AddSeconds(-1);
            }
            else
            {
                // More than two parts are handed whole to ParseExact, which throws FormatException
                // unless the text fits yyyy-MM-dd.
                dateStart = DateTime.ParseExact(date, "yyyy-MM-dd", CultureInfoHelper.CultureInfoEN);
                dateEnd = dateStart.AddDays(1).AddSeconds(-1);
            }
        }

        /// <summary>
        /// Keeps, for each FileName, the record with the highest DocId. For two 100.xml records
        /// with DocId 5 and 8, only 8 remains. Names are compared with default string equality, so
        /// 100.PDF and 100.pdf stay separate. Groups come out in the order each name first appears.
        /// </summary>
        private static List<DocOneFile> GroupFile(List<DocOneFile> files)
        {
            return files.GroupBy(it => new
            {
                it.FileName
            }).Select(g => g.OrderByDescending(it => it.DocId).First()).ToList();
        }
    }
}
