/*
 * Report groupings with explicit consecutive values from Site at zero to PageDomain at 20.
 */
using System.ComponentModel.DataAnnotations;

namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    public enum AvailableGlimpseReportType
    {
        /// <summary>
        /// Site holds zero, so an unset report type reads as Site.
        /// </summary>
        Site = 0,
        Pages = 1,
        Continent = 2,
        Country = 3,
        Region = 4,
        City = 5,
        ASN = 6,
        ISP = 7,
        Company = 8,
        Browser = 9,
        OS = 10,
        Resolution = 11,
        Devices = 12,
        Tracepoint = 13,
        Domain = 14,
        Request = 15,
        Screen = 16,        
        Provider = 17,  
        Zones = 18,
        Ajax = 19,
        PageDomain = 20
    }
}
