/*
 * Site types numbered one to eight; zero matches no member. Most carry Display names resolved
 * through LocalizedStrings.
 */
using System.ComponentModel.DataAnnotations;

namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    public enum AvailableGlimpseSiteType
    {
        [Display(Name = "Web", ResourceType = typeof(LocalizedStrings))]
        Web = 1,
        [Display(Name = "Mobile", ResourceType = typeof(LocalizedStrings))]
        Mobile = 2,
        APM = 3,
        [Display(Name = "WebOmni", ResourceType = typeof(LocalizedStrings))]
        WebOmni = 4,
        [Display(Name = "MobileOmni", ResourceType = typeof(LocalizedStrings))]
        MobileOmni = 5,
        Desktop = 6,
        /// <summary>
        /// Flex is shown under the Generic resource key, so its displayed name does not follow the
        /// member name.
        /// </summary>
        [Display(Name = "Generic", ResourceType = typeof(LocalizedStrings))]
        Flex = 7,
        FlexEvent = 8
    }
}
