/*
 * Pricing model identifiers numbered 1 to 8; no member has the value 0, so an uninitialised value
 * matches none of them.
 */
namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    public enum AvailablePricingModels
    {
        PricingModel2015 = 1,
        PricingModel2016 = 2,
        PricingModel2016Hybrid = 3,
        PricingModelPrivanexFrance = 4,
        PricingModel2018 = 5,
        PricingModel2018Light75 = 6,
        PricingModel2018Light50 = 7,
        PricingModel2018Light30 = 8,
    }
}
