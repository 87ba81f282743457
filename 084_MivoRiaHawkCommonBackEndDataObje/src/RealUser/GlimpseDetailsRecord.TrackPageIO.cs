/*
 * Splits a web page-view record into a primary part and a continuation. The continuation is
 * wrapped in a new details record that carries over the identity fields (monitor type, IP, sonar
 * location, geo data, user and session) and gets a derived timestamp. Returns null when there is
 * no web record or when nothing is split off.
 */
using System;
using MivoRia.Common.Core.IO;
using MivoRia.Hawk.Common.BackEndDataObjects.RealUser;

namespace MivoRia.Hawk.Common.BackEndDataObjects.RealUser;

public partial class GlimpseDetailsRecord
{

    #region Public Methods

    public GlimpseDetailsRecord SplitRecordIntoPrimaryAndContinuation()
    {
        if (_webRecord == null)
        {
             return null;
        }

        var continuationWebRecord = _webRecord.SplitRecordIntoPrimaryAndContinuation();
        if (continuationWebRecord == null)
        {
            return null;
        }
        else
        {
            var continuationGlimpseRecord = new GlimpseDetailsRecord();
            continuationGlimpseRecord._monitorType = _monitorType;
            continuationGlimpseRecord._userIPAddress = _userIPAddress;
            continuationGlimpseRecord._sonarLocationId = _sonarLocationId;
            if (_geographyIpRangeData != null)
                continuationGlimpseRecord._geographyIpRangeData = new GlimpseGeographyIpRangeFlyweight(_geographyIpRangeData);

            // UserId, SesssionId are specified in web records, so adding incase we need most deduped record.
            continuationGlimpseRecord._userId = _userId;
            continuationGlimpseRecord._sessionId = _sessionId;
            continuationGlimpseRecord._webRecord = continuationWebRecord;
            // Sets the back-link so the new child resolves its owner, as
            // CreateInstanceForMonitorType does for other records.
            continuationWebRecord.DetailsRecord = continuationGlimpseRecord;

            // An unset timestamp stays MinValue. Otherwise the continuation is offset by
            // ExitToEntryMSec, or by 2000 ms when that is absent. For example, 12:00:00.000 plus
            // 350 ms gives 12:00:00.350.
            if (_timestampUtc != DateTime.MinValue)
            {
                if (continuationWebRecord.ExitToEntryMSec.HasValue)
                    continuationGlimpseRecord._timestampUtc = _timestampUtc.AddMilliseconds(continuationWebRecord.ExitToEntryMSec.Value);
                else
                    continuationGlimpseRecord._timestampUtc = _timestampUtc.AddMilliseconds(2000);
            }

            return continuationGlimpseRecord;
        }

    }

    #endregion
}
