using AutoMapper;
using valdaRia.Delivery.Domain.Models.TOne;

namespace valdaRia.Delivery.Data.Configuration;

/// <summary>
/// Maps of the data layer. DocOneFile to itself makes a detached copy of a stored file record.
/// </summary>
public class DeliveryDataMapperProfile : Profile
{
    public DeliveryDataMapperProfile()
    {
        CreateMap<DocOneFile, DocOneFile>();
    }
}
