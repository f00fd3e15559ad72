/*
 * Drives the messaging paths through the event bus and the mediator: SMS delivery of a job's
 * documents with short links, LINE push messages, webhook notifications with retries, and timeline
 * history rows. Each test seeds codes of its own (C000071, E72, E73 and so on) into the database
 * the collection fixture shares. It then reads results back from the servers the fixture runs and
 * from ValdaRiaDbContext. Checks follow each publish directly, so they need the handler to have
 * finished when PublishAsync returns.
 */
using EventBus.Abstractions;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using StandIns;
using System.Globalization;
using valdaRia.Delivery.Domain.Commands.Sms;
using valdaRia.Delivery.Domain.Events;
using valdaRia.Delivery.Domain.IntegrationEvents;
using valdaRia.Delivery.Domain.Interfaces;
using valdaRia.Delivery.Domain.Interfaces.Webhooks;
using valdaRia.Delivery.Domain.ViewModels.LineMessaging;
using valdaRia.Domain.Core.Bus;
using valdaRia.Domain.Core.Enums;
using valdaRia.Domain.Core.Models;
using Xunit;

namespace valdaRia.Delivery.Tests;

[Collection("Delivery")]
public class MessagingTests(DeliveryFixture fixture)
{
    [Fact]
    public async Task Sms_delivery_texts_each_document_a_short_link_to_its_customer_key_once_and_records_the_reports_and_nothing_without_its_link()
    {
        // Both document files listed below point at this one PDF, whose text is read back later
        // through the customer key.
        var pdf = Path.Combine(fixture.Folder("docone71"), "388_INV711.pdf");
        await File.WriteAllTextAsync(pdf, "pdf INV711");
        await fixture.SeedAsync(
            new Company { CompanyCode = "C000071", HashKey = "hash-71", SubDomain = "acme71" },
            new Product { CompanyCode = "C000071", ProductCode = "P1", TemplateNo = "T1", SmsTemplateId = 7, SmsSenderId = 3 },
            new JobTask { EtaxNo = "E71", JobOrderNo = "JO-E71", CompanyCode = "C000071", ProductCode = "P1", DateCycle = new DateTime(2026, 3, 5), StatusId = 9999 },
            Detail("INV711", "0811111171"), Detail("INV712", "12345"));
        // The ToneServer file list for the job carries the seeded company and product codes of the
        // job and its two details.
        var tone = fixture.Server<ToneServer>();
        tone.Files.AddRange(new[] { (7101, "388_INV711.pdf"), (7102, "388_INV712.pdf") }.Select(it =>
            new ToneServer.DocOneFile { DocId = it.Item1, FileName = it.Item2, CustomerCode = "C000071", ProductCode = "P1", Id1 = "2026-03-05", AbsolutePath = pdf }));
        var bus = fixture.Services.GetRequiredService<IEventBus>();
        // The SMS delivery handler is subscribed with the -Delivery suffix, so the two publishes
        // below reach it.
        await bus.SubscribeAsync<ProcessTaskSmsDeliveryIntegrationEvent, IIntegrationEventHandler<ProcessTaskSmsDeliveryIntegrationEvent>>("-Delivery");

        // The event is published twice for the same job, yet the Single check below expects just
        // one text to the valid number.
        await bus.PublishAsync(new ProcessTaskSmsDeliveryIntegrationEvent("E71"));
        await bus.PublishAsync(new ProcessTaskSmsDeliveryIntegrationEvent("E71"));

        var task = Assert.Single(tone.Tasks, it => it.CustomerCode == "C000071");
        Assert.Equal(3, task.TypeId);
        var message = Assert.Single(fixture.Server<SmsMktServer>().Messages, it => it.Phone == "0811111171");
        Assert.Equal("VALDARIA", message.Sender);
        Assert.StartsWith("Your e-Tax document INV711 is ready: " + fixture.ServersAddress + "/shorten/", message.Text);
        // The last path segment of the texted link is the short key. The shorten server maps it to
        // the long document URL, whose own last segment is the customer key used to fetch the PDF.
        var link = fixture.Server<ShortenServer>().Links[message.Text.Split('/').Last()].Url;
        Assert.StartsWith("https://acme71.etax.valdaria.local/document/", link);
        using (var scope = fixture.Scope())
        {
            var file = await scope.ServiceProvider.GetRequiredService<IDocOneService>().GetFileByCustomerKey("acme71", link.Split('/').Last());
            Assert.Equal("pdf INV711", System.Text.Encoding.UTF8.GetString(file.Stream));
            var rows = await scope.ServiceProvider.GetRequiredService<ValdaRiaDbContext>().SmsdeliveryReports.Where(it => it.JobOrderNo == task.JobOrderNo).ToListAsync();
            // Rows come back ordered by phone text. The valid number stays at status 1 with no
            // result yet, while 12345 is closed at 9999 as unsuccessful, with its Thai error text.
            Assert.Equal(new[] { ("0811111171", 1, (bool?)null, (string)null), ("12345", 9999, false, "หมายเลขโทรศัพท์ไม่ถูกต้อง") },
                rows.OrderBy(it => it.TelNo).Select(it => (it.TelNo, it.StatusId, it.IsSuccess, it.Result)));
        }
        Assert.Equal("หมายเลขโทรศัพท์ไม่ถูกต้อง", Assert.Single(tone.SmsReports, it => it.TelNo == "12345" && it.JobOrderNo == task.JobOrderNo).Result);

        using (var scope = fixture.Scope())
        {
            // Sending the command directly for the same job answers false, both here and with the
            // shortener refusing its key below.
            Assert.False(await scope.ServiceProvider.GetRequiredService<IMediatorHandler>().SendCommand(new SendAllSmsCommand("E71")));
        }
        await using (var refused = fixture.BuildProvider(services => services.Configure<valdaRia.Core.Domain.Models.AppSettings>(settings => settings.SolrabexShortenUrl.Key = "refused")))
        using (var scope = refused.CreateScope())
        {
            Assert.False(await scope.ServiceProvider.GetRequiredService<IMediatorHandler>().SendCommand(new SendAllSmsCommand("E71")));
        }
        // The events gave this number one text, so the commands above added exactly one more.
        Assert.Equal(2, fixture.Server<SmsMktServer>().Messages.Count(it => it.Phone == "0811111171"));
        Assert.Contains(tone.SmsReports, it => it.JobOrderNo == "JO-E71" && it.TelNo == "0811111171");
    }

    [Fact]
    public async Task Line_push_event_reaches_the_line_api_with_its_text_and_an_unknown_token_gives_null()
    {
        var bus = fixture.Services.GetRequiredService<IEventBus>();
        List<LineTextMessage> messages = [new LineTextMessage { Text = "INV711 is ready" }];
        foreach (var user in new[] { "U71", "U72" })
        {
            await bus.PublishAsync(new SendLineMessageEvent(new SendLineMessageRequest { To = user, Messages = messages }, "channel-token"));
        }

        Assert.Equal(new[] { ("U71", "text", "INV711 is ready"), ("U72", "text", "INV711 is ready") }, fixture.Server<LineServer>().Messages.Select(it => (it.To, it.Type, it.Text)));
        var request = new SendLineMessageRequest { To = "U71", Messages = messages };
        // The LINE server does not accept this token, and the service answers null rather than
        // throwing.
        Assert.Null(await fixture.Services.GetRequiredService<ILineMessageService>().SendPushMessageAsync(request, "unknown-token"));
    }

    [Fact]
    public async Task Webhook_notification_is_sent_with_retries_to_each_subscribed_webhook_and_its_activity_stored()
    {
        string Hook(string name) => $"{fixture.ServersAddress}/hooks/{name}";
        // Webhook 1 fails once before it succeeds. Webhook 2 has an unusable URL, webhook 3
        // unparsable events JSON, and webhook 4 subscribes only to event 2, so only webhook 1
        // should get the EmailDelivered post.
        await fixture.SeedAsync(
            new JobTask { EtaxNo = "E72", CompanyCode = "C000072" },
            Webhook(1, Hook("c72?failures=1"), "[{\"Topic\":1,\"Event\":1,\"TopicEvent\":\"delivery.EmailDelivered\"}]"),
            Webhook(2, "not a url", "[{\"Topic\":1,\"Event\":1}]"),
            Webhook(3, Hook("c72-bad-json"), "not json"),
            Webhook(4, Hook("c72-sms"), "[{\"Topic\":1,\"Event\":2}]"));
        // The Thai culture makes the dateCreated check below show that the body's timestamp uses
        // the invariant yyyy-MM-dd HH:mm:ss form.
        CultureInfo.CurrentCulture = CultureInfo.GetCultureInfo("th-TH");

        await fixture.Services.GetRequiredService<IEventBus>().PublishAsync(new WebhookNotificationEvent("E72", "INV721", WebhookEventType.EmailDelivered));

        var hooks = fixture.Server<HooksServer>().Posts;
        // The failures=1 query makes the hook answer 500 once, so a second post follows and gets
        // 200.
        Assert.Equal(new[] { 500, 200 }, hooks.Where(it => it.Receiver == "c72").Select(it => it.Status));
        Assert.Contains("\"documentNumber\":\"INV721\"", hooks.Last(it => it.Receiver == "c72").Body);
        Assert.DoesNotContain(hooks, it => it.Receiver.StartsWith("c72-"));
        using var scope = fixture.Scope();
        var activity = await scope.ServiceProvider.GetRequiredService<ValdaRiaDbContext>().WebHookActivities.SingleAsync(it => it.EtaxNo == "E72");
        // A single activity row holds the outcome: one retry, success, the final 200 status, the
        // event name and the job's company.
        Assert.Equal((1, true, 200, "delivery.EmailDelivered", "C000072"), (activity.RetryCount, activity.IsSuccess, activity.HttpStatusCode, activity.EventType, activity.CompanyCode));
        Assert.Contains($"\"dateCreated\":\"{activity.DateCreated.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture)}\"", hooks.Last(it => it.Receiver == "c72").Body);
        // The settings lookup for the job returns two of its four configurations.
        Assert.Equal(2, (await scope.ServiceProvider.GetRequiredService<IWebhookIntegrationService>().GetWebhookSettingsAsync("E72")).Count);
    }

    [Fact]
    public async Task Timeline_history_event_stores_its_row()
    {
        await fixture.Services.GetRequiredService<IEventBus>().PublishAsync(new ProcessTaskTimelineHistoryEvent("E73", "INV731", "Sent by e-mail"));

        using var scope = fixture.Scope();
        var row = await scope.ServiceProvider.GetRequiredService<ValdaRiaDbContext>().TimelineHistories.SingleAsync(it => it.EtaxNo == "E73");
        Assert.Equal(("INV731", "Sent by e-mail"), (row.DocumentNo, row.Description));
    }

    /// <summary>
    /// Both details belong to job E71 of company C000071 and product P1 at status 9999; only the
    /// document number and phone differ.
    /// </summary>
    private static JobTaskDetail Detail(string documentNo, string phone) => new()
    {
        EtaxNo = "E71", DocumentNo = documentNo, DocumentType = "388", ConversationId = "CV-" + documentNo, CompanyCode = "C000071", ProductCode = "P1",
        TemplateNo = "T1", SmstelNo = phone, StatusId = 9999, DateCreated = new DateTime(2026, 3, 5), DateDocument = new DateTime(2026, 3, 5)
    };

    /// <summary>
    /// Ids start at 7201, so these configurations get keys of their own in the shared database.
    /// </summary>
    private static WebhookConfiguration Webhook(int id, string url, string events) => new() { Id = 7200 + id, CompanyCode = "C000072", WebhookUrl = url, EventsJson = events };
}
