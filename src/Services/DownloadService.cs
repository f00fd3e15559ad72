/*
 * Builds ZIP downloads of stored XML and PDF files for the caller's company, either for one
 * document ID or for a day range. Company and product records decide the source. DocOne files live
 * under a configured root, grouped by company code, yyyyMMdd folder and type folder. Other output
 * paths use a Daily subfolder. DocOne files are matched against records from the tone service, and
 * their IDs are published as an access-log event. File reads start as parallel tasks before the
 * result is returned. The returned PushStreamResult awaits them in order when it writes the
 * archive.
 */
using valdaRia.Delivery.Domain.Interfaces;
using valdaRia.Domain.Core.Interfaces;
using TKSLibrary;
using System.IO.Compression;
using valdaRia.Delivery.Application.Wrapper;
using valdaRia.Delivery.Domain.IntegrationEvents;
using valdaRia.Delivery.Domain.Models.TOne;
using valdaRia.Delivery.Domain.ViewModels;
using valdaRia.Core.Domain.Interfaces;
using valdaRia.Core.Domain.Models.Enums;
using valdaRia.Delivery.Domain.ViewModels.FileManagements;
using valdaRia.Domain.Core.StringUtils;
using ZonedDateTime;
using valdaRia.Domain.Core.Extensions;
using valdaRia.Domain.Core.Models;
using EventBus.Abstractions;

namespace valdaRia.Delivery.Application.Services
{
   /// <summary>
   /// Holds only the injected dependencies, so each call keeps all of its state in locals.
   /// </summary>
   public class DownloadService : IDownloadService
    {
        private readonly ICompanyRepository companyRepository;

        private readonly IProductRepository productRepository;

        /// <summary>
        /// Supplies the DocOne root folder through ConfigType.DocOne.
        /// </summary>
        private readonly IConfigurationRepository configurationRepository;
        private readonly IEventBus eventBus;


        /// <summary>
        /// Looks up DocOne file records by company code and file name, optionally filtered by a
        /// date.
        /// </summary>
        private readonly IETaxGoToneService valdaRiaToneService;

        /// <summary>
        /// All existence checks, directory listings and byte reads go through this service.
        /// </summary>
        private readonly IFileService fileService;

        public DownloadService(
            ICompanyRepository companyRepository,
            IProductRepository productRepository,
            IConfigurationRepository configurationRepository,
            IEventBus eventBus,
            IETaxGoToneService valdaRiaToneService,
            IFileService fileService
        )
        {
            this.companyRepository = companyRepository;
            this.productRepository = productRepository;
            this.configurationRepository = configurationRepository;
            this.eventBus = eventBus;
            this.valdaRiaToneService = valdaRiaToneService;
            this.fileService = fileService;
        }

        /// <summary>
        /// Returns null when neither the company nor any product is flagged DocOne, when
        /// documentType is neither "xml" nor "pdf", or when no matching file exists on disk.
        /// </summary>
        public async Task<PushStreamResult> DownloadByDocumentId(string documentId, string documentType, ISystemUser systemUser, string ipAddress)
        {
            var company = await companyRepository.GetByCompanyCode(systemUser.CompanyCode);

            var products = await productRepository.GetProductByCompany(systemUser.CompanyCode);

            // A product counts as DocOne only when its nullable flag is set and true.
            var productIsDocOne = products.Where(w => w.IsDocOne.HasValue && w.IsDocOne.Value).ToList();

            var pathDocOne = await configurationRepository.GetValueByIdAsync(ConfigType.DocOne);

            List<FileManagerDirectoryContent> temps = new();

            var docOneFiles = new List<DocOneFile>();

            // Without any DocOne flag the whole block is skipped and the method reaches the final
            // return null.
            if (company.IsDocOne || productIsDocOne.Any())
            {
                if (documentType.Equals("xml", StringComparison.OrdinalIgnoreCase))
                {
                    var fileName = $"{documentId}.xml";
                    // Id1 keeps only the text before its first 'T', for example
                    // "2024-01-31T08:15:00" becomes "2024-01-31". Grouping by that date plus file
                    // name then keeps the first record of each group. Two records for the same
                    // file on the same day collapse to one.
                    var data = (await valdaRiaToneService.GetFileInfoByName(systemUser.CompanyCode, fileName)).Select(s => new DocOneFile()
                    {
                        DocId = s.DocId,
                        FileName = s.FileName,
                        Id1 = s.Id1.Split("T")[0]
                    }).ToList().GroupBy(g => new { g.Id1, g.FileName }).Select(s => new { item = s.ToList() }).ToList();
                    data.ForEach((f) => docOneFiles.Add(f.item[0]));
                }

                if (documentType.Equals("pdf", StringComparison.OrdinalIgnoreCase))
                {
                    var fileName = $"{documentId}.pdf";
                    // Unlike the XML branch, this mapping also copies DateCycle, which the date
                    // parsing below receives alongside Id1.
                    var data = (await valdaRiaToneService.GetFileInfoByName(systemUser.CompanyCode, fileName)).Select(s => new DocOneFile()
                    {
                        DocId = s.DocId,
                        FileName = s.FileName,
                        Id1 = s.Id1.Split("T")[0],
                        DateCycle = s.DateCycle
                    }).ToList().GroupBy(g => new { g.Id1, g.FileName }).Select(s => new { item = s.ToList() }) .ToList();
                    data.ForEach((f) => docOneFiles.Add(f.item[0]));
                }

                if (docOneFiles.Any())
                {
                    foreach (var docOneFile in docOneFiles)
                    {
                        // Id1 and DateCycle are handed to the extension to get the day that names
                        // the folder. For XML records DateCycle was not copied and holds its
                        // default.
                        var date = docOneFile.Id1.TryParseToDefaultDateOrDefault(docOneFile.DateCycle);

                        var directoryFile = date.ToString("yyyyMMdd", CultureInfoHelper.CultureInfoEN);

                        // The type folder follows the file's own extension, case-insensitively.
                        // Anything other than .pdf goes to the XML folder.
                        var typeFile = Path.GetExtension(docOneFile.FileName).Equals(".PDF", StringComparison.CurrentCultureIgnoreCase) ? "PDF" : "XML";

                        var pathFile = Path.Combine(pathDocOne, systemUser.CompanyCode, directoryFile, typeFile);

                        // Records whose file is missing on disk are dropped here, but they stay in
                        // docOneFiles.
                        if (await fileService.ExistsAsync(Path.Combine(pathFile, docOneFile.FileName)))
                        {
                            temps.Add(new FileManagerDirectoryContent()
                            {
                                Name = docOneFile.FileName,
                                Path = Path.Combine(pathFile, docOneFile.FileName),
                            });
                        }
                    }

                    // When no file was found, execution falls through to the final return null.
                    if (temps.Any())
                    {
                        List<Task<FileManagerDirectoryContent>> tasks = new List<Task<FileManagerDirectoryContent>>();

                        // Task.Run starts every read at once, before the event is published and
                        // before the caller consumes the stream. Each task writes only the Buffer
                        // of its own entry.
                        tasks.AddRange(temps.Select((temp) => Task.Run(async () =>
                        {
                            temp.Buffer = await fileService.ReadAllBytesAsync(temp.Path);

                            return temp;
                        })));

                        // The logged IDs cover every deduplicated record, including those whose
                        // file was not found.
                        var id = docOneFiles.ConvertAll(s => s.DocId);

                        await eventBus.PublishAsync(new DocOneAccessLogDownloadIntegrationEvent("MultipleDownload", ipAddress, id));

                        // This lambda runs only when the result is streamed. Disposing the
                        // ZipArchive at the end of the using block writes the archive's central
                        // directory, so the ZIP is complete only after the loop finishes.
                        return new PushStreamResult(async (outputStream) =>
                        {
                            var wrapperStream = new WriteOnlyStreamWrapper(outputStream);

                            using (ZipArchive zipArchive = new ZipArchive(wrapperStream, ZipArchiveMode.Create))
                            {
                                foreach (var item in tasks)
                                {
                                    // Tasks are awaited in list order, so entry order matches
                                    // temps even when reads complete out of order.
                                    var file = await item;

                                    // Entry name is the last three segments of the '\'- or '/'-split
                                    // path: date folder, type folder and file name. For example
                                    // "...\ABC\20240131\XML\INV001.xml" becomes
                                    // "20240131/XML/INV001.xml". A path with fewer than three
                                    // segments throws here.
                                    var temp = file.Path.Split('\\', '/');
                                    var entryName = Path.Combine(temp[temp.Length - 3], temp[temp.Length - 2], temp[temp.Length - 1]);

                                    // NoCompression stores the file bytes unchanged inside the
                                    // entry.
                                    var zipEntry = zipArchive.CreateEntry(entryName, CompressionLevel.NoCompression);
                                    using (var zipStream = zipEntry.Open())
                                    using (var stream = new MemoryStream(file.Buffer))
                                    {
                                        await stream.CopyToAsync(zipStream);
                                    }
                                }
                            }
                        }, "application/octet-stream", $"{documentId}.zip");
                    }
                }
                else
                {
                    return null;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns null when no file is found across all days and sources. The ZIP is named after
        /// the range, for example "20240101-20240131.zip".
        /// </summary>
        public async Task<PushStreamResult> DownloadFilterByDateTime(DownloadByDateTimeModel data, ISystemUser systemUser, string ipAddress)
        {
            var startDate = data.StartDate.ToString("yyyyMMdd", CultureInfoHelper.CultureInfoEN);
            var endDate = data.EndDate.ToString("yyyyMMdd", CultureInfoHelper.CultureInfoEN);

            var fileName = $"{startDate}-{endDate}.zip";

            var company = await companyRepository.GetByCompanyCode(systemUser.CompanyCode);

            var products = await productRepository.GetProductByCompany(systemUser.CompanyCode);

            var productIsDocOne = products.Where(w => w.IsDocOne.HasValue && w.IsDocOne.Value).ToList();

            // A missing flag counts as not DocOne, so these two lists split the products without
            // overlap.
            var productIsNotDocOne = products.Where(w => ((w.IsDocOne.HasValue && !w.IsDocOne.Value) || !w.IsDocOne.HasValue)).ToList();

            var pathDocOne = await configurationRepository.GetValueByIdAsync(ConfigType.DocOne);

            List<DateTime> dates = new List<DateTime>();

            List<FileManagerDirectoryContent> temps = new();

            var docOneFiles = new List<DocOneFile>();

            // Steps one day at a time from StartDate to EndDate inclusive. If StartDate is after
            // EndDate, no day is added and the method returns null.
            for (var tempDate = data.StartDate; tempDate <= data.EndDate; tempDate = tempDate.AddDays(1))
            {
                // Days after the current zoned time are skipped. For example, with a range of Jan
                // 30 to Feb 2 and now on Jan 31, only Jan 30 and Jan 31 are scanned.
                if (tempDate <= ZonedDateTimeHelper.Now)
                {
                    dates.Add(tempDate);
                }
            }

            foreach (var date in dates)
            {
                string dateStr = date.ToString("yyyyMMdd", CultureInfoHelper.CultureInfoEN);

                // Both this branch and the next can run for the same day, for example when the
                // company is DocOne but one product is not.
                if (company.IsDocOne || productIsDocOne.Any())
                {
                    if (data.DocumentTypes.Any(s => s.Equals("xml", StringComparison.OrdinalIgnoreCase)))
                    {
                        var pathFile = Path.Combine(pathDocOne, systemUser.CompanyCode, dateStr, "XML");

                        await GetAllfileInPath(systemUser, temps, docOneFiles, date, pathFile);
                    }

                    if (data.DocumentTypes.Any(s => s.Equals("pdf", StringComparison.OrdinalIgnoreCase)))
                    {
                        var pathFile = Path.Combine(pathDocOne, systemUser.CompanyCode, dateStr, "PDF");

                        await GetAllfileInPath(systemUser, temps, docOneFiles, date, pathFile);
                    }
                }

                // With a company that is not DocOne and no products, only the company output path
                // is scanned.
                if (!company.IsDocOne || productIsNotDocOne.Any())
                {
                    var pathOutputs = new List<string>();

                    // The company output path is always added, even when empty. Paths of products
                    // without the DocOne flag are added only when set, so duplicate paths produce
                    // duplicate entries.
                    pathOutputs.Add(company.OutputPath);

                    pathOutputs.AddRange(productIsNotDocOne.Where(w => !string.IsNullOrEmpty(w.OutputPath)).Select(s => s.OutputPath).ToList());

                    foreach (var pathOutput in pathOutputs)
                    {
                        if (data.DocumentTypes.Any(s => s.Equals("xml", StringComparison.OrdinalIgnoreCase)))
                        {
                            await GetAllfileInPath(temps, dateStr, pathOutput, "XML");
                        }

                        if (data.DocumentTypes.Any(s => s.Equals("pdf", StringComparison.OrdinalIgnoreCase)))
                        {
                            await GetAllfileInPath(temps, dateStr, pathOutput, "PDF");
                        }
                    }
                }
            }

            List<Task<FileManagerDirectoryContent>> tasks = new List<Task<FileManagerDirectoryContent>>();

            if (temps.Any())
            {
                tasks.AddRange(temps.Select((temp) => Task.Run(async () =>
                {
                    temp.Buffer = await fileService.ReadAllBytesAsync(temp.Path);

                    return temp;
                })));
            }
            else
            {
                // Nothing to download; no event is published in this case.
                return null;
            }

            // Only DocOne files are access-logged. The event is sent before any bytes reach the
            // caller.
            if (docOneFiles.Any())
            {
                var id = docOneFiles.ConvertAll(s => s.DocId);

                await eventBus.PublishAsync(new DocOneAccessLogDownloadIntegrationEvent("MultipleDownload", ipAddress, id));
            }

            return new PushStreamResult(async (outputStream) =>
            {
                var wrapperStream = new WriteOnlyStreamWrapper(outputStream);

                using (ZipArchive zipArchive = new ZipArchive(wrapperStream, ZipArchiveMode.Create))
                {
                    foreach (var item in tasks)
                    {
                        var file = await item;

                        // Entry names come from Name here, not Path as in DownloadByDocumentId.
                        // Name holds the listed value, for example ".../Daily/20240131/XML/a.xml"
                        // gives "20240131/XML/a.xml". A value with fewer than three segments
                        // throws.
                        var temp = file.Name.Split('\\', '/');
                        var entryName = Path.Combine(temp[temp.Length - 3], temp[temp.Length - 2], temp[temp.Length - 1]);

                        var zipEntry = zipArchive.CreateEntry(entryName, CompressionLevel.NoCompression);
                        using (var zipStream = zipEntry.Open())
                        using (var stream = new MemoryStream(file.Buffer))
                        {
                            await stream.CopyToAsync(zipStream);
                        }
                    }
                }
            }, "application/octet-stream", fileName);
        }

        /// <summary>
        /// Scans one output folder for one day and type and adds every file found, without any
        /// record lookup.
        /// </summary>
        private async Task GetAllfileInPath(List<FileManagerDirectoryContent> temps, string dateStr, string pathOutput, string typeFile)
        {
            // For example, pathOutput, "20240131" and "XML" give pathOutput/Daily/20240131/XML.
            var pathFile = Path.Combine(pathOutput, "Daily", dateStr, typeFile);

            if (await fileService.ExistsAsync(pathFile))
            {
                var files = await fileService.GetFilesAsync(pathFile);

                // Path.Combine discards dateStr and typeFile when the listed value is an absolute
                // path, leaving that value as the read path.
                temps.AddRange(files.Select(it => new FileManagerDirectoryContent
                {
                    Name = it,
                    Path = Path.Combine(dateStr, typeFile, it),
                }));
            }
        }

        /// <summary>
        /// Scans one DocOne folder and keeps only files that the tone service knows for that day.
        /// It adds their records to docOneFiles for the access log and the files themselves to
        /// temps.
        /// </summary>
        private async Task GetAllfileInPath(ISystemUser systemUser, List<FileManagerDirectoryContent> temps, List<DocOneFile> docOneFiles, DateTime date, string pathFile)
        {
            if (await fileService.ExistsAsync(pathFile))
            {
                var files = await fileService.GetFilesAsync(pathFile);

                foreach (var file in files)
                {
                    // Backslashes are turned into the platform separator first, so GetFileName
                    // also strips Windows-style folders on other systems.
                    var fileName = Path.GetFileName(file.Replace('\\', Path.DirectorySeparatorChar));

                    // The lookup date is passed as "yyyy-MM-dd", for example "2024-01-31", while
                    // the folder uses "20240131".
                    var temp = await valdaRiaToneService.GetFileInfoByName(systemUser.CompanyCode, fileName, date.ToString("yyyy-MM-dd", CultureInfoHelper.CultureInfoEN));

                    // Files with a null or empty lookup result are skipped, so they are neither
                    // zipped nor logged.
                    if (temp != null && temp.Any())
                    {
                        docOneFiles.AddRange(temp);

                        temps.Add(new FileManagerDirectoryContent()
                        {
                            Name = file,
                            Path = file,
                        });
                    }
                }
            }
        }

    }
}
