/*
 * Storage and feature bits for a site package, each a power of two so a package combines them with
 * OR. Display attributes supply localized names looked up in LocalizedStrings.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    [Flags]
    public enum AvailableGlimpseSitePackageBitFlags
    {
        None = 0,
        /// <summary>
        /// With ResourceType set, Name is read as a static LocalizedStrings property key, here Asn.
        /// </summary>
        [Display(Name = "Asn", ResourceType = typeof(LocalizedStrings))]
        AsnStorage = 1,
        [Display(Name = "City", ResourceType = typeof(LocalizedStrings))]
        CityStorage = 2,
        [Display(Name = "ISP", ResourceType = typeof(LocalizedStrings))]
        IspStorage = 4,
        [Display(Name = "PageUrl", ResourceType = typeof(LocalizedStrings))]
        PageUrlStorage = 8,
        [Display(Name = "Tracepoint", ResourceType = typeof(LocalizedStrings))]
        TracepointStorage = 16,
        [Display(Name = "Domain", ResourceType = typeof(LocalizedStrings))]
        DomainStorage = 32,
        /// <summary>
        /// The shown name comes from the Company key, not from the member name OrganizationStorage.
        /// </summary>
        [Display(Name = "Company", ResourceType = typeof(LocalizedStrings))]
        OrganizationStorage = 64,
        [Display(Name = "OutageAnalyzer", ResourceType = typeof(LocalizedStrings))]
        OutageAnalyzer = 128,
        [Display(Name = "Provider", ResourceType = typeof(LocalizedStrings))]
        ProviderStorage = 256,
        AjaxStorage = 512,
        CrossClientPageViews = 1024

    }
}
