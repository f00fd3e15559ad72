/*
 * Serves a read-only file-manager view over stored documents, arranged as a virtual tree of
 * section, year, month, day and file-type folders, and streams those documents back for download.
 * Read, Search and Details take the slash path sent by the client and read its depth. They look up
 * the user's section authorizations to map a section name to a product code, then query the
 * document service by company, product and date cycle. Files are located on disk through
 * GetPathFile, or fetched from an object store in CloudFlareR2Download. A single file is streamed
 * as is, while several are packed into a zip written to the response stream. API-key and
 * customer-key entry points return one file's bytes, and copy, create, delete, move and rename
 * only check their arguments.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.IO.Compression;
using System.Text;
using System.Threading.Tasks;
using System.Net.Http;
using Microsoft.Extensions.Logging;
using EventBus.Abstractions;
using Microsoft.Extensions.Options;
using valdaRia.Domain.Core.Interfaces;
using valdaRia.Domain.Core.Models;
using valdaRia.Delivery.Domain.Interfaces;
using valdaRia.Core.Domain.Interfaces;
using valdaRia.Core.Domain.Helpers;
using valdaRia.Delivery.Domain.ViewModels;
using valdaRia.Delivery.Domain.Models.TOne;
using valdaRia.Delivery.Domain.IntegrationEvents;
using Polly;
using AutoMapper;
using ZonedDateTime;
using TKSLibrary;
using System;
using valdaRia.Delivery.Domain.ViewModels.FileManagements;
using valdaRia.Core.Domain.Models;
using valdaRia.Domain.Core.StringUtils;
using valdaRia.Delivery.Application.Wrapper;
using valdaRia.Core.Domain.ViewModels.ValdaRiaTone;
using Microsoft.Extensions.Primitives;
using valdaRia.Core.Domain.Extensions;
using valdaRia.Core.Domain.Models.Enums;
using Exceptionless;

namespace valdaRia.Delivery.Application.Services
{
    /// <summary>
    /// Every write operation of the interface returns an empty response, so nothing in the tree can
    /// be changed through this class.
    /// </summary>
    public class DocOneService : IDocOneService
    {
        private readonly IEventBus eventBus;
        private readonly ICompanyRepository companyRepository;
        private readonly IUserAuthorizationRepository userAuthorizationRepository;
        /// <summary>
        /// Held as an options snapshot, so AppSettings gives the configuration resolved for the
        /// current scope rather than a value fixed when the service was built.
        /// </summary>
        private readonly IOptionsSnapshot<AppSettings> appSettingsOptions;

        /// <summary>
        /// Reads Value on every access. GetPathFile takes DocOnePath from here.
        /// </summary>
        private AppSettings AppSettings
        {
            get
            {
                return appSettingsOptions.Value;
            }
        }
        private readonly IStorageProviderFactory storageProviderFactory;

        /// <summary>
        /// The document service behind every query here: issue dates, file records, API keys and
        /// filtered searches all come through it.
        /// </summary>
        private readonly IETaxGoToneService valdaRiaToneService;
        private readonly IFileService fileService;

        public DocOneService(IEventBus eventBus,
            ICompanyRepository companyRepository,
            IUserAuthorizationRepository userAuthorizationRepository,
            IOptionsSnapshot<AppSettings> appSettingsOptions,
            IStorageProviderFactory storageProviderFactory,
            IETaxGoToneService valdaRiaToneService,
            IFileService fileService)
        {
            this.eventBus = eventBus;
            this.companyRepository = companyRepository;
            this.userAuthorizationRepository = userAuthorizationRepository;
            this.appSettingsOptions = appSettingsOptions;
            this.storageProviderFactory = storageProviderFactory;
            this.valdaRiaToneService = valdaRiaToneService;
            this.fileService = fileService;
        }

        /// <summary>
        /// Builds the details panel for a selection. With zero or one name, the first Data entry
        /// describes the item, and a folder's size is summed from its files. With several names,
        /// the names are joined, the sizes summed and the location kept only while all items share
        /// a parent.
        /// </summary>
        public async Task<FileManagerResponse> Details(FileManagerDirectoryContent model, ISystemUser systemUser)
        {
            // one folder (one file), multiple files
            FileManagerResponse result = new FileManagerResponse();
            // Zero names means the current folder itself is selected. One name means a single
            // child of it.
            if (model.Names.Length == 0 || model.Names.Length == 1)
            {
                string fullPath;
                if (model.Names.Length == 0)
                {
                    // Drops the last character, the trailing slash, so "/E-Invoice/" becomes
                    // "/E-Invoice". A separator is appended again before the size lookup.
                    fullPath = model.Path.Substring(0, model.Path.Length - 1);
                }
                else if (string.IsNullOrEmpty(model.Names[0]))
                {
                    // An empty name refers to the path itself.
                    fullPath = model.Path;
                }
                else
                {
                    fullPath = Path.Combine(model.Path, model.Names[0]);
                }
                // Only Data[0] is read in this branch, so the caller must send at least one Data
                // entry describing the selection.
                bool isFile = model.Data[0].IsFile;
                // Files use the size the client already sent. Folders run a document search for
                // everything beneath them, and at the root that means one search per authorized
                // product. Location joins FilterPath and Name, or stays empty when FilterPath is
                // empty.
                result.Details = new FileDetails()
                {
                    Name = model.Data[0].Name,
                    IsFile = model.Data[0].IsFile,
                    Size = ByteConversion(isFile ? Convert.ToInt64(model.Data[0].Size) : await GetFolderSize(systemUser, fullPath + Path.DirectorySeparatorChar)),
                    Modified = model.Data[0].DateModified,
                    Created = model.Data[0].DateCreated,
                    Location = string.IsNullOrEmpty(model.Data[0].FilterPath) ? string.Empty : (model.Data[0].FilterPath + model.Data[0].Name),
                    MultipleFiles = false
                };
            }
            else
            {
                string previousPath = string.Empty;
                string name = string.Empty;
                long size = 0;
                string location = string.Empty;
                // Names and Data are read by the same index, so both arrays must have the same
                // order and at least the same length.
                for (var i = 0; i < model.Names.Length; i++)
                {
                    string fullName;
                    if (string.IsNullOrEmpty(model.Names[i]))
                    {
                        fullName = model.Path;
                    }
                    else
                    {
                        // Plain concatenation, so Path is expected to end with a slash.
                        fullName = model.Path + model.Names[i];
                    }
                    // With isFile true, SplitPath returns parent path and last segment, e.g.
                    // "/E-Invoice/2024/03" gives "/E-Invoice/2024/" and "03".
                    var fileDetails = SplitPath(fullName, true); // path, fileName

                    var isFile = model.Data[i].IsFile;
                    // Builds a comma-separated list, e.g. "a.pdf, b.pdf".
                    name = string.IsNullOrEmpty(name) ? (fileDetails[1]) : name + ", " + fileDetails[1];
                    size += isFile ? Convert.ToInt64(model.Data[i].Size) : await GetFolderSize(systemUser, fullName + Path.DirectorySeparatorChar);
                    // The first item sets the location and the tracked parent. Later items leave
                    // it unchanged only while they share that parent.
                    if (string.IsNullOrEmpty(previousPath) || previousPath == fileDetails[0])
                    {
                        // Once the location has become "Various Folders", a later item that
                        // matches the tracked parent does not overwrite it.
                        if (location != "Various Folders")
                        {
                            if (string.IsNullOrEmpty(previousPath))
                            {
                                var pathSplit = SplitPath(model.Path + model.Names[i], true);
                                // pathSplit[0] always ends with a slash, so cutting at the last
                                // slash removes it: "/E-Invoice/2024/" becomes "/E-Invoice/2024".
                                int index = pathSplit[0].LastIndexOf("/");
                                location = index == -1 ? pathSplit[0] : pathSplit[0].Substring(0, index);
                            }
                            previousPath = fileDetails[0];
                        }
                    }
                    else
                    {
                        // Any item whose parent differs from the tracked one switches the location
                        // to this fixed label.
                        location = "Various Folders";
                    }
                }
                result.Details = new FileDetails()
                {
                    Name = name,
                    Size = ByteConversion(size),
                    Location = location,
                    MultipleFiles = true
                };
            }
            return result;
        }

        /// <summary>
        /// Lists one level of the virtual tree. The number of parts in the path picks the level:
        /// the root lists the user's sections, then come years, months, days, the fixed PDF and XML
        /// folders, and finally the files. CWD describes the folder being opened and Files holds
        /// its children. A section the user has no authorization for, or a date with no documents,
        /// gives an empty Files list and no CWD.
        /// </summary>
        public async Task<FileManagerResponse> Read(FileManagerDirectoryContent model, ISystemUser systemUser)
        {
            FileManagerResponse result = new FileManagerResponse()
            {
                Files = new List<FileManagerDirectoryContent>()
            };


            var company = await companyRepository.GetByCompanyCode(systemUser.CompanyCode);
            // The path starts and ends with a slash, so "/" splits into two parts and
            // "/E-Invoice/2024/" into four, with the section at index 1.
            string[] pathSplit = model.Path.Split('/');

            var userAuthorizations = await userAuthorizationRepository.GetByUserId(systemUser.UserId);
            if (pathSplit.Length == 2) // DocOne => 2/7
            {
                // The root and section folders take the company's creation date as both their
                // created and modified date.
                result.CWD = GetFolderContent("DocOne", 0, company.DateCreated, company.DateCreated, null, userAuthorizations != null, false);
                userAuthorizations?.ForEach(i =>
                {
                    // Each authorization becomes one section folder filtered under "\". Filter
                    // paths use backslashes, unlike the slash paths the client sends to Read.
                    result.Files.Add(GetFileContent(i.SectionName, 0, company.DateCreated, company.DateCreated, "\\", true, false));
                });
            }
            else if (pathSplit.Length == 3) // DocOne/E-Invoice => 3/7
            {
                string sectionName = pathSplit[1];

                // The section name from the path is mapped to the product code that the document
                // service is queried with.
                var userAuthorization = userAuthorizations?.Find(f => f.SectionName == sectionName);

                if (userAuthorization != null)
                {
                    string productCode = userAuthorization.ProductCode;

                    // A null condition asks for issue dates across all years. GetDateFolder then
                    // keeps one entry per year, dated by that year's earliest issue.
                    var issueDates = await valdaRiaToneService.GetDocOneFileIssueDate(systemUser.CompanyCode, productCode, null, company.EnabledFeatures);
                    var issueFolders = await GetDateFolder(issueDates, "yyyy");
                    result.CWD = GetFolderContent(productCode, 0, company.DateCreated, company.DateCreated, "\\", issueFolders != null, false);
                    // Years are listed in ascending key order. The month and day levels below keep
                    // the dictionary's insertion order instead.
                    foreach (var issueFolder in issueFolders.OrderBy(o => o.Key))
                    {
                        result.Files.Add(GetFileContent(issueFolder.Key, 0, issueFolder.Value, issueFolder.Value, $"\\{sectionName}\\", true, false));
                    }
                }
            }
            else if (pathSplit.Length == 4) // DocOne/E-Invoice/yyyy => 4/7
            {
                string sectionName = pathSplit[1];
                var issueYear = pathSplit[2];

                var userAuthorization = userAuthorizations?.Find(f => f.SectionName == sectionName);
                if (userAuthorization != null)
                {
                    string productCode = userAuthorization.ProductCode;
                    // The year is passed as the query condition, but the returned dates are still
                    // filtered by year below before use.
                    var issueDates = await valdaRiaToneService.GetDocOneFileIssueDate(systemUser.CompanyCode, productCode, issueYear, company.EnabledFeatures);

                    if (issueDates.Exists(a => a.ToString("yyyy", CultureInfoHelper.CultureInfoEN) == issueYear))
                    {
                        // The first matching date in list order dates the year folder itself.
                        DateTime dateCreated = issueDates.Where(f => f.ToString("yyyy", CultureInfoHelper.CultureInfoEN) == issueYear).First();
                        var issueMonthDates = issueDates.Where(w => w.ToString("yyyy", CultureInfoHelper.CultureInfoEN) == issueYear).ToList();
                        // Groups that year's dates by two-digit month, e.g. "03".
                        var issueFolders = await GetDateFolder(issueMonthDates, "MM");
                        result.CWD = GetFolderContent(issueYear, 0, dateCreated, dateCreated, sectionName, true, false);
                        foreach (var issueFolder in issueFolders)
                        {
                            result.Files.Add(GetFileContent(issueFolder.Key, 0, issueFolder.Value, issueFolder.Value, $"\\{sectionName}\\{issueYear}\\", true, false));
                        }
                    }
                }
            }
            else if (pathSplit.Length == 5) // DocOne/E-Invoice/yyyy/MM => 5/7
            {
                string sectionName = pathSplit[1];
                string yearFolder = pathSplit[2];
                string monthFolder = pathSplit[3];
                var userAuthorization = userAuthorizations?.Find(f => f.SectionName == sectionName);
                if (userAuthorization != null)
                {
                    string productCode = userAuthorization.ProductCode;
                    // E.g. "2024" and "03" give "2024-03", which is both the query condition and
                    // the format the returned dates are compared in.
                    var issueDateCondition = yearFolder + "-" + monthFolder;
                    var parentPath = $"\\{sectionName}\\{yearFolder}\\";
                    var issueDates = await valdaRiaToneService.GetDocOneFileIssueDate(systemUser.CompanyCode, productCode, issueDateCondition, company.EnabledFeatures);
                    if (issueDates.Exists(o => o.ToString("yyyy-MM", CultureInfoHelper.CultureInfoEN) == issueDateCondition))
                    {
                        DateTime dateCreated = issueDates.Where(f => f.ToString("yyyy-MM", CultureInfoHelper.CultureInfoEN) == issueDateCondition).First();
                        var issueDateDays = issueDates.Where(w => w.ToString("yyyy-MM", CultureInfoHelper.CultureInfoEN) == issueDateCondition).ToList();
                        var issueFolders = await GetDateFolder(issueDateDays, "dd");
                        result.CWD = GetFolderContent(monthFolder, 0, dateCreated, dateCreated, parentPath, true, false);
                        foreach (var issueFolder in issueFolders)
                        {
                            result.Files.Add(GetFileContent(issueFolder.Key, 0, issueFolder.Value, issueFolder.Value, parentPath + monthFolder + "\\", true, false));
                        }
                    }
                }
            }
            else if (pathSplit.Length == 6) // DocOne/E-Invoice/yyyy/MM/dd => 6/7
            {
                string sectionName = pathSplit[1];
                string yearFolder = pathSplit[2];
                string monthFolder = pathSplit[3];
                string dayFolder = pathSplit[4];
                var userAuthorization = userAuthorizations?.Find(f => f.SectionName == sectionName);
                if (userAuthorization != null)
                {
                    string productCode = userAuthorization.ProductCode;
                    // E.g. "2024", "03" and "05" give "2024-03-05".
                    var issueDateCondition = yearFolder + "-" + monthFolder + "-" + dayFolder;
                    var parentPath = $"\\{sectionName}\\{yearFolder}\\{monthFolder}\\";
                    var issueDates = await valdaRiaToneService.GetDocOneFileIssueDate(systemUser.CompanyCode, productCode, issueDateCondition, company.EnabledFeatures);
                    if (issueDates.Exists(o => o.ToString("yyyy-MM-dd", CultureInfoHelper.CultureInfoEN) == issueDateCondition))
                    {
                        DateTime dateCreated = issueDates.Where(f => f.ToString("yyyy-MM-dd", CultureInfoHelper.CultureInfoEN) == issueDateCondition).First();
                        result.CWD = GetFolderContent(dayFolder, 0, dateCreated, dateCreated, parentPath, true, false);
                        // Once the day has any document, it shows both a PDF and an XML folder,
                        // whether or not files of each type exist.
                        result.Files.Add(GetFileContent("PDF", 0, dateCreated, dateCreated, parentPath + dayFolder + "\\", false, false));
                        result.Files.Add(GetFileContent("XML", 0, dateCreated, dateCreated, parentPath + dayFolder + "\\", false, false));
                    }
                }
            }
            else if (pathSplit.Length == 7) // DocOne/E-Invoice/yyyy/MM/dd/PDF => 7/7
            {
                string sectionName = pathSplit[1];
                string yearFolder = pathSplit[2];
                string monthFolder = pathSplit[3];
                string dayFolder = pathSplit[4];
                var typeFolder = pathSplit[5];
                var userAuthorization = userAuthorizations?.Find(f => f.SectionName == sectionName);
                if (userAuthorization != null)
                {
                    string productCode = userAuthorization.ProductCode;
                    string issueDate = $"{yearFolder}-{monthFolder}-{dayFolder}";
                    var parentPath = $"\\{sectionName}\\{yearFolder}\\{monthFolder}\\{dayFolder}\\";
                    // ParseExact throws FormatException when the folder names do not form a valid
                    // yyyy-MM-dd date, e.g. a month of "13".
                    var issueDateInfo = DateTime.ParseExact(issueDate, "yyyy-MM-dd", CultureInfoHelper.CultureInfoEN);
                    // The type folder, e.g. "PDF", is passed through as the file-type filter.
                    var files = await valdaRiaToneService.GetFileInfo(systemUser.CompanyCode, productCode, issueDate, typeFolder, company.EnabledFeatures);
                    result.CWD = GetFolderContent(typeFolder, 0, issueDateInfo, issueDateInfo, parentPath, true, false);
                    files?.ForEach(file =>
                    {
                        // Id3 is shown as the file size. DocId becomes the item's Id, which
                        // Download later parses to fetch the record directly.
                        result.Files.Add(GetFileContent(file.FileName, Convert.ToInt64(file.Id3), file.DateCreated, file.DateCreated, parentPath + typeFolder + "\\", false, true, file.DocId));
                    });
                }
            }
            return result;
        }

        /// <summary>
        /// Groups dates by their text in the given format and keeps the earliest date per key. E.g.
        /// with "MM", 2024-03-05 and 2024-03-01 give {"03": 2024-03-01}. Null input gives an empty
        /// dictionary. Task.Yield only makes the method asynchronous; the grouping itself runs
        /// synchronously.
        /// </summary>
        private static async Task<Dictionary<string, DateTime>> GetDateFolder(List<DateTime> issueDates, string format)
        {
            await Task.Yield();

            Dictionary<string, DateTime> issueFolders = new Dictionary<string, DateTime>();
            issueDates?.ForEach(issueDate =>
            {
                var issueFolder = issueDate.ToString(format, CultureInfoHelper.CultureInfoEN);
                if (!issueFolders.TryAdd(issueFolder, issueDate))
                {
                    // On a duplicate key the earlier date replaces the stored one, so each folder
                    // is dated by its first issue.
                    if (issueDate <= issueFolders[issueFolder])
                    {
                        issueFolders[issueFolder] = issueDate;
                    }
                }
            });
            return issueFolders;
        }

        /// <summary>
        /// Searches documents under the current path and returns them as a flat list of files. Each
        /// file carries the virtual folder path under which Read would list it.
        /// </summary>
        public async Task<FileManagerResponse> Search(FileManagerDirectoryContent model, ISystemUser systemUser)
        {
            FileManagerResponse result = new FileManagerResponse();
            var files = await GetDocOneFiles(systemUser, model.Path, model.SearchString);
            var userAuthorizations = await userAuthorizationRepository.GetByUserId(systemUser.UserId);

            // Data[0] must exist as an array slot. Only its being null falls back to the current
            // zoned time for the result folder's dates.
            var companyDateCreated = model.Data[0] == null ? ZonedDateTimeHelper.Now : model.Data[0].DateModified;

            result.CWD = GetFolderContent(model.Path, 0, companyDateCreated, companyDateCreated, string.Empty, true, false);
            result.Files = new List<FileManagerDirectoryContent>();
            files?.ForEach(file =>
            {
                // Each result is matched back to a section through its product code.
                var userAuthorization = userAuthorizations.Find(f => f.ProductCode == file.ProductCode);
                // Files with no matching authorization, or whose Id1 does not parse as a date with
                // CultureInfoEN, are left out of the results.
                if (userAuthorization != null && DateTime.TryParse(file.Id1, CultureInfoHelper.CultureInfoEN, System.Globalization.DateTimeStyles.None, out DateTime issuedDate))
                {
                    // E.g. section E-Invoice, Id1 of 2024-03-05 and a.pdf give
                    // "\E-Invoice\2024\03\05\PDF\". An extension other than PDF or XML leaves an
                    // empty segment before the last backslash.
                    string parentPath = $"\\{userAuthorization.SectionName}\\{issuedDate:yyyy}\\{issuedDate:MM}\\{issuedDate:dd}\\" + GetExtensionFolder(file.FileName) + "\\";

                    result.Files.Add(GetFileContent(file.FileName, Convert.ToInt64(file.Id3), file.DateCreated, file.DateCreated, parentPath, false, true, file.DocId));
                }
            });
            return result;
        }

        /// <summary>
        /// Returns AbsolutePath when the record has one. Otherwise the disk path is built as
        /// DocOnePath, customer code, yyyyMMdd date, extension folder and file name. The date comes
        /// from Id1 through TryParseToDefaultDateTimeOrDefault, given DateCycle.
        /// </summary>
        public string GetPathFile(DocOneFile docOneFile)
        {
            if (string.IsNullOrEmpty(docOneFile.AbsolutePath))
            {
                DateTime date = docOneFile.Id1.TryParseToDefaultDateTimeOrDefault(docOneFile.DateCycle);

                // For an extension other than PDF or XML the folder segment is empty, and
                // Path.Combine skips empty segments.
                string pathFolder = Path.Combine(AppSettings.DocOnePath, docOneFile.CustomerCode, date.ToString("yyyyMMdd", CultureInfoHelper.CultureInfoEN), GetExtensionFolder(docOneFile.FileName));

                // Looks for a second extension folder inside the first, e.g. .../PDF/PDF. If it
                // exists the file is taken from there; otherwise the single-level layout is used.
                if (Directory.Exists(Path.Combine(pathFolder, GetExtensionFolder(docOneFile.FileName))))
                {
                    pathFolder = Path.Combine(pathFolder, GetExtensionFolder(docOneFile.FileName));
                }
                return Path.Combine(pathFolder, docOneFile.FileName);
            }
            return docOneFile.AbsolutePath;
        }

        /// <summary>
        /// Finds the document stored for a job task by its generated PDF name and issue date. It
        /// retries while the service returns nothing, and returns the newest match or null.
        /// </summary>
        public async Task<DocOneFile> GetDocOneFileAsync(JobTaskDetail taskDetail, string pdfNameFormat, string companyCode)
        {
            // The name is built from the task and the given format. ".pdf" is appended only for
            // the lookup.
            var pdfFilename = StringFormatHelper.FormatFileName(pdfNameFormat, taskDetail, null, null, true);

            string issueDate;
            // Only the hour is checked: 00:30 still gives the date-only form "2024-03-05", while
            // 09:15 gives "2024-03-05T09:15:00".
            if (taskDetail.DateDocument.Hour == 0)
            {
                issueDate = taskDetail.DateDocument.ToString("yyyy-MM-dd", CultureInfoHelper.CultureInfoEN);
            }
            else
            {
                issueDate = taskDetail.DateDocument.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfoHelper.CultureInfoEN);
            }

            // Polly retries up to three times, five seconds apart, while the list is empty. A
            // missing file therefore costs four calls and about fifteen seconds of waiting before
            // null is returned.
            List<DocOneFile> fileInfos = await Policy.HandleResult<List<DocOneFile>>(result => !result.Any())
                .WaitAndRetryAsync(3, x => TimeSpan.FromSeconds(5))
                .ExecuteAsync(() => valdaRiaToneService.GetFileInfoByName(companyCode, pdfFilename + ".pdf", issueDate));

            if (fileInfos == null || !fileInfos.Any())
            {
                return null;
            }

            if (fileInfos.Count == 1)
            {
                return fileInfos[0];
            }
            // With several matches, the most recently created record wins.
            return fileInfos.OrderByDescending(o => o.DateCreated).First();
        }

        /// <summary>
        /// Wraps a lookup by id in a response whose Message is a fixed key telling whether the
        /// record was found.
        /// </summary>
        public async Task<DocOneFileInfoResponse> GetDocOneFileInfoById(int docId, string customerCode)
        {
            var docOneFile = await valdaRiaToneService.GetFileInfoById(docId, customerCode);
            if (docOneFile != null)
            {
                return new DocOneFileInfoResponse
                {
                    IsSuccess = true,
                    Message = "DocOneFileFound",
                    DocOneFile = docOneFile
                };
            }
            else
            {
                return new DocOneFileInfoResponse
                {
                    IsSuccess = false,
                    Message = "RecordNotExists",
                    DocOneFile = docOneFile
                };
            }
        }

        /// <summary>
        /// Builds a downloadable stream for the selection. One file is streamed under its own name,
        /// while several files, or one or more folders, are zipped. A selection that mixes files
        /// and folders, or that resolves to nothing, returns null. The access-log event with the
        /// DocIds is published before the stream is returned, so it is logged even though the files
        /// are read later, when the response body is written.
        /// </summary>
        public async Task<PushStreamResult> Download(string path, string[] names, ISystemUser systemUser, string ipAddress, params FileManagerDirectoryContent[] datas)
        {
            List<DocOneFile> docOneFiles = new List<DocOneFile>();

            // Single
            if (names.Length == 1 && datas[0].IsFile)
            {
                // Ids produced by Read and Search are numeric DocIds. Any other id is resolved by
                // searching the path for the file name.
                if (int.TryParse(datas[0].Id, out int docId))
                {
                    docOneFiles.Add(await valdaRiaToneService.GetFileInfoById(docId, systemUser.CompanyCode));
                }
                else //Supports Mock
                {
                    docOneFiles = await GetDocOneFiles(systemUser, path, names[0]);
                }

                // The lookup by id can add a null entry, so emptiness is judged only on non-null
                // entries.
                if (!docOneFiles.Any(it => it != null))
                {
                    return null;
                }
                var logDocId = docOneFiles.ConvertAll(s => s.DocId);
                await eventBus.PublishAsync(new DocOneAccessLogDownloadIntegrationEvent("SingleDownload", ipAddress, logDocId));
                // Only the first record is streamed. Its disk path is fixed here, although the
                // copy runs when the response body is written.
                string file = GetPathFile(docOneFiles[0]);
                return new PushStreamResult(async outputStream =>
                {
                    await fileService.CopyToStreamAsync(file, outputStream);
                }, "application/octet-stream", names[0]);
            }

            // Default zip name from the zoned current time, e.g. Files_20240305_091500.zip.
            string filename = $"Files_{ZonedDateTimeHelper.Now:yyyyMMdd_HHmmss}.zip";

            List<FileManagerDirectoryContent> temps = new List<FileManagerDirectoryContent>();
            // Several names that are all files: each one is resolved on its own, and any that
            // resolve to nothing are skipped without an error.
            if (names.Length > 1 && datas.All(a => a.IsFile))
            {
                foreach (var data in datas)
                {
                    DocOneFile docOneFile;
                    if (int.TryParse(data.Id, out int docId))
                    {
                        docOneFile = await valdaRiaToneService.GetFileInfoById(docId, systemUser.CompanyCode);
                    }
                    else //Supports Mock
                    {
                        // FilterPath uses backslashes. They are turned into slashes so
                        // GetDocOneFiles can split the path, and only the first match is kept.
                        docOneFile = (await GetDocOneFiles(systemUser, data.FilterPath.Replace("\\", "/"), data.Name)).FirstOrDefault();
                    }
                    if (docOneFile != null)
                    {
                        var file = GetPathFile(docOneFile);
                        temps.Add(new FileManagerDirectoryContent
                        {
                            Name = data.Name,
                            Path = file
                        });
                        docOneFiles.Add(docOneFile);
                    }
                }
            }
            else
            {
                // Folders only. A mix of files and folders matches neither branch, leaves the list
                // empty and ends with null.
                if (datas.All(a => !a.IsFile))
                {
                    foreach (var data in datas)
                    {
                        // The root folder named "DocOne" maps to "/", which lists every authorized
                        // product. Other folders become FilterPath plus name plus "/", e.g.
                        // "\E-Invoice\" and "2024" give "/E-Invoice/2024/".
                        string fullPath = data.Name == "DocOne" ? "/" : data.FilterPath?.Replace("\\", "/") + data.Name + "/";
                        var files = await GetDocOneFiles(systemUser, fullPath);
                        files.ForEach(file =>
                        {
                            temps.Add(new FileManagerDirectoryContent
                            {
                                Name = file.FileName,
                                Path = GetPathFile(file)
                            });
                        });
                        docOneFiles.AddRange(files);
                    }

                    // A single selected folder gives its own name to the zip, e.g. 2024.zip.
                    if (names.Length == 1)
                    {
                        filename = datas[0].Name + ".zip";
                    }
                }
            }

            // When nothing resolved there is no download and no log event.
            if (temps.Count > 0)
            {
                var logDocId = docOneFiles.ConvertAll(s => s.DocId);
                await eventBus.PublishAsync(new DocOneAccessLogDownloadIntegrationEvent("MultipleDownload", ipAddress, logDocId));
                return new PushStreamResult(async outputStream =>
                {
                    // The archive is written into the response stream through the wrapper, one
                    // entry at a time as each file is copied.
                    using (WriteOnlyStreamWrapper fs = new WriteOnlyStreamWrapper(outputStream))
                    using (var zipArchive = new ZipArchive(fs, ZipArchiveMode.Create))
                    {
                        foreach (var data in temps)
                        {
                            // Files that no longer exist on disk when the stream is written are
                            // left out of the archive instead of failing it.
                            if (await fileService.ExistsAsync(data.Path))
                            {
                                var entry = zipArchive.CreateEntry(data.Name);
                                using (var zipEntryStream = entry.Open())
                                {
                                    await fileService.CopyToStreamAsync(data.Path, zipEntryStream);
                                }
                            }
                        }
                    }
                }, "application/octet-stream", filename);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Shared body for the write operations. Both arguments must be non-null, otherwise
        /// ArgumentNullException is thrown. Otherwise an empty response is returned and nothing is
        /// changed.
        /// </summary>
        private static async Task<FileManagerResponse> NotSupport(FileManagerDirectoryContent model, ISystemUser systemUser)
        {
            await Task.Yield();

            if (model is null)
            {
                throw new ArgumentNullException(nameof(model));
            }
            if (systemUser is null)
            {
                throw new ArgumentNullException(nameof(systemUser));
            }

            return new FileManagerResponse();
        }

        /// <summary>
        /// Copy, Create, Delete, Move and Rename all end in NotSupport, so they only check their
        /// arguments.
        /// </summary>
        public Task<FileManagerResponse> Copy(FileManagerDirectoryContent model, ISystemUser systemUser)
        {
            return NotSupport(model, systemUser);
        }

        public Task<FileManagerResponse> Create(FileManagerDirectoryContent model, ISystemUser systemUser)
        {
            return NotSupport(model, systemUser);
        }

        public Task<FileManagerResponse> Delete(FileManagerDirectoryContent model, ISystemUser systemUser)
        {
            return NotSupport(model, systemUser);
        }

        public Task<FileManagerResponse> Move(FileManagerDirectoryContent model, ISystemUser systemUser)
        {
            return NotSupport(model, systemUser);
        }

        public Task<FileManagerResponse> Rename(FileManagerDirectoryContent model, ISystemUser systemUser)
        {
            return NotSupport(model, systemUser);
        }

        /// <summary>
        /// API-key entry point. The key's customer code, not anything in the model, decides which
        /// company is searched. Product, date cycle, issue date and search text narrow the list.
        /// </summary>
        public async Task<GetFileInfoListResponse> GetFileInfoList(GetFileInfoListModel model)
        {
            var result = new GetFileInfoListResponse();

            //Verify token
            var accountHashKey = await valdaRiaToneService.GetApiKey(model.ApiKey);
            if (accountHashKey != null)
            {
                var docFileFilterParam = new SearchDocFileDto
                {
                    Search = model.SearchString,
                    CompanyCode = accountHashKey.CustomerCode,
                    ProductCode = model.ProductCode,
                    DateCycle = model.DateCycle,
                    IssueDate = model.DateIssue,
                };
                var files = await valdaRiaToneService.DocFileFilter(docFileFilterParam);
                // A null or empty result is reported as "Not Found" rather than as an empty
                // success.
                if (files is not null && files.Any())
                {
                    result.IsSuccess = true;
                    // Id and FileId both carry the DocId. DateIssue comes from Id1 through
                    // TryParseToDefaultDateTimeOrDefault, given DateCycle.
                    result.FileList = files.ConvertAll(s => new DocOneFileModel
                    {
                        Id = s.DocId,
                        FileId = s.DocId,
                        DateIssue = s.Id1.TryParseToDefaultDateTimeOrDefault(s.DateCycle),
                        DateCycle = s.DateCycle,
                        ProductCode = s.ProductCode,
                        AccountName = s.AccountName,
                        FileName = s.FileName
                    });
                }
                else
                {
                    result.IsSuccess = false;
                    result.Message = "Not Found";
                }
            }
            else
            {
                result.IsSuccess = false;
                result.Message = "Unauthorized";
            }

            return result;
        }

        /// <summary>
        /// Returns one file's whole content as a byte array. It checks in turn the API key, the
        /// record under the key's customer code and the file on disk, with a separate message for
        /// each failure.
        /// </summary>
        public async Task<GetFileResponse> GetFile(GetFileModel model)
        {
            var result = new GetFileResponse();

            //Verify token
            var accountHashKey = await valdaRiaToneService.GetApiKey(model.ApiKey);
            if (accountHashKey != null)
            {
                var docFile = await valdaRiaToneService.GetFileInfoById(model.FileId, accountHashKey.CustomerCode);
                if (docFile is not null)
                {
                    string file = GetPathFile(docFile);
                    if (await fileService.ExistsAsync(file))
                    {
                        result.IsSuccess = true;
                        // The whole file is read into memory, unlike Download, which streams it.
                        result.Stream = await fileService.ReadAllBytesAsync(file);
                    }
                    else
                    {
                        result.IsSuccess = false;
                        result.Message = "File Not Found";
                    }
                }
                else
                {
                    result.IsSuccess = false;
                    result.Message = "Not Found";
                }
            }
            else
            {
                result.IsSuccess = false;
                result.Message = "Unauthorized";
            }
            return result;
        }

        /// <summary>
        /// Resolves the company from the subdomain, turns the account hash into a document id
        /// through VerifyToken and returns that file's bytes. The result starts as "Unauthorized"
        /// and is marked successful only once the file has been read.
        /// </summary>
        public async Task<GetFileResponse> GetFileByCustomerKey(string subDomain, string accountHash)
        {
            var result = new GetFileResponse
            {
                IsSuccess = false,
                Message = "Unauthorized"
            };

            if (string.IsNullOrEmpty(accountHash))
            {
                return result;
            }

            var company = await companyRepository.GetBySubDomain(subDomain);
            if (company == null)
            {
                return result;
            }
            // Any exception is reported to Exceptionless and its message returned, e.g. when the
            // decrypted text holds a non-numeric id.
            try
            {
                var doconeId = await VerifyToken(company.CompanyCode, accountHash);
                // Zero is VerifyToken's rejection value, not a document id.
                if (doconeId == 0)
                {
                    result.Message = "Unauthorized";
                    return result;
                }

                var docFile = await valdaRiaToneService.GetFileInfoById(doconeId, company.CompanyCode);
                if (docFile is not null)
                {
                    var file = GetPathFile(docFile);
                    if (await fileService.ExistsAsync(file))
                    {
                        result.IsSuccess = true;
                        result.Message = string.Empty;
                        result.Stream = await fileService.ReadAllBytesAsync(file);
                    }
                    else
                    {
                        result.Message = "File Not Found";
                    }
                }
                else
                {
                    result.Message = "Not Found";
                }
            }
            catch (Exception ex)
            {
                ex.ToExceptionless().Submit();
                result.IsSuccess = false;
                result.Message = ex.Message;
            }

            return result;
        }

        #region Proteced Methods
        /// <summary>
        /// Builds a tree entry. Type is the name's extension, ".pdf" for a file or empty for a
        /// folder such as "2024". Id is set only when a DocId is given.
        /// </summary>
        protected static FileManagerDirectoryContent GetFileContent(string name, long size, DateTime dateCreated, DateTime dateModified, string filterPath, bool hasChild, bool isFile, int? docId = null)
        {
            return new FileManagerDirectoryContent()
            {
                Name = name,
                Size = size.ToString(),
                DateCreated = dateCreated,
                DateModified = dateModified,
                FilterPath = filterPath,
                HasChild = hasChild,
                IsFile = isFile,
                Type = Path.GetExtension(name),
                Id = docId != null ? docId.ToString() : null,
            };
        }

        /// <summary>
        /// Same as GetFileContent but without Type or Id. It is used for the CWD entry of each
        /// listing.
        /// </summary>
        protected FileManagerDirectoryContent GetFolderContent(string name, long size, DateTime dateCreated, DateTime dateModified, string filterPath, bool hasChild, bool isFile)
        {
            return new FileManagerDirectoryContent()
            {
                Name = name,
                Size = size.ToString(),
                DateCreated = dateCreated,
                DateModified = dateModified,
                FilterPath = filterPath,
                HasChild = hasChild,
                IsFile = isFile
            };
        }

        /// <summary>
        /// Formats a byte count with a 1024-based unit, rounded to three decimals. E.g. for 1536
        /// the base-1024 logarithm is about 1.06, so place is 1 and the result is "1.5 KB".
        /// Negative input keeps its sign, and the number uses the current culture's decimal
        /// separator.
        /// </summary>
        protected string ByteConversion(long fileSize)
        {
            string[] suffix = { "B", "KB", "MB", "GB", "TB", "PB", "EB" }; //Longs go to Exabytes
            // Zero is handled first because the logarithm of zero is negative infinity.
            if (fileSize == 0)
            {
                return "0 " + suffix[0];
            }

            long bytes = Math.Abs(fileSize);
            int place = Convert.ToInt32(Math.Floor(Math.Log(bytes, 1024)));
            double num = Math.Round(bytes / Math.Pow(1024, place), 3);
            return (Math.Sign(fileSize) * num).ToString() + " " + suffix[place];
        }

        /// <summary>
        /// Splits a slash path into its parent and last segment. With isFile true,
        /// "/E-Invoice/2024/a.pdf" gives "/E-Invoice/2024/" and "a.pdf". With false the path is
        /// taken to end in a slash, so "/E-Invoice/2024/" gives "/E-Invoice/" and "2024".
        /// </summary>
        protected string[] SplitPath(string path, bool isFile = false)
        {
            string[] pathSplit = path.Split('/');
            string[] returnValue = new string[2];
            StringBuilder pathBuilder = new StringBuilder();
            // For folders, one more part is dropped to skip the empty part after the trailing
            // slash.
            int count = pathSplit.Length - (isFile ? 1 : 2);
            for (int i = 0; i < count; i++)
            {
                pathBuilder.Append(pathSplit[i] + '/');
            }
            returnValue[0] = pathBuilder.ToString();
            returnValue[1] = pathSplit[count];
            return returnValue;
        }

        /// <summary>
        /// Maps .pdf and .xml, in any letter case, to the PDF and XML folder names. Any other
        /// extension gives an empty string.
        /// </summary>
        protected string GetExtensionFolder(string filename)
        {
            string extension = Path.GetExtension(filename);
            if (string.Equals(extension, ".PDF", StringComparison.CurrentCultureIgnoreCase))
            {
                return "PDF";
            }
            else if (string.Equals(extension, ".XML", StringComparison.CurrentCultureIgnoreCase))
            {
                return "XML";
            }
            return string.Empty;
        }

        /// <summary>
        /// Sums Id3, the value shown as a file's size, over every file that GetDocOneFiles returns
        /// for the path.
        /// </summary>
        private async Task<long> GetFolderSize(ISystemUser systemUser, string fullPath)
        {
            var docOneFiles = await GetDocOneFiles(systemUser, fullPath);
            return docOneFiles.Sum(s => Convert.ToInt64(s.Id3));
        }

        /// <summary>
        /// Turns a slash path into a document search. The root queries each authorized product in
        /// turn. Below the root the section must be authorized, and the year, month, day and type
        /// segments narrow the query through DateCycle and Extension.
        /// </summary>
        private async Task<List<DocOneFile>> GetDocOneFiles(ISystemUser systemUser, string fullPath, string searchString = "")
        {
            // A search string may carry a directory part. That part is moved onto the path, and
            // only the file name is kept as the search term. For example, "2024/03/a.pdf" under
            // "/E-Invoice/" searches "a.pdf" under "/E-Invoice/2024/03/".
            var directoryName = Path.GetDirectoryName(searchString)?.Replace(Path.DirectorySeparatorChar, '/') ?? string.Empty;
            var fileName = Path.GetFileName(searchString);

            // A trailing slash is added so the split gives the same number of parts as a folder
            // path sent by the client.
            fullPath = string.IsNullOrEmpty(directoryName) ? fullPath : Path.Combine(fullPath, directoryName) + "/";
            searchString = fileName;
            // The number of parts follows the same scheme as in Read: "/" splits into 2 parts and
            // "/E-Invoice/2024/03/" into 5.
            string[] pathSplit = fullPath.Split('/');

            var userAuthorizations = await userAuthorizationRepository.GetByUserId(systemUser.UserId);

            List<DocOneFile> files = new List<DocOneFile>();
            if (pathSplit.Length == 2)
            {
                var searchDoc = new SearchDocFileDto
                {
                    Search = searchString,
                    CompanyCode = systemUser.CompanyCode
                };
                // One search per product, reusing the same filter object with only ProductCode
                // changed.
                foreach (var userAuthorization in userAuthorizations)
                {
                    searchDoc.ProductCode = userAuthorization.ProductCode;
                    var docs = await valdaRiaToneService.DocFileFilter(searchDoc);
                    if (docs != null)
                    {
                        files.AddRange(docs);
                    }
                }
            }
            else if (pathSplit.Length > 2)
            {
                var userAuthorization = userAuthorizations?.Find(a => a.SectionName == pathSplit[1]);
                if (userAuthorization == null)
                {
                    // An unknown or unauthorized section gives an empty list.
                    return files;
                }

                //Ex : path /DocOne/E-INVOICE/?/?/?/?
                var docFilter = new SearchDocFileDto
                {
                    Search = searchString,
                    CompanyCode = systemUser.CompanyCode,
                    ProductCode = userAuthorization.ProductCode
                };

                if (pathSplit.Length == 3) //DocOne/E-INVOICE
                {
                    files = await valdaRiaToneService.DocFileFilter(docFilter);
                }
                else if (pathSplit.Length == 4 && !string.IsNullOrEmpty(pathSplit[2])) //DocOne/E-INVOICE/yyyy
                {
                    // At the year level only the year is passed as DateCycle, and at the month
                    // level the year and month (yyyy-MM).
                    docFilter.DateCycle = pathSplit[2];
                    files = await valdaRiaToneService.DocFileFilter(docFilter);
                }
                else if (pathSplit.Length == 5 && !string.IsNullOrEmpty(pathSplit[2]) && !string.IsNullOrEmpty(pathSplit[3])) //DocOne/E-INVOICE/yyyy/MM
                {
                    // E.g. "/E-Invoice/2024/03/" gives the date cycle "2024-03".
                    docFilter.DateCycle = $"{pathSplit[2]}-{pathSplit[3]}";
                    files = await valdaRiaToneService.DocFileFilter(docFilter);
                }
                else if (pathSplit.Length == 6 && !string.IsNullOrEmpty(pathSplit[2]) && !string.IsNullOrEmpty(pathSplit[3]) && !string.IsNullOrEmpty(pathSplit[4])) //DocOne/E-INVOICE/yyyy/MM/dd
                {
                    docFilter.DateCycle = $"{pathSplit[2]}-{pathSplit[3]}-{pathSplit[4]}";
                    files = await valdaRiaToneService.DocFileFilter(docFilter);
                }
                else if (pathSplit.Length == 7 && !string.IsNullOrEmpty(pathSplit[2]) && !string.IsNullOrEmpty(pathSplit[3]) && !string.IsNullOrEmpty(pathSplit[4]) && !string.IsNullOrEmpty(pathSplit[5])) //DocOne/E-INVOICE/yyyy/MM/dd/PDF
                {
                    docFilter.DateCycle = $"{pathSplit[2]}-{pathSplit[3]}-{pathSplit[4]}";
                    // The type folder, e.g. "PDF", becomes the Extension filter.
                    docFilter.Extension = pathSplit[5];
                    files = await valdaRiaToneService.DocFileFilter(docFilter);
                }
            }

            // A path of more than 7 parts, or one with an empty year, month, day or type segment,
            // matches no branch and returns the empty list.
            return files;
        }

        /// <summary>
        /// Decrypts the token with the company's HashKey. The text must be longer than 13
        /// characters and begin with the company code over its first 7 characters. Everything from
        /// index 13 on is then parsed as the document id. Any mismatch returns 0, while a
        /// non-numeric remainder throws.
        /// </summary>
        private async Task<int> VerifyToken(string companyCode, string token)
        {
            var company = await companyRepository.GetByCompanyCode(companyCode);
            string plainText = token.DecryptString(company.HashKey);
            if (plainText.Length > 13)
            {
                if (companyCode.Equals(plainText.Substring(0, 7)))
                {
                    return Convert.ToInt32(plainText.Substring(13));
                }
            }

            return 0;
        }

        /// <summary>
        /// Fetches the selected items from the company's outbox storage provider rather than from
        /// local disk. One returned file is streamed under its stored name, and any other count is
        /// zipped.
        /// </summary>
        public async Task<PushStreamResult> CloudFlareR2Download(string companyCode, FileManagerDirectoryContent data)
        {
            var company = await companyRepository.GetByCompanyCode(companyCode);
            var storageProvider = await storageProviderFactory.CreateStorageProviderAsync(company, StorageR2PreFix.Outbox.ToString());

            List<string> path = new();

            foreach (var item in data.Data)
            {
                // The type folder is the extension without dots and upper-cased, e.g. ".pdf" gives
                // "PDF".
                string typeFolder = item.Type.Replace(".", "").ToUpper();
                // Name and type must each be a single path segment so the key stays within
                // OutBox/Daily/date/type. One invalid item fails the whole request with
                // ArgumentException.
                if (!IsSinglePathSegment(item.Name) || !IsSinglePathSegment(typeFolder))
                {
                    throw new ArgumentException("Invalid file name or type.", nameof(data));
                }
                // E.g. a.pdf created on 2024-03-05 gives "OutBox/Daily/20240305/PDF/a.pdf".
                path.Add($"OutBox/Daily/{item.DateCreated:yyyyMMdd}/{typeFolder}/{item.Name}");
            }

            var files = await storageProvider.GetFileStreams(path.ToArray());

            // The number of returned streams, not the number requested, decides between a single
            // file and a zip. With none returned, an empty zip is produced.
            if (files.Count == 1)
            {
                return new PushStreamResult(async (outputStream) =>
                {
                    using (var memoryStream = new MemoryStream(files.First().Content.ToArray()))
                    {
                        await memoryStream.CopyToAsync(outputStream);
                    }
                }, "application/octet-stream", files.First().Name);
            }
            else
            {
                string filename = $"Files_{ZonedDateTimeHelper.Now:yyyyMMdd_HHmmss}.zip";

                return new PushStreamResult(async (outputStream) =>
                {
                    // With leaveOpen set to false, disposing the archive also disposes the output
                    // stream.
                    using (var zipArchive = new ZipArchive(outputStream, ZipArchiveMode.Create, false))
                    {
                        foreach (var file in files)
                        {
                            var entry = zipArchive.CreateEntry(file.Name);

                            using (var zipEntryStream = entry.Open())
                            {
                                await zipEntryStream.WriteAsync(file.Content.ToArray());
                            }
                        }
                    }
                }, "application/octet-stream", filename);
            }
        }

        /// <summary>
        /// True only for a non-empty value that is neither "." nor ".." and contains no slash or
        /// backslash.
        /// </summary>
        private static bool IsSinglePathSegment(string value)
        {
            return !string.IsNullOrEmpty(value)
                && value != "."
                && value != ".."
                && value.IndexOfAny(new[] { '/', '\\' }) < 0;
        }

        #endregion
    }
}
