/*
 * Enumerates light custom report levels. No member has an explicit value, so each value is its
 * position, from Test at 0 through GlimpseProductRawSampled at 22. Inserting a member shifts every
 * later value by one.
 */
using System.ComponentModel.DataAnnotations;

namespace MivoRia.Hawk.Common.Interfaces.DataObjects {
    public enum AvailableLightCustomReportLevel {
        Test,
        HostCollection,
        ContentZone,
        GlimpseSite,
        GlimpseSiteRaw,
        Request,
        RecentErrors,
        BenchmarkIndex,
        GlimpseMobileRequest,
        GlimpseMobileRequestRaw,
        GlimpseMobileScreen,
        GlimpseMobileScreenRaw,
        GlimpseRawSampled,
        GlimpseMobileRequestRawSampled,
        GlimpseMobileScreenRawSampled,
        GlimpseDataView,
        GlimpseFlex,
        GlimpseFlexRaw,
        GlimpseFlexRawSampled,
        GlimpseErrors,
        GlimpseErrorsSampled,
        GlimpseProductRaw,
        GlimpseProductRawSampled,
    }
}
