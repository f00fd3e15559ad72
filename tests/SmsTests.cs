/*
 * Checks the SMS path from gateway to stored report. ISmsMktService sends texts and fetches
 * delivery reports; ISmsService.SendMessage sends and records a report on the document server;
 * UpdateSmsResult later polls pending reports and closes them. Credits per message length are
 * checked by calling the private CheckCreditMessage directly.
 */
using System.Reflection;
using System.Runtime.CompilerServices;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using StandIns;
using valdaRia.Delivery.Application.Services;
using valdaRia.Delivery.Domain.Interfaces;
using valdaRia.Delivery.Domain.Models.SmsMkt;
using valdaRia.Domain.Core.Models;
using Xunit;

namespace valdaRia.Delivery.Tests;

[Collection("Delivery")]
public class SmsTests(DeliveryFixture fixture)
{
    [Fact]
    public async Task Gateway_sends_a_message_and_reports_its_delivery()
    {
        using var scope = fixture.Scope();
        var gateway = scope.ServiceProvider.GetRequiredService<ISmsMktService>();

        var sent = await gateway.SendMessageAsync(new SmsMktSendMessage { Message = "Your tax invoice is ready", Phone = "0811111110", Sender = "VALDARIA" });
        // The TransactionId from the send is the key for the delivery report lookup; an unknown id
        // gives an unsuccessful answer.
        var report = await gateway.GetDeliveryReportAsync(sent.Result.TransactionId);

        Assert.True(sent.IsSuccess);
        Assert.Equal(1, sent.Result.UsedCredit);
        Assert.True(report.IsSuccess);
        Assert.Equal(("0811111110", SmsMktDeliveryStatus.Delivered), (Assert.Single(report.Result).Phone, report.Result[0].Status));
        Assert.False((await gateway.GetDeliveryReportAsync("unknown")).IsSuccess);
    }

    [Fact]
    public void Gateway_is_disabled_unless_endpoint_key_and_secret_are_all_set()
    {
        var factory = fixture.Services.GetRequiredService<IHttpClientFactory>();
        // Builds the gateway straight from options so each case changes one setting. A whitespace
        // endpoint, an empty key or a null secret each leaves it disabled.
        bool Enabled(string endpoint, string key, string secret) =>
            new SmsMktService(factory, Options.Create(new SmsMktSettings { ApiEndpoint = endpoint, ApiKey = key, ApiSecret = secret })).IsEnabled;

        Assert.True(Enabled("http://127.0.0.1/", "k", "s"));
        Assert.False(Enabled(" ", "k", "s"));
        Assert.False(Enabled("http://127.0.0.1/", "", "s"));
        Assert.False(Enabled("http://127.0.0.1/", "k", null));
    }

    [Fact]
    public async Task SendMessage_stores_the_report_of_the_sent_message_on_the_document_api()
    {
        using var scope = fixture.Scope();

        Assert.NotNull(await scope.ServiceProvider.GetRequiredService<ISmsService>()
            .SendMessage(true, "JO-SMS-1", "INV-1", "CONV-1", "0811111111", "VALDARIA", new string('a', 161)));

        var report = fixture.Server<ToneServer>().SmsReports.Single(it => it.JobOrderNo == "JO-SMS-1");
        Assert.Equal(("INV-1", "CONV-1", "0811111111", 2, "valdaRiaSystem"), (report.AccountNo, report.DocumentNo, report.TelNo, report.Credit, report.SentBy));
        Assert.NotEmpty(report.TransactionId);
        // IsSuccess stays null until the delivery report is polled.
        Assert.Null(report.IsSuccess);
    }

    [Fact]
    public async Task SendMessage_records_each_failure_with_its_text_no_transaction_and_no_credit()
    {
        using (var scope = fixture.Scope())
        {
            var sms = scope.ServiceProvider.GetRequiredService<ISmsService>();
            // Three failures in call order: phone 12 with the first argument false, phone 12345
            // with it true, and below, a valid phone through a gateway disabled by an empty API
            // key.
            await sms.SendMessage(false, "JO-SMS-2", "INV-2", "CONV-2", "12", "VALDARIA", "text");
            await sms.SendMessage(true, "JO-SMS-2", "INV-3", "CONV-3", "12345", "VALDARIA", "text");
        }
        await using (var disabled = fixture.BuildProvider(services => services.Configure<SmsMktSettings>(settings => settings.ApiKey = "")))
        using (var scope = disabled.CreateScope())
        {
            await scope.ServiceProvider.GetRequiredService<ISmsService>().SendMessage(true, "JO-SMS-2", "INV-4", "CONV-4", "0811111112", "VALDARIA", "text");
        }

        var reports = fixture.Server<ToneServer>().SmsReports.Where(it => it.JobOrderNo == "JO-SMS-2").ToList();
        // Each failure has its own result text in call order, and each records no success, an
        // empty transaction id and zero credit.
        Assert.Equal(new[] { "หมายเลขโทรศัพท์ไม่ถูกต้อง", "Invalid phone number", "เชื่อมต่อไม่สำเร็จ" }, reports.Select(it => it.Result));
        Assert.All(reports, it => Assert.Equal((false, "", 0), (it.IsSuccess, it.TransactionId, it.Credit)));
        // The disabled gateway never reached the SMS server for its phone.
        Assert.DoesNotContain(fixture.Server<SmsMktServer>().Messages, it => it.Phone == "0811111112");
    }

    /// <summary>
    /// The cases mark the limits. For English letters, 160 cost one credit, 1377 nine and 1378 ten.
    /// For Thai letters, 70 cost one, 71 two, 603 nine and 604 ten. One Thai letter after 70
    /// English ones makes the 71-character message cost two, as under the Thai limits.
    /// </summary>
    [Theory]
    [InlineData(160, 0, 1)]
    [InlineData(1377, 0, 9)]
    [InlineData(1378, 0, 10)]
    [InlineData(0, 70, 1)]
    [InlineData(0, 71, 2)]
    [InlineData(0, 603, 9)]
    [InlineData(0, 604, 10)]
    [InlineData(70, 1, 2)]
    public void Credits_follow_the_english_and_thai_message_lengths(int englishLength, int thaiLength, int credits)
    {
        // CheckCreditMessage is private, so it is called by reflection on an object made without
        // running the constructor. This works only while the method reads no field the constructor
        // sets.
        var checkCredit = typeof(SmsService).GetMethod("CheckCreditMessage", BindingFlags.NonPublic | BindingFlags.Instance)!;
        var service = RuntimeHelpers.GetUninitializedObject(typeof(SmsService));

        Assert.Equal(credits, checkCredit.Invoke(service, [new string('a', englishLength) + new string('ก', thaiLength)]));
    }

    [Fact]
    public async Task UpdateSmsResult_gives_delivered_and_undeliverable_reports_and_rows_their_result_and_polls_pending_ones_again()
    {
        using var scope = fixture.Scope();
        var sms = scope.ServiceProvider.GetRequiredService<ISmsService>();
        var phones = new[] { "0811111113", "0800000001", "0800000002" };
        foreach (var phone in phones)
        {
            // Each phone gets a database row at status 1 before its message is sent;
            // UpdateSmsResult later updates these rows.
            await fixture.SeedAsync(new SmsdeliveryReport { JobOrderNo = "JO-POLL", AccountNo = "INV-" + phone, DocumentNo = "CONV-" + phone, TelNo = phone, StatusId = 1 });
            await sms.SendMessage(true, "JO-POLL", "INV-" + phone, "CONV-" + phone, phone, "VALDARIA", "Your tax invoice is ready");
        }

        // Two of the three messages get a final delivery report and count in the result; the third
        // number stays pending.
        Assert.Equal(2, await sms.UpdateSmsResult());

        var reports = fixture.Server<ToneServer>().SmsReports.Where(it => it.JobOrderNo == "JO-POLL").ToDictionary(it => it.TelNo);
        Assert.Equal((true, "ถึงมือถือแล้ว"), (reports["0811111113"].IsSuccess, reports["0811111113"].Result));
        Assert.Equal((false, "ไม่ถึงมือถือ"), (reports["0800000002"].IsSuccess, reports["0800000002"].Result));
        Assert.Null(reports["0800000001"].IsSuccess);
        Assert.Equal("0800000001", Assert.Single(await sms.GetReportIncomplete(), it => it.JobOrderNo == "JO-POLL").TelNo);
        // AsNoTracking reads the rows from the database rather than from entities this scope's
        // context may already track.
        var rows = await scope.ServiceProvider.GetRequiredService<ValdaRiaDbContext>().SmsdeliveryReports.AsNoTracking().Where(it => it.JobOrderNo == "JO-POLL").ToDictionaryAsync(it => it.TelNo);
        Assert.Equal((9999, true, "ถึงมือถือแล้ว"), (rows["0811111113"].StatusId, rows["0811111113"].IsSuccess, rows["0811111113"].Result));
        Assert.Equal((9999, false), (rows["0800000002"].StatusId, rows["0800000002"].IsSuccess));
        Assert.Equal(1, rows["0800000001"].StatusId);
    }
}
