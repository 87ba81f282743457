/*
 * Pricing models numbered from 1 in declaration order. No member is 0, the value of an unset
 * field, and Display attributes label four members.
 */
using System.ComponentModel.DataAnnotations;

namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    public enum AvailablePricingModels
    {
        PricingModel2015 = 1,
        [Display(Name = "Reserved Features")]
        PricingModel2023ReservedFeatures,
        PricingModel2016Hybrid,
        PricingModelPrivanexFrance,
        [Display(Name = "On Demand Features")]
        PricingModel2023OnDemandFeatures,
        PricingModel2023Light75,
        PricingModel2023Light50,
        PricingModel2023CloudDiscount,
        [Display(Name = "Reserved Features V2")]
        PricingModel2023_1_ReservedFeatures,
        [Display(Name = "On Demand Features V2")]
        PricingModel2023_1_OnDemandFeatures,
    }
}
