/*
 * Byte-sized service types with implicit values 0–20 in declaration order, ending with Monitoring
 * at 20, so a member inserted mid-list shifts every later stored value.
 */
namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    public enum AvailableInternetServiceType : byte
    {
        None,
        IaasAndPaas,
        CDN,
        DNS,
        ISP,
        Saas,
        UCaas,
        SECaas,
        MarketingTechnologies,
        SocialMedia,
        Demo,
        Media,
        Ecommerce,
        Travel,
        StackMapCustomService,
        AIaas,
        StackMapPrimaryDomain,
        APIAndDeveloper,
        News,
        Finance,
        Monitoring,
    }
}
