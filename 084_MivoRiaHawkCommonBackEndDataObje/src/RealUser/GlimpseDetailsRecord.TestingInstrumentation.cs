/*
 * Forwards test-only parsing and aggregation calls, plus the trie and debug-info readers, to the
 * wrapped web record. Every body goes through a null check on _webRecord, so each call does
 * nothing for records that hold no web record, such as synthetic monitor types.
 */
using System;
using MivoRia.Common.Core.IO;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;

namespace MivoRia.Hawk.Common.BackEndDataObjects.RealUser;

public partial class GlimpseDetailsRecord
{
    #region Public Methods

    public void ParseTrieForTesting(JsonObject json, FeederGlimpseSite site)
    {
        // ParseTrie yields null when there is no web record, and the aggregation step then does
        // nothing, so the pair is a no-op for non-web records.
        AggregateGlimpseRequests(ParseTrie(json), site);
    }

    public void ParseWaterfallForTesting(JsonObject json, FeederGlimpseSite site = null)
    {
        _webRecord?.ParseWaterfallForTesting(json, site);
    }

    public void AggregateOtherForTesting(bool relativeZone, bool randomizeOther = false, bool relativeProduct = false)
    {
        _webRecord?.AggregateOtherForTesting(relativeZone, randomizeOther, relativeProduct);
    }

    public void ReadTrie(JsonObject input, string userAgent, FeederGlimpseSite site = null, bool readWaterfall = false, Action<Exception> logExceptionHandler = null)
    {
        _webRecord?.ReadTrie(input, userAgent, site, readWaterfall, logExceptionHandler);
    }
    public void ReadDebugInfo(JsonObject input)
    {
        _webRecord?.ReadDebugInfo(input);
    }

    #endregion
}
