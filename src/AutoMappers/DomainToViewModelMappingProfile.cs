/*
 * Declares the AutoMapper maps between the delivery domain models and their view models. The
 * profile's constructor registers every map, and the profile has to be added to a mapper
 * configuration before any of these maps can be used. Most members are copied by matching names.
 * The explicit rules rename fields, leave some destination members unmapped, or derive values from
 * the source.
 */
using AutoMapper;
using valdaRia.Delivery.Domain.Models.TOne;
using valdaRia.Delivery.Domain.ViewModels;
using System;

using TKSLibrary;
using valdaRia.Delivery.Domain.Models.DocSign;
using valdaRia.Delivery.Domain.ViewModels.DocSign;
using valdaRia.Core.Domain.ViewModels;
using valdaRia.Domain.Core.Models;
using valdaRia.Domain.Core.ViewModels;

namespace valdaRia.Delivery.Application.AutoMappers
{
    internal class DomainToViewModelMappingProfile : Profile
    {
        public DomainToViewModelMappingProfile()
        {
            CreateMap<EDocTask, EDocTaskViewModel>();
            // EmailQty counts the non-empty addresses: a set EmailAddress1 and an empty
            // EmailAddress2 give 1 + 0 = 1, and two null addresses give 0. IsCompleted, SendTypeId
            // and PrintDeliveryTypeId always get false or 0, whatever the source holds.
            CreateMap<EDocTaskDetailViewModel, EDocTaskDetail>()
                .ForMember(dest => dest.IsCompleted,
                           opt => opt.MapFrom(src => false))
                .ForMember(dest => dest.EmailQty,
                           opt => opt.MapFrom(src => (string.IsNullOrEmpty(src.EmailAddress1) ? 0 : 1) + (string.IsNullOrEmpty(src.EmailAddress2) ? 0 : 1)))
                .ForMember(dest => dest.SendTypeId,
                           opt => opt.MapFrom(src => 0))
                .ForMember(dest => dest.PrintDeliveryTypeId,
                           opt => opt.MapFrom(src => 0));
            CreateMap<EDocTaskDetailViewModel, EDocTaskDetailOption>();

            // The source's ConversationId becomes DocumentNo, and its DocumentNo becomes
            // AccountNo. FileName is also built from ConversationId, so "ABC" gives "ABC.pdf". A
            // null or empty BuyerName becomes "Anonymous". Ignored members keep their default
            // values.
            CreateMap<JobTaskDetail, EDocTaskDetailViewModel>()
                .ForMember(dest => dest.TelephoneNumber,
                           opt => opt.MapFrom(src => src.SmstelNo))
                .ForMember(dest => dest.AccountNo,
                           opt => opt.MapFrom(src => src.DocumentNo))
                .ForMember(dest => dest.DocumentNo,
                           opt => opt.MapFrom(src => src.ConversationId))
                .ForMember(dest => dest.AccountName,
                           opt => opt.MapFrom(src => string.IsNullOrEmpty(src.BuyerName) ? "Anonymous" : src.BuyerName))
                .ForMember(dest => dest.FileName,
                           opt => opt.MapFrom(src => $"{src.ConversationId}.pdf"))
                .ForMember(dest => dest.ProductName,
                           opt => opt.Ignore())
                .ForMember(dest => dest.DocumentName,
                           opt => opt.Ignore())
                .ForMember(dest => dest.DocumentCreationDate,
                           opt => opt.MapFrom(src => src.DateDocument.ToString("d MMM yyyy", CultureInfoHelper.CultureInfoEN)))
                .ForMember(dest => dest.DateTraded,
                           opt => opt.MapFrom(src => src.DateDocument))
                .ForMember(dest => dest.Custom,
                           opt => opt.Ignore())
                ;

            // DateModified and DateCompleted are ignored, so this map never fills them.
            CreateMap<JobTaskDetail, EmailDeliveryReport>()
                .ForMember(m => m.DateModified,
                           opt => opt.Ignore())
                .ForMember(m => m.DateCompleted,
                           opt => opt.Ignore());
            CreateMap<JobTaskDetail, SmsdeliveryReport>()
                .ForMember(m => m.DateModified,
                           opt => opt.Ignore())
                .ForMember(m => m.DateCompleted,
                           opt => opt.Ignore());

            
            CreateMap<JobTaskDetail, JobTaskDetailForRdDelivery>();


            // The status uses a strict comparison with DateTime.Today, so a certificate whose
            // DateExpired is today, or any time earlier today, gets หมดอายุ. StatusDescription
            // applies the same test and returns the member's name as text. The source Id becomes
            // ApplicationId.
            CreateMap<Certificate, CertificateViewModel>()
                .ForMember(m => m.CompanyCode,
                           opt => opt.MapFrom(src => src.CustomerGroup))
                .ForMember(m => m.ApplicationId,
                           opt => opt.MapFrom(src => src.Id))
                .ForMember(m => m.statusId,
                           opt => opt.MapFrom(src => (src.DateExpired > DateTime.Today ? (int)CertificateStatus.ใช้งาน : (int)CertificateStatus.หมดอายุ)))
                .ForMember(m => m.StatusDescription,
                           opt => opt.MapFrom(src => (src.DateExpired > DateTime.Today ? "ใช้งาน" : "หมดอายุ")));
        }
    }
}
