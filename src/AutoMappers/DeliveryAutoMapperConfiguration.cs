/*
 * Supplies the delivery AutoMapper profiles as a new list on each call, holding the
 * domain-to-view-model profile and the delivery data profile.
 */
using AutoMapper;
using System.Collections.Generic;
using valdaRia.Delivery.Data.Configuration;

namespace valdaRia.Delivery.Application.AutoMappers
{
    public static class DeliveryAutoMapperConfiguration
    {
        public static List<Profile> RegisterMappings()
        {
            return new List<Profile>
            {
                new DomainToViewModelMappingProfile(),
                new DeliveryDataMapperProfile()
            };
        }
    }
}
