/*
 * Checks that reading a second JSON record into the same request object drops the URL taken from
 * the first record, even after URL adjustments run for a site that keeps URL parameters.
 */
using MivoRia.Common.Core.IO;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.BackEndDataObjects.RealUser;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using Xunit;

namespace BackEnd.Tests;

public class GlimpseMobileRequestDataTests
{
    [Fact]
    public void A_reused_request_keeps_no_url_of_the_record_read_before()
    {
        var request = new GlimpseMobileRequestData();
        request.Read(JsonObject.ParseJson("{\"rf\":\"http://www.example.com/a?b=1\"}"));
        // This record has no "rf" key, so any URL still present would be left over from the
        // earlier read.
        request.Read(JsonObject.ParseJson("{\"rd\":120}"));

        request.ApplyInsightSetUrlAdjustments(new FeederGlimpseSite { GlimpseSiteFlags = (int)AvailableGlimpseSiteBitFlags.KeepUrlParameters }, null);

        Assert.Null(request.Url);
    }
}
