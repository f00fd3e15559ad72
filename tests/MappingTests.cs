/*
 * Checks the AutoMapper profiles from DeliveryAutoMapperConfiguration.RegisterMappings on three
 * maps: a job task detail to its view model, that view model back to a task detail, and a
 * certificate to its view model. Each test builds its own mapper through CreateMapper, so no
 * mapper is shared between tests.
 */
using System.Globalization;
using AutoMapper;
using valdaRia.Delivery.Application.AutoMappers;
using valdaRia.Delivery.Domain.Models.DocSign;
using valdaRia.Delivery.Domain.Models.TOne;
using valdaRia.Delivery.Domain.ViewModels;
using valdaRia.Delivery.Domain.ViewModels.DocSign;
using valdaRia.Domain.Core.Models;
using Xunit;

namespace valdaRia.Delivery.Tests;

public class MappingTests
{
    private static IMapper CreateMapper()
    {
        var configuration = new MapperConfiguration(cfg => cfg.AddProfiles(DeliveryAutoMapperConfiguration.RegisterMappings()));
        // CompileMappings builds all maps up front, so a map that cannot compile fails here rather
        // than at its first Map call.
        configuration.CompileMappings();
        return configuration.CreateMapper();
    }

    [Fact]
    public void JobTaskDetail_maps_to_task_detail_view_model_with_english_date_and_anonymous_buyer()
    {
        var mapper = CreateMapper();
        var culture = CultureInfo.CurrentCulture;
        // Under th-TH the default calendar is Buddhist, so the English date expected below holds
        // only if the mapping does not format with the current culture. The finally block puts the
        // earlier culture back for later tests.
        CultureInfo.CurrentCulture = new CultureInfo("th-TH");
        try
        {
            var viewModel = mapper.Map<EDocTaskDetailViewModel>(new JobTaskDetail
            {
                DocumentNo = "INV001",
                ConversationId = "CONV001",
                BuyerName = "",
                SmstelNo = "0812345678",
                DateDocument = new DateTime(2024, 3, 5, 14, 0, 0)
            });

            // An empty BuyerName becomes Anonymous, while a non-empty one, as in the last
            // assertion, is copied as it is.
            Assert.Equal("Anonymous", viewModel.AccountName);
            Assert.Equal("INV001", viewModel.AccountNo);
            // DocumentNo and FileName both come from the ConversationId, FileName with .pdf
            // appended, while the source DocumentNo lands in AccountNo.
            Assert.Equal("CONV001", viewModel.DocumentNo);
            Assert.Equal("CONV001.pdf", viewModel.FileName);
            Assert.Equal("0812345678", viewModel.TelephoneNumber);
            Assert.Equal("5 Mar 2024", viewModel.DocumentCreationDate);
            Assert.Equal(new DateTime(2024, 3, 5, 14, 0, 0), viewModel.DateTraded);
            Assert.Equal("Buyer", mapper.Map<EDocTaskDetailViewModel>(new JobTaskDetail { BuyerName = "Buyer" }).AccountName);
        }
        finally
        {
            CultureInfo.CurrentCulture = culture;
        }
    }

    [Fact]
    public void Task_detail_view_model_maps_to_new_incomplete_detail_counting_addresses()
    {
        var detail = CreateMapper().Map<EDocTaskDetail>(new EDocTaskDetailViewModel { AccountNo = "A1", DocumentNo = "D1", EmailAddress1 = "a@x", EmailAddress2 = null });

        // With one address null, EmailQty counts one; the next line counts two when both are set.
        // The new detail starts incomplete, with zero send and print delivery type ids.
        Assert.Equal(("A1", "D1", 1, false, 0, 0), (detail.AccountNo, detail.DocumentNo, detail.EmailQty, detail.IsCompleted, detail.SendTypeId, detail.PrintDeliveryTypeId));
        Assert.Equal(2, CreateMapper().Map<EDocTaskDetail>(new EDocTaskDetailViewModel { EmailAddress1 = "a@x", EmailAddress2 = "b@x" }).EmailQty);
    }

    [Fact]
    public void Certificate_expiring_today_maps_as_expired_and_a_later_one_as_active()
    {
        var mapper = CreateMapper();

        // A certificate expiring today already counts as expired (status 3), and one expiring
        // tomorrow as active (status 4), each with its own Thai description.
        var expired = mapper.Map<CertificateViewModel>(new Certificate { Id = 7, CustomerGroup = "C01", DateExpired = DateTime.Today });
        var active = mapper.Map<CertificateViewModel>(new Certificate { Id = 8, CustomerGroup = "C01", DateExpired = DateTime.Today.AddDays(1) });

        Assert.Equal(("C01", 7, 3, "หมดอายุ"), (expired.CompanyCode, expired.ApplicationId, expired.statusId, expired.StatusDescription));
        Assert.Equal((4, "ใช้งาน"), (active.statusId, active.StatusDescription));
    }
}
