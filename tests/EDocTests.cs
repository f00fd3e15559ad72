/*
 * Exercises EDoc delivery end to end: print, email and SMS deliveries create tasks and task
 * details on the fixture's ToneServer, copy document PDFs into the edoc folder, write
 * EmailDeliveryReport rows and send mail, while resends file requests on the same server. Work is
 * triggered through IEventBus integration events, IMediatorHandler commands or IEDocService calls.
 * SeedJobTaskAsync lays down the company, product, job task, details and PDFs, AddEDocDetail
 * registers an existing email task, and Reports and Mail read results back from the database and
 * the mail folder.
 */
using EventBus.Abstractions;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using StandIns;
using System.Globalization;
using valdaRia.Delivery.Domain.Commands.Emails;
using valdaRia.Delivery.Domain.Commands.Prints;
using valdaRia.Delivery.Domain.Commands.Sms;
using valdaRia.Delivery.Domain.IntegrationEvents;
using valdaRia.Delivery.Domain.Events;
using valdaRia.Delivery.Domain.Interfaces;
using valdaRia.Delivery.Domain.Models.Constants;
using valdaRia.Delivery.Domain.ViewModels;
using valdaRia.Domain.Core.Bus;
using valdaRia.Domain.Core.Interfaces;
using valdaRia.Domain.Core.Models;
using Xunit;
using ZonedDateTime;

namespace valdaRia.Delivery.Tests;

[Collection("Delivery")]
public class EDocTests(DeliveryFixture fixture)
{
    /// <summary>
    /// Midnight of the shared cycle date that stored task cycles are compared against.
    /// </summary>
    private static readonly DateTime Cycle = new(2026, 3, 5);

    [Fact]
    public async Task EDoc_task_is_created_once_found_counted_and_matched_by_type()
    {
        using var scope = fixture.Scope();
        var eDoc = scope.ServiceProvider.GetRequiredService<IEDocService>();

        // Calls at 10:00 and at midnight of the same day both succeed yet leave one stored task,
        // so the time of day makes no second task.
        Assert.True(await eDoc.CreateTaskByCustomerProductCycle("C000063", "P63", "T1", Cycle.AddHours(10), DeliveryType.Email));
        Assert.True(await eDoc.CreateTaskByCustomerProductCycle("C000063", "P63", "T1", Cycle, DeliveryType.Email));
        var task = await eDoc.GetTaskByCustomerProductCycle("C000063", "P63", "T1", Cycle, DeliveryType.Email);
        Assert.True(await eDoc.UpdateTaskQty(task.JobOrderNo, 3, "Email"));

        var stored = Assert.Single(fixture.Server<ToneServer>().Tasks, it => it.CustomerCode == "C000063");
        // The EDoc product code joins product, template and type id, here P63, T1 and 1; the cycle
        // is stored as the bare date.
        Assert.Equal((task.JobOrderNo, "P63-T1-1", 1, Cycle, 3), (stored.JobOrderNo, stored.EDocProductCode, stored.TypeId, stored.Cycle, stored.TotalQty));
        Assert.True(await eDoc.IsMatchTaskTypeId(task.JobOrderNo, DeliveryType.Email));
        Assert.False(await eDoc.IsMatchTaskTypeId(task.JobOrderNo, DeliveryType.Print));
        // An unknown document type gives an empty Thai name but the English fallback Document.
        Assert.Equal(("ใบกำกับภาษี", "Tax Invoice", "", "Document"), (eDoc.GetDocumentName("388"), eDoc.GetDocumentNameEN("388"), eDoc.GetDocumentName("999"), eDoc.GetDocumentNameEN("999")));
    }

    [Fact]
    public async Task Print_and_email_deliveries_hand_the_documents_to_their_EDoc_tasks_once_and_a_retry_mails_and_marks_the_failed_ones()
    {
        await SeedJobTaskAsync("C000061", "E61", ("INV611", Cycle), ("INV612", Cycle));
        // The handlers run under th-TH, whose default calendar is the Thai Buddhist one, yet the
        // asserts below still expect the Gregorian cycle and files found.
        CultureInfo.CurrentCulture = CultureInfo.GetCultureInfo("th-TH");
        var bus = fixture.Services.GetRequiredService<IEventBus>();
        await bus.SubscribeAsync<ProcessTaskEmailDeliveryIntegrationEvent, IIntegrationEventHandler<ProcessTaskEmailDeliveryIntegrationEvent>>("-Delivery");

        // Publishing both events twice must add neither a second task nor duplicate details: each
        // type ends with one task of quantity 2.
        for (var run = 0; run < 2; run++)
        {
            await bus.PublishAsync(new ProcessTaskPrintDeliveryIntegrationEvent("E61"));
            await bus.PublishAsync(new ProcessTaskEmailDeliveryIntegrationEvent("E61"));
        }

        var tone = fixture.Server<ToneServer>();
        foreach (var type in new[] { DeliveryType.Print, DeliveryType.Email })
        {
            var task = Assert.Single(tone.Tasks, it => it.CustomerCode == "C000061" && it.TypeId == (int)type);
            Assert.Equal((2, Cycle), (task.TotalQty, task.Cycle));
            var details = tone.TaskDetails.Where(it => it.JobOrderNo == task.JobOrderNo).OrderBy(it => it.AccountNo).ToList();
            // Details use the invoice number as AccountNo and the conversation id as DocumentNo,
            // and the copied PDF is renamed to that conversation id.
            Assert.Equal(new[] { ("INV611", "CV-INV611", EDocDetailStatus.FileCopied), ("INV612", "CV-INV612", EDocDetailStatus.FileCopied) }, details.Select(it => (it.AccountNo, it.DocumentNo, it.StatusId)));
            Assert.Equal("pdf INV611", await File.ReadAllTextAsync(Path.Combine(fixture.Root, "edoc", task.JobOrderNo, "CV-INV611.pdf")));
        }

        var reports = await Reports("E61");
        // Email delivery leaves each report Waiting and linked to the email task, the one with
        // TypeId 1.
        Assert.Equal(new[] { EmailDeliveryStatus.Waiting, EmailDeliveryStatus.Waiting }, reports.Select(it => it.StatusId));
        Assert.All(reports, it => Assert.Equal(tone.Tasks.Single(task => task.CustomerCode == "C000061" && task.TypeId == 1).JobOrderNo, it.JobOrderNo));

        using (var scope = fixture.Scope())
        {
            // Marking INV612 Failed and adding a newer Waiting report to another address sets up
            // the retry, which should resend only the failed row.
            var db = scope.ServiceProvider.GetRequiredService<ValdaRiaDbContext>();
            (await db.EmailDeliveryReports.FirstAsync(it => it.EtaxNo == "E61" && it.DocumentNo == "INV612")).StatusId = EmailDeliveryStatus.Failed;
            await db.SaveChangesAsync();
        }
        await fixture.SeedAsync(new EmailDeliveryReport { EtaxNo = "E61", DocumentNo = "INV612", EmailAddress = "other-612@example.com", DateSent = ZonedDateTimeHelper.Now.AddMinutes(1), StatusId = EmailDeliveryStatus.Waiting });
        // Two retry events are published, yet Mail requires exactly one message to the buyer, so
        // the second retry sends nothing more.
        await bus.PublishAsync(new ProcessTaskRetryEmailDeliveryEvent("E61"));
        await bus.PublishAsync(new ProcessTaskRetryEmailDeliveryEvent("E61"));

        var retried = (await Reports("E61")).Where(it => it.DocumentNo == "INV612").ToList();
        // The failed report turns Sent with a completion time; the newer Waiting one is left as it
        // was.
        Assert.Equal(new[] { EmailDeliveryStatus.Sent, EmailDeliveryStatus.Waiting }, retried.Select(it => it.StatusId));
        Assert.NotNull(retried[0].DateCompleted);
        Assert.Contains("Resent: e-Tax document INV612", Mail("buyer-INV612@example.com"));
    }

    [Fact]
    public async Task SendAllEmail_mails_every_document_with_its_pdf_attached_and_reports_it_sent()
    {
        await SeedJobTaskAsync("C000064", "E64", ("INV641", Cycle));
        using var scope = fixture.Scope();

        Assert.True(await scope.ServiceProvider.GetRequiredService<IMediatorHandler>().SendCommand(new SendAllEmailCommand("E64")));

        var mail = Mail("buyer-INV641@example.com");
        Assert.Contains("name=388_INV641.pdf", mail);
        // The attachment body is the seeded file's text, base64 encoded as it appears in the
        // message.
        Assert.Contains(Convert.ToBase64String("pdf INV641"u8.ToArray()), mail);
        var report = Assert.Single(await Reports("E64"));
        // A direct send has no JobOrderNo, is not a resend, and completes at the moment it is
        // sent.
        Assert.Equal((null, EmailDeliveryStatus.Sent, false, report.DateSent), (report.JobOrderNo, report.StatusId, report.IsResend, report.DateCompleted));
        // An EtaxNo with no job task makes the command fail.
        Assert.False(await scope.ServiceProvider.GetRequiredService<IMediatorHandler>().SendCommand(new SendAllEmailCommand("E-NONE")));
    }

    [Fact]
    public async Task Deliveries_leave_out_a_document_without_its_pdf_or_docone_file_until_it_is_there_and_create_no_sms_task_without_its_template()
    {
        await SeedJobTaskAsync("C000062", "E62", ("INV621", Cycle), ("INV622", Cycle));
        // Removing INV621's PDF leaves INV622 as the only document print and email can deliver.
        File.Delete(Path.Combine(fixture.Root, "out-C000062", "20260305", "PDF", "388_INV621.pdf"));
        using var scope = fixture.Scope();
        var bus = scope.ServiceProvider.GetRequiredService<IMediatorHandler>();

        Assert.True(await bus.SendCommand(new ProcessTaskPrintDeliveryCommand("E62")));
        Assert.True(await bus.SendCommand(new ProcessTaskEmailDeliveryCommand("E62")));
        // SMS delivery fails while the product has no SMS template.
        Assert.False(await bus.SendCommand(new ProcessTaskSmsDeliveryCommand("E62")));

        var tone = fixture.Server<ToneServer>();
        var tasks = tone.Tasks.Where(it => it.CustomerCode == "C000062").ToList();
        Assert.Equal(new[] { (1, 1), (2, 1) }, tasks.Select(it => (it.TypeId, it.TotalQty)).Order());
        Assert.Equal(new[] { ("INV622", EDocDetailStatus.FileCopied), ("INV622", EDocDetailStatus.FileCopied) },
            tone.TaskDetails.Where(it => tasks.Any(task => task.JobOrderNo == it.JobOrderNo)).Select(it => (it.AccountNo, it.StatusId)));
        Assert.Equal("INV622", Assert.Single(await Reports("E62")).DocumentNo);

        var db = scope.ServiceProvider.GetRequiredService<ValdaRiaDbContext>();
        // Setting template and sender lets SMS proceed; each pass then adds the DocOne file for
        // one more document.
        var product = await db.Products.SingleAsync(it => it.CompanyCode == "C000062");
        (product.SmsTemplateId, product.SmsSenderId) = (7, 3);
        await db.SaveChangesAsync();
        foreach (var (documentNo, quantity) in new[] { ("INV622", 1), ("INV621", 2) })
        {
            // INV621 becomes sendable by SMS once its DocOne file exists, even though its PDF is
            // still gone.
            tone.Files.Add(new() { DocId = 6200 + quantity, FileName = $"388_{documentNo}.pdf", CustomerCode = "C000062", ProductCode = "P1", Id1 = "2026-03-05" });
            Assert.True(await bus.SendCommand(new ProcessTaskSmsDeliveryCommand("E62")));
            // The SMS task is reused, its quantity growing from 1 to 2.
            Assert.Equal(quantity, Assert.Single(tone.Tasks, it => it.CustomerCode == "C000062" && it.TypeId == 3).TotalQty);
        }
        // Each document is texted once, in the order its file appeared; INV622 maps to 0810000622
        // through SmstelNo.
        Assert.Equal(new[] { "0810000622", "0810000621" }, fixture.Server<SmsMktServer>().Messages.Select(it => it.Phone).Where(it => it.StartsWith("0810000")));
    }

    [Fact]
    public async Task Resend_of_a_directly_sent_document_mails_it_again_and_reports_it()
    {
        await SeedJobTaskAsync("C000065", "E65", ("INV651", Cycle));
        await fixture.SeedAsync(new EmailDeliveryReport { EtaxNo = "E65", DocumentNo = "INV651", DateSent = Cycle, StatusId = EmailDeliveryStatus.Sent });
        using var scope = fixture.Scope(username: "clerk");

        // A report without JobOrderNo marks a direct send, so the resend mails the document itself
        // and answers 1.
        Assert.Equal(1, await scope.ServiceProvider.GetRequiredService<IEDocService>().RequestResend("E65", "INV651", new EDocResendRequestViewModel { EmailAddress = "again-651@example.com" }, scope.ServiceProvider.GetRequiredService<ISystemUser>()));

        Assert.Contains("name=388_INV651.pdf", Mail("again-651@example.com"));
        var report = (await Reports("E65")).Last();
        // The new report carries the requested address, is flagged as a resend and still has no
        // JobOrderNo.
        Assert.Equal(("again-651@example.com", true, null), (report.EmailAddress, report.IsResend, report.JobOrderNo));
    }

    [Theory]
    [InlineData(15, true)]
    [InlineData(14, false)]
    public async Task Resend_through_the_EDoc_task_files_the_request_and_copies_the_file_only_after_14_days(int daysOld, bool copied)
    {
        // Each case gets its own EtaxNo so the two runs share no rows in the shared fixture.
        var etaxNo = "E66-" + daysOld;
        // A document 15 days old gets its file copied and one 14 days old does not, so only more
        // than 14 days copies.
        var created = ZonedDateTimeHelper.Now.Date.AddDays(-daysOld);
        await SeedJobTaskAsync("C000066", etaxNo, ("INV66" + daysOld, created));
        await fixture.SeedAsync(new EmailDeliveryReport { EtaxNo = etaxNo, DocumentNo = "INV66" + daysOld, JobOrderNo = "JO-" + etaxNo, DateSent = created, StatusId = EmailDeliveryStatus.Sent });
        AddEDocDetail("JO-" + etaxNo, "INV66" + daysOld, "CV-INV66" + daysOld);
        CultureInfo.CurrentCulture = CultureInfo.GetCultureInfo("th-TH");

        await fixture.Services.GetRequiredService<IEventBus>().PublishAsync(new ResendRequestIntegrationEvent(etaxNo, "INV66" + daysOld, "resend@example.com"));

        var request = Assert.Single(fixture.Server<ToneServer>().ResendRequests, it => it.JobOrderNo == "JO-" + etaxNo);
        // The filed request keeps AccountNo and DocumentNo from the EDoc detail and takes the
        // requested address as RequestByUsername.
        Assert.Equal(("INV66" + daysOld, "CV-INV66" + daysOld, "resend@example.com", 22), (request.AccountNo, request.DocumentNo, request.RequestByUsername, request.MailServerId));
        Assert.Equal(copied, File.Exists(Path.Combine(fixture.Root, "edoc", "JO-" + etaxNo, $"CV-INV66{daysOld}.pdf")));
        Assert.Equal(("JO-" + etaxNo, true), ((await Reports(etaxNo)).Last().JobOrderNo, (await Reports(etaxNo)).Last().IsResend));
    }

    [Fact]
    public async Task Resend_with_the_buyer_tax_number_flag_looks_up_and_files_the_buyer_tax_number_as_account()
    {
        await SeedJobTaskAsync("C000067", "E67", ("INV671", DateTime.Today.AddDays(-30)));
        using (var scope = fixture.Scope())
        {
            // With UseBuyerTaxNoAsAccountNo the EDoc detail is found by buyer tax number instead
            // of invoice number.
            var db = scope.ServiceProvider.GetRequiredService<ValdaRiaDbContext>();
            (await db.Products.SingleAsync(it => it.CompanyCode == "C000067")).CustomDeliverySetting = CustomDeliverySettings.UseBuyerTaxNoAsAccountNo;
            await db.SaveChangesAsync();
        }
        await fixture.SeedAsync(new EmailDeliveryReport { EtaxNo = "E67", DocumentNo = "INV671", JobOrderNo = "JO-E67", DateSent = Cycle });
        AddEDocDetail("JO-E67", "0105550000067", "INV671");
        using var resendScope = fixture.Scope();

        Assert.Equal(1, await resendScope.ServiceProvider.GetRequiredService<IEDocService>().RequestResend("E67", "INV671", new EDocResendRequestViewModel { EmailAddress = "flag@example.com" }, resendScope.ServiceProvider.GetRequiredService<ISystemUser>()));

        var request = Assert.Single(fixture.Server<ToneServer>().ResendRequests, it => it.JobOrderNo == "JO-E67");
        Assert.Equal(("0105550000067", "INV671"), (request.AccountNo, request.DocumentNo));
        // The copy is still named by the conversation id and is made because the document is 30
        // days old.
        Assert.True(File.Exists(Path.Combine(fixture.Root, "edoc", "JO-E67", "CV-INV671.pdf")));
    }

    [Fact]
    public async Task Resend_answers_0_and_reports_nothing_without_task_detail_or_EDoc_detail()
    {
        await SeedJobTaskAsync("C000068", "E68", ("INV681", Cycle));
        await fixture.SeedAsync(new EmailDeliveryReport { EtaxNo = "E68", DocumentNo = "INV681", JobOrderNo = "JO-NONE", DateSent = Cycle });
        using var scope = fixture.Scope();
        var eDoc = scope.ServiceProvider.GetRequiredService<IEDocService>();
        var user = scope.ServiceProvider.GetRequiredService<ISystemUser>();
        var model = new EDocResendRequestViewModel { EmailAddress = "none@example.com" };

        // An unknown EtaxNo, an unknown DocumentNo, and a report whose JobOrderNo has no EDoc
        // detail each answer 0.
        Assert.Equal(0, await eDoc.RequestResend("E-NONE", "INV681", model, user));
        Assert.Equal(0, await eDoc.RequestResend("E68", "INV-NONE", model, user));
        Assert.Equal(0, await eDoc.RequestResend("E68", "INV681", model, user));
        Assert.Single(await Reports("E68"));
    }

    /// <summary>
    /// Seeds one company with product P1 and template T1, a job task on Cycle, and for each
    /// document a detail plus its PDF, whose text is "pdf " plus the document number.
    /// </summary>
    private async Task SeedJobTaskAsync(string companyCode, string etaxNo, params (string DocumentNo, DateTime Created)[] documents)
    {
        var basePath = fixture.Folder("out-" + companyCode);
        await fixture.SeedAsync(
            new Company { CompanyCode = companyCode, CompanyName = "Company " + companyCode, BasePath = basePath, HashKey = "hash-" + companyCode, SubDomain = companyCode },
            new Product { CompanyCode = companyCode, ProductCode = "P1", TemplateNo = "T1" },
            new JobTask { EtaxNo = etaxNo, CompanyCode = companyCode, ProductCode = "P1", DateCycle = Cycle, StatusId = 9999 });
        foreach (var (documentNo, created) in documents)
        {
            // All documents share one BuyerTaxNo; the SMS number is 0810000 plus the last three
            // characters, so INV622 gives 0810000622.
            await fixture.SeedAsync(new JobTaskDetail
            {
                EtaxNo = etaxNo, DocumentNo = documentNo, DocumentType = "388", ConversationId = "CV-" + documentNo, CompanyCode = companyCode, ProductCode = "P1",
                TemplateNo = "T1", BuyerName = "Buyer", BuyerTaxNo = "0105550000067", EmailAddress1 = $"buyer-{documentNo}@example.com", SmstelNo = "0810000" + documentNo[^3..], StatusId = 9999,
                DateCreated = created, DateDocument = created
            });
            // PDFs go into a folder named by the creation date as yyyyMMdd, so documents created
            // off Cycle land in their own folder.
            var folder = Directory.CreateDirectory(Path.Combine(basePath, created.ToString("yyyyMMdd"), "PDF")).FullName;
            await File.WriteAllTextAsync(Path.Combine(folder, $"388_{documentNo}.pdf"), "pdf " + documentNo);
        }
    }

    /// <summary>
    /// Registers an Email-type EDoc task with one detail directly on the ToneServer, for resend
    /// tests that need an existing task.
    /// </summary>
    private void AddEDocDetail(string jobOrderNo, string accountNo, string documentNo)
    {
        var tone = fixture.Server<ToneServer>();
        tone.Tasks.Add(new ToneServer.EDocTask { JobOrderNo = jobOrderNo, TypeId = (int)DeliveryType.Email });
        tone.TaskDetails.Add(new ToneServer.EDocTaskDetail { JobOrderNo = jobOrderNo, AccountNo = accountNo, DocumentNo = documentNo });
    }

    private async Task<List<EmailDeliveryReport>> Reports(string etaxNo)
    {
        // A fresh scope gives a new context, so rows written by handlers are read from the
        // database; ordering by Id keeps insertion order.
        using var scope = fixture.Services.CreateScope();
        return await scope.ServiceProvider.GetRequiredService<ValdaRiaDbContext>().EmailDeliveryReports.Where(it => it.EtaxNo == etaxNo).OrderBy(it => it.Id).ToListAsync();
    }

    /// <summary>
    /// Single fails the test when no message, or more than one, is addressed to the recipient.
    /// </summary>
    private string Mail(string address) =>
        Directory.GetFiles(Path.Combine(fixture.Root, "mail"), "*.eml").Select(File.ReadAllText).Single(it => it.Contains("To: " + address));
}
