/*
 * Fills a PingData from a DNS result dictionary using three keyed values, each applied only when
 * its key is present: a comma-separated round-trip list, an error code looked up in the ping error
 * table, and a duration. An unreadable round-trip list makes the whole conversion return null
 * instead of a partly filled object.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using AutoMapper;
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.PingMapper;
using MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.Utilities;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;

namespace MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.DnsMapper.TypeConverters
{
    /// <summary>
    /// A <see cref="ITypeConverter{TSource,TDestination}"/> that uses the given source dictionary to construct a destination <see cref="PingData"/>.
    /// </summary>
    /// <inheritdoc />
    internal class DnsPingsToPingDataConverter : ITypeConverter<IReadOnlyDictionary<string, object>, PingData>
    {
        #region ITypeConverter
        /// <summary>
        /// <inheritdoc />
        /// </summary>
        public PingData Convert(IReadOnlyDictionary<string, object> source, PingData destination, ResolutionContext context)
        {
            if (source == null)
            {
                return null;
            }

            // Reuses a destination supplied by the mapper and creates one only when none was
            // given.
            destination ??= new PingData();

            if (source.TryGetValue("cp-dns.results.server.ping.round-trip-times", out string rttListObj))
            {
                var rttList = ParseRoundTripTimes(rttListObj);
                // Null here means the list was empty or held an entry that was neither a number
                // nor "null". The whole result is then dropped, even a destination that was passed
                // in.
                if (rttList == null)
                {
                    return null;
                }

                destination.ListRoundTripTimes = rttList;
            }

            // The code is trimmed before the lookup; a code missing from the table leaves
            // FailureStatus as it was.
            if (source.TryGetValue("cp-dns.results.server.ping.error-code", out string pingErrorCodeObj) &&
                PingMapperConstants.PingErrorsTable.TryGetValue(pingErrorCodeObj.Trim(), out var pingErrorCode))
            {
                destination.FailureStatus = pingErrorCode;
            }

            if (source.TryGetValue("cp-dns.results.server.ping.duration.ms", out double pingDuration))
            {
                destination.SpanMSec = (int)new Milliseconds(pingDuration);
            }

            return destination;
        }
        #endregion

        #region Private
        /// <summary>
        /// Splits on commas, trimming entries and skipping blank ones, and keeps one slot per
        /// entry. "null" in any letter case becomes a null slot, and numbers parsed with the
        /// invariant culture are converted to whole milliseconds. For example, "12, null, 30" gives
        /// three entries with the middle one null, while "12, x" or ", ," gives null.
        /// </summary>
        private List<int?> ParseRoundTripTimes(string rttList)
        {
            List<int?> result = new ();
            string[] rawList = rttList.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);

            if (rawList.Length == 0)
            {
                return null;
            }

            foreach (string item in rawList)
            {
                if (item.Equals("null", StringComparison.OrdinalIgnoreCase))
                {
                    result.Add(null);
                }
                else if (double.TryParse(item, NumberStyles.Float, CultureInfo.InvariantCulture, out var valueInMs))
                {
                    result.Add((int)new Milliseconds(valueInMs));
                }
                else
                {
                    result = null;
                    break;
                }
            }

            return result;
        }
        #endregion
    }
}
