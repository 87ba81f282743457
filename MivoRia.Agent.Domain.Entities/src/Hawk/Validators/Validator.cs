/*
 * Range-checks the agent's data contracts. There is one public Validate overload per contract
 * interface, on a class that holds no fields and implements IValidator. Each overload reads its
 * argument's properties top to bottom and throws ArgumentOutOfRangeException on the first value
 * outside its bounds. Container overloads call Validate on each element of their lists and
 * dictionaries, so one call on a top-level contract walks the whole nested tree. No exception is
 * caught here, so the first failure anywhere in that tree ends the whole call and reaches the
 * caller unchanged. The argument itself is not null-checked: every overload except the empty
 * IIResultsData one reads a property first, so a null argument throws NullReferenceException.
 */
using System;
using MivoRia.Agent.Domain.Entities.Hawk.Interfaces;

namespace MivoRia.Agent.Domain.Entities.Hawk.Validators
{
    /// <summary>
    /// Holds range and length checks for the data contracts the agent exchanges. Each Validate
    /// overload checks its fields in a fixed order and throws on the first one that breaks a limit,
    /// so a record with several bad fields reports only the earliest. Nothing is collected or
    /// corrected: a call either returns with the object untouched or throws.
    /// </summary>
    public class Validator : IValidator
    {
        /// <summary>
        /// Only VersionBaseSN is checked here. Zero passes, and so does any value up to
        /// byte.MaxValue (255).
        /// </summary>
        public void Validate(IBaseSyntheticNodeTestResultsData value)
        {
            // The != 0 guard keeps zero out of the lower test. With byte.MinValue at 0, only a
            // negative value can trip this test, if the field's type can hold one.
            if (value.VersionBaseSN != 0 && value.VersionBaseSN < byte.MinValue)
            {
                // nameof gives the bare member name "VersionBaseSN", and byte.MinValue is appended
                // as the digit 0. The single-string constructor of ArgumentOutOfRangeException
                // takes its argument as the parameter name, so "VersionBaseSN < 0" lands in
                // ParamName and is shown inside the standard out-of-range message. Every other
                // throw in this class builds its text the same way.
                throw new ArgumentOutOfRangeException(nameof(value.VersionBaseSN) + " < " + byte.MinValue);
            }

            // Only the upper bound can reject a value. 256 throws with "VersionBaseSN > byte.max".
            if (value.VersionBaseSN > byte.MaxValue)
            {
                // Throwing leaves the method at once, and nothing in this class catches it. A
                // caller that validated a parent contract sees this exception exactly as thrown,
                // with no mention of which parent or list element held the bad value.
                throw new ArgumentOutOfRangeException(nameof(value.VersionBaseSN) + " > byte.max");
            }
        }
        /// <summary>
        /// Checks the start time and version of one waterfall entry. A zero start time passes
        /// without either bound being tested.
        /// </summary>
        public void Validate(IBaseWaterfallMetric value)
        {
            // The start time is bounded only by the int limits, so any value from -2147483648 to
            // 2147483647 passes. Unlike Version below, both StartTimeMSec tests carry the zero
            // guard.
            if (value.StartTimeMSec != 0 && value.StartTimeMSec < int.MinValue)
            {
                // The int bounds go into the text as the words "int.min" and "int.max", not as
                // numbers. Byte and ushort minimums are printed as digits.
                throw new ArgumentOutOfRangeException(nameof(value.StartTimeMSec) + " < int.min");
            }

            // 2147483647 passes. 2147483648 is the first value this test rejects, if the field can
            // hold it.
            if (value.StartTimeMSec != 0 && value.StartTimeMSec > int.MaxValue)
            {
                // StartTimeMSec is checked before Version. A waterfall entry with both out of
                // range reports only the start time.
                throw new ArgumentOutOfRangeException(nameof(value.StartTimeMSec) + " > int.max");
            }

            // Zero passes. Any nonzero version goes through both byte bounds.
            if (value.Version != 0 && value.Version < byte.MinValue)
            {
                // byte.MinValue is concatenated as 0, so the text reads "Version < 0". The same
                // pair of Version tests recurs in many overloads below, and each copy has to be
                // edited on its own if the version range changes.
                throw new ArgumentOutOfRangeException(nameof(value.Version) + " < " + byte.MinValue);
            }

            // 255 is the largest version that passes, and 256 throws.
            if (value.Version > byte.MaxValue)
            {
                // The text reads "Version > byte.max". The bound is named, not printed as 255.
                throw new ArgumentOutOfRangeException(nameof(value.Version) + " > byte.max");
            }
        }
        /// <summary>
        /// Checks the counters of one zone. Each counter has its own width: connections and request
        /// failures are byte-sized (0..255), JS errors and requests are short-sized (up to 32767),
        /// and response bytes are int-sized. If a counter type changes, its pair of checks has to
        /// change with it.
        /// </summary>
        public void Validate(IBaseZoneData value)
        {
            // Zone fields are checked in this sequence: CountConnections, CountJsErrors,
            // CountRequestFailures, CountRequests, CountResponseBytes, ErrorCode, ImpactTimeMSec,
            // StartToEndTimeMSec, Version. With several bad fields, the earliest in that sequence
            // is the one reported.
            if (value.CountConnections != 0 && value.CountConnections < byte.MinValue)
            {
                // The text reads "CountConnections < 0". Only a negative count can reach here,
                // because zero is guarded out and the lower bound is 0.
                throw new ArgumentOutOfRangeException(nameof(value.CountConnections) + " < " + byte.MinValue);
            }

            // 256 connections throws. This cap is separate from the short-sized cap on
            // CountRequests below.
            if (value.CountConnections > byte.MaxValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.CountConnections) + " > byte.max");
            }

            // JS errors are bounded by short, not byte, so the lower limit is -32768. A count of
            // -1 therefore passes both tests, and only a value below -32768 throws "CountJsErrors
            // < short.min".
            if (value.CountJsErrors != 0 && value.CountJsErrors < short.MinValue)
            {
                // The short bounds appear in the text as words, so the exception reads
                // "CountJsErrors < short.min".
                throw new ArgumentOutOfRangeException(nameof(value.CountJsErrors) + " < short.min");
            }

            // The upper bound is short.MaxValue, 32767. 32768 JS errors throws.
            if (value.CountJsErrors > short.MaxValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.CountJsErrors) + " > short.max");
            }

            // Request failures use byte bounds with a lower limit of 0, so here a negative value
            // is caught. CountJsErrors above accepts negatives.
            if (value.CountRequestFailures != 0 && value.CountRequestFailures < byte.MinValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.CountRequestFailures) + " < " + byte.MinValue);
            }

            // Request failures are capped at 255 even though requests may go up to 32767.
            if (value.CountRequestFailures > byte.MaxValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.CountRequestFailures) + " > byte.max");
            }

            // CountRequests accepts the full short range: -32768 passes, and -32769 throws
            // "CountRequests < short.min".
            if (value.CountRequests != 0 && value.CountRequests < short.MinValue)
            {
                // The text reads "CountRequests < short.min". The other short-bounded fields in
                // this class use the same wording.
                throw new ArgumentOutOfRangeException(nameof(value.CountRequests) + " < short.min");
            }

            // 32768 requests throws. No check ties this count to CountRequestFailures.
            if (value.CountRequests > short.MaxValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.CountRequests) + " > short.max");
            }

            // CountResponseBytes has no lower limit above int.MinValue. A response size of 0 skips
            // both tests, and any value inside the int range passes.
            if (value.CountResponseBytes != 0 && value.CountResponseBytes < int.MinValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.CountResponseBytes) + " < int.min");
            }

            // 2147483647 bytes passes. 2147483648 throws "CountResponseBytes > int.max", if the
            // field can hold it.
            if (value.CountResponseBytes != 0 && value.CountResponseBytes > int.MaxValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.CountResponseBytes) + " > int.max");
            }

            // A null ErrorCode skips both of its checks, so an absent code is always accepted.
            if (value.ErrorCode.HasValue && value.ErrorCode.Value != 0 && value.ErrorCode.Value < ushort.MinValue)
            {
                // HasValue comes first because reading .Value on an empty Nullable throws
                // InvalidOperationException. The && operator stops before that read when the code
                // is null.
                throw new ArgumentOutOfRangeException(nameof(value.ErrorCode) + " < " + ushort.MinValue);
            }

            // A present code above ushort.MaxValue (65535) throws. 65535 itself passes.
            if (value.ErrorCode.HasValue && value.ErrorCode.Value > ushort.MaxValue)
            {
                // The upper test keeps the HasValue guard but drops the != 0 guard. A present zero
                // still passes, because 0 is not above 65535.
                throw new ArgumentOutOfRangeException(nameof(value.ErrorCode) + " > ushort.max");
            }

            // A null ImpactTimeMSec skips both of its checks, as does a present value of zero.
            if (value.ImpactTimeMSec.HasValue && value.ImpactTimeMSec.Value != 0 && value.ImpactTimeMSec.Value < int.MinValue)
            {
                // ImpactTimeMSec comes after ErrorCode. A zone with a bad error code and a bad
                // impact time reports only the error code.
                throw new ArgumentOutOfRangeException(nameof(value.ImpactTimeMSec) + " < int.min");
            }

            // Both ImpactTimeMSec tests carry the HasValue and != 0 guards, so a present zero
            // never reaches either comparison.
            if (value.ImpactTimeMSec.HasValue && value.ImpactTimeMSec.Value != 0 && value.ImpactTimeMSec.Value > int.MaxValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.ImpactTimeMSec) + " > int.max");
            }

            // StartToEndTimeMSec is bounded on its own. No check compares it with ImpactTimeMSec
            // or with the zone's counters.
            if (value.StartToEndTimeMSec != 0 && value.StartToEndTimeMSec < int.MinValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.StartToEndTimeMSec) + " < int.min");
            }

            if (value.StartToEndTimeMSec != 0 && value.StartToEndTimeMSec > int.MaxValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.StartToEndTimeMSec) + " > int.max");
            }

            // Same version rule as every other contract here: 0..255.
            if (value.Version != 0 && value.Version < byte.MinValue)
            {
                // Version is the last zone field read. It is reported only when every counter,
                // code and time before it has passed.
                throw new ArgumentOutOfRangeException(nameof(value.Version) + " < " + byte.MinValue);
            }

            if (value.Version > byte.MaxValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.Version) + " > byte.max");
            }
        }
        /// <summary>
        /// Checks the division id and then each global variable in the list. Because of that order,
        /// a bad division id is reported before any bad variable.
        /// </summary>
        public void Validate(IDivisionGlobalVariableDataContract value)
        {
            // DivisionId gets int bounds with zero exempt, so a division id of 0 passes here. The
            // IFeederFileReference overload rejects a DivisionId of 0.
            if (value.DivisionId != 0 && value.DivisionId < int.MinValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.DivisionId) + " < int.min");
            }

            if (value.DivisionId != 0 && value.DivisionId > int.MaxValue)
            {
                // A division id above int.MaxValue throws before any variable in the list is
                // looked at.
                throw new ArgumentOutOfRangeException(nameof(value.DivisionId) + " > int.max");
            }

            // A null list is accepted. An empty list runs no checks.
            if (value.GlobalVariables != null)
            {
                // Each element goes to the IGlobalVariableDataContract overload, and the first
                // failing element stops the loop.
                foreach (var i in value.GlobalVariables)
                {
                    // The element is passed by its static type, and overload resolution picks the
                    // target at compile time. An exception from one variable ends the loop, so
                    // later variables are never checked. The text names only the field, not the
                    // list position.
                    Validate(i);
                }
            }
        }
        /// <summary>
        /// Checks one DNS trace and, in the middle of its scalar checks, every level it contains.
        /// Host length and the flag range are tested before the levels, and span and version after
        /// them.
        /// </summary>
        public void Validate(IDnsTraceData value)
        {
            // The client subnet mask is held to byte range, 0..255.
            if (value.ClientSubnetMask != 0 && value.ClientSubnetMask < byte.MinValue)
            {
                // ClientSubnetMask is the first field read for a trace. It is therefore reported
                // ahead of every other problem in the trace, including problems deep inside its
                // levels and groups.
                throw new ArgumentOutOfRangeException(nameof(value.ClientSubnetMask) + " < " + byte.MinValue);
            }

            if (value.ClientSubnetMask > byte.MaxValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.ClientSubnetMask) + " > byte.max");
            }

            // Error codes are compared after a cast to byte, so the check sees the code's value as
            // a byte.
            if (value.DirectInnerResolveErrorCode != 0 && (byte) value.DirectInnerResolveErrorCode < 0)
            {
                // The literal 0 is concatenated here instead of a named constant, so the text
                // reads "DirectInnerResolveErrorCode < 0".
                throw new ArgumentOutOfRangeException(nameof(value.DirectInnerResolveErrorCode) + " < " + 0);
            }

            // The bound is 255 after the byte cast.
            if ((byte) value.DirectInnerResolveErrorCode > 255)
            {
                // Like every other throw here, this one ends the method. The resolve time, flags,
                // host, levels, span and version of this trace are then never checked.
                throw new ArgumentOutOfRangeException(nameof(value.DirectInnerResolveErrorCode) + " > " + 255);
            }

            // A null resolve time is accepted. A present time must fit ushort: 65535 passes and
            // 65536 throws.
            if (value.DirectInnerResolveTimeMSec.HasValue && value.DirectInnerResolveTimeMSec.Value != 0 && value.DirectInnerResolveTimeMSec.Value < ushort.MinValue)
            {
                // For a present value, the lower test can only fire on a nonzero value below
                // ushort.MinValue, 0. The text then reads "DirectInnerResolveTimeMSec < 0".
                throw new ArgumentOutOfRangeException(nameof(value.DirectInnerResolveTimeMSec) + " < " + ushort.MinValue);
            }

            if (value.DirectInnerResolveTimeMSec.HasValue && value.DirectInnerResolveTimeMSec.Value > ushort.MaxValue)
            {
                // The upper test drops the != 0 guard. A present zero still passes, because zero
                // is never above 65535.
                throw new ArgumentOutOfRangeException(nameof(value.DirectInnerResolveTimeMSec) + " > ushort.max");
            }

            // The trace's own ErrorCode is checked after the direct inner resolve fields. A bad
            // inner resolve code or time is reported before a bad outer code.
            if (value.ErrorCode != 0 && (byte) value.ErrorCode < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(value.ErrorCode) + " < " + 0);
            }

            if ((byte) value.ErrorCode > 255)
            {
                // The text carries the literal bound, "ErrorCode > 255". Byte-range fields
                // elsewhere say "byte.max".
                throw new ArgumentOutOfRangeException(nameof(value.ErrorCode) + " > " + 255);
            }

            // Flags are compared as int. Combined values from 0 to 15 pass, so 15 passes and 16
            // throws.
            if (value.Flags != 0 && (int) value.Flags < 0)
            {
                // Flags are cast to int before both comparisons. For example, a combined value of
                // 1 | 2 | 8 = 11 passes both tests. A negative result of the cast throws "Flags <
                // 0".
                throw new ArgumentOutOfRangeException(nameof(value.Flags) + " < " + 0);
            }

            // 16 or above throws. With four low bits, any combination of them is allowed.
            if ((int) value.Flags > 15)
            {
                // The text reads "Flags > 15". Flags are checked before Host, so an out-of-range
                // flag hides an oversized host name.
                throw new ArgumentOutOfRangeException(nameof(value.Flags) + " > " + 15);
            }

            // A null Host counts as length 0 and passes. A Host of 256 characters throws.
            if ((value.Host?.Length ?? 0) > byte.MaxValue)
            {
                // For a string, Length counts UTF-16 code units. A character outside the Basic
                // Multilingual Plane therefore counts as two toward the 255 limit.
                throw new ArgumentOutOfRangeException(nameof(value.Host) + " > byte.max");
            }

            // Levels are checked after Host and before SpanMSec. A null list is accepted.
            if (value.ListLevels != null)
            {
                // Levels are visited in the list's own order. With two bad levels, the earlier one
                // is reported and the later one is never reached.
                foreach (var i in value.ListLevels)
                {
                    // Each level's own Validate walks its groups, and each group walks its items
                    // and stats. A failure at any depth comes back through this call unchanged.
                    Validate(i);
                }
            }

            // SpanMSec is read only after every level, group, item and stats entry has passed. A
            // bad span is therefore hidden by any nested problem.
            if (value.SpanMSec != 0 && value.SpanMSec < int.MinValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.SpanMSec) + " < int.min");
            }

            // A span of 2147483647 ms passes. Larger values throw "SpanMSec > int.max", if the
            // field can hold them.
            if (value.SpanMSec != 0 && value.SpanMSec > int.MaxValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.SpanMSec) + " > int.max");
            }

            // Version closes the trace checks. A trace fails here only when all of its scalars and
            // nested levels have passed.
            if (value.Version != 0 && value.Version < byte.MinValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.Version) + " < " + byte.MinValue);
            }

            // 256 throws "Version > byte.max". 255 is the last value accepted.
            if (value.Version > byte.MaxValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.Version) + " > byte.max");
            }
        }
        /// <summary>
        /// Checks one trace level: index, then every group in it, then query type and version.
        /// </summary>
        public void Validate(IDnsTraceDataLevel value)
        {
            // Index is held to byte range, so a trace has at most 256 distinct level indexes
            // (0..255).
            if (value.Index != 0 && value.Index < byte.MinValue)
            {
                // A level index of 0 skips the lower test. Nothing here checks that indexes are
                // unique or ascending across the ListLevels of one trace.
                throw new ArgumentOutOfRangeException(nameof(value.Index) + " < " + byte.MinValue);
            }

            if (value.Index > byte.MaxValue)
            {
                // 256 throws "Index > byte.max". The index is checked before the groups, so a bad
                // index hides every group problem on the level.
                throw new ArgumentOutOfRangeException(nameof(value.Index) + " > byte.max");
            }

            // Groups are checked before QueryType. A bad group therefore hides a bad query type on
            // the same level.
            if (value.ListGroups != null)
            {
                // Each group is validated in full, items and then stats, before this level's
                // QueryType is looked at.
                foreach (var i in value.ListGroups)
                {
                    // The first failing group ends the loop, and later groups on the same level
                    // are skipped.
                    Validate(i);
                }
            }

            // The query type is compared as int. The accepted range is 0..32769 inclusive.
            if (value.QueryType != 0 && (int) value.QueryType < 0)
            {
                // The literal 0 goes into the text, "QueryType < 0". A zero query type skips this
                // test.
                throw new ArgumentOutOfRangeException(nameof(value.QueryType) + " < " + 0);
            }

            // 32769 passes and 32770 throws. The same cap applies to DnsType and DnsQueryTypeId
            // elsewhere in this class, so those checks have to change together.
            if ((int) value.QueryType > 32769)
            {
                // The limit is written as a literal, so the text reads "QueryType > 32769". The
                // same number appears as a separate literal in each DNS type check, with no shared
                // constant.
                throw new ArgumentOutOfRangeException(nameof(value.QueryType) + " > " + 32769);
            }

            // Version is checked last for a level, after its groups and QueryType.
            if (value.Version != 0 && value.Version < byte.MinValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.Version) + " < " + byte.MinValue);
            }

            if (value.Version > byte.MaxValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.Version) + " > byte.max");
            }
        }
        /// <summary>
        /// A group has no scalar checks of its own except Version. Items are checked first, then
        /// stats.
        /// </summary>
        public void Validate(IDnsTraceDataLevelGroup value)
        {
            // Each item goes to the IDnsTraceDataLevelGroupItem overload. A null list is skipped.
            if (value.ListItems != null)
            {
                // Items are walked before stats, so a bad item hides a bad stats entry in the same
                // group.
                foreach (var i in value.ListItems)
                {
                    // The first failing item ends the loop. Later items, every stats entry and
                    // this group's Version go unchecked.
                    Validate(i);
                }
            }

            // Each stats entry goes to the IDnsTraceDataLevelGroupStats overload. A null list is
            // skipped.
            if (value.ListStats != null)
            {
                // Stats entries are reached only after every item in ListItems has passed.
                foreach (var i in value.ListStats)
                {
                    // A failing stats entry ends the loop before this group's Version is read.
                    Validate(i);
                }
            }

            // Version is the group's only scalar check and comes after both lists. A group with
            // bad items never has its version tested.
            if (value.Version != 0 && value.Version < byte.MinValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.Version) + " < " + byte.MinValue);
            }

            if (value.Version > byte.MaxValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.Version) + " > byte.max");
            }
        }
        /// <summary>
        /// Checks one record in a trace group: class, type, text lengths, resolve details, TTL and
        /// version.
        /// </summary>
        public void Validate(IDnsTraceDataLevelGroupItem value)
        {
            // The DNS class is compared as int. The range is 0..255.
            if (value.DnsClass != 0 && (int) value.DnsClass < 0)
            {
                // DnsClass is the first field of a record, so a bad class is reported before its
                // type, strings, resolve fields or TTL. The literal 0 gives the text "DnsClass <
                // 0".
                throw new ArgumentOutOfRangeException(nameof(value.DnsClass) + " < " + 0);
            }

            if ((int) value.DnsClass > 255)
            {
                // The text reads "DnsClass > 255". The same class range is written out again in
                // the answer and query record overloads.
                throw new ArgumentOutOfRangeException(nameof(value.DnsClass) + " > " + 255);
            }

            // The DNS type uses the same 0..32769 range as QueryType.
            if (value.DnsType != 0 && (int) value.DnsType < 0)
            {
                // A DnsType of 28, for example, passes both tests. Only a negative result of the
                // int cast or a value above 32769 is rejected.
                throw new ArgumentOutOfRangeException(nameof(value.DnsType) + " < " + 0);
            }

            if ((int) value.DnsType > 32769)
            {
                throw new ArgumentOutOfRangeException(nameof(value.DnsType) + " > " + 32769);
            }

            // A null Info passes. Info of 256 or more characters throws.
            if ((value.Info?.Length ?? 0) > byte.MaxValue)
            {
                // A 255-character Info passes. 256 characters throw "Info > byte.max" before the
                // inner resolve code is looked at.
                throw new ArgumentOutOfRangeException(nameof(value.Info) + " > byte.max");
            }

            // The inner resolve error code is cast to byte before both comparisons.
            if (value.InnerResolveErrorCode != 0 && (byte) value.InnerResolveErrorCode < 0)
            {
                // The text reads "InnerResolveErrorCode < 0". A zero code skips this test.
                throw new ArgumentOutOfRangeException(nameof(value.InnerResolveErrorCode) + " < " + 0);
            }

            if ((byte) value.InnerResolveErrorCode > 255)
            {
                // The literal 255 is used as the bound, so the text reads "InnerResolveErrorCode >
                // 255".
                throw new ArgumentOutOfRangeException(nameof(value.InnerResolveErrorCode) + " > " + 255);
            }

            // A null inner resolve time skips both of its checks. A present value must be at most
            // 65535.
            if (value.InnerResolveTimeMSec.HasValue && value.InnerResolveTimeMSec.Value != 0 && value.InnerResolveTimeMSec.Value < ushort.MinValue)
            {
                // With ushort.MinValue at 0, only a present negative value can fail here, with
                // text "InnerResolveTimeMSec < 0".
                throw new ArgumentOutOfRangeException(nameof(value.InnerResolveTimeMSec) + " < " + ushort.MinValue);
            }

            if (value.InnerResolveTimeMSec.HasValue && value.InnerResolveTimeMSec.Value > ushort.MaxValue)
            {
                // A present time of 65536 throws "InnerResolveTimeMSec > ushort.max". A null time
                // never reaches this test.
                throw new ArgumentOutOfRangeException(nameof(value.InnerResolveTimeMSec) + " > ushort.max");
            }

            // Name is capped at 255 characters. A null Name passes.
            if ((value.Name?.Length ?? 0) > byte.MaxValue)
            {
                // Name comes after the resolve fields. A record with a 300-character name and a
                // bad resolve time reports only the resolve time.
                throw new ArgumentOutOfRangeException(nameof(value.Name) + " > byte.max");
            }

            // TTL is compared against uint bounds, 0..4294967295.
            if (value.TTL != 0 && value.TTL < uint.MinValue)
            {
                // A TTL of 0 skips the lower test. Since uint.MinValue is 0, only a negative TTL
                // can fail it, with text "TTL < 0".
                throw new ArgumentOutOfRangeException(nameof(value.TTL) + " < " + uint.MinValue);
            }

            if (value.TTL > uint.MaxValue)
            {
                // 4294967295 passes. 4294967296 throws "TTL > uint.max", if the field can hold it.
                throw new ArgumentOutOfRangeException(nameof(value.TTL) + " > uint.max");
            }

            // Version is checked last for a group item.
            if (value.Version != 0 && value.Version < byte.MinValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.Version) + " < " + byte.MinValue);
            }

            if (value.Version > byte.MaxValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.Version) + " > byte.max");
            }
        }
        /// <summary>
        /// Checks the stats for one lookup. Three string limits differ: ErrorMessage, ServerAddress
        /// and ServerAddressInput allow 255 characters, while NameServerId and ServerHostNameBind
        /// allow only 64.
        /// </summary>
        public void Validate(IDnsTraceDataLevelGroupStats value)
        {
            // A DNSSEC time of zero passes without either bound being tested.
            if (value.DnssecTimeMSec != 0 && value.DnssecTimeMSec < int.MinValue)
            {
                // DnssecTimeMSec is bounded only by the int limits. A negative time such as -5
                // passes, because -5 is not below int.MinValue.
                throw new ArgumentOutOfRangeException(nameof(value.DnssecTimeMSec) + " < int.min");
            }

            if (value.DnssecTimeMSec != 0 && value.DnssecTimeMSec > int.MaxValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.DnssecTimeMSec) + " > int.max");
            }

            if ((value.ErrorMessage?.Length ?? 0) > byte.MaxValue)
            {
                // ErrorMessage is measured, not read. 255 characters pass and 256 throw
                // "ErrorMessage > byte.max".
                throw new ArgumentOutOfRangeException(nameof(value.ErrorMessage) + " > byte.max");
            }

            if (value.LookupTimeMSec != 0 && value.LookupTimeMSec < int.MinValue)
            {
                // LookupTimeMSec follows the same int rule as DnssecTimeMSec and is checked after
                // the error message. A long message therefore hides a bad lookup time.
                throw new ArgumentOutOfRangeException(nameof(value.LookupTimeMSec) + " < int.min");
            }

            if (value.LookupTimeMSec != 0 && value.LookupTimeMSec > int.MaxValue)
            {
                // The text reads "LookupTimeMSec > int.max" when the time exceeds 2147483647.
                throw new ArgumentOutOfRangeException(nameof(value.LookupTimeMSec) + " > int.max");
            }

            // NameServerId is capped at 64 characters, not 255. A 65-character id throws.
            if ((value.NameServerId?.Length ?? 0) > 64)
            {
                // The text carries the numeric cap, "NameServerId > 64". A 64-character id passes.
                throw new ArgumentOutOfRangeException(nameof(value.NameServerId) + " > " + 64);
            }

            // A null ReturnCode skips both of its checks. A present code is compared as int
            // against 0..255.
            if (value.ReturnCode.HasValue && value.ReturnCode.Value != 0 && (int) value.ReturnCode.Value < 0)
            {
                // ReturnCode is compared by its int value. A present code of 0 skips this test and
                // passes the upper one.
                throw new ArgumentOutOfRangeException(nameof(value.ReturnCode) + " < " + 0);
            }

            if (value.ReturnCode.HasValue && (int) value.ReturnCode.Value > 255)
            {
                // A present code of 256 throws "ReturnCode > 255". A null code never reaches this
                // test.
                throw new ArgumentOutOfRangeException(nameof(value.ReturnCode) + " > " + 255);
            }

            if ((value.ServerAddress?.Length ?? 0) > byte.MaxValue)
            {
                // ServerAddress and ServerAddressInput are measured separately. Each may be 255
                // characters, and a long ServerAddress is reported before a long input.
                throw new ArgumentOutOfRangeException(nameof(value.ServerAddress) + " > byte.max");
            }

            if ((value.ServerAddressInput?.Length ?? 0) > byte.MaxValue)
            {
                // The text reads "ServerAddressInput > byte.max" for an input of 256 characters or
                // more.
                throw new ArgumentOutOfRangeException(nameof(value.ServerAddressInput) + " > byte.max");
            }

            // ServerHostNameBind uses the same 64-character cap as NameServerId.
            if ((value.ServerHostNameBind?.Length ?? 0) > 64)
            {
                // The text reads "ServerHostNameBind > 64". The bind name is checked after both
                // address strings.
                throw new ArgumentOutOfRangeException(nameof(value.ServerHostNameBind) + " > " + 64);
            }

            // The server port is compared against ushort bounds. Port 65535 passes.
            if (value.ServerPort != 0 && value.ServerPort < ushort.MinValue)
            {
                // The lower ushort bound is 0, so the text would read "ServerPort < 0". A port of
                // 0 is guarded out.
                throw new ArgumentOutOfRangeException(nameof(value.ServerPort) + " < " + ushort.MinValue);
            }

            if (value.ServerPort > ushort.MaxValue)
            {
                // The text names "ushort.max". A port of 65536 is the first value that throws.
                throw new ArgumentOutOfRangeException(nameof(value.ServerPort) + " > ushort.max");
            }

            // Version is the last field checked on a stats entry.
            if (value.Version != 0 && value.Version < byte.MinValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.Version) + " < " + byte.MinValue);
            }

            if (value.Version > byte.MaxValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.Version) + " > byte.max");
            }
        }
        /// <summary>
        /// Checks a response's additional, answer and authority records in that order, then its
        /// version. All three lists hold the same answer-record type.
        /// </summary>
        public void Validate(IDnsTraceResponseData value)
        {
            // Additionals are checked first, so a bad additional record is reported before a bad
            // answer record.
            if (value.ListAdditionals != null)
            {
                // Each list is walked to its end before the next one starts.
                foreach (var i in value.ListAdditionals)
                {
                    // The first failing additional record ends the whole response check. Answers,
                    // authorities and Version are then never looked at.
                    Validate(i);
                }
            }

            if (value.ListAnswers != null)
            {
                // Answers come second. Reaching an exception here means every additional record
                // passed.
                foreach (var i in value.ListAnswers)
                {
                    // A bad answer record leaves the authorities and the response's Version
                    // unchecked.
                    Validate(i);
                }
            }

            if (value.ListAuthorities != null)
            {
                // Authorities are the last list, checked only after every additional and answer
                // record passed.
                foreach (var i in value.ListAuthorities)
                {
                    // A failing authority record ends the loop before Version.
                    Validate(i);
                }
            }

            // Version is read only after all three record lists have passed.
            if (value.Version != 0 && value.Version < byte.MinValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.Version) + " < " + byte.MinValue);
            }

            if (value.Version > byte.MaxValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.Version) + " > byte.max");
            }
        }
        /// <summary>
        /// Checks one answer record. Its class, type and TTL ranges are the same as for trace group
        /// items, but it has no resolve-time fields.
        /// </summary>
        public void Validate(IDnsTraceResponseRecordAnswer value)
        {
            // The class, type, Info, Name and TTL limits here are written out separately from the
            // group item overload. Editing one overload does not change the other.
            if (value.DnsClass != 0 && (int) value.DnsClass < 0)
            {
                // The literal 0 goes into the text, "DnsClass < 0".
                throw new ArgumentOutOfRangeException(nameof(value.DnsClass) + " < " + 0);
            }

            // Class above 255 throws.
            if ((int) value.DnsClass > 255)
            {
                // The text reads "DnsClass > 255". A class of 255 passes.
                throw new ArgumentOutOfRangeException(nameof(value.DnsClass) + " > " + 255);
            }

            if (value.DnsType != 0 && (int) value.DnsType < 0)
            {
                // A zero type skips this test. A negative result of the int cast throws "DnsType <
                // 0".
                throw new ArgumentOutOfRangeException(nameof(value.DnsType) + " < " + 0);
            }

            // Type above 32769 throws, the same cap as the other DNS type fields.
            if ((int) value.DnsType > 32769)
            {
                // The text reads "DnsType > 32769". An answer of type 32770 fails here.
                throw new ArgumentOutOfRangeException(nameof(value.DnsType) + " > " + 32769);
            }

            // Info and Name each allow up to 255 characters, and null counts as length 0.
            if ((value.Info?.Length ?? 0) > byte.MaxValue)
            {
                // Info is checked before Name. With both over 255 characters, the text names Info.
                throw new ArgumentOutOfRangeException(nameof(value.Info) + " > byte.max");
            }

            if ((value.Name?.Length ?? 0) > byte.MaxValue)
            {
                // The text reads "Name > byte.max" for a 256-character name.
                throw new ArgumentOutOfRangeException(nameof(value.Name) + " > byte.max");
            }

            // TTL uses the full uint range.
            if (value.TTL != 0 && value.TTL < uint.MinValue)
            {
                // A TTL of 0 skips this test. Because uint.MinValue is 0, only a negative TTL can
                // fail it.
                throw new ArgumentOutOfRangeException(nameof(value.TTL) + " < " + uint.MinValue);
            }

            if (value.TTL > uint.MaxValue)
            {
                // 4294967296 or more throws "TTL > uint.max", if the field can hold it.
                throw new ArgumentOutOfRangeException(nameof(value.TTL) + " > uint.max");
            }

            // Version closes the answer record checks.
            if (value.Version != 0 && value.Version < byte.MinValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.Version) + " < " + byte.MinValue);
            }

            if (value.Version > byte.MaxValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.Version) + " > byte.max");
            }
        }
        /// <summary>
        /// A query record carries only class, type and version. There are no strings to measure.
        /// </summary>
        public void Validate(IDnsTraceResponseRecordQuery value)
        {
            // A zero class skips this test. A negative result of the int cast throws "DnsClass <
            // 0".
            if (value.DnsClass != 0 && (int) value.DnsClass < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(value.DnsClass) + " < " + 0);
            }

            // A query record with class 256 fails here, before its type is looked at.
            if ((int) value.DnsClass > 255)
            {
                throw new ArgumentOutOfRangeException(nameof(value.DnsClass) + " > " + 255);
            }

            // A zero type skips this test. A negative result of the int cast throws "DnsType < 0".
            if (value.DnsType != 0 && (int) value.DnsType < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(value.DnsType) + " < " + 0);
            }

            // DnsType 32769 passes and 32770 throws "DnsType > 32769".
            if ((int) value.DnsType > 32769)
            {
                throw new ArgumentOutOfRangeException(nameof(value.DnsType) + " > " + 32769);
            }

            // Version is the last of the query record's three checks.
            if (value.Version != 0 && value.Version < byte.MinValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.Version) + " < " + byte.MinValue);
            }

            if (value.Version > byte.MaxValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.Version) + " > byte.max");
            }
        }
        /// <summary>
        /// Checks one alert group item. AlertGroupId and Id must both be at least 1, so a zero id
        /// is rejected here, unlike most ids in this class where zero is exempt.
        /// </summary>
        public void Validate(IFeederAlertGroupItem value)
        {
            // A zero or negative AlertGroupId throws with "AlertGroupId < 1".
            if (value.AlertGroupId < 1)
            {
                // The text carries the literal, "AlertGroupId < 1". AlertGroupId is the first
                // field read on an alert item, so a zero group id hides every other problem on it.
                throw new ArgumentOutOfRangeException(nameof(value.AlertGroupId) + " < " + 1);
            }

            // Together with the test above, the accepted range is 1..2147483647. Any positive int
            // id passes.
            if (value.AlertGroupId > int.MaxValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.AlertGroupId) + " > int.max");
            }

            // The bit flags are compared as int. The accepted range is 0..4094.
            if (value.AlertGroupItemBitFlags != 0 && (int) value.AlertGroupItemBitFlags < 0)
            {
                // A zero flags value, meaning no flags, skips this test. A negative result of the
                // int cast throws "AlertGroupItemBitFlags < 0".
                throw new ArgumentOutOfRangeException(nameof(value.AlertGroupItemBitFlags) + " < " + 0);
            }

            // 4094 passes and 4095 throws.
            if ((int) value.AlertGroupItemBitFlags > 4094)
            {
                // The text reads "AlertGroupItemBitFlags > 4094".
                throw new ArgumentOutOfRangeException(nameof(value.AlertGroupItemBitFlags) + " > " + 4094);
            }

            // Both subtype ids are cast to ushort before comparison. Each is accepted in the range
            // 0..257.
            if (value.AlertSubtypeId != 0 && (ushort) value.AlertSubtypeId < 0)
            {
                // The literal 0 gives the text "AlertSubtypeId < 0". A zero subtype skips this
                // test.
                throw new ArgumentOutOfRangeException(nameof(value.AlertSubtypeId) + " < " + 0);
            }

            // 257 passes and 258 throws. The same bound is applied to AlertSubtypeIdOld below.
            if ((ushort) value.AlertSubtypeId > 257)
            {
                // The text reads "AlertSubtypeId > 257".
                throw new ArgumentOutOfRangeException(nameof(value.AlertSubtypeId) + " > " + 257);
            }

            // AlertSubtypeIdOld is checked after AlertSubtypeId. The two ids are never compared
            // with each other.
            if (value.AlertSubtypeIdOld != 0 && (ushort) value.AlertSubtypeIdOld < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(value.AlertSubtypeIdOld) + " < " + 0);
            }

            // A present old subtype of 258 throws "AlertSubtypeIdOld > 257".
            if ((ushort) value.AlertSubtypeIdOld > 257)
            {
                throw new ArgumentOutOfRangeException(nameof(value.AlertSubtypeIdOld) + " > " + 257);
            }

            // The trigger level id must be 0, 1 or 2.
            if (value.AlertTriggerLevelId != 0 && (int) value.AlertTriggerLevelId < 0)
            {
                // The literal 0 gives the text "AlertTriggerLevelId < 0". A level of 0 skips this
                // test.
                throw new ArgumentOutOfRangeException(nameof(value.AlertTriggerLevelId) + " < " + 0);
            }

            if ((int) value.AlertTriggerLevelId > 2)
            {
                // A trigger level of 3 throws "AlertTriggerLevelId > 2".
                throw new ArgumentOutOfRangeException(nameof(value.AlertTriggerLevelId) + " > " + 2);
            }

            // The trigger type id must be in 0..3.
            if (value.AlertTriggerTypeId != 0 && (int) value.AlertTriggerTypeId < 0)
            {
                // Trigger type is checked after trigger level. A record with both out of range
                // names the level.
                throw new ArgumentOutOfRangeException(nameof(value.AlertTriggerTypeId) + " < " + 0);
            }

            if ((int) value.AlertTriggerTypeId > 3)
            {
                // A trigger type of 4 throws "AlertTriggerTypeId > 3".
                throw new ArgumentOutOfRangeException(nameof(value.AlertTriggerTypeId) + " > " + 3);
            }

            // The alert type id must be in 0..30.
            if (value.AlertTypeId != 0 && (int) value.AlertTypeId < 0)
            {
                // The alert type id is read after both trigger ids.
                throw new ArgumentOutOfRangeException(nameof(value.AlertTypeId) + " < " + 0);
            }

            if ((int) value.AlertTypeId > 30)
            {
                // An alert type of 31 throws "AlertTypeId > 30".
                throw new ArgumentOutOfRangeException(nameof(value.AlertTypeId) + " > " + 30);
            }

            // A null AnalyticsMetricTypeId is accepted. A present value must fit short, so 32768
            // throws.
            if (value.AnalyticsMetricTypeId.HasValue && value.AnalyticsMetricTypeId.Value != 0 && value.AnalyticsMetricTypeId.Value < short.MinValue)
            {
                // A present id is held to short bounds. A negative value such as -100 passes, and
                // only values below -32768 fail this test.
                throw new ArgumentOutOfRangeException(nameof(value.AnalyticsMetricTypeId) + " < short.min");
            }

            if (value.AnalyticsMetricTypeId.HasValue && value.AnalyticsMetricTypeId.Value > short.MaxValue)
            {
                // The text reads "AnalyticsMetricTypeId > short.max".
                throw new ArgumentOutOfRangeException(nameof(value.AnalyticsMetricTypeId) + " > short.max");
            }

            if (value.AssociatedObjectId != 0 && value.AssociatedObjectId < int.MinValue)
            {
                // AssociatedObjectId 0 skips both tests. Any nonzero value inside the int range
                // passes.
                throw new ArgumentOutOfRangeException(nameof(value.AssociatedObjectId) + " < int.min");
            }

            if (value.AssociatedObjectId != 0 && value.AssociatedObjectId > int.MaxValue)
            {
                // 2147483648 or more throws "AssociatedObjectId > int.max", if the field can hold
                // it.
                throw new ArgumentOutOfRangeException(nameof(value.AssociatedObjectId) + " > int.max");
            }

            // DataTypeIdForSerialization is held to byte range.
            if (value.DataTypeIdForSerialization != 0 && value.DataTypeIdForSerialization < byte.MinValue)
            {
                // Because byte.MinValue is 0, only a negative id can fail here, with text
                // "DataTypeIdForSerialization < 0".
                throw new ArgumentOutOfRangeException(nameof(value.DataTypeIdForSerialization) + " < " + byte.MinValue);
            }

            if (value.DataTypeIdForSerialization > byte.MaxValue)
            {
                // A value of 256 throws "DataTypeIdForSerialization > byte.max".
                throw new ArgumentOutOfRangeException(nameof(value.DataTypeIdForSerialization) + " > byte.max");
            }

            // DataTypeModifier is compared against float bounds. A modifier of zero skips both
            // checks.
            if (value.DataTypeModifier != 0 && value.DataTypeModifier < float.MinValue)
            {
                // float.MinValue is the most negative finite float, about -3.4e38. This is a
                // magnitude limit, not a sign check, so a modifier of -1.5 passes.
                throw new ArgumentOutOfRangeException(nameof(value.DataTypeModifier) + " < float.min");
            }

            if (value.DataTypeModifier != 0 && value.DataTypeModifier > float.MaxValue)
            {
                // Only a value above about 3.4e38 trips this test, with text "DataTypeModifier >
                // float.max".
                throw new ArgumentOutOfRangeException(nameof(value.DataTypeModifier) + " > float.max");
            }

            // DnsNameFilter is capped at 255 characters.
            if ((value.DnsNameFilter?.Length ?? 0) > byte.MaxValue)
            {
                // A 256-character filter throws "DnsNameFilter > byte.max".
                throw new ArgumentOutOfRangeException(nameof(value.DnsNameFilter) + " > byte.max");
            }

            if (value.DnsRecordTypeBitFlagsForSerialization != 0 && value.DnsRecordTypeBitFlagsForSerialization < long.MinValue)
            {
                // These flags use long bounds. Zero skips only the lower test, and any value
                // inside the long range passes.
                throw new ArgumentOutOfRangeException(nameof(value.DnsRecordTypeBitFlagsForSerialization) + " < long.min");
            }

            if (value.DnsRecordTypeBitFlagsForSerialization > long.MaxValue)
            {
                // The text reads "DnsRecordTypeBitFlagsForSerialization > long.max".
                throw new ArgumentOutOfRangeException(nameof(value.DnsRecordTypeBitFlagsForSerialization) + " > long.max");
            }

            // A null DnsRecordTypeId is accepted. A present id uses the same 0..32769 range as the
            // DNS type fields.
            if (value.DnsRecordTypeId.HasValue && value.DnsRecordTypeId.Value != 0 && (int) value.DnsRecordTypeId.Value < 0)
            {
                // A present id of 0 skips this test. A negative result of the int cast throws
                // "DnsRecordTypeId < 0".
                throw new ArgumentOutOfRangeException(nameof(value.DnsRecordTypeId) + " < " + 0);
            }

            if (value.DnsRecordTypeId.HasValue && (int) value.DnsRecordTypeId.Value > 32769)
            {
                // A present id of 32770 throws "DnsRecordTypeId > 32769".
                throw new ArgumentOutOfRangeException(nameof(value.DnsRecordTypeId) + " > " + 32769);
            }

            // A null DnsTtl skips both of its checks.
            if (value.DnsTtl.HasValue && value.DnsTtl.Value != 0 && value.DnsTtl.Value < long.MinValue)
            {
                // A present DnsTtl of 0 skips this test but still goes through the upper one,
                // which it passes.
                throw new ArgumentOutOfRangeException(nameof(value.DnsTtl) + " < long.min");
            }

            if (value.DnsTtl.HasValue && value.DnsTtl.Value > long.MaxValue)
            {
                // The upper test drops the != 0 guard. A zero TTL passes, since zero is not above
                // long.MaxValue.
                throw new ArgumentOutOfRangeException(nameof(value.DnsTtl) + " > long.max");
            }

            // EndpointNotificationTypeId must be in 0..3.
            if (value.EndpointNotificationTypeId != 0 && (int) value.EndpointNotificationTypeId < 0)
            {
                // EndpointNotificationTypeId and NotificationTypeId both allow 0..3. They sit at
                // different points in the sequence, so either can be the one reported.
                throw new ArgumentOutOfRangeException(nameof(value.EndpointNotificationTypeId) + " < " + 0);
            }

            if ((int) value.EndpointNotificationTypeId > 3)
            {
                // A value of 4 throws "EndpointNotificationTypeId > 3".
                throw new ArgumentOutOfRangeException(nameof(value.EndpointNotificationTypeId) + " > " + 3);
            }

            // FilterType must be in 0..5.
            if (value.FilterType != 0 && (int) value.FilterType < 0)
            {
                // FilterType 0 skips this test. A negative result of the int cast throws
                // "FilterType < 0".
                throw new ArgumentOutOfRangeException(nameof(value.FilterType) + " < " + 0);
            }

            if ((int) value.FilterType > 5)
            {
                // FilterType 6 throws "FilterType > 5".
                throw new ArgumentOutOfRangeException(nameof(value.FilterType) + " > " + 5);
            }

            // FilterTypeValue is capped at 255 characters.
            if ((value.FilterTypeValue?.Length ?? 0) > byte.MaxValue)
            {
                // The text reads "FilterTypeValue > byte.max" for 256 characters or more.
                throw new ArgumentOutOfRangeException(nameof(value.FilterTypeValue) + " > byte.max");
            }

            // The historical interval count must fit short, at most 32767.
            if (value.HistoricalReportTimeIntervalCount != 0 && value.HistoricalReportTimeIntervalCount < short.MinValue)
            {
                // With short bounds, interval counts from -32768 up pass this test. Zero is not
                // required to be replaced by a positive count.
                throw new ArgumentOutOfRangeException(nameof(value.HistoricalReportTimeIntervalCount) + " < short.min");
            }

            if (value.HistoricalReportTimeIntervalCount > short.MaxValue)
            {
                // An interval count of 32768 throws "HistoricalReportTimeIntervalCount >
                // short.max".
                throw new ArgumentOutOfRangeException(nameof(value.HistoricalReportTimeIntervalCount) + " > short.max");
            }

            // Id must be at least 1. Zero throws with "Id < 1".
            if (value.Id < 1)
            {
                // Id is checked after HistoricalReportTimeIntervalCount. An item with a zero Id
                // and an oversized interval count reports the interval count.
                throw new ArgumentOutOfRangeException(nameof(value.Id) + " < " + 1);
            }

            if (value.Id > int.MaxValue)
            {
                // With the test above, Id must lie in 1..2147483647.
                throw new ArgumentOutOfRangeException(nameof(value.Id) + " > int.max");
            }

            // MetricTypeId must be in 0..368.
            if (value.MetricTypeId != 0 && (int) value.MetricTypeId < 0)
            {
                // MetricTypeId 0 skips this test. A negative result of the int cast throws
                // "MetricTypeId < 0".
                throw new ArgumentOutOfRangeException(nameof(value.MetricTypeId) + " < " + 0);
            }

            if ((int) value.MetricTypeId > 368)
            {
                // MetricTypeId 369 throws "MetricTypeId > 368".
                throw new ArgumentOutOfRangeException(nameof(value.MetricTypeId) + " > " + 368);
            }

            // A nonzero MonitorTypeBitFlags must be at least 1. Zero, meaning no flags set, is
            // allowed.
            if (value.MonitorTypeBitFlags != 0 && (long)value.MonitorTypeBitFlags < 1)
            {
                // The cast to long compares the mask as a signed 64-bit number, so a negative long
                // fails here.
                throw new ArgumentOutOfRangeException(nameof(value.MonitorTypeBitFlags) + " < " + 1);
            }

            // The flag mask is capped at 17592186044415, the same cap ISyntheticNodeTest uses. Any
            // change must be made in both places.
            if ((long)value.MonitorTypeBitFlags > 17592186044415)
            {
                // 17592186044415 equals 2^44 - 1. A mask can use bits 0 through 43, and setting
                // any higher bit makes the value exceed the cap.
                throw new ArgumentOutOfRangeException(nameof(value.MonitorTypeBitFlags) + " > " + 17592186044415);
            }

            // NodeThresholdTypeId must be in 0..2.
            if (value.NodeThresholdTypeId != 0 && (int) value.NodeThresholdTypeId < 0)
            {
                // A zero type skips this test. A negative result of the int cast throws
                // "NodeThresholdTypeId < 0".
                throw new ArgumentOutOfRangeException(nameof(value.NodeThresholdTypeId) + " < " + 0);
            }

            if ((int) value.NodeThresholdTypeId > 2)
            {
                // NodeThresholdTypeId 3 throws "NodeThresholdTypeId > 2".
                throw new ArgumentOutOfRangeException(nameof(value.NodeThresholdTypeId) + " > " + 2);
            }

            // NotificationTypeId must be in 0..3.
            if (value.NotificationTypeId != 0 && (int) value.NotificationTypeId < 0)
            {
                // A zero type skips this test. A negative result of the int cast throws
                // "NotificationTypeId < 0".
                throw new ArgumentOutOfRangeException(nameof(value.NotificationTypeId) + " < " + 0);
            }

            if ((int) value.NotificationTypeId > 3)
            {
                // NotificationTypeId 4 throws "NotificationTypeId > 3".
                throw new ArgumentOutOfRangeException(nameof(value.NotificationTypeId) + " > " + 3);
            }

            // Both reminder frequencies, in minutes, must fit short, at most 32767.
            if (value.ReminderFreqMinutesCritical != 0 && value.ReminderFreqMinutesCritical < short.MinValue)
            {
                // The critical frequency is checked before the warning one. Neither has to be at
                // least 1, so 0 minutes passes both, as does any value down to -32768.
                throw new ArgumentOutOfRangeException(nameof(value.ReminderFreqMinutesCritical) + " < short.min");
            }

            if (value.ReminderFreqMinutesCritical > short.MaxValue)
            {
                // 32768 minutes throws "ReminderFreqMinutesCritical > short.max".
                throw new ArgumentOutOfRangeException(nameof(value.ReminderFreqMinutesCritical) + " > short.max");
            }

            // The warning frequency is bounded on its own. No check relates it to the critical
            // frequency.
            if (value.ReminderFreqMinutesWarning != 0 && value.ReminderFreqMinutesWarning < short.MinValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.ReminderFreqMinutesWarning) + " < short.min");
            }

            // 32768 minutes throws "ReminderFreqMinutesWarning > short.max".
            if (value.ReminderFreqMinutesWarning > short.MaxValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.ReminderFreqMinutesWarning) + " > short.max");
            }

            // ReportPriorityId must be in 0..2.
            if (value.ReportPriorityId != 0 && (int) value.ReportPriorityId < 0)
            {
                // A zero priority skips this test. A negative result of the int cast throws
                // "ReportPriorityId < 0".
                throw new ArgumentOutOfRangeException(nameof(value.ReportPriorityId) + " < " + 0);
            }

            if ((int) value.ReportPriorityId > 2)
            {
                // ReportPriorityId 3 throws "ReportPriorityId > 2".
                throw new ArgumentOutOfRangeException(nameof(value.ReportPriorityId) + " > " + 2);
            }

            // A null ReportTypeId is accepted. A present id must be in 0..42.
            if (value.ReportTypeId.HasValue && value.ReportTypeId.Value != 0 && (int) value.ReportTypeId.Value < 0)
            {
                // A present id of 0 skips this test. A present negative value throws "ReportTypeId
                // < 0".
                throw new ArgumentOutOfRangeException(nameof(value.ReportTypeId) + " < " + 0);
            }

            if (value.ReportTypeId.HasValue && (int) value.ReportTypeId.Value > 42)
            {
                // A present ReportTypeId of 43 throws "ReportTypeId > 42".
                throw new ArgumentOutOfRangeException(nameof(value.ReportTypeId) + " > " + 42);
            }

            // A null SyntheticErrorTypeBitFlags is accepted. A present value must be in 0..4095.
            if (value.SyntheticErrorTypeBitFlags.HasValue && value.SyntheticErrorTypeBitFlags.Value != 0 && (int) value.SyntheticErrorTypeBitFlags.Value < 0)
            {
                // A present zero skips this test. A present negative value after the int cast
                // throws "SyntheticErrorTypeBitFlags < 0".
                throw new ArgumentOutOfRangeException(nameof(value.SyntheticErrorTypeBitFlags) + " < " + 0);
            }

            // This upper bound is 4095, one higher than the 4094 used for AlertGroupItemBitFlags
            // above.
            if (value.SyntheticErrorTypeBitFlags.HasValue && (int) value.SyntheticErrorTypeBitFlags.Value > 4095)
            {
                // The text reads "SyntheticErrorTypeBitFlags > 4095".
                throw new ArgumentOutOfRangeException(nameof(value.SyntheticErrorTypeBitFlags) + " > " + 4095);
            }

            // Threshold and ThresholdCritical are compared against long bounds.
            if (value.Threshold != 0 && value.Threshold < long.MinValue)
            {
                // Threshold and ThresholdCritical are bounded separately. Nothing compares the
                // critical value with the plain threshold, so either may be the larger.
                throw new ArgumentOutOfRangeException(nameof(value.Threshold) + " < long.min");
            }

            if (value.Threshold > long.MaxValue)
            {
                // The upper test has no zero guard. A zero threshold passes anyway, since zero is
                // below long.MaxValue.
                throw new ArgumentOutOfRangeException(nameof(value.Threshold) + " > long.max");
            }

            if (value.ThresholdCritical != 0 && value.ThresholdCritical < long.MinValue)
            {
                // ThresholdCritical follows the same long rule and is checked after Threshold.
                throw new ArgumentOutOfRangeException(nameof(value.ThresholdCritical) + " < long.min");
            }

            if (value.ThresholdCritical > long.MaxValue)
            {
                // The text reads "ThresholdCritical > long.max".
                throw new ArgumentOutOfRangeException(nameof(value.ThresholdCritical) + " > long.max");
            }

            // A zero ThresholdPercentage skips both float checks.
            if (value.ThresholdPercentage != 0 && value.ThresholdPercentage < float.MinValue)
            {
                // The percentage uses float bounds, not 0..100. A percentage of 150 or -20 passes.
                throw new ArgumentOutOfRangeException(nameof(value.ThresholdPercentage) + " < float.min");
            }

            if (value.ThresholdPercentage != 0 && value.ThresholdPercentage > float.MaxValue)
            {
                // Only a value above about 3.4e38 trips this test.
                throw new ArgumentOutOfRangeException(nameof(value.ThresholdPercentage) + " > float.max");
            }

            if (value.ThresholdReportTimeIntervalCount != 0 && value.ThresholdReportTimeIntervalCount < short.MinValue)
            {
                // This interval count uses the same short bounds as the historical count above, so
                // values from -32768 to 32767 pass.
                throw new ArgumentOutOfRangeException(nameof(value.ThresholdReportTimeIntervalCount) + " < short.min");
            }

            if (value.ThresholdReportTimeIntervalCount > short.MaxValue)
            {
                // 32768 throws "ThresholdReportTimeIntervalCount > short.max".
                throw new ArgumentOutOfRangeException(nameof(value.ThresholdReportTimeIntervalCount) + " > short.max");
            }

            // ThresholdSeverity is held to byte range.
            if (value.ThresholdSeverity != 0 && value.ThresholdSeverity < byte.MinValue)
            {
                // Only a negative severity can fail this test, with text "ThresholdSeverity < 0".
                throw new ArgumentOutOfRangeException(nameof(value.ThresholdSeverity) + " < " + byte.MinValue);
            }

            if (value.ThresholdSeverity > byte.MaxValue)
            {
                // A severity of 256 throws "ThresholdSeverity > byte.max".
                throw new ArgumentOutOfRangeException(nameof(value.ThresholdSeverity) + " > byte.max");
            }

            // A null TriggerConsecutiveRuns skips both checks, and so does a present value of
            // zero.
            if (value.TriggerConsecutiveRuns.HasValue && value.TriggerConsecutiveRuns.Value != 0 && value.TriggerConsecutiveRuns.Value < int.MinValue)
            {
                // With int bounds, a present negative run count within the int range passes.
                throw new ArgumentOutOfRangeException(nameof(value.TriggerConsecutiveRuns) + " < int.min");
            }

            if (value.TriggerConsecutiveRuns.HasValue && value.TriggerConsecutiveRuns.Value != 0 && value.TriggerConsecutiveRuns.Value > int.MaxValue)
            {
                // The text reads "TriggerConsecutiveRuns > int.max".
                throw new ArgumentOutOfRangeException(nameof(value.TriggerConsecutiveRuns) + " > int.max");
            }

            // TriggerOperatorTypeId must be in 0..9.
            if (value.TriggerOperatorTypeId != 0 && (int) value.TriggerOperatorTypeId < 0)
            {
                // A zero operator type skips this test. A negative result of the int cast throws
                // "TriggerOperatorTypeId < 0".
                throw new ArgumentOutOfRangeException(nameof(value.TriggerOperatorTypeId) + " < " + 0);
            }

            if ((int) value.TriggerOperatorTypeId > 9)
            {
                // An operator type of 10 throws "TriggerOperatorTypeId > 9".
                throw new ArgumentOutOfRangeException(nameof(value.TriggerOperatorTypeId) + " > " + 9);
            }

            // Both range endpoints are checked on their own. Nothing here requires the start to be
            // at or below the end.
            if (value.TriggerRangeEnd.HasValue && value.TriggerRangeEnd.Value != 0 && value.TriggerRangeEnd.Value < float.MinValue)
            {
                // The range end is checked before the range start, so with both beyond float range
                // the text names TriggerRangeEnd.
                throw new ArgumentOutOfRangeException(nameof(value.TriggerRangeEnd) + " < float.min");
            }

            if (value.TriggerRangeEnd.HasValue && value.TriggerRangeEnd.Value != 0 && value.TriggerRangeEnd.Value > float.MaxValue)
            {
                // A present zero end skips both tests, the same as a null end.
                throw new ArgumentOutOfRangeException(nameof(value.TriggerRangeEnd) + " > float.max");
            }

            if (value.TriggerRangeStart.HasValue && value.TriggerRangeStart.Value != 0 && value.TriggerRangeStart.Value < float.MinValue)
            {
                // A present start value of 0 is treated like a null one and skips both tests.
                throw new ArgumentOutOfRangeException(nameof(value.TriggerRangeStart) + " < float.min");
            }

            if (value.TriggerRangeStart.HasValue && value.TriggerRangeStart.Value != 0 && value.TriggerRangeStart.Value > float.MaxValue)
            {
                // The text reads "TriggerRangeStart > float.max".
                throw new ArgumentOutOfRangeException(nameof(value.TriggerRangeStart) + " > float.max");
            }

            // The regex text is capped at 2048 characters. It is measured only, never compiled.
            if ((value.TriggerRegexMatch?.Length ?? 0) > 2048)
            {
                // A 2048-character pattern passes and 2049 throws "TriggerRegexMatch > 2048".
                throw new ArgumentOutOfRangeException(nameof(value.TriggerRegexMatch) + " > " + 2048);
            }

            if (value.Version != 0 && value.Version < byte.MinValue)
            {
                // Version is the last check on an alert item, after the regex length.
                throw new ArgumentOutOfRangeException(nameof(value.Version) + " < " + byte.MinValue);
            }

            if (value.Version > byte.MaxValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.Version) + " > byte.max");
            }
        }
        /// <summary>
        /// Checks one application version record. Build and configuration type ids must be at least
        /// 1 unless they are zero.
        /// </summary>
        public void Validate(IFeederAssociatedApplicationVersion value)
        {
            // A nonzero ApplicationBuildTypeId below 1 throws. The upper bound is 2.
            if (value.ApplicationBuildTypeId != 0 && (int) value.ApplicationBuildTypeId < 1)
            {
                // Zero is exempt and the lower bound is 1, so 0, 1 and 2 pass. A negative result
                // of the int cast throws "ApplicationBuildTypeId < 1".
                throw new ArgumentOutOfRangeException(nameof(value.ApplicationBuildTypeId) + " < " + 1);
            }

            if ((int) value.ApplicationBuildTypeId > 2)
            {
                // A build type of 3 throws "ApplicationBuildTypeId > 2".
                throw new ArgumentOutOfRangeException(nameof(value.ApplicationBuildTypeId) + " > " + 2);
            }

            // ApplicationConfigurationTypeId must be 0 or in 1..4.
            if (value.ApplicationConfigurationTypeId != 0 && (int) value.ApplicationConfigurationTypeId < 1)
            {
                // A negative configuration type throws "ApplicationConfigurationTypeId < 1".
                throw new ArgumentOutOfRangeException(nameof(value.ApplicationConfigurationTypeId) + " < " + 1);
            }

            if ((int) value.ApplicationConfigurationTypeId > 4)
            {
                // A configuration type of 5 throws "ApplicationConfigurationTypeId > 4".
                throw new ArgumentOutOfRangeException(nameof(value.ApplicationConfigurationTypeId) + " > " + 4);
            }

            if (value.ApplicationTypeId != 0 && (int) value.ApplicationTypeId < 0)
            {
                // ApplicationTypeId uses 0 as its lower bound, unlike the two type ids above that
                // use 1.
                throw new ArgumentOutOfRangeException(nameof(value.ApplicationTypeId) + " < " + 0);
            }

            // ApplicationTypeId must be in 0..24.
            if ((int) value.ApplicationTypeId > 24)
            {
                // An application type of 25 throws "ApplicationTypeId > 24".
                throw new ArgumentOutOfRangeException(nameof(value.ApplicationTypeId) + " > " + 24);
            }

            // ApplicationVersion is capped at 64 characters.
            if ((value.ApplicationVersion?.Length ?? 0) > 64)
            {
                // A 65-character version string throws "ApplicationVersion > 64".
                throw new ArgumentOutOfRangeException(nameof(value.ApplicationVersion) + " > " + 64);
            }

            // Id has no zero exemption, so both of its bounds are always tested.
            if (value.Id < int.MinValue)
            {
                // Only the int limits apply to Id, so 0 and negative ids inside the int range
                // pass.
                throw new ArgumentOutOfRangeException(nameof(value.Id) + " < int.min");
            }

            if (value.Id > int.MaxValue)
            {
                // The text reads "Id > int.max".
                throw new ArgumentOutOfRangeException(nameof(value.Id) + " > int.max");
            }

            if (value.ObjectId.HasValue && value.ObjectId.Value != 0 && value.ObjectId.Value < long.MinValue)
            {
                // A present ObjectId of 0 skips this test. A null ObjectId skips both.
                throw new ArgumentOutOfRangeException(nameof(value.ObjectId) + " < long.min");
            }

            if (value.ObjectId.HasValue && value.ObjectId.Value > long.MaxValue)
            {
                // The upper test has no zero guard. A present zero still passes.
                throw new ArgumentOutOfRangeException(nameof(value.ObjectId) + " > long.max");
            }

            // A null ObjectTypeId is accepted. A present value must be in 0..222, the same range
            // as ObjectType and DivisionParentType elsewhere.
            if (value.ObjectTypeId.HasValue && value.ObjectTypeId.Value != 0 && (int) value.ObjectTypeId.Value < 0)
            {
                // A present negative value after the int cast throws "ObjectTypeId < 0".
                throw new ArgumentOutOfRangeException(nameof(value.ObjectTypeId) + " < " + 0);
            }

            if (value.ObjectTypeId.HasValue && (int) value.ObjectTypeId.Value > 222)
            {
                // A present ObjectTypeId of 223 throws "ObjectTypeId > 222".
                throw new ArgumentOutOfRangeException(nameof(value.ObjectTypeId) + " > " + 222);
            }

            // Version is the final check on an application version record.
            if (value.Version != 0 && value.Version < byte.MinValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.Version) + " < " + byte.MinValue);
            }

            if (value.Version > byte.MaxValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.Version) + " > byte.max");
            }
        }
        /// <summary>
        /// Checks one request header entry. The header name is capped at 32 characters but the
        /// value may be up to 65535.
        /// </summary>
        public void Validate(IFeederAssociatedRequestHeaderFlyweight value)
        {
            // ChildHostPattern is the first field of a header entry. A 256-character pattern
            // throws "ChildHostPattern > byte.max" before the header name is measured.
            if ((value.ChildHostPattern?.Length ?? 0) > byte.MaxValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.ChildHostPattern) + " > byte.max");
            }

            // A 33-character header name throws.
            if ((value.HeaderName?.Length ?? 0) > 32)
            {
                // The text carries the numeric cap, "HeaderName > 32".
                throw new ArgumentOutOfRangeException(nameof(value.HeaderName) + " > " + 32);
            }

            if (value.RequestHeaderTypeId != 0 && (int) value.RequestHeaderTypeId < 0)
            {
                // A zero type skips this test. A negative result of the int cast throws
                // "RequestHeaderTypeId < 0".
                throw new ArgumentOutOfRangeException(nameof(value.RequestHeaderTypeId) + " < " + 0);
            }

            // RequestHeaderTypeId must be in 0..17.
            if ((int) value.RequestHeaderTypeId > 17)
            {
                // A type id of 18 throws "RequestHeaderTypeId > 17".
                throw new ArgumentOutOfRangeException(nameof(value.RequestHeaderTypeId) + " > " + 17);
            }

            // The request value is capped at ushort.MaxValue characters, 65535.
            if ((value.RequestValue?.Length ?? 0) > ushort.MaxValue)
            {
                // A value of exactly 65535 characters passes. One more throws "RequestValue >
                // ushort.max".
                throw new ArgumentOutOfRangeException(nameof(value.RequestValue) + " > ushort.max");
            }

            // Version is checked last on a header entry.
            if (value.Version != 0 && value.Version < byte.MinValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.Version) + " < " + byte.MinValue);
            }

            if (value.Version > byte.MaxValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.Version) + " > byte.max");
            }
        }
        /// <summary>
        /// Checks one authentication record. The password and username share a cap of 2064
        /// characters, while the key is capped at 64 and the alias at 128. Id must be at least 1.
        /// </summary>
        public void Validate(IFeederAuthentication value)
        {
            // The alias is checked first, then the key. An oversized alias hides an oversized key
            // or password.
            if ((value.AuthenticationAlias?.Length ?? 0) > 128)
            {
                throw new ArgumentOutOfRangeException(nameof(value.AuthenticationAlias) + " > " + 128);
            }

            if ((value.AuthenticationKey?.Length ?? 0) > 64)
            {
                // A 65-character key throws "AuthenticationKey > 64".
                throw new ArgumentOutOfRangeException(nameof(value.AuthenticationKey) + " > " + 64);
            }

            // Only the length of the password is checked. Its content is never read here.
            if ((value.AuthenticationPassword?.Length ?? 0) > 2064)
            {
                // The exception text is built only from the field name and the bound, so no part
                // of the password ends up in ParamName or the message.
                throw new ArgumentOutOfRangeException(nameof(value.AuthenticationPassword) + " > " + 2064);
            }

            // AuthenticationTypeId must be 0 or 1.
            if (value.AuthenticationTypeId != 0 && value.AuthenticationTypeId < 0)
            {
                // This comparison is made on the value directly, with no cast, unlike most type
                // ids in this class.
                throw new ArgumentOutOfRangeException(nameof(value.AuthenticationTypeId) + " < " + 0);
            }

            if (value.AuthenticationTypeId > 1)
            {
                // A type id of 2 throws "AuthenticationTypeId > 1".
                throw new ArgumentOutOfRangeException(nameof(value.AuthenticationTypeId) + " > " + 1);
            }

            if ((value.AuthenticationUsername?.Length ?? 0) > 2064)
            {
                // The username shares the 2064 cap with the password, but it is checked after the
                // type id, not next to the password.
                throw new ArgumentOutOfRangeException(nameof(value.AuthenticationUsername) + " > " + 2064);
            }

            if (value.DivisionId != 0 && value.DivisionId < int.MinValue)
            {
                // DivisionId 0 passes here. This overload applies only the int limits to it.
                throw new ArgumentOutOfRangeException(nameof(value.DivisionId) + " < int.min");
            }

            if (value.DivisionId != 0 && value.DivisionId > int.MaxValue)
            {
                // The text reads "DivisionId > int.max".
                throw new ArgumentOutOfRangeException(nameof(value.DivisionId) + " > int.max");
            }

            // Id must be at least 1, so a zero id throws.
            if (value.Id < 1)
            {
                // The text reads "Id < 1". An authentication with Id 0 fails even when every
                // string before it passed.
                throw new ArgumentOutOfRangeException(nameof(value.Id) + " < " + 1);
            }

            if (value.Id > int.MaxValue)
            {
                // Together with the test above, Id must lie in 1..2147483647.
                throw new ArgumentOutOfRangeException(nameof(value.Id) + " > int.max");
            }

            if (value.ObjectId != 0 && value.ObjectId < long.MinValue)
            {
                // ObjectId uses long bounds. Zero skips the lower test only.
                throw new ArgumentOutOfRangeException(nameof(value.ObjectId) + " < long.min");
            }

            if (value.ObjectId > long.MaxValue)
            {
                // The text reads "ObjectId > long.max".
                throw new ArgumentOutOfRangeException(nameof(value.ObjectId) + " > long.max");
            }

            // ObjectTypeId is held to byte range here, a wider range than the 0..222 used by
            // IFeederAssociatedApplicationVersion.
            if (value.ObjectTypeId != 0 && value.ObjectTypeId < byte.MinValue)
            {
                // Only a negative object type can fail this test, with text "ObjectTypeId < 0".
                throw new ArgumentOutOfRangeException(nameof(value.ObjectTypeId) + " < " + byte.MinValue);
            }

            if (value.ObjectTypeId > byte.MaxValue)
            {
                // An object type of 256 throws "ObjectTypeId > byte.max".
                throw new ArgumentOutOfRangeException(nameof(value.ObjectTypeId) + " > byte.max");
            }

            if (value.Version != 0 && value.Version < byte.MinValue)
            {
                // Version is the last field read on an authentication record.
                throw new ArgumentOutOfRangeException(nameof(value.Version) + " < " + byte.MinValue);
            }

            if (value.Version > byte.MaxValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.Version) + " > byte.max");
            }
        }
        /// <summary>
        /// Checks one bandwidth throttle profile. Id must be at least 1, and the name is capped at
        /// 64 characters.
        /// </summary>
        public void Validate(IFeederBandwidthThrottleSettings value)
        {
            // A zero rate skips both checks, and the same holds for UploadBitsPerSec and
            // LatencyMSec.
            if (value.DownloadBitsPerSec != 0 && value.DownloadBitsPerSec < int.MinValue)
            {
                // Rates and latency have no lower limit above int.MinValue. A negative download
                // rate such as -1 passes.
                throw new ArgumentOutOfRangeException(nameof(value.DownloadBitsPerSec) + " < int.min");
            }

            if (value.DownloadBitsPerSec != 0 && value.DownloadBitsPerSec > int.MaxValue)
            {
                // The text reads "DownloadBitsPerSec > int.max".
                throw new ArgumentOutOfRangeException(nameof(value.DownloadBitsPerSec) + " > int.max");
            }

            // A zero Id throws here, unlike the content zone and proxy ids, where zero is exempt.
            if (value.Id < 1)
            {
                // Id is checked between DownloadBitsPerSec and LatencyMSec. A bad download rate is
                // reported before a zero Id.
                throw new ArgumentOutOfRangeException(nameof(value.Id) + " < " + 1);
            }

            if (value.Id > int.MaxValue)
            {
                // With the test above, Id must lie in 1..2147483647.
                throw new ArgumentOutOfRangeException(nameof(value.Id) + " > int.max");
            }

            if (value.LatencyMSec != 0 && value.LatencyMSec < int.MinValue)
            {
                // Latency is bounded only by the int limits. No minimum delay is enforced.
                throw new ArgumentOutOfRangeException(nameof(value.LatencyMSec) + " < int.min");
            }

            if (value.LatencyMSec != 0 && value.LatencyMSec > int.MaxValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.LatencyMSec) + " > int.max");
            }

            if ((value.Name?.Length ?? 0) > 64)
            {
                // A 64-character name passes and 65 throws "Name > 64".
                throw new ArgumentOutOfRangeException(nameof(value.Name) + " > " + 64);
            }

            if (value.UploadBitsPerSec != 0 && value.UploadBitsPerSec < int.MinValue)
            {
                // The upload rate is checked after the name. A long name hides a bad upload rate.
                throw new ArgumentOutOfRangeException(nameof(value.UploadBitsPerSec) + " < int.min");
            }

            if (value.UploadBitsPerSec != 0 && value.UploadBitsPerSec > int.MaxValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.UploadBitsPerSec) + " > int.max");
            }

            // Version closes the throttle profile checks.
            if (value.Version != 0 && value.Version < byte.MinValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.Version) + " < " + byte.MinValue);
            }

            if (value.Version > byte.MaxValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.Version) + " > byte.max");
            }
        }
        /// <summary>
        /// Checks a content zone and each of its rules. Rules are checked before the zone's own
        /// name and object fields.
        /// </summary>
        public void Validate(IFeederContentZoneDataContract value)
        {
            // The zone's Id gets int bounds with zero exempt, so a zone with Id 0 passes.
            if (value.Id != 0 && value.Id < int.MinValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.Id) + " < int.min");
            }

            if (value.Id != 0 && value.Id > int.MaxValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.Id) + " > int.max");
            }

            // Each rule goes to the IFeederContentZoneRuleDataContract overload. A null list is
            // skipped.
            if (value.ListRules != null)
            {
                // Rules are visited in list order. A zone with two bad rules reports the earlier
                // one.
                foreach (var i in value.ListRules)
                {
                    // A failing rule stops the loop and leaves the zone's Name, ObjectId and
                    // ObjectType unchecked.
                    Validate(i);
                }
            }

            if ((value.Name?.Length ?? 0) > 64)
            {
                // A 65-character zone name throws "Name > 64".
                throw new ArgumentOutOfRangeException(nameof(value.Name) + " > " + 64);
            }

            if (value.ObjectId != 0 && value.ObjectId < int.MinValue)
            {
                // ObjectId 0 skips both tests. Any nonzero int value passes.
                throw new ArgumentOutOfRangeException(nameof(value.ObjectId) + " < int.min");
            }

            if (value.ObjectId != 0 && value.ObjectId > int.MaxValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.ObjectId) + " > int.max");
            }

            // ObjectType must be in 0..222.
            if (value.ObjectType != 0 && (int) value.ObjectType < 0)
            {
                // A zero object type skips this test. A negative result of the int cast throws
                // "ObjectType < 0".
                throw new ArgumentOutOfRangeException(nameof(value.ObjectType) + " < " + 0);
            }

            if ((int) value.ObjectType > 222)
            {
                // An object type of 223 throws "ObjectType > 222".
                throw new ArgumentOutOfRangeException(nameof(value.ObjectType) + " > " + 222);
            }
        }
        /// <summary>
        /// Checks one content zone rule.
        /// </summary>
        public void Validate(IFeederContentZoneRuleDataContract value)
        {
            if (value.ContentZoneRuleType != 0 && (int) value.ContentZoneRuleType < 0)
            {
                // ContentZoneRuleType is checked before the rule's Id. A bad type hides a bad id.
                throw new ArgumentOutOfRangeException(nameof(value.ContentZoneRuleType) + " < " + 0);
            }

            // ContentZoneRuleType must be in 0..4.
            if ((int) value.ContentZoneRuleType > 4)
            {
                // A rule type of 5 throws "ContentZoneRuleType > 4".
                throw new ArgumentOutOfRangeException(nameof(value.ContentZoneRuleType) + " > " + 4);
            }

            if (value.Id != 0 && value.Id < int.MinValue)
            {
                // Rule ids get int bounds with zero exempt, like the zone id.
                throw new ArgumentOutOfRangeException(nameof(value.Id) + " < int.min");
            }

            if (value.Id != 0 && value.Id > int.MaxValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.Id) + " > int.max");
            }

            // A null RegexFlags is accepted. A present value must be in 0..31.
            if (value.RegexFlags.HasValue && value.RegexFlags.Value != 0 && value.RegexFlags.Value < 0)
            {
                // The lower test compares the value without a cast. A present negative value
                // throws "RegexFlags < 0".
                throw new ArgumentOutOfRangeException(nameof(value.RegexFlags) + " < " + 0);
            }

            if (value.RegexFlags.HasValue && (ulong)value.RegexFlags.Value > 31)
            {
                // The upper test casts to ulong. A present 31 passes and 32 throws "RegexFlags >
                // 31".
                throw new ArgumentOutOfRangeException(nameof(value.RegexFlags) + " > " + 31);
            }

            // The rule pattern is capped at 1024 characters. The host-collection pattern below
            // allows only 64.
            if ((value.RegexPattern?.Length ?? 0) > 1024)
            {
                // 1024 characters pass. 1025 throw "RegexPattern > 1024".
                throw new ArgumentOutOfRangeException(nameof(value.RegexPattern) + " > " + 1024);
            }

            if (value.RuleFlags != 0 && (int) value.RuleFlags < 0)
            {
                // A zero RuleFlags skips this test. A negative result of the int cast throws
                // "RuleFlags < 0".
                throw new ArgumentOutOfRangeException(nameof(value.RuleFlags) + " < " + 0);
            }

            // RuleFlags must be in 0..3.
            if ((int) value.RuleFlags > 3)
            {
                // RuleFlags 4 throws "RuleFlags > 3". The rule has no Version check, so this is
                // its last possible failure.
                throw new ArgumentOutOfRangeException(nameof(value.RuleFlags) + " > " + 3);
            }
        }
        /// <summary>
        /// Checks one custom test data element definition.
        /// </summary>
        public void Validate(IFeederCustomTestDataElementFlyweight value)
        {
            if (value.DataBitFlags != 0 && (int) value.DataBitFlags < 0)
            {
                // DataBitFlags is the first field read on a custom element.
                throw new ArgumentOutOfRangeException(nameof(value.DataBitFlags) + " < " + 0);
            }

            // DataBitFlags must be in 0..7.
            if ((int) value.DataBitFlags > 7)
            {
                // DataBitFlags 8 throws "DataBitFlags > 7".
                throw new ArgumentOutOfRangeException(nameof(value.DataBitFlags) + " > " + 7);
            }

            if (value.DataType != 0 && (int) value.DataType < 0)
            {
                // A zero DataType skips this test. A negative result of the int cast throws
                // "DataType < 0".
                throw new ArgumentOutOfRangeException(nameof(value.DataType) + " < " + 0);
            }

            // DataType must be 0 or 1.
            if ((int) value.DataType > 1)
            {
                // DataType 2 throws "DataType > 1".
                throw new ArgumentOutOfRangeException(nameof(value.DataType) + " > " + 1);
            }

            if (value.Id < int.MinValue)
            {
                // Id has no zero guard, but its lower limit is int.MinValue, so 0 and negative ids
                // in the int range pass.
                throw new ArgumentOutOfRangeException(nameof(value.Id) + " < int.min");
            }

            if (value.Id > int.MaxValue)
            {
                // The text reads "Id > int.max".
                throw new ArgumentOutOfRangeException(nameof(value.Id) + " > int.max");
            }

            if (value.InsightModuleDataType != 0 && (int) value.InsightModuleDataType < 0)
            {
                // A zero type skips this test. A negative result of the int cast throws
                // "InsightModuleDataType < 0".
                throw new ArgumentOutOfRangeException(nameof(value.InsightModuleDataType) + " < " + 0);
            }

            // InsightModuleDataType must be in 0..16.
            if ((int) value.InsightModuleDataType > 16)
            {
                // A value of 17 throws "InsightModuleDataType > 16".
                throw new ArgumentOutOfRangeException(nameof(value.InsightModuleDataType) + " > " + 16);
            }

            if (value.SourceType != 0 && (int) value.SourceType < 0)
            {
                // A zero source type skips this test. A negative result of the int cast throws
                // "SourceType < 0".
                throw new ArgumentOutOfRangeException(nameof(value.SourceType) + " < " + 0);
            }

            // SourceType must be in 0..2.
            if ((int) value.SourceType > 2)
            {
                // SourceType 3 throws "SourceType > 2".
                throw new ArgumentOutOfRangeException(nameof(value.SourceType) + " > " + 2);
            }

            if (value.Version != 0 && value.Version < byte.MinValue)
            {
                // Version is the last field checked for a custom element.
                throw new ArgumentOutOfRangeException(nameof(value.Version) + " < " + byte.MinValue);
            }

            if (value.Version > byte.MaxValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.Version) + " > byte.max");
            }
        }
        /// <summary>
        /// Checks one file reference. DivisionId and Id must both be at least 1, and the checksum
        /// is capped at 32 characters.
        /// </summary>
        public void Validate(IFeederFileReference value)
        {
            // The cap here is 32 characters, while IFileReferenceData allows a 64-character
            // checksum. The two types need different limits.
            if ((value.Checksum?.Length ?? 0) > 32)
            {
                // The checksum is measured first. A 33-character checksum throws "Checksum > 32"
                // before DivisionId is looked at.
                throw new ArgumentOutOfRangeException(nameof(value.Checksum) + " > " + 32);
            }

            // A zero DivisionId throws.
            if (value.DivisionId < 1)
            {
                // Worked cases: -1 and 0 both throw "DivisionId < 1", and 1 is the smallest id
                // accepted.
                throw new ArgumentOutOfRangeException(nameof(value.DivisionId) + " < " + 1);
            }

            if (value.DivisionId > int.MaxValue)
            {
                // The text reads "DivisionId > int.max".
                throw new ArgumentOutOfRangeException(nameof(value.DivisionId) + " > int.max");
            }

            if ((value.FileName?.Length ?? 0) > byte.MaxValue)
            {
                // FileName is checked before FileType, and each allows 255 characters.
                throw new ArgumentOutOfRangeException(nameof(value.FileName) + " > byte.max");
            }

            if ((value.FileType?.Length ?? 0) > byte.MaxValue)
            {
                // A 256-character FileType throws "FileType > byte.max".
                throw new ArgumentOutOfRangeException(nameof(value.FileType) + " > byte.max");
            }

            if (value.Id < 1)
            {
                // Id must also be at least 1. It is read after both file strings, so a long
                // FileName hides a zero Id.
                throw new ArgumentOutOfRangeException(nameof(value.Id) + " < " + 1);
            }

            if (value.Id > int.MaxValue)
            {
                // With the test above, Id must lie in 1..2147483647.
                throw new ArgumentOutOfRangeException(nameof(value.Id) + " > int.max");
            }

            // ReferenceName is capped at 128 characters. FileName and FileType allow 255.
            if ((value.ReferenceName?.Length ?? 0) > 128)
            {
                // A 129-character reference name throws "ReferenceName > 128".
                throw new ArgumentOutOfRangeException(nameof(value.ReferenceName) + " > " + 128);
            }

            if (value.Version != 0 && value.Version < byte.MinValue)
            {
                // Version is the last check on a file reference.
                throw new ArgumentOutOfRangeException(nameof(value.Version) + " < " + byte.MinValue);
            }

            if (value.Version > byte.MaxValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.Version) + " > byte.max");
            }
        }
        /// <summary>
        /// Checks one host collection entry. Name is capped at 128 characters, while the pattern
        /// and the substitute name are each capped at 64.
        /// </summary>
        public void Validate(IFeederHostCollectionBlacklistDataContract value)
        {
            if (value.Id != 0 && value.Id < int.MinValue)
            {
                // Id 0 passes both tests. This overload has no Version check.
                throw new ArgumentOutOfRangeException(nameof(value.Id) + " < int.min");
            }

            if (value.Id != 0 && value.Id > int.MaxValue)
            {
                // The text reads "Id > int.max".
                throw new ArgumentOutOfRangeException(nameof(value.Id) + " > int.max");
            }

            if ((value.Name?.Length ?? 0) > 128)
            {
                // A 129-character Name throws "Name > 128".
                throw new ArgumentOutOfRangeException(nameof(value.Name) + " > " + 128);
            }

            // Same RegexFlags rule as the content zone rules: null or 0..31.
            if (value.RegexFlags.HasValue && value.RegexFlags.Value != 0 && value.RegexFlags.Value < 0)
            {
                // A present negative value throws "RegexFlags < 0". A null value skips both tests.
                throw new ArgumentOutOfRangeException(nameof(value.RegexFlags) + " < " + 0);
            }

            if (value.RegexFlags.HasValue && (ulong)value.RegexFlags.Value > 31)
            {
                // The ulong cast is applied only in the upper test. A present 32 throws
                // "RegexFlags > 31".
                throw new ArgumentOutOfRangeException(nameof(value.RegexFlags) + " > " + 31);
            }

            if ((value.RegexPattern?.Length ?? 0) > 64)
            {
                // A 65-character pattern throws "RegexPattern > 64".
                throw new ArgumentOutOfRangeException(nameof(value.RegexPattern) + " > " + 64);
            }

            if ((value.SubstituteName?.Length ?? 0) > 64)
            {
                // SubstituteName is the last check. With no version field, it is the final way
                // this overload can fail.
                throw new ArgumentOutOfRangeException(nameof(value.SubstituteName) + " > " + 64);
            }
        }
        /// <summary>
        /// Checks a label key and each of its values. Values are checked after the key name and
        /// before the version.
        /// </summary>
        public void Validate(IFeederLabel value)
        {
            if (value.LabelKeyId != 0 && value.LabelKeyId < int.MinValue)
            {
                // LabelKeyId 0 skips both tests. Any other int value passes.
                throw new ArgumentOutOfRangeException(nameof(value.LabelKeyId) + " < int.min");
            }

            if (value.LabelKeyId != 0 && value.LabelKeyId > int.MaxValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.LabelKeyId) + " > int.max");
            }

            if ((value.LabelKeyName?.Length ?? 0) > 128)
            {
                // A 129-character key name throws "LabelKeyName > 128" before any value is
                // checked.
                throw new ArgumentOutOfRangeException(nameof(value.LabelKeyName) + " > " + 128);
            }

            // Each value goes to the IFeederLabelValue overload. A null list is skipped.
            if (value.Values != null)
            {
                // Values are visited in collection order. Two bad values report only the first.
                foreach (var i in value.Values)
                {
                    // A failing value aborts the label, and later values and the label's Version
                    // are skipped.
                    Validate(i);
                }
            }

            if (value.Version != 0 && value.Version < byte.MinValue)
            {
                // Version is read only after every value in the label has passed.
                throw new ArgumentOutOfRangeException(nameof(value.Version) + " < " + byte.MinValue);
            }

            if (value.Version > byte.MaxValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.Version) + " > byte.max");
            }
        }
        /// <summary>
        /// Checks one label value. Its name is capped at 128 characters, the same as the key name.
        /// </summary>
        public void Validate(IFeederLabelValue value)
        {
            if (value.Id != 0 && value.Id < int.MinValue)
            {
                // Label value ids use int bounds with zero exempt, like the key id.
                throw new ArgumentOutOfRangeException(nameof(value.Id) + " < int.min");
            }

            if (value.Id != 0 && value.Id > int.MaxValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.Id) + " > int.max");
            }

            if ((value.Name?.Length ?? 0) > 128)
            {
                // A 129-character value name throws "Name > 128".
                throw new ArgumentOutOfRangeException(nameof(value.Name) + " > " + 128);
            }

            if (value.Version != 0 && value.Version < byte.MinValue)
            {
                // Version is the last field of a label value.
                throw new ArgumentOutOfRangeException(nameof(value.Version) + " < " + byte.MinValue);
            }

            if (value.Version > byte.MaxValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.Version) + " > byte.max");
            }
        }
        /// <summary>
        /// Checks a proxy configuration and each authentication attached to it. Authentications are
        /// checked before ProxyType.
        /// </summary>
        public void Validate(IFeederProxyConfig value)
        {
            if (value.DivisionId != 0 && value.DivisionId < int.MinValue)
            {
                // DivisionId 0 passes here. The same holds for Id on the next pair of tests.
                throw new ArgumentOutOfRangeException(nameof(value.DivisionId) + " < int.min");
            }

            if (value.DivisionId != 0 && value.DivisionId > int.MaxValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.DivisionId) + " > int.max");
            }

            if (value.Id != 0 && value.Id < int.MinValue)
            {
                // A proxy with Id 0 passes, while each of its authentications must have Id 1 or
                // more.
                throw new ArgumentOutOfRangeException(nameof(value.Id) + " < int.min");
            }

            if (value.Id != 0 && value.Id > int.MaxValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.Id) + " > int.max");
            }

            // Each entry goes to the IFeederAuthentication overload, so every attached
            // authentication must have Id >= 1.
            if (value.ListAuthentications != null)
            {
                foreach (var i in value.ListAuthentications)
                {
                    // A single bad authentication ends the proxy check before ProxyType and
                    // Version are read.
                    Validate(i);
                }
            }

            // ProxyType is cast to byte. The range is 0..3.
            if (value.ProxyType != 0 && (byte) value.ProxyType < 0)
            {
                // A zero ProxyType skips this test. The literal 0 gives the text "ProxyType < 0".
                throw new ArgumentOutOfRangeException(nameof(value.ProxyType) + " < " + 0);
            }

            if ((byte) value.ProxyType > 3)
            {
                // ProxyType 4 throws "ProxyType > 3".
                throw new ArgumentOutOfRangeException(nameof(value.ProxyType) + " > " + 3);
            }

            if (value.Version != 0 && value.Version < byte.MinValue)
            {
                // Version closes the proxy configuration checks.
                throw new ArgumentOutOfRangeException(nameof(value.Version) + " < " + byte.MinValue);
            }

            if (value.Version > byte.MaxValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.Version) + " > byte.max");
            }
        }
        /// <summary>
        /// Checks IP ranges, then patterns, then hosts. No container-level fields are checked.
        /// </summary>
        public void Validate(IFeederRouterHostContainerDataContract value)
        {
            // A null list is skipped, and so are the other two lists.
            if (value.ListRouterHostIpRanges != null)
            {
                // IP ranges come first. A bad range hides any problem in the patterns and hosts.
                foreach (var i in value.ListRouterHostIpRanges)
                {
                    // The first failing range ends this loop and the two loops after it.
                    Validate(i);
                }
            }

            if (value.ListRouterHostPatterns != null)
            {
                // Patterns are checked only after every IP range passes.
                foreach (var i in value.ListRouterHostPatterns)
                {
                    // A bad pattern stops the call before any host is looked at.
                    Validate(i);
                }
            }

            if (value.ListRouterHosts != null)
            {
                // Hosts are checked last, after every range and pattern has passed.
                foreach (var i in value.ListRouterHosts)
                {
                    Validate(i);
                }
            }
        }
        /// <summary>
        /// Checks the location ids of one router host. A null CityId or StateId skips that id's
        /// checks.
        /// </summary>
        public void Validate(IFeederRouterHostDataContract value)
        {
            // A present CityId of 0 skips both tests, the same as a null one.
            if (value.CityId.HasValue && value.CityId.Value != 0 && value.CityId.Value < int.MinValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.CityId) + " < int.min");
            }

            if (value.CityId.HasValue && value.CityId.Value != 0 && value.CityId.Value > int.MaxValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.CityId) + " > int.max");
            }

            // CountryId is held to byte range, 0..255.
            if (value.CountryId != 0 && value.CountryId < byte.MinValue)
            {
                // Only a negative country id can fail this test, with text "CountryId < 0".
                throw new ArgumentOutOfRangeException(nameof(value.CountryId) + " < " + byte.MinValue);
            }

            if (value.CountryId > byte.MaxValue)
            {
                // A country id of 256 throws "CountryId > byte.max".
                throw new ArgumentOutOfRangeException(nameof(value.CountryId) + " > byte.max");
            }

            if (value.Id != 0 && value.Id < int.MinValue)
            {
                // Id 0 skips both tests. Any nonzero int value passes.
                throw new ArgumentOutOfRangeException(nameof(value.Id) + " < int.min");
            }

            if (value.Id != 0 && value.Id > int.MaxValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.Id) + " > int.max");
            }

            // A present StateId must fit short.
            if (value.StateId.HasValue && value.StateId.Value != 0 && value.StateId.Value < short.MinValue)
            {
                // A present StateId from -32768 to 32767 passes, negatives included.
                throw new ArgumentOutOfRangeException(nameof(value.StateId) + " < short.min");
            }

            if (value.StateId.HasValue && value.StateId.Value > short.MaxValue)
            {
                // A present StateId of 32768 throws "StateId > short.max".
                throw new ArgumentOutOfRangeException(nameof(value.StateId) + " > short.max");
            }
        }
        /// <summary>
        /// The pattern is capped at 255 characters. It is measured only, never compiled.
        /// </summary>
        public void Validate(IFeederRouterHostPatternDataContract value)
        {
            if ((value.Pattern?.Length ?? 0) > byte.MaxValue)
            {
                // A 256-character pattern throws "Pattern > byte.max". This is the only check for
                // a pattern entry.
                throw new ArgumentOutOfRangeException(nameof(value.Pattern) + " > byte.max");
            }
        }
        /// <summary>
        /// Checks one monitor set.
        /// </summary>
        public void Validate(IFeederSyntheticMonitorSet value)
        {
            // Flags must be in 0..3.
            if (value.Flags != 0 && (int) value.Flags < 0)
            {
                // Flags are cast to int. A zero value skips this test, and a negative cast result
                // throws "Flags < 0".
                throw new ArgumentOutOfRangeException(nameof(value.Flags) + " < " + 0);
            }

            if ((int) value.Flags > 3)
            {
                // Flags 4 throws "Flags > 3".
                throw new ArgumentOutOfRangeException(nameof(value.Flags) + " > " + 3);
            }

            // GroupNumber must be in 0..10. This is narrower than the byte range the test and
            // result types accept.
            if (value.GroupNumber != 0 && value.GroupNumber < 0)
            {
                // A negative GroupNumber throws "GroupNumber < 0". Zero passes.
                throw new ArgumentOutOfRangeException(nameof(value.GroupNumber) + " < " + 0);
            }

            if (value.GroupNumber > 10)
            {
                // A GroupNumber of 11 throws "GroupNumber > 10".
                throw new ArgumentOutOfRangeException(nameof(value.GroupNumber) + " > " + 10);
            }

            if (value.Id < int.MinValue)
            {
                // Id has no zero guard, but only the int limits apply, so 0 passes.
                throw new ArgumentOutOfRangeException(nameof(value.Id) + " < int.min");
            }

            if (value.Id > int.MaxValue)
            {
                // The text reads "Id > int.max".
                throw new ArgumentOutOfRangeException(nameof(value.Id) + " > int.max");
            }

            // A nonzero JobsPerCore below 1 throws. Zero is allowed, and the maximum is 16.
            if (value.JobsPerCore != 0 && value.JobsPerCore < 1)
            {
                // Worked cases: 0 passes, 1 through 16 pass, a negative value throws "JobsPerCore
                // < 1", and 17 throws "JobsPerCore > 16".
                throw new ArgumentOutOfRangeException(nameof(value.JobsPerCore) + " < " + 1);
            }

            if (value.JobsPerCore > 16)
            {
                throw new ArgumentOutOfRangeException(nameof(value.JobsPerCore) + " > " + 16);
            }

            if (value.MonitorTypeBitFlags != 0 && value.MonitorTypeBitFlags < long.MinValue)
            {
                // MonitorTypeBitFlags gets plain long bounds here, without the 2^44 - 1 cap
                // applied to alert items and tests.
                throw new ArgumentOutOfRangeException(nameof(value.MonitorTypeBitFlags) + " < long.min");
            }

            if (value.MonitorTypeBitFlags > long.MaxValue)
            {
                // The text reads "MonitorTypeBitFlags > long.max".
                throw new ArgumentOutOfRangeException(nameof(value.MonitorTypeBitFlags) + " > long.max");
            }

            // Name is capped at 128 characters.
            if ((value.Name?.Length ?? 0) > 128)
            {
                // A 129-character set name throws "Name > 128".
                throw new ArgumentOutOfRangeException(nameof(value.Name) + " > " + 128);
            }

            if (value.Version != 0 && value.Version < byte.MinValue)
            {
                // Version is the last check on a monitor set.
                throw new ArgumentOutOfRangeException(nameof(value.Version) + " < " + byte.MinValue);
            }

            if (value.Version > byte.MaxValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.Version) + " > byte.max");
            }
        }
        /// <summary>
        /// Checks a file data record. Its checksum may be 64 characters, twice the cap on
        /// IFeederFileReference.
        /// </summary>
        public void Validate(IFileReferenceData value)
        {
            if ((value.Checksum?.Length ?? 0) > 64)
            {
                // A 64-character checksum passes and 65 throws "Checksum > 64".
                throw new ArgumentOutOfRangeException(nameof(value.Checksum) + " > " + 64);
            }

            if (value.DivisionId != 0 && value.DivisionId < int.MinValue)
            {
                // DivisionId 0 passes here, and so does an Id of 0 on the next pair of tests.
                // IFeederFileReference requires both to be at least 1.
                throw new ArgumentOutOfRangeException(nameof(value.DivisionId) + " < int.min");
            }

            if (value.DivisionId != 0 && value.DivisionId > int.MaxValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.DivisionId) + " > int.max");
            }

            if (value.Id != 0 && value.Id < int.MinValue)
            {
                // Id 0 skips both tests. Any nonzero int value passes.
                throw new ArgumentOutOfRangeException(nameof(value.Id) + " < int.min");
            }

            if (value.Id != 0 && value.Id > int.MaxValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.Id) + " > int.max");
            }

            if (value.Version != 0 && value.Version < byte.MinValue)
            {
                // Version is the last field of a file data record.
                throw new ArgumentOutOfRangeException(nameof(value.Version) + " < " + byte.MinValue);
            }

            if (value.Version > byte.MaxValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.Version) + " > byte.max");
            }
        }
        /// <summary>
        /// Checks one global variable. The key name is capped at 32 characters and the value at
        /// 1024.
        /// </summary>
        public void Validate(IGlobalVariableDataContract value)
        {
            if (value.Id != 0 && value.Id < long.MinValue)
            {
                // Id uses long bounds. Zero skips only the lower test.
                throw new ArgumentOutOfRangeException(nameof(value.Id) + " < long.min");
            }

            if (value.Id > long.MaxValue)
            {
                // The upper test has no zero guard. A zero id passes anyway.
                throw new ArgumentOutOfRangeException(nameof(value.Id) + " > long.max");
            }

            if ((value.KeyName?.Length ?? 0) > 32)
            {
                // A 33-character key name throws "KeyName > 32".
                throw new ArgumentOutOfRangeException(nameof(value.KeyName) + " > " + 32);
            }

            // A null MachineId or SyntheticPopulationId skips that field's checks.
            if (value.MachineId.HasValue && value.MachineId.Value != 0 && value.MachineId.Value < int.MinValue)
            {
                // A present MachineId of 0 skips both tests, the same as a null one.
                throw new ArgumentOutOfRangeException(nameof(value.MachineId) + " < int.min");
            }

            if (value.MachineId.HasValue && value.MachineId.Value != 0 && value.MachineId.Value > int.MaxValue)
            {
                // The text reads "MachineId > int.max".
                throw new ArgumentOutOfRangeException(nameof(value.MachineId) + " > int.max");
            }

            if (value.SyntheticPopulationId.HasValue && value.SyntheticPopulationId.Value != 0 && value.SyntheticPopulationId.Value < short.MinValue)
            {
                // With short bounds, a present SyntheticPopulationId of -1 passes.
                throw new ArgumentOutOfRangeException(nameof(value.SyntheticPopulationId) + " < short.min");
            }

            if (value.SyntheticPopulationId.HasValue && value.SyntheticPopulationId.Value > short.MaxValue)
            {
                // A present value of 32768 throws "SyntheticPopulationId > short.max".
                throw new ArgumentOutOfRangeException(nameof(value.SyntheticPopulationId) + " > short.max");
            }

            // Value is capped at 1024 characters. A null Value passes.
            if ((value.Value?.Length ?? 0) > 1024)
            {
                // A 1025-character value throws "Value > 1024". This is the last check on a global
                // variable.
                throw new ArgumentOutOfRangeException(nameof(value.Value) + " > " + 1024);
            }
        }
        /// <summary>
        /// Checks every host entry and then the version.
        /// </summary>
        public void Validate(IHostFailureData value)
        {
            if (value.DictionaryHosts != null)
            {
                // The elements of DictionaryHosts are passed to Validate as they are, and overload
                // resolution picks the target from their element type.
                foreach (var i in value.DictionaryHosts)
                {
                    // An exception from any host entry ends the loop and skips this record's
                    // Version.
                    Validate(i);
                }
            }

            if (value.Version != 0 && value.Version < byte.MinValue)
            {
                // Version is read only after every host entry has passed.
                throw new ArgumentOutOfRangeException(nameof(value.Version) + " < " + byte.MinValue);
            }

            if (value.Version > byte.MaxValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.Version) + " > byte.max");
            }
        }
        /// <summary>
        /// Only the version is checked for a single host failure item.
        /// </summary>
        public void Validate(IHostFailureDataItem value)
        {
            if (value.Version != 0 && value.Version < byte.MinValue)
            {
                // The item can fail only on Version: a negative value throws "Version < 0", and
                // 256 or more throws "Version > byte.max".
                throw new ArgumentOutOfRangeException(nameof(value.Version) + " < " + byte.MinValue);
            }

            if (value.Version > byte.MaxValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.Version) + " > byte.max");
            }
        }
        /// <summary>
        /// Checks one IP range entry. Start and End are bounded separately, and nothing here
        /// requires Start to be at or below End.
        /// </summary>
        public void Validate(IIpRangeRouterHostIndexDataContract value)
        {
            if (value.End != 0 && value.End < long.MinValue)
            {
                // End is checked before Start. With both outside the long range, the text names
                // End.
                throw new ArgumentOutOfRangeException(nameof(value.End) + " < long.min");
            }

            if (value.End > long.MaxValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.End) + " > long.max");
            }

            // RouterHostId uses int bounds, and zero is exempt.
            if (value.RouterHostId != 0 && value.RouterHostId < int.MinValue)
            {
                // RouterHostId 0 skips both tests, so an entry may point to host 0.
                throw new ArgumentOutOfRangeException(nameof(value.RouterHostId) + " < int.min");
            }

            if (value.RouterHostId != 0 && value.RouterHostId > int.MaxValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.RouterHostId) + " > int.max");
            }

            if (value.Start != 0 && value.Start < long.MinValue)
            {
                // Start uses long bounds, with zero exempt only from the lower test.
                throw new ArgumentOutOfRangeException(nameof(value.Start) + " < long.min");
            }

            if (value.Start > long.MaxValue)
            {
                // The text reads "Start > long.max".
                throw new ArgumentOutOfRangeException(nameof(value.Start) + " > long.max");
            }
        }
        /// <summary>
        /// This overload performs no checks and accepts any value.
        /// </summary>
        public void Validate(IIResultsData value) 
        {
        }
        /// <summary>
        /// Checks one captured request entry.
        /// </summary>
        public void Validate(IMiniHarEntry value)
        {
            // Flags must be in 0..7.
            if (value.Flags != 0 && (int) value.Flags < 0)
            {
                // Flags 0 skips this test. A negative result of the int cast throws "Flags < 0".
                throw new ArgumentOutOfRangeException(nameof(value.Flags) + " < " + 0);
            }

            if ((int) value.Flags > 7)
            {
                // Flags 8 throws "Flags > 7".
                throw new ArgumentOutOfRangeException(nameof(value.Flags) + " > " + 7);
            }

            // A null lookup index is accepted. A present one must fit short.
            if (value.IndexLookupHost.HasValue && value.IndexLookupHost.Value != 0 && value.IndexLookupHost.Value < short.MinValue)
            {
                // The two lookup indexes are bounded separately. Nothing checks them against the
                // number of entries in the log.
                throw new ArgumentOutOfRangeException(nameof(value.IndexLookupHost) + " < short.min");
            }

            if (value.IndexLookupHost.HasValue && value.IndexLookupHost.Value > short.MaxValue)
            {
                // A present index of 32768 throws "IndexLookupHost > short.max".
                throw new ArgumentOutOfRangeException(nameof(value.IndexLookupHost) + " > short.max");
            }

            if (value.IndexLookupRequestHeaders.HasValue && value.IndexLookupRequestHeaders.Value != 0 && value.IndexLookupRequestHeaders.Value < short.MinValue)
            {
                // A present IndexLookupRequestHeaders of 0 skips the lower test. A null value
                // skips both.
                throw new ArgumentOutOfRangeException(nameof(value.IndexLookupRequestHeaders) + " < short.min");
            }

            if (value.IndexLookupRequestHeaders.HasValue && value.IndexLookupRequestHeaders.Value > short.MaxValue)
            {
                // The text reads "IndexLookupRequestHeaders > short.max".
                throw new ArgumentOutOfRangeException(nameof(value.IndexLookupRequestHeaders) + " > short.max");
            }

            // Post data is capped at 65535 characters.
            if ((value.PostData?.Length ?? 0) > ushort.MaxValue)
            {
                // A 65536-character body throws "PostData > ushort.max". 65535 characters pass.
                throw new ArgumentOutOfRangeException(nameof(value.PostData) + " > ushort.max");
            }

            // Request headers here are capped at 4096 characters. The waterfall metric allows
            // 16384.
            if ((value.RequestHeaders?.Length ?? 0) > 4096)
            {
                // A 4097-character header block throws "RequestHeaders > 4096".
                throw new ArgumentOutOfRangeException(nameof(value.RequestHeaders) + " > " + 4096);
            }

            // Url is capped at 1024 characters.
            if ((value.Url?.Length ?? 0) > 1024)
            {
                // A 1025-character Url throws "Url > 1024".
                throw new ArgumentOutOfRangeException(nameof(value.Url) + " > " + 1024);
            }

            if (value.Version != 0 && value.Version < byte.MinValue)
            {
                // Version is the last check on a captured entry.
                throw new ArgumentOutOfRangeException(nameof(value.Version) + " < " + byte.MinValue);
            }

            if (value.Version > byte.MaxValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.Version) + " > byte.max");
            }
        }
        /// <summary>
        /// Checks a capture log's error code, then each entry, then the version.
        /// </summary>
        public void Validate(IMiniHarLog value)
        {
            if (value.ErrorCode != 0 && value.ErrorCode < int.MinValue)
            {
                // ErrorCode 0 skips both tests, and a negative code inside the int range passes
                // too.
                throw new ArgumentOutOfRangeException(nameof(value.ErrorCode) + " < int.min");
            }

            if (value.ErrorCode != 0 && value.ErrorCode > int.MaxValue)
            {
                // The text reads "ErrorCode > int.max".
                throw new ArgumentOutOfRangeException(nameof(value.ErrorCode) + " > int.max");
            }

            // Each entry goes to the IMiniHarEntry overload, and the first failing entry stops the
            // loop.
            if (value.ListEntries != null)
            {
                foreach (var i in value.ListEntries)
                {
                    Validate(i);
                }
            }

            if (value.Version != 0 && value.Version < byte.MinValue)
            {
                // Version is reached only when every entry in ListEntries has passed.
                throw new ArgumentOutOfRangeException(nameof(value.Version) + " < " + byte.MinValue);
            }

            if (value.Version > byte.MaxValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.Version) + " > byte.max");
            }
        }
        /// <summary>
        /// Checks one node-to-node target.
        /// </summary>
        public void Validate(INodeToNodeInfo value)
        {
            if ((value.Address?.Length ?? 0) > byte.MaxValue)
            {
                // Address is measured before NodeId, so an oversized address is reported first.
                throw new ArgumentOutOfRangeException(nameof(value.Address) + " > byte.max");
            }

            // A nonzero NodeId must be at least 1. Zero is allowed and skips both checks.
            if (value.NodeId != 0 && value.NodeId < 1)
            {
                // A negative NodeId throws "NodeId < 1". Zero skips this test.
                throw new ArgumentOutOfRangeException(nameof(value.NodeId) + " < " + 1);
            }

            if (value.NodeId != 0 && value.NodeId > int.MaxValue)
            {
                // The text reads "NodeId > int.max".
                throw new ArgumentOutOfRangeException(nameof(value.NodeId) + " > int.max");
            }
        }
        /// <summary>
        /// Checks one ping or hop result. AsnValues is capped at 32 characters.
        /// </summary>
        public void Validate(IPingData value)
        {
            if ((value.AsnValues?.Length ?? 0) > 32)
            {
                // A 33-character AsnValues throws "AsnValues > 32".
                throw new ArgumentOutOfRangeException(nameof(value.AsnValues) + " > " + 32);
            }

            // BottleneckMtu must fit ushort.
            if (value.BottleneckMtu != 0 && value.BottleneckMtu < ushort.MinValue)
            {
                // Only a negative MTU can fail this test, with text "BottleneckMtu < 0".
                throw new ArgumentOutOfRangeException(nameof(value.BottleneckMtu) + " < " + ushort.MinValue);
            }

            if (value.BottleneckMtu > ushort.MaxValue)
            {
                // An MTU of 65536 throws "BottleneckMtu > ushort.max".
                throw new ArgumentOutOfRangeException(nameof(value.BottleneckMtu) + " > ushort.max");
            }

            // BufferSize must fit short. ContinuousFrequencyMSec just below is held to ushort
            // instead.
            if (value.BufferSize != 0 && value.BufferSize < short.MinValue)
            {
                // BufferSize accepts any value from -32768 to 32767.
                throw new ArgumentOutOfRangeException(nameof(value.BufferSize) + " < short.min");
            }

            if (value.BufferSize > short.MaxValue)
            {
                // A buffer size of 32768 throws "BufferSize > short.max".
                throw new ArgumentOutOfRangeException(nameof(value.BufferSize) + " > short.max");
            }

            // CityId is read through HasValue here, but directly in the probe group overload. Each
            // overload follows the shape of its own contract.
            if (value.CityId.HasValue && value.CityId.Value != 0 && value.CityId.Value < int.MinValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.CityId) + " < int.min");
            }

            // The text reads "CityId > int.max".
            if (value.CityId.HasValue && value.CityId.Value != 0 && value.CityId.Value > int.MaxValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.CityId) + " > int.max");
            }

            // Only a negative frequency can fail this test, with text "ContinuousFrequencyMSec <
            // 0".
            if (value.ContinuousFrequencyMSec != 0 && value.ContinuousFrequencyMSec < ushort.MinValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.ContinuousFrequencyMSec) + " < " + ushort.MinValue);
            }

            if (value.ContinuousFrequencyMSec > ushort.MaxValue)
            {
                // 65536 throws "ContinuousFrequencyMSec > ushort.max".
                throw new ArgumentOutOfRangeException(nameof(value.ContinuousFrequencyMSec) + " > ushort.max");
            }

            // Only a negative country id can fail this test.
            if (value.CountryId != 0 && value.CountryId < byte.MinValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.CountryId) + " < " + byte.MinValue);
            }

            if (value.CountryId > byte.MaxValue)
            {
                // A country id of 256 throws "CountryId > byte.max".
                throw new ArgumentOutOfRangeException(nameof(value.CountryId) + " > byte.max");
            }

            // The failure status range is -1..11050. The lower bound is -1 rather than 0, so -1
            // passes and -2 throws.
            if (value.FailureStatus != 0 && (int) value.FailureStatus < -1)
            {
                // The literal -1 is concatenated, so the text reads "FailureStatus < -1".
                throw new ArgumentOutOfRangeException(nameof(value.FailureStatus) + " < " + -1);
            }

            // 11050 passes and 11051 throws. IPingProbeFailureData.Status uses the same range.
            if ((int) value.FailureStatus > 11050)
            {
                // The text reads "FailureStatus > 11050".
                throw new ArgumentOutOfRangeException(nameof(value.FailureStatus) + " > " + 11050);
            }

            // The host name and matched prefix are each capped at 255 characters.
            if ((value.HostNameForSerialization?.Length ?? 0) > byte.MaxValue)
            {
                // A 256-character host name throws "HostNameForSerialization > byte.max".
                throw new ArgumentOutOfRangeException(nameof(value.HostNameForSerialization) + " > byte.max");
            }

            if ((value.MatchedPrefix?.Length ?? 0) > byte.MaxValue)
            {
                // A 256-character prefix throws "MatchedPrefix > byte.max".
                throw new ArgumentOutOfRangeException(nameof(value.MatchedPrefix) + " > byte.max");
            }

            // Every label field except MplsLabel is held to byte range. MplsLabel uses int bounds.
            if (value.MplsBottomOfStack != 0 && value.MplsBottomOfStack < byte.MinValue)
            {
                // Only a negative value can fail this test, with text "MplsBottomOfStack < 0".
                throw new ArgumentOutOfRangeException(nameof(value.MplsBottomOfStack) + " < " + byte.MinValue);
            }

            if (value.MplsBottomOfStack > byte.MaxValue)
            {
                // A value of 256 throws "MplsBottomOfStack > byte.max".
                throw new ArgumentOutOfRangeException(nameof(value.MplsBottomOfStack) + " > byte.max");
            }

            // A present MplsLabel of 0 skips both tests, the same as a null label.
            if (value.MplsLabel.HasValue && value.MplsLabel.Value != 0 && value.MplsLabel.Value < int.MinValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.MplsLabel) + " < int.min");
            }

            if (value.MplsLabel.HasValue && value.MplsLabel.Value != 0 && value.MplsLabel.Value > int.MaxValue)
            {
                // The text reads "MplsLabel > int.max".
                throw new ArgumentOutOfRangeException(nameof(value.MplsLabel) + " > int.max");
            }

            if (value.MplsQualityOfService != 0 && value.MplsQualityOfService < byte.MinValue)
            {
                // A negative quality-of-service value throws "MplsQualityOfService < 0".
                throw new ArgumentOutOfRangeException(nameof(value.MplsQualityOfService) + " < " + byte.MinValue);
            }

            if (value.MplsQualityOfService > byte.MaxValue)
            {
                // 256 throws "MplsQualityOfService > byte.max".
                throw new ArgumentOutOfRangeException(nameof(value.MplsQualityOfService) + " > byte.max");
            }

            if (value.MplsTtl != 0 && value.MplsTtl < byte.MinValue)
            {
                // A negative MplsTtl throws "MplsTtl < 0".
                throw new ArgumentOutOfRangeException(nameof(value.MplsTtl) + " < " + byte.MinValue);
            }

            if (value.MplsTtl > byte.MaxValue)
            {
                // An MplsTtl of 256 throws "MplsTtl > byte.max".
                throw new ArgumentOutOfRangeException(nameof(value.MplsTtl) + " > byte.max");
            }

            if (value.NetworkDeviceId != 0 && value.NetworkDeviceId < int.MinValue)
            {
                // NetworkDeviceId 0 skips both tests.
                throw new ArgumentOutOfRangeException(nameof(value.NetworkDeviceId) + " < int.min");
            }

            if (value.NetworkDeviceId != 0 && value.NetworkDeviceId > int.MaxValue)
            {
                // The text reads "NetworkDeviceId > int.max".
                throw new ArgumentOutOfRangeException(nameof(value.NetworkDeviceId) + " > int.max");
            }

            if ((value.NetworkDeviceName?.Length ?? 0) > byte.MaxValue)
            {
                // A 256-character device name throws "NetworkDeviceName > byte.max".
                throw new ArgumentOutOfRangeException(nameof(value.NetworkDeviceName) + " > byte.max");
            }

            // NetworkDeviceType is cast to byte. The range is 0..7.
            if (value.NetworkDeviceType != 0 && (byte) value.NetworkDeviceType < 0)
            {
                // A zero device type skips this test. The literal 0 gives the text
                // "NetworkDeviceType < 0".
                throw new ArgumentOutOfRangeException(nameof(value.NetworkDeviceType) + " < " + 0);
            }

            if ((byte) value.NetworkDeviceType > 7)
            {
                // NetworkDeviceType 8 throws "NetworkDeviceType > 7".
                throw new ArgumentOutOfRangeException(nameof(value.NetworkDeviceType) + " > " + 7);
            }

            // A null PingType is accepted. A present one must be in 0..44, the same range as the
            // monitor type fields.
            if (value.PingType.HasValue && value.PingType.Value != 0 && (int) value.PingType.Value < 0)
            {
                // A present PingType of 0 skips this test. A present negative value throws
                // "PingType < 0".
                throw new ArgumentOutOfRangeException(nameof(value.PingType) + " < " + 0);
            }

            if (value.PingType.HasValue && (int) value.PingType.Value > 44)
            {
                // A present PingType of 45 throws "PingType > 44".
                throw new ArgumentOutOfRangeException(nameof(value.PingType) + " > " + 44);
            }

            if (value.SpanMSec != 0 && value.SpanMSec < int.MinValue)
            {
                // SpanMSec 0 skips both tests. Negative spans inside the int range pass.
                throw new ArgumentOutOfRangeException(nameof(value.SpanMSec) + " < int.min");
            }

            if (value.SpanMSec != 0 && value.SpanMSec > int.MaxValue)
            {
                // The text reads "SpanMSec > int.max".
                throw new ArgumentOutOfRangeException(nameof(value.SpanMSec) + " > int.max");
            }

            if (value.StateId.HasValue && value.StateId.Value != 0 && value.StateId.Value < short.MinValue)
            {
                // A present StateId from -32768 to 32767 passes.
                throw new ArgumentOutOfRangeException(nameof(value.StateId) + " < short.min");
            }

            if (value.StateId.HasValue && value.StateId.Value > short.MaxValue)
            {
                // A present StateId of 32768 throws "StateId > short.max".
                throw new ArgumentOutOfRangeException(nameof(value.StateId) + " > short.max");
            }

            // TimeoutMSec must fit ushort, at most 65535 ms.
            if (value.TimeoutMSec != 0 && value.TimeoutMSec < ushort.MinValue)
            {
                // Only a negative timeout can fail this test, with text "TimeoutMSec < 0".
                throw new ArgumentOutOfRangeException(nameof(value.TimeoutMSec) + " < " + ushort.MinValue);
            }

            if (value.TimeoutMSec > ushort.MaxValue)
            {
                // A timeout of 65536 ms throws "TimeoutMSec > ushort.max".
                throw new ArgumentOutOfRangeException(nameof(value.TimeoutMSec) + " > ushort.max");
            }

            // Version is the last of the ping checks.
            if (value.Version != 0 && value.Version < byte.MinValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.Version) + " < " + byte.MinValue);
            }

            if (value.Version > byte.MaxValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.Version) + " > byte.max");
            }
        }
        /// <summary>
        /// Checks probe failures first, then probe groups, then the version.
        /// </summary>
        public void Validate(IPingProbeContainer value)
        {
            if (value.ListProbeFailures != null)
            {
                // Failures are walked before groups, so a bad failure entry is reported ahead of
                // any bad group.
                foreach (var i in value.ListProbeFailures)
                {
                    // The first failing entry ends the loop, and no group is then checked.
                    Validate(i);
                }
            }

            if (value.ListProbeGroups != null)
            {
                // Groups are checked only after every failure entry has passed.
                foreach (var i in value.ListProbeGroups)
                {
                    // A failing group ends the loop before the container's Version is read.
                    Validate(i);
                }
            }

            if (value.Version != 0 && value.Version < byte.MinValue)
            {
                // Version is the container's only scalar and is checked last.
                throw new ArgumentOutOfRangeException(nameof(value.Version) + " < " + byte.MinValue);
            }

            if (value.Version > byte.MaxValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.Version) + " > byte.max");
            }
        }
        /// <summary>
        /// Checks one probe reply.
        /// </summary>
        public void Validate(IPingProbeData value)
        {
            // DestinationUnreachableCode is cast to byte before comparison.
            if (value.DestinationUnreachableCode != 0 && (byte) value.DestinationUnreachableCode < 0)
            {
                // A zero code skips this test. The literal 0 gives the text
                // "DestinationUnreachableCode < 0".
                throw new ArgumentOutOfRangeException(nameof(value.DestinationUnreachableCode) + " < " + 0);
            }

            if ((byte) value.DestinationUnreachableCode > 255)
            {
                // The text carries the literal bound, "DestinationUnreachableCode > 255".
                throw new ArgumentOutOfRangeException(nameof(value.DestinationUnreachableCode) + " > " + 255);
            }

            // A null Dscp or Ecn is accepted. A present one must be in 0..255.
            if (value.Dscp.HasValue && value.Dscp.Value != 0 && value.Dscp.Value < byte.MinValue)
            {
                // A present Dscp of 0 skips this test and passes the upper one.
                throw new ArgumentOutOfRangeException(nameof(value.Dscp) + " < " + byte.MinValue);
            }

            if (value.Dscp.HasValue && value.Dscp.Value > byte.MaxValue)
            {
                // A present Dscp of 256 throws "Dscp > byte.max".
                throw new ArgumentOutOfRangeException(nameof(value.Dscp) + " > byte.max");
            }

            if (value.Ecn.HasValue && value.Ecn.Value != 0 && value.Ecn.Value < byte.MinValue)
            {
                // Ecn follows Dscp and uses the same rule: null, or present and within 0..255.
                throw new ArgumentOutOfRangeException(nameof(value.Ecn) + " < " + byte.MinValue);
            }

            if (value.Ecn.HasValue && value.Ecn.Value > byte.MaxValue)
            {
                // A present Ecn of 256 throws "Ecn > byte.max".
                throw new ArgumentOutOfRangeException(nameof(value.Ecn) + " > byte.max");
            }

            // Index must be in 0..32767.
            if (value.Index != 0 && value.Index < 0)
            {
                // Unlike other short-sized fields, the lower bound here is 0, so any negative
                // index throws "Index < 0".
                throw new ArgumentOutOfRangeException(nameof(value.Index) + " < " + 0);
            }

            if (value.Index > short.MaxValue)
            {
                // An index of 32768 throws "Index > short.max".
                throw new ArgumentOutOfRangeException(nameof(value.Index) + " > short.max");
            }

            // Each of the three counters is null or 0..255.
            if (value.QuicEcnCeCount.HasValue && value.QuicEcnCeCount.Value != 0 && value.QuicEcnCeCount.Value < byte.MinValue)
            {
                // The three QUIC counters are checked in the order CE, ECT0, ECT1.
                throw new ArgumentOutOfRangeException(nameof(value.QuicEcnCeCount) + " < " + byte.MinValue);
            }

            if (value.QuicEcnCeCount.HasValue && value.QuicEcnCeCount.Value > byte.MaxValue)
            {
                // A present CE count of 256 throws "QuicEcnCeCount > byte.max".
                throw new ArgumentOutOfRangeException(nameof(value.QuicEcnCeCount) + " > byte.max");
            }

            if (value.QuicEct0Count.HasValue && value.QuicEct0Count.Value != 0 && value.QuicEct0Count.Value < byte.MinValue)
            {
                // A present negative ECT0 count throws "QuicEct0Count < 0".
                throw new ArgumentOutOfRangeException(nameof(value.QuicEct0Count) + " < " + byte.MinValue);
            }

            if (value.QuicEct0Count.HasValue && value.QuicEct0Count.Value > byte.MaxValue)
            {
                // A present ECT0 count of 256 throws "QuicEct0Count > byte.max".
                throw new ArgumentOutOfRangeException(nameof(value.QuicEct0Count) + " > byte.max");
            }

            if (value.QuicEct1Count.HasValue && value.QuicEct1Count.Value != 0 && value.QuicEct1Count.Value < byte.MinValue)
            {
                // A present negative ECT1 count throws "QuicEct1Count < 0".
                throw new ArgumentOutOfRangeException(nameof(value.QuicEct1Count) + " < " + byte.MinValue);
            }

            if (value.QuicEct1Count.HasValue && value.QuicEct1Count.Value > byte.MaxValue)
            {
                // A present ECT1 count of 256 throws "QuicEct1Count > byte.max".
                throw new ArgumentOutOfRangeException(nameof(value.QuicEct1Count) + " > byte.max");
            }

            // RoundTripTimeMSec must fit ushort, so 65536 ms throws.
            if (value.RoundTripTimeMSec != 0 && value.RoundTripTimeMSec < ushort.MinValue)
            {
                // Only a negative round-trip time can fail this test. 65535 ms passes.
                throw new ArgumentOutOfRangeException(nameof(value.RoundTripTimeMSec) + " < " + ushort.MinValue);
            }

            if (value.RoundTripTimeMSec > ushort.MaxValue)
            {
                // The text reads "RoundTripTimeMSec > ushort.max".
                throw new ArgumentOutOfRangeException(nameof(value.RoundTripTimeMSec) + " > ushort.max");
            }

            // TcpFlagValue must fit ushort.
            if (value.TcpFlagValue != 0 && value.TcpFlagValue < ushort.MinValue)
            {
                // Only a negative flag value can fail this test, with text "TcpFlagValue < 0".
                throw new ArgumentOutOfRangeException(nameof(value.TcpFlagValue) + " < " + ushort.MinValue);
            }

            if (value.TcpFlagValue > ushort.MaxValue)
            {
                // 65536 throws "TcpFlagValue > ushort.max".
                throw new ArgumentOutOfRangeException(nameof(value.TcpFlagValue) + " > ushort.max");
            }

            // Version is the last check on a probe reply.
            if (value.Version != 0 && value.Version < byte.MinValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.Version) + " < " + byte.MinValue);
            }

            if (value.Version > byte.MaxValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.Version) + " > byte.max");
            }
        }
        /// <summary>
        /// Checks one probe failure. Its Status range, -1..11050, matches FailureStatus in
        /// IPingData.
        /// </summary>
        public void Validate(IPingProbeFailureData value)
        {
            // A negative failure index throws "Index < 0". Zero passes.
            if (value.Index != 0 && value.Index < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(value.Index) + " < " + 0);
            }

            // The upper bound is short.MaxValue, so 32768 throws "Index > short.max".
            if (value.Index > short.MaxValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.Index) + " > short.max");
            }

            // -1 passes. Anything below -1 throws.
            if (value.Status != 0 && (int) value.Status < -1)
            {
                // The literal -1 is concatenated, so the text reads "Status < -1".
                throw new ArgumentOutOfRangeException(nameof(value.Status) + " < " + -1);
            }

            if ((int) value.Status > 11050)
            {
                // A Status of 11051 throws "Status > 11050".
                throw new ArgumentOutOfRangeException(nameof(value.Status) + " > " + 11050);
            }

            if (value.Version != 0 && value.Version < byte.MinValue)
            {
                // Version is the last check on a probe failure.
                throw new ArgumentOutOfRangeException(nameof(value.Version) + " < " + byte.MinValue);
            }

            if (value.Version > byte.MaxValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.Version) + " > byte.max");
            }
        }
        /// <summary>
        /// Checks a probe group's location ids, then every probe in it, then StateId and version.
        /// </summary>
        public void Validate(IPingProbeGroupData value)
        {
            // CityId is bounded only by the int limits, and 0 skips both tests.
            if (value.CityId != 0 && value.CityId < int.MinValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.CityId) + " < int.min");
            }

            // The text reads "CityId > int.max".
            if (value.CityId != 0 && value.CityId > int.MaxValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.CityId) + " > int.max");
            }

            // Only a negative country id can fail this test.
            if (value.CountryId != 0 && value.CountryId < byte.MinValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.CountryId) + " < " + byte.MinValue);
            }

            // A country id of 256 throws "CountryId > byte.max".
            if (value.CountryId > byte.MaxValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.CountryId) + " > byte.max");
            }

            // Each probe goes to the IPingProbeData overload. Probes are checked between CountryId
            // and StateId.
            if (value.ListProbeData != null)
            {
                foreach (var i in value.ListProbeData)
                {
                    // A bad probe ends the group check and leaves the group's StateId and Version
                    // unchecked.
                    Validate(i);
                }
            }

            // StateId accepts any value from -32768 up.
            if (value.StateId != 0 && value.StateId < short.MinValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.StateId) + " < short.min");
            }

            // 32768 throws "StateId > short.max".
            if (value.StateId > short.MaxValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.StateId) + " > short.max");
            }

            // Version is read only after every probe in the group has passed.
            if (value.Version != 0 && value.Version < byte.MinValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.Version) + " < " + byte.MinValue);
            }

            if (value.Version > byte.MaxValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.Version) + " > byte.max");
            }
        }
        /// <summary>
        /// Checks the shared part of a test result, including every triggered alert item and every
        /// lightweight global variable.
        /// </summary>
        public void Validate(IPrimaryBaseSyntheticNodeTestResultsData value)
        {
            // CaptureDataFlags is cast to byte. The range is 0..7.
            if (value.CaptureDataFlags != 0 && (byte) value.CaptureDataFlags < 0)
            {
                // CaptureDataFlags is the first field read, so a bad value here hides every other
                // problem in the result.
                throw new ArgumentOutOfRangeException(nameof(value.CaptureDataFlags) + " < " + 0);
            }

            if ((byte) value.CaptureDataFlags > 7)
            {
                // CaptureDataFlags 8 throws "CaptureDataFlags > 7".
                throw new ArgumentOutOfRangeException(nameof(value.CaptureDataFlags) + " > " + 7);
            }

            // Triggered alert items are checked before ErrorMessage, so a bad item hides a long
            // error message.
            if (value.DictionaryTriggeredAlertGroupItems != null)
            {
                foreach (var i in value.DictionaryTriggeredAlertGroupItems)
                {
                    // The loop stops at the first failing alert item. Whatever that item's
                    // overload throws comes out of this call unchanged.
                    Validate(i);
                }
            }

            if ((value.ErrorMessage?.Length ?? 0) > byte.MaxValue)
            {
                // A 256-character error message throws "ErrorMessage > byte.max".
                throw new ArgumentOutOfRangeException(nameof(value.ErrorMessage) + " > byte.max");
            }

            // A null GroupNumber is accepted. A present one must be in 0..255.
            if (value.GroupNumber.HasValue && value.GroupNumber.Value != 0 && value.GroupNumber.Value < 0)
            {
                // A present negative GroupNumber throws "GroupNumber < 0". A present zero skips
                // this test.
                throw new ArgumentOutOfRangeException(nameof(value.GroupNumber) + " < " + 0);
            }

            if (value.GroupNumber.HasValue && value.GroupNumber.Value > byte.MaxValue)
            {
                // A present GroupNumber of 256 throws "GroupNumber > byte.max".
                throw new ArgumentOutOfRangeException(nameof(value.GroupNumber) + " > byte.max");
            }

            // Each element goes through overload resolution on its own type.
            if (value.ListGlobalVariablesLightweight != null)
            {
                foreach (var i in value.ListGlobalVariablesLightweight)
                {
                    // A failing variable leaves MonitorVersion and every field after it unchecked.
                    Validate(i);
                }
            }

            // MonitorVersion is capped at 32 characters here. ISyntheticNodeTest allows 255.
            if ((value.MonitorVersion?.Length ?? 0) > 32)
            {
                // A 33-character monitor version throws "MonitorVersion > 32".
                throw new ArgumentOutOfRangeException(nameof(value.MonitorVersion) + " > " + 32);
            }

            if (value.NodeProcessingTimeMSec != 0 && value.NodeProcessingTimeMSec < int.MinValue)
            {
                // NodeProcessingTimeMSec 0 skips both tests. Negative values inside the int range
                // pass.
                throw new ArgumentOutOfRangeException(nameof(value.NodeProcessingTimeMSec) + " < int.min");
            }

            if (value.NodeProcessingTimeMSec != 0 && value.NodeProcessingTimeMSec > int.MaxValue)
            {
                // The text reads "NodeProcessingTimeMSec > int.max".
                throw new ArgumentOutOfRangeException(nameof(value.NodeProcessingTimeMSec) + " > int.max");
            }

            if ((value.SslCertificateIssuer?.Length ?? 0) > byte.MaxValue)
            {
                // A 256-character issuer throws "SslCertificateIssuer > byte.max".
                throw new ArgumentOutOfRangeException(nameof(value.SslCertificateIssuer) + " > byte.max");
            }

            if (value.SyntheticLocationDestinationId != 0 && value.SyntheticLocationDestinationId < int.MinValue)
            {
                // The destination id may be 0, while SyntheticLocationId just below must be at
                // least 1.
                throw new ArgumentOutOfRangeException(nameof(value.SyntheticLocationDestinationId) + " < int.min");
            }

            if (value.SyntheticLocationDestinationId != 0 && value.SyntheticLocationDestinationId > int.MaxValue)
            {
                // The text reads "SyntheticLocationDestinationId > int.max".
                throw new ArgumentOutOfRangeException(nameof(value.SyntheticLocationDestinationId) + " > int.max");
            }

            // SyntheticLocationId must be at least 1, so a result with location 0 throws.
            if (value.SyntheticLocationId < 1)
            {
                // The text reads "SyntheticLocationId < 1". Negative ids throw here too.
                throw new ArgumentOutOfRangeException(nameof(value.SyntheticLocationId) + " < " + 1);
            }

            if (value.SyntheticLocationId > int.MaxValue)
            {
                // With the test above, the location id must lie in 1..2147483647.
                throw new ArgumentOutOfRangeException(nameof(value.SyntheticLocationId) + " > int.max");
            }

            // The machine name is capped at 64 characters.
            if ((value.SyntheticMachineName?.Length ?? 0) > 64)
            {
                // A 65-character machine name throws "SyntheticMachineName > 64".
                throw new ArgumentOutOfRangeException(nameof(value.SyntheticMachineName) + " > " + 64);
            }

            if (value.TotalTimeMSec != 0 && value.TotalTimeMSec < int.MinValue)
            {
                // TotalTimeMSec 0 skips both tests.
                throw new ArgumentOutOfRangeException(nameof(value.TotalTimeMSec) + " < int.min");
            }

            if (value.TotalTimeMSec != 0 && value.TotalTimeMSec > int.MaxValue)
            {
                // The text reads "TotalTimeMSec > int.max".
                throw new ArgumentOutOfRangeException(nameof(value.TotalTimeMSec) + " > int.max");
            }

            // TracingId is capped at 255 characters.
            if ((value.TracingId?.Length ?? 0) > byte.MaxValue)
            {
                // A 256-character tracing id throws "TracingId > byte.max".
                throw new ArgumentOutOfRangeException(nameof(value.TracingId) + " > byte.max");
            }

            if (value.Version != 0 && value.Version < byte.MinValue)
            {
                // Version is read last, after every scalar and both nested lists.
                throw new ArgumentOutOfRangeException(nameof(value.Version) + " < " + byte.MinValue);
            }

            if (value.Version > byte.MaxValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.Version) + " > byte.max");
            }
        }
        /// <summary>
        /// Checks the result header.
        /// </summary>
        public void Validate(IResults value)
        {
            if (value.DivisionId < int.MinValue)
            {
                // DivisionId has no zero guard, but its lower limit is int.MinValue, so 0 passes.
                throw new ArgumentOutOfRangeException(nameof(value.DivisionId) + " < int.min");
            }

            if (value.DivisionId > int.MaxValue)
            {
                // The text reads "DivisionId > int.max".
                throw new ArgumentOutOfRangeException(nameof(value.DivisionId) + " > int.max");
            }

            // MonitorTypeValue has no zero exemption. It is compared as int against 0..44.
            if ((int) value.MonitorTypeValue < 0)
            {
                // Without a zero guard, the test is a plain < 0 on the cast value. 0 passes, and
                // any negative value throws "MonitorTypeValue < 0".
                throw new ArgumentOutOfRangeException(nameof(value.MonitorTypeValue) + " < " + 0);
            }

            if ((int) value.MonitorTypeValue > 44)
            {
                // 45 throws "MonitorTypeValue > 44".
                throw new ArgumentOutOfRangeException(nameof(value.MonitorTypeValue) + " > " + 44);
            }

            if (value.ResultsId < long.MinValue)
            {
                // ResultsId is bounded only by the long limits, so any long value passes.
                throw new ArgumentOutOfRangeException(nameof(value.ResultsId) + " < long.min");
            }

            if (value.ResultsId > long.MaxValue)
            {
                // The text reads "ResultsId > long.max".
                throw new ArgumentOutOfRangeException(nameof(value.ResultsId) + " > long.max");
            }

            // Version is the last check on the results header.
            if (value.Version != 0 && value.Version < byte.MinValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.Version) + " < " + byte.MinValue);
            }

            if (value.Version > byte.MaxValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.Version) + " > byte.max");
            }
        }
        /// <summary>
        /// Checks one schedule response and each global variable it carries.
        /// </summary>
        public void Validate(IScheduleServerResponseData value)
        {
            // A null GroupNumber skips both tests. A present value must lie in 0..255.
            if (value.GroupNumber.HasValue && value.GroupNumber.Value != 0 && value.GroupNumber.Value < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(value.GroupNumber) + " < " + 0);
            }

            // A present GroupNumber of 256 throws "GroupNumber > byte.max".
            if (value.GroupNumber.HasValue && value.GroupNumber.Value > byte.MaxValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.GroupNumber) + " > byte.max");
            }

            // Variables are checked between GroupNumber and MonitorType.
            if (value.ListGlobalVariablesDataContract != null)
            {
                foreach (var i in value.ListGlobalVariablesDataContract)
                {
                    // A bad variable stops the check before MonitorType, TestId and Version.
                    Validate(i);
                }
            }

            if (value.MonitorType != 0 && (int) value.MonitorType < 0)
            {
                // A zero MonitorType skips this test. A negative result of the int cast throws
                // "MonitorType < 0".
                throw new ArgumentOutOfRangeException(nameof(value.MonitorType) + " < " + 0);
            }

            // MonitorType must be in 0..44.
            if ((int) value.MonitorType > 44)
            {
                // MonitorType 45 throws "MonitorType > 44".
                throw new ArgumentOutOfRangeException(nameof(value.MonitorType) + " > " + 44);
            }

            if (value.TestId < long.MinValue)
            {
                // TestId has no zero guard, but only the long limits apply, so 0 passes.
                throw new ArgumentOutOfRangeException(nameof(value.TestId) + " < long.min");
            }

            if (value.TestId > long.MaxValue)
            {
                // The text reads "TestId > long.max".
                throw new ArgumentOutOfRangeException(nameof(value.TestId) + " > long.max");
            }

            // Version is the last check on a schedule response.
            if (value.Version != 0 && value.Version < byte.MinValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.Version) + " < " + byte.MinValue);
            }

            if (value.Version > byte.MaxValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.Version) + " > byte.max");
            }
        }
        /// <summary>
        /// Checks the license request strings. License, MAC address and machine name are each
        /// capped at 255 characters.
        /// </summary>
        public void Validate(ISyntheticAgentLicenseRequestData value)
        {
            // License is measured first, then the MAC address, then the machine name.
            if ((value.License?.Length ?? 0) > byte.MaxValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.License) + " > byte.max");
            }

            // The MAC address here may be 255 characters. IWifiData allows only 12 for its
            // MacAddress.
            if ((value.MACAddress?.Length ?? 0) > byte.MaxValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.MACAddress) + " > byte.max");
            }

            // MachineName here allows 255 characters, while the node configuration caps its
            // MachineName at 64.
            if ((value.MachineName?.Length ?? 0) > byte.MaxValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.MachineName) + " > byte.max");
            }

            // Version is the last check on a license request.
            if (value.Version != 0 && value.Version < byte.MinValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.Version) + " < " + byte.MinValue);
            }

            if (value.Version > byte.MaxValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.Version) + " > byte.max");
            }
        }
        /// <summary>
        /// Checks the license response.
        /// </summary>
        public void Validate(ISyntheticAgentLicenseResponseData value)
        {
            // The hashed license data is capped at 255 characters.
            if ((value.AcceptedLicenseDataHashed?.Length ?? 0) > byte.MaxValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.AcceptedLicenseDataHashed) + " > byte.max");
            }

            // Both status codes are compared as int against 0..255.
            if (value.LicenseStatusCode != 0 && (int) value.LicenseStatusCode < 0)
            {
                // A zero license status skips this test. A negative result of the int cast throws
                // "LicenseStatusCode < 0".
                throw new ArgumentOutOfRangeException(nameof(value.LicenseStatusCode) + " < " + 0);
            }

            if ((int) value.LicenseStatusCode > 255)
            {
                // A license status of 256 throws "LicenseStatusCode > 255".
                throw new ArgumentOutOfRangeException(nameof(value.LicenseStatusCode) + " > " + 255);
            }

            if (value.SchedulerStatusCode != 0 && (int) value.SchedulerStatusCode < 0)
            {
                // SchedulerStatusCode is checked after LicenseStatusCode. With both bad, the
                // license status is reported.
                throw new ArgumentOutOfRangeException(nameof(value.SchedulerStatusCode) + " < " + 0);
            }

            if ((int) value.SchedulerStatusCode > 255)
            {
                // A scheduler status of 256 throws "SchedulerStatusCode > 255".
                throw new ArgumentOutOfRangeException(nameof(value.SchedulerStatusCode) + " > " + 255);
            }

            // Version is the last check on a license response.
            if (value.Version != 0 && value.Version < byte.MinValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.Version) + " < " + byte.MinValue);
            }

            if (value.Version > byte.MaxValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.Version) + " > byte.max");
            }
        }
        /// <summary>
        /// Only the version is checked for the application type versions entry.
        /// </summary>
        public void Validate(ISyntheticNodeConfigurationApplicationTypeVersionsData value)
        {
            // A negative Version throws "Version < 0". A Version of 256 throws "Version >
            // byte.max".
            if (value.Version != 0 && value.Version < byte.MinValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.Version) + " < " + byte.MinValue);
            }

            if (value.Version > byte.MaxValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.Version) + " > byte.max");
            }
        }
        /// <summary>
        /// Checks the full node configuration, including the per-application version entries, the
        /// version list and the monitor sets. Most URL and name strings are capped at 255
        /// characters, MachineName at 64 and SyntheticLocationName at 128.
        /// </summary>
        public void Validate(ISyntheticNodeConfigurationData value)
        {
            // A present AsnValue of 0 skips both tests, the same as a null one.
            if (value.AsnValue.HasValue && value.AsnValue.Value != 0 && value.AsnValue.Value < int.MinValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.AsnValue) + " < int.min");
            }

            // The text reads "AsnValue > int.max".
            if (value.AsnValue.HasValue && value.AsnValue.Value != 0 && value.AsnValue.Value > int.MaxValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.AsnValue) + " > int.max");
            }

            // BgpServerUrl, CaptureServerUrl and CityName are measured in that order. The first
            // string over 255 characters is reported.
            if ((value.BgpServerUrl?.Length ?? 0) > byte.MaxValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.BgpServerUrl) + " > byte.max");
            }

            // A 256-character capture URL throws "CaptureServerUrl > byte.max".
            if ((value.CaptureServerUrl?.Length ?? 0) > byte.MaxValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.CaptureServerUrl) + " > byte.max");
            }

            // A 256-character city name throws "CityName > byte.max".
            if ((value.CityName?.Length ?? 0) > byte.MaxValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.CityName) + " > byte.max");
            }

            // Only a negative continent id can fail this test.
            if (value.ContinentId != 0 && value.ContinentId < byte.MinValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.ContinentId) + " < " + byte.MinValue);
            }

            // A continent id of 256 throws "ContinentId > byte.max".
            if (value.ContinentId > byte.MaxValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.ContinentId) + " > byte.max");
            }

            // CoresPerMachine 0 skips this test. The lower bound itself is 0.
            if (value.CoresPerMachine != 0 && value.CoresPerMachine < byte.MinValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.CoresPerMachine) + " < " + byte.MinValue);
            }

            // 256 cores throws "CoresPerMachine > byte.max".
            if (value.CoresPerMachine > byte.MaxValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.CoresPerMachine) + " > byte.max");
            }

            // A 256-character country name throws "CountryName > byte.max".
            if ((value.CountryName?.Length ?? 0) > byte.MaxValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.CountryName) + " > byte.max");
            }

            // The data center URL shares the 255-character cap with the other server URLs.
            if ((value.DataCenterCaptureServerUrl?.Length ?? 0) > byte.MaxValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.DataCenterCaptureServerUrl) + " > byte.max");
            }

            // Only the dictionary values are checked. The keys are never validated.
            if (value.DictionaryApplicationTypeVersionsConfig != null)
            {
                foreach (var i in value.DictionaryApplicationTypeVersionsConfig)
                {
                    // Entries are visited in the dictionary's enumeration order, and the first bad
                    // value ends the whole configuration check.
                    Validate(i.Value);
                }
            }

            // Both override indexes are held to byte range.
            if (value.IndexLogServerUrlOverride != 0 && value.IndexLogServerUrlOverride < byte.MinValue)
            {
                // Only a negative override index can fail this test.
                throw new ArgumentOutOfRangeException(nameof(value.IndexLogServerUrlOverride) + " < " + byte.MinValue);
            }

            if (value.IndexLogServerUrlOverride > byte.MaxValue)
            {
                // An override index of 256 throws "IndexLogServerUrlOverride > byte.max".
                throw new ArgumentOutOfRangeException(nameof(value.IndexLogServerUrlOverride) + " > byte.max");
            }

            // The schedule server override follows the log server override in the order and uses
            // the same byte range.
            if (value.IndexScheduleServerUrlOverride != 0 && value.IndexScheduleServerUrlOverride < byte.MinValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.IndexScheduleServerUrlOverride) + " < " + byte.MinValue);
            }

            // An override index of 256 throws "IndexScheduleServerUrlOverride > byte.max".
            if (value.IndexScheduleServerUrlOverride > byte.MaxValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.IndexScheduleServerUrlOverride) + " > byte.max");
            }

            // A 256-character ISP name throws "IspName > byte.max".
            if ((value.IspName?.Length ?? 0) > byte.MaxValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.IspName) + " > byte.max");
            }

            // A null or zero Latitude skips both checks, and the same holds for Longitude. No
            // geographic range is applied.
            if (value.Latitude.HasValue && value.Latitude.Value != 0 && value.Latitude.Value < float.MinValue)
            {
                // float.MinValue is about -3.4e38, so a latitude of -91 or 200 passes as easily as
                // 45.
                throw new ArgumentOutOfRangeException(nameof(value.Latitude) + " < float.min");
            }

            if (value.Latitude.HasValue && value.Latitude.Value != 0 && value.Latitude.Value > float.MaxValue)
            {
                // The text reads "Latitude > float.max".
                throw new ArgumentOutOfRangeException(nameof(value.Latitude) + " > float.max");
            }

            // Each version entry goes to the IFeederAssociatedApplicationVersion overload.
            if (value.ListApplicationVersions != null)
            {
                foreach (var i in value.ListApplicationVersions)
                {
                    // A failing application version stops the configuration check before
                    // LogServerUrl and every field after it.
                    Validate(i);
                }
            }

            // A 256-character log server URL throws "LogServerUrl > byte.max".
            if ((value.LogServerUrl?.Length ?? 0) > byte.MaxValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.LogServerUrl) + " > byte.max");
            }

            // Longitude follows the same float-only rule as Latitude and is checked after
            // LogServerUrl.
            if (value.Longitude.HasValue && value.Longitude.Value != 0 && value.Longitude.Value < float.MinValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.Longitude) + " < float.min");
            }

            // The text reads "Longitude > float.max".
            if (value.Longitude.HasValue && value.Longitude.Value != 0 && value.Longitude.Value > float.MaxValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.Longitude) + " > float.max");
            }

            // MachineName is capped at 64 characters, not 255 as in the license request.
            if ((value.MachineName?.Length ?? 0) > 64)
            {
                // A 65-character machine name throws "MachineName > 64".
                throw new ArgumentOutOfRangeException(nameof(value.MachineName) + " > " + 64);
            }

            // Each set goes to the IFeederSyntheticMonitorSet overload, so every set's GroupNumber
            // must be at most 10.
            if (value.MonitorSets != null)
            {
                foreach (var i in value.MonitorSets)
                {
                    // A failing set ends the configuration check before MonitorTypeBitFlags is
                    // read.
                    Validate(i);
                }
            }

            // Only the long limits apply to the node's MonitorTypeBitFlags. There is no 2^44 - 1
            // cap here.
            if (value.MonitorTypeBitFlags != 0 && value.MonitorTypeBitFlags < long.MinValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.MonitorTypeBitFlags) + " < long.min");
            }

            // The text reads "MonitorTypeBitFlags > long.max".
            if (value.MonitorTypeBitFlags > long.MaxValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.MonitorTypeBitFlags) + " > long.max");
            }

            // A 256-character schedule server URL throws "ScheduleServerUrl > byte.max".
            if ((value.ScheduleServerUrl?.Length ?? 0) > byte.MaxValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.ScheduleServerUrl) + " > byte.max");
            }

            // SyntheticLocationBitFlags is compared as int against 0..2097151.
            if (value.SyntheticLocationBitFlags != 0 && (int) value.SyntheticLocationBitFlags < 0)
            {
                // A negative result of the int cast throws "SyntheticLocationBitFlags < 0".
                throw new ArgumentOutOfRangeException(nameof(value.SyntheticLocationBitFlags) + " < " + 0);
            }

            if ((int) value.SyntheticLocationBitFlags > 2097151)
            {
                // 2097151 passes and 2097152 throws "SyntheticLocationBitFlags > 2097151".
                throw new ArgumentOutOfRangeException(nameof(value.SyntheticLocationBitFlags) + " > " + 2097151);
            }

            // SyntheticLocationId is bounded as a short here, and zero is allowed. The results
            // data requires at least 1.
            if (value.SyntheticLocationId < short.MinValue)
            {
                // Without a zero guard and with short bounds, a SyntheticLocationId of -1 passes
                // here.
                throw new ArgumentOutOfRangeException(nameof(value.SyntheticLocationId) + " < short.min");
            }

            if (value.SyntheticLocationId > short.MaxValue)
            {
                // A location id of 32768 throws "SyntheticLocationId > short.max".
                throw new ArgumentOutOfRangeException(nameof(value.SyntheticLocationId) + " > short.max");
            }

            if ((value.SyntheticLocationName?.Length ?? 0) > 128)
            {
                // A 129-character location name throws "SyntheticLocationName > 128".
                throw new ArgumentOutOfRangeException(nameof(value.SyntheticLocationName) + " > " + 128);
            }

            if (value.SyntheticNetworkType != 0 && (int) value.SyntheticNetworkType < 0)
            {
                // A zero network type skips this test. A negative result of the int cast throws
                // "SyntheticNetworkType < 0".
                throw new ArgumentOutOfRangeException(nameof(value.SyntheticNetworkType) + " < " + 0);
            }

            // SyntheticNetworkType must be in 0..9.
            if ((int) value.SyntheticNetworkType > 9)
            {
                // SyntheticNetworkType 10 throws "SyntheticNetworkType > 9".
                throw new ArgumentOutOfRangeException(nameof(value.SyntheticNetworkType) + " > " + 9);
            }

            // Version is the last of the configuration checks, reached only when all nested lists
            // pass.
            if (value.Version != 0 && value.Version < byte.MinValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.Version) + " < " + byte.MinValue);
            }

            if (value.Version > byte.MaxValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.Version) + " > byte.max");
            }
        }
        /// <summary>
        /// Checks one content zone's id, host count and version.
        /// </summary>
        public void Validate(ISyntheticNodeContentZoneData value)
        {
            // ContentZoneId 0 skips both tests.
            if (value.ContentZoneId != 0 && value.ContentZoneId < int.MinValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.ContentZoneId) + " < int.min");
            }

            // The text reads "ContentZoneId > int.max".
            if (value.ContentZoneId != 0 && value.ContentZoneId > int.MaxValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.ContentZoneId) + " > int.max");
            }

            // CountHosts must be in 0..255.
            if (value.CountHosts != 0 && value.CountHosts < byte.MinValue)
            {
                // Only a negative host count can fail this test.
                throw new ArgumentOutOfRangeException(nameof(value.CountHosts) + " < " + byte.MinValue);
            }

            if (value.CountHosts > byte.MaxValue)
            {
                // A host count of 256 throws "CountHosts > byte.max".
                throw new ArgumentOutOfRangeException(nameof(value.CountHosts) + " > byte.max");
            }

            // The version field here is named VersionContentZone, and it follows the usual 0..255
            // rule.
            if (value.VersionContentZone != 0 && value.VersionContentZone < byte.MinValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.VersionContentZone) + " < " + byte.MinValue);
            }

            if (value.VersionContentZone > byte.MaxValue)
            {
                // The text reads "VersionContentZone > byte.max".
                throw new ArgumentOutOfRangeException(nameof(value.VersionContentZone) + " > byte.max");
            }
        }
        /// <summary>
        /// Each zone goes through overload resolution on its own element type.
        /// </summary>
        public void Validate(ISyntheticNodeContentZoneDictionary value)
        {
            if (value.DictionaryContentZones != null)
            {
                foreach (var i in value.DictionaryContentZones)
                {
                    // A failing zone stops the loop before Version is checked.
                    Validate(i);
                }
            }

            // Version is read only after every zone in the dictionary has passed.
            if (value.Version != 0 && value.Version < byte.MinValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.Version) + " < " + byte.MinValue);
            }

            if (value.Version > byte.MaxValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.Version) + " > byte.max");
            }
        }
        /// <summary>
        /// Checks the cookie totals and then each cookie. CountCookies is held to 255, but this is
        /// not compared with the actual number of cookies in the dictionary.
        /// </summary>
        public void Validate(ISyntheticNodeCookieDictionary value)
        {
            // CountBytes is bounded by the int limits. It is not compared with the sizes of the
            // cookies themselves.
            if (value.CountBytes != 0 && value.CountBytes < int.MinValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.CountBytes) + " < int.min");
            }

            // The text reads "CountBytes > int.max".
            if (value.CountBytes != 0 && value.CountBytes > int.MaxValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.CountBytes) + " > int.max");
            }

            // Only a negative cookie count can fail this test.
            if (value.CountCookies != 0 && value.CountCookies < byte.MinValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.CountCookies) + " < " + byte.MinValue);
            }

            // A count of 256 throws "CountCookies > byte.max", whatever the dictionary actually
            // holds.
            if (value.CountCookies > byte.MaxValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.CountCookies) + " > byte.max");
            }

            if (value.DictionaryCookies != null)
            {
                foreach (var i in value.DictionaryCookies)
                {
                    // Cookies are checked after both counters, and the first bad cookie ends the
                    // loop.
                    Validate(i);
                }
            }

            // Version is read only after every cookie has passed.
            if (value.Version != 0 && value.Version < byte.MinValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.Version) + " < " + byte.MinValue);
            }

            if (value.Version > byte.MaxValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.Version) + " > byte.max");
            }
        }
        /// <summary>
        /// Checks the flyweight form of the cookie dictionary, using the same rules as
        /// ISyntheticNodeCookieDictionary.
        /// </summary>
        public void Validate(ISyntheticNodeCookieDictionaryFlyweight value)
        {
            // These checks are a separate copy of the non-flyweight overload. Changing a cookie
            // limit means editing both methods.
            if (value.CountBytes != 0 && value.CountBytes < int.MinValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.CountBytes) + " < int.min");
            }

            if (value.CountBytes != 0 && value.CountBytes > int.MaxValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.CountBytes) + " > int.max");
            }

            // Only a negative count can fail this test.
            if (value.CountCookies != 0 && value.CountCookies < byte.MinValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.CountCookies) + " < " + byte.MinValue);
            }

            // A count of 256 throws "CountCookies > byte.max".
            if (value.CountCookies > byte.MaxValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.CountCookies) + " > byte.max");
            }

            if (value.DictionaryCookies != null)
            {
                foreach (var i in value.DictionaryCookies)
                {
                    // The first failing cookie ends the loop and skips Version.
                    Validate(i);
                }
            }

            // Version is the last check on the flyweight dictionary.
            if (value.Version != 0 && value.Version < byte.MinValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.Version) + " < " + byte.MinValue);
            }

            if (value.Version > byte.MaxValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.Version) + " > byte.max");
            }
        }
        /// <summary>
        /// Only VersionFull is checked.
        /// </summary>
        public void Validate(ISyntheticNodeCookieMetric value)
        {
            // Only a negative VersionFull can fail this test, with text "VersionFull < 0".
            if (value.VersionFull != 0 && value.VersionFull < byte.MinValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.VersionFull) + " < " + byte.MinValue);
            }

            // A VersionFull of 256 throws "VersionFull > byte.max".
            if (value.VersionFull > byte.MaxValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.VersionFull) + " > byte.max");
            }
        }
        /// <summary>
        /// The cookie key is capped at 64 characters and the value at 255.
        /// </summary>
        public void Validate(ISyntheticNodeCookieMetricFlyweight value)
        {
            // A 65-character key throws "CookieKey > 64".
            if ((value.CookieKey?.Length ?? 0) > 64)
            {
                throw new ArgumentOutOfRangeException(nameof(value.CookieKey) + " > " + 64);
            }

            // A 256-character cookie value throws "CookieValue > byte.max".
            if ((value.CookieValue?.Length ?? 0) > byte.MaxValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.CookieValue) + " > byte.max");
            }

            // Version is the last check on a flyweight cookie.
            if (value.Version != 0 && value.Version < byte.MinValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.Version) + " < " + byte.MinValue);
            }

            if (value.Version > byte.MaxValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.Version) + " > byte.max");
            }
        }
        /// <summary>
        /// Checks dimensions, then metrics, then the version.
        /// </summary>
        public void Validate(ISyntheticNodeCustomTestDataElementContainer value)
        {
            if (value.ListDimensions != null)
            {
                // Dimensions are checked first, so a bad dimension hides any bad metric.
                foreach (var i in value.ListDimensions)
                {
                    Validate(i);
                }
            }

            if (value.ListMetrics != null)
            {
                // Metrics are checked only after every dimension has passed.
                foreach (var i in value.ListMetrics)
                {
                    Validate(i);
                }
            }

            // Version is read only after both lists pass.
            if (value.Version != 0 && value.Version < byte.MinValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.Version) + " < " + byte.MinValue);
            }

            if (value.Version > byte.MaxValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.Version) + " > byte.max");
            }
        }
        /// <summary>
        /// Checks one dimension in the order id, value, version. A dimension whose Id is 0 skips
        /// the id tests.
        /// </summary>
        public void Validate(ISyntheticNodeCustomTestDataElementDimension value)
        {
            // The id gets int bounds with zero exempt.
            if (value.Id != 0 && value.Id < int.MinValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.Id) + " < int.min");
            }

            if (value.Id != 0 && value.Id > int.MaxValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.Id) + " > int.max");
            }

            // A dimension value is capped at 2048 characters.
            if ((value.Value?.Length ?? 0) > 2048)
            {
                // A 2049-character value throws "Value > 2048".
                throw new ArgumentOutOfRangeException(nameof(value.Value) + " > " + 2048);
            }

            // Version is the last check on a dimension.
            if (value.Version != 0 && value.Version < byte.MinValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.Version) + " < " + byte.MinValue);
            }

            if (value.Version > byte.MaxValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.Version) + " > byte.max");
            }
        }
        /// <summary>
        /// Checks one metric in the order id, value, version. Here Value is numeric and is compared
        /// against double bounds.
        /// </summary>
        public void Validate(ISyntheticNodeCustomTestDataElementMetric value)
        {
            // The id gets int bounds with zero exempt, the same as a dimension id.
            if (value.Id != 0 && value.Id < int.MinValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.Id) + " < int.min");
            }

            if (value.Id != 0 && value.Id > int.MaxValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.Id) + " > int.max");
            }

            // A metric value is compared against double bounds, and zero skips both checks.
            if (value.Value != 0 && value.Value < double.MinValue)
            {
                // double.MinValue is about -1.8e308, so ordinary negative metric values pass this
                // test.
                throw new ArgumentOutOfRangeException(nameof(value.Value) + " < double.min");
            }

            if (value.Value != 0 && value.Value > double.MaxValue)
            {
                // The text reads "Value > double.max".
                throw new ArgumentOutOfRangeException(nameof(value.Value) + " > double.max");
            }

            // Version is the last check on a metric.
            if (value.Version != 0 && value.Version < byte.MinValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.Version) + " < " + byte.MinValue);
            }

            if (value.Version > byte.MaxValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.Version) + " > byte.max");
            }
        }
        /// <summary>
        /// Checks the timing phases of one host. A zero phase skips its checks, and a null
        /// SslTimeMSec skips both SSL checks.
        /// </summary>
        public void Validate(ISyntheticNodeHostCollectionData value)
        {
            // Each timing phase is bounded on its own. Nothing checks that the phases add up to
            // any total.
            if (value.ConnectTimeMSec != 0 && value.ConnectTimeMSec < int.MinValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.ConnectTimeMSec) + " < int.min");
            }

            if (value.ConnectTimeMSec != 0 && value.ConnectTimeMSec > int.MaxValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.ConnectTimeMSec) + " > int.max");
            }

            // DnsTimeMSec 0 skips both tests.
            if (value.DnsTimeMSec != 0 && value.DnsTimeMSec < int.MinValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.DnsTimeMSec) + " < int.min");
            }

            if (value.DnsTimeMSec != 0 && value.DnsTimeMSec > int.MaxValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.DnsTimeMSec) + " > int.max");
            }

            // NameForSerialization is measured between DnsTimeMSec and ReceiveTimeMSec. A
            // 256-character name throws "NameForSerialization > byte.max".
            if ((value.NameForSerialization?.Length ?? 0) > byte.MaxValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.NameForSerialization) + " > byte.max");
            }

            // ReceiveTimeMSec follows the same int rule as the other phases.
            if (value.ReceiveTimeMSec != 0 && value.ReceiveTimeMSec < int.MinValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.ReceiveTimeMSec) + " < int.min");
            }

            if (value.ReceiveTimeMSec != 0 && value.ReceiveTimeMSec > int.MaxValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.ReceiveTimeMSec) + " > int.max");
            }

            // SendTimeMSec is checked after ReceiveTimeMSec.
            if (value.SendTimeMSec != 0 && value.SendTimeMSec < int.MinValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.SendTimeMSec) + " < int.min");
            }

            if (value.SendTimeMSec != 0 && value.SendTimeMSec > int.MaxValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.SendTimeMSec) + " > int.max");
            }

            // A present SslTimeMSec of 0 is treated like a null one and skips both tests.
            if (value.SslTimeMSec.HasValue && value.SslTimeMSec.Value != 0 && value.SslTimeMSec.Value < int.MinValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.SslTimeMSec) + " < int.min");
            }

            if (value.SslTimeMSec.HasValue && value.SslTimeMSec.Value != 0 && value.SslTimeMSec.Value > int.MaxValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.SslTimeMSec) + " > int.max");
            }

            // VersionHostCollection comes before WaitTimeMSec, so a bad wait time is reported only
            // when the version passes.
            if (value.VersionHostCollection != 0 && value.VersionHostCollection < byte.MinValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.VersionHostCollection) + " < " + byte.MinValue);
            }

            if (value.VersionHostCollection > byte.MaxValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.VersionHostCollection) + " > byte.max");
            }

            // WaitTimeMSec is the last check on a host entry.
            if (value.WaitTimeMSec != 0 && value.WaitTimeMSec < int.MinValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.WaitTimeMSec) + " < int.min");
            }

            if (value.WaitTimeMSec != 0 && value.WaitTimeMSec > int.MaxValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.WaitTimeMSec) + " > int.max");
            }
        }
        /// <summary>
        /// Walks DictionaryHostCollections, passing each element to the overload picked by its
        /// static type, then checks Version. A failing element ends the call before Version is
        /// read.
        /// </summary>
        public void Validate(ISyntheticNodeHostCollectionDictionary value)
        {
            if (value.DictionaryHostCollections != null)
            {
                foreach (var i in value.DictionaryHostCollections)
                {
                    Validate(i);
                }
            }

            // Version is read only after every element has passed.
            if (value.Version != 0 && value.Version < byte.MinValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.Version) + " < " + byte.MinValue);
            }

            if (value.Version > byte.MaxValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.Version) + " > byte.max");
            }
        }
        /// <summary>
        /// Checks a single-object result.
        /// </summary>
        public void Validate(ISyntheticNodeSingleObjectTestResultsData value)
        {
            // ClientTimeMSec 0 skips both tests.
            if (value.ClientTimeMSec != 0 && value.ClientTimeMSec < int.MinValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.ClientTimeMSec) + " < int.min");
            }

            // The text reads "ClientTimeMSec > int.max".
            if (value.ClientTimeMSec != 0 && value.ClientTimeMSec > int.MaxValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.ClientTimeMSec) + " > int.max");
            }

            // A null hash is accepted. Only the lower ulong bound is tested for this field.
            if (value.ContentHashCodeDJB2.HasValue && value.ContentHashCodeDJB2.Value != 0 && value.ContentHashCodeDJB2.Value < ulong.MinValue)
            {
                // ulong.MinValue is concatenated as 0, so the text reads "ContentHashCodeDJB2 <
                // 0".
                throw new ArgumentOutOfRangeException(nameof(value.ContentHashCodeDJB2) + " < " + ulong.MinValue);
            }

            // VersionSNO sits between the hash and WireTimeMSec in the check order.
            if (value.VersionSNO != 0 && value.VersionSNO < byte.MinValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.VersionSNO) + " < " + byte.MinValue);
            }

            // A VersionSNO of 256 throws "VersionSNO > byte.max".
            if (value.VersionSNO > byte.MaxValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.VersionSNO) + " > byte.max");
            }

            // WireTimeMSec is the last check on a single-object result.
            if (value.WireTimeMSec != 0 && value.WireTimeMSec < int.MinValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.WireTimeMSec) + " < int.min");
            }

            if (value.WireTimeMSec != 0 && value.WireTimeMSec > int.MaxValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.WireTimeMSec) + " > int.max");
            }
        }
        /// <summary>
        /// Checks a whole test definition. Several fields have ranges that don't start at zero
        /// (film strip frequency 200..2000, Height and Width 300..2000), and zero is exempt from
        /// each of these lower bounds. Nested lists are all checked in the middle, after the
        /// division and ping-related scalars.
        /// </summary>
        public void Validate(ISyntheticNodeTest value)
        {
            // The real-time post URL is capped at 1024 characters. The test Url below allows 2048.
            if ((value.ApiPostUrlRealTime?.Length ?? 0) > 1024)
            {
                // ApiPostUrlRealTime is the first field checked for a test. A 1025-character URL
                // throws "ApiPostUrlRealTime > 1024".
                throw new ArgumentOutOfRangeException(nameof(value.ApiPostUrlRealTime) + " > " + 1024);
            }

            if (value.ApiPostUrlRealTimeFormatType != 0 && (int) value.ApiPostUrlRealTimeFormatType < 0)
            {
                // A zero format type skips this test. A negative result of the int cast throws
                // "ApiPostUrlRealTimeFormatType < 0".
                throw new ArgumentOutOfRangeException(nameof(value.ApiPostUrlRealTimeFormatType) + " < " + 0);
            }

            // The format type must be in 0..4.
            if ((int) value.ApiPostUrlRealTimeFormatType > 4)
            {
                // A format type of 5 throws "ApiPostUrlRealTimeFormatType > 4".
                throw new ArgumentOutOfRangeException(nameof(value.ApiPostUrlRealTimeFormatType) + " > " + 4);
            }

            // Attempts before an alert must lie in 0..255. Only a negative count can fail this
            // lower test.
            if (value.ApiPostUrlRealTimeNumOfAttemptsBeforeAlert != 0 && value.ApiPostUrlRealTimeNumOfAttemptsBeforeAlert < byte.MinValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.ApiPostUrlRealTimeNumOfAttemptsBeforeAlert) + " < " + byte.MinValue);
            }

            if (value.ApiPostUrlRealTimeNumOfAttemptsBeforeAlert > byte.MaxValue)
            {
                // 256 attempts throws "ApiPostUrlRealTimeNumOfAttemptsBeforeAlert > byte.max".
                throw new ArgumentOutOfRangeException(nameof(value.ApiPostUrlRealTimeNumOfAttemptsBeforeAlert) + " > byte.max");
            }

            // A null ApiTransactionScriptType is accepted. A present nonzero value must be in
            // 1..5.
            if (value.ApiTransactionScriptType.HasValue && value.ApiTransactionScriptType.Value != 0 && (int) value.ApiTransactionScriptType.Value < 1)
            {
                // A present script type of 0 passes. A present negative value throws
                // "ApiTransactionScriptType < 1".
                throw new ArgumentOutOfRangeException(nameof(value.ApiTransactionScriptType) + " < " + 1);
            }

            if (value.ApiTransactionScriptType.HasValue && (int) value.ApiTransactionScriptType.Value > 5)
            {
                // A present script type of 6 throws "ApiTransactionScriptType > 5".
                throw new ArgumentOutOfRangeException(nameof(value.ApiTransactionScriptType) + " > " + 5);
            }

            if (value.AuthenticationMethodTypeId != 0 && (int) value.AuthenticationMethodTypeId < 0)
            {
                // A zero method type skips this test. A negative result of the int cast throws
                // "AuthenticationMethodTypeId < 0".
                throw new ArgumentOutOfRangeException(nameof(value.AuthenticationMethodTypeId) + " < " + 0);
            }

            // AuthenticationMethodTypeId must be in 0..7.
            if ((int) value.AuthenticationMethodTypeId > 7)
            {
                // A method type of 8 throws "AuthenticationMethodTypeId > 7".
                throw new ArgumentOutOfRangeException(nameof(value.AuthenticationMethodTypeId) + " > " + 7);
            }

            // The encrypted username is capped at 256 characters, which is one more than
            // byte.MaxValue.
            if ((value.AuthenticationUserNameEncrypted?.Length ?? 0) > 256)
            {
                // 256 characters pass and 257 throw "AuthenticationUserNameEncrypted > 256".
                throw new ArgumentOutOfRangeException(nameof(value.AuthenticationUserNameEncrypted) + " > " + 256);
            }

            // A nonzero film strip frequency below 200 throws. Zero is allowed.
            if (value.CaptureSnapshotFilmStripFreq != 0 && value.CaptureSnapshotFilmStripFreq < 200)
            {
                // Worked cases: 199 throws "CaptureSnapshotFilmStripFreq < 200", and 200 is the
                // smallest nonzero value accepted.
                throw new ArgumentOutOfRangeException(nameof(value.CaptureSnapshotFilmStripFreq) + " < " + 200);
            }

            // Frequencies above 2000 throw.
            if (value.CaptureSnapshotFilmStripFreq > 2000)
            {
                // The text reads "CaptureSnapshotFilmStripFreq > 2000". 2000 itself passes.
                throw new ArgumentOutOfRangeException(nameof(value.CaptureSnapshotFilmStripFreq) + " > " + 2000);
            }

            // ContinuousFrequencyMSec is bounded as a short here, but as a ushort in IPingData.
            if (value.ContinuousFrequencyMSec != 0 && value.ContinuousFrequencyMSec < short.MinValue)
            {
                // With short bounds, a negative frequency down to -32768 passes.
                throw new ArgumentOutOfRangeException(nameof(value.ContinuousFrequencyMSec) + " < short.min");
            }

            if (value.ContinuousFrequencyMSec > short.MaxValue)
            {
                // 32768 throws "ContinuousFrequencyMSec > short.max".
                throw new ArgumentOutOfRangeException(nameof(value.ContinuousFrequencyMSec) + " > short.max");
            }

            // CustomizedFormatData is capped at 65535 characters.
            if ((value.CustomizedFormatData?.Length ?? 0) > ushort.MaxValue)
            {
                // A 65536-character payload throws "CustomizedFormatData > ushort.max".
                throw new ArgumentOutOfRangeException(nameof(value.CustomizedFormatData) + " > ushort.max");
            }

            if (value.CustomizedFormatType != 0 && (int) value.CustomizedFormatType < 0)
            {
                // A zero format type skips this test. A negative result of the int cast throws
                // "CustomizedFormatType < 0".
                throw new ArgumentOutOfRangeException(nameof(value.CustomizedFormatType) + " < " + 0);
            }

            if ((int) value.CustomizedFormatType > 4)
            {
                // A format type of 5 throws "CustomizedFormatType > 4".
                throw new ArgumentOutOfRangeException(nameof(value.CustomizedFormatType) + " > " + 4);
            }

            // Only the values of the four dictionaries are checked. Which overload each value
            // reaches depends on the dictionary's value type.
            if (value.DictionaryAuthentication != null)
            {
                foreach (var i in value.DictionaryAuthentication)
                {
                    // Authentications are checked first among the four dictionaries, then tokens,
                    // then file data, then file references.
                    Validate(i.Value);
                }
            }

            if (value.DictionaryAuthenticationTokens != null)
            {
                foreach (var i in value.DictionaryAuthenticationTokens)
                {
                    // A failing token ends the test check before any file data is looked at.
                    Validate(i.Value);
                }
            }

            if (value.DictionaryFileData != null)
            {
                foreach (var i in value.DictionaryFileData)
                {
                    // File data values come third, after both authentication dictionaries.
                    Validate(i.Value);
                }
            }

            if (value.DictionaryFileReferences != null)
            {
                foreach (var i in value.DictionaryFileReferences)
                {
                    // A failing file reference stops the test check before DivisionId and every
                    // field after it.
                    Validate(i.Value);
                }
            }

            if (value.DivisionId != 0 && value.DivisionId < int.MinValue)
            {
                // DivisionId 0 skips both tests.
                throw new ArgumentOutOfRangeException(nameof(value.DivisionId) + " < int.min");
            }

            if (value.DivisionId != 0 && value.DivisionId > int.MaxValue)
            {
                // The text reads "DivisionId > int.max".
                throw new ArgumentOutOfRangeException(nameof(value.DivisionId) + " > int.max");
            }

            if (value.DivisionParentId != 0 && value.DivisionParentId < long.MinValue)
            {
                // DivisionParentId uses long bounds, and zero skips only the lower test.
                throw new ArgumentOutOfRangeException(nameof(value.DivisionParentId) + " < long.min");
            }

            if (value.DivisionParentId > long.MaxValue)
            {
                // The text reads "DivisionParentId > long.max".
                throw new ArgumentOutOfRangeException(nameof(value.DivisionParentId) + " > long.max");
            }

            if (value.DivisionParentType != 0 && (int) value.DivisionParentType < 0)
            {
                // A zero parent type skips this test. A negative result of the int cast throws
                // "DivisionParentType < 0".
                throw new ArgumentOutOfRangeException(nameof(value.DivisionParentType) + " < " + 0);
            }

            // DivisionParentType must be in 0..222.
            if ((int) value.DivisionParentType > 222)
            {
                // A parent type of 223 throws "DivisionParentType > 222".
                throw new ArgumentOutOfRangeException(nameof(value.DivisionParentType) + " > " + 222);
            }

            // A null DnsQueryAttempts is accepted. A present one must be in 0..255.
            if (value.DnsQueryAttempts.HasValue && value.DnsQueryAttempts.Value != 0 && value.DnsQueryAttempts.Value < byte.MinValue)
            {
                // A present DnsQueryAttempts of 0 skips this test. A null one skips both.
                throw new ArgumentOutOfRangeException(nameof(value.DnsQueryAttempts) + " < " + byte.MinValue);
            }

            if (value.DnsQueryAttempts.HasValue && value.DnsQueryAttempts.Value > byte.MaxValue)
            {
                // A present value of 256 throws "DnsQueryAttempts > byte.max".
                throw new ArgumentOutOfRangeException(nameof(value.DnsQueryAttempts) + " > byte.max");
            }

            if (value.DnsQueryTimeout.HasValue && value.DnsQueryTimeout.Value != 0 && value.DnsQueryTimeout.Value < short.MinValue)
            {
                // A present timeout from -32768 to 32767 passes.
                throw new ArgumentOutOfRangeException(nameof(value.DnsQueryTimeout) + " < short.min");
            }

            if (value.DnsQueryTimeout.HasValue && value.DnsQueryTimeout.Value > short.MaxValue)
            {
                // A present timeout of 32768 throws "DnsQueryTimeout > short.max".
                throw new ArgumentOutOfRangeException(nameof(value.DnsQueryTimeout) + " > short.max");
            }

            if (value.DnsQueryTypeId != 0 && (int) value.DnsQueryTypeId < 0)
            {
                // A zero query type skips this test. A negative result of the int cast throws
                // "DnsQueryTypeId < 0".
                throw new ArgumentOutOfRangeException(nameof(value.DnsQueryTypeId) + " < " + 0);
            }

            // DnsQueryTypeId shares the 0..32769 range with the other DNS type fields.
            if ((int) value.DnsQueryTypeId > 32769)
            {
                throw new ArgumentOutOfRangeException(nameof(value.DnsQueryTypeId) + " > " + 32769);
            }

            if (value.DscpValue != 0 && value.DscpValue < byte.MinValue)
            {
                // Only a negative DscpValue can fail this test.
                throw new ArgumentOutOfRangeException(nameof(value.DscpValue) + " < " + byte.MinValue);
            }

            if (value.DscpValue > byte.MaxValue)
            {
                // A DscpValue of 256 throws "DscpValue > byte.max".
                throw new ArgumentOutOfRangeException(nameof(value.DscpValue) + " > byte.max");
            }

            // A null EcnValue is accepted. A present one must be in 0..3, narrower than the byte
            // range used in ITraceRouteData.
            if (value.EcnValue.HasValue && value.EcnValue.Value != 0 && value.EcnValue.Value < 0)
            {
                // A present negative EcnValue throws "EcnValue < 0".
                throw new ArgumentOutOfRangeException(nameof(value.EcnValue) + " < " + 0);
            }

            if (value.EcnValue.HasValue && value.EcnValue.Value > 3)
            {
                // A present EcnValue of 4 throws "EcnValue > 3".
                throw new ArgumentOutOfRangeException(nameof(value.EcnValue) + " > " + 3);
            }

            if (value.EmulatedPlusUserAgentType != 0 && (int) value.EmulatedPlusUserAgentType < 0)
            {
                // A zero user agent type skips this test. A negative result of the int cast throws
                // "EmulatedPlusUserAgentType < 0".
                throw new ArgumentOutOfRangeException(nameof(value.EmulatedPlusUserAgentType) + " < " + 0);
            }

            // EmulatedPlusUserAgentType must be in 0..61.
            if ((int) value.EmulatedPlusUserAgentType > 61)
            {
                // A user agent type of 62 throws "EmulatedPlusUserAgentType > 61".
                throw new ArgumentOutOfRangeException(nameof(value.EmulatedPlusUserAgentType) + " > " + 61);
            }

            if (value.FtpTestBitFlags != 0 && value.FtpTestBitFlags < byte.MinValue)
            {
                // The lower test compares the flags without a cast. The upper test casts them to
                // ulong.
                throw new ArgumentOutOfRangeException(nameof(value.FtpTestBitFlags) + " < " + byte.MinValue);
            }

            // FtpTestBitFlags above 6 throws.
            if ((ulong)value.FtpTestBitFlags > 6)
            {
                // FtpTestBitFlags 6 passes and 7 throws "FtpTestBitFlags > 6".
                throw new ArgumentOutOfRangeException(nameof(value.FtpTestBitFlags) + " > " + 6);
            }

            if (value.FtpTestUploadFileSize != 0 && value.FtpTestUploadFileSize < int.MinValue)
            {
                // The upload size uses int bounds with zero exempt.
                throw new ArgumentOutOfRangeException(nameof(value.FtpTestUploadFileSize) + " < int.min");
            }

            if (value.FtpTestUploadFileSize != 0 && value.FtpTestUploadFileSize > int.MaxValue)
            {
                // The text reads "FtpTestUploadFileSize > int.max".
                throw new ArgumentOutOfRangeException(nameof(value.FtpTestUploadFileSize) + " > int.max");
            }

            if (value.GroupNumber != 0 && value.GroupNumber < byte.MinValue)
            {
                // GroupNumber here allows 0..255, while a monitor set allows only 0..10.
                throw new ArgumentOutOfRangeException(nameof(value.GroupNumber) + " < " + byte.MinValue);
            }

            if (value.GroupNumber > byte.MaxValue)
            {
                // A GroupNumber of 256 throws "GroupNumber > byte.max".
                throw new ArgumentOutOfRangeException(nameof(value.GroupNumber) + " > byte.max");
            }

            // A nonzero Height below 300 throws, and above 2000 always throws. Width follows the
            // same rule.
            if (value.Height != 0 && value.Height < 300)
            {
                // Worked cases: 0 passes, 299 throws "Height < 300", and 300 through 2000 pass.
                throw new ArgumentOutOfRangeException(nameof(value.Height) + " < " + 300);
            }

            if (value.Height > 2000)
            {
                // A Height of 2001 throws "Height > 2000".
                throw new ArgumentOutOfRangeException(nameof(value.Height) + " > " + 2000);
            }

            if (value.HttpMethodTypeId != 0 && (int) value.HttpMethodTypeId < 0)
            {
                // A zero method skips this test. A negative result of the int cast throws
                // "HttpMethodTypeId < 0".
                throw new ArgumentOutOfRangeException(nameof(value.HttpMethodTypeId) + " < " + 0);
            }

            // HttpMethodTypeId must be in 0..6.
            if ((int) value.HttpMethodTypeId > 6)
            {
                // HttpMethodTypeId 7 throws "HttpMethodTypeId > 6".
                throw new ArgumentOutOfRangeException(nameof(value.HttpMethodTypeId) + " > " + 6);
            }

            if (value.HttpSettingsId != 0 && (int) value.HttpSettingsId < 0)
            {
                // A zero settings id skips this test. A negative result of the int cast throws
                // "HttpSettingsId < 0".
                throw new ArgumentOutOfRangeException(nameof(value.HttpSettingsId) + " < " + 0);
            }

            // HttpSettingsId must be in 0..4.
            if ((int) value.HttpSettingsId > 4)
            {
                // HttpSettingsId 5 throws "HttpSettingsId > 4".
                throw new ArgumentOutOfRangeException(nameof(value.HttpSettingsId) + " > " + 4);
            }

            if (value.InstantaneousId != 0 && value.InstantaneousId < long.MinValue)
            {
                // InstantaneousId uses long bounds, and zero skips only the lower test.
                throw new ArgumentOutOfRangeException(nameof(value.InstantaneousId) + " < long.min");
            }

            if (value.InstantaneousId > long.MaxValue)
            {
                // The text reads "InstantaneousId > long.max".
                throw new ArgumentOutOfRangeException(nameof(value.InstantaneousId) + " > long.max");
            }

            if (value.LastHopProbeCount != 0 && value.LastHopProbeCount < 0)
            {
                // A negative LastHopProbeCount throws "LastHopProbeCount < 0".
                throw new ArgumentOutOfRangeException(nameof(value.LastHopProbeCount) + " < " + 0);
            }

            // LastHopProbeCount must be in 0..20. ThresholdForContinuousFailingHops uses the same
            // range.
            if (value.LastHopProbeCount > 20)
            {
                // 21 throws "LastHopProbeCount > 20".
                throw new ArgumentOutOfRangeException(nameof(value.LastHopProbeCount) + " > " + 20);
            }

            // Alert group items are checked through the IFeederAlertGroupItem overload, so each
            // needs AlertGroupId >= 1 and Id >= 1.
            if (value.ListAlertGroupItems != null)
            {
                foreach (var i in value.ListAlertGroupItems)
                {
                    // A failing alert item stops this loop and every list and scalar after it.
                    Validate(i);
                }
            }

            if (value.ListApiRealTimeSummaryAlertGroupItems != null)
            {
                foreach (var i in value.ListApiRealTimeSummaryAlertGroupItems)
                {
                    // Real-time summary alert items are checked after the main alert items.
                    Validate(i);
                }
            }

            if (value.ListApiRealTimeSummaryRequestHeaders != null)
            {
                foreach (var i in value.ListApiRealTimeSummaryRequestHeaders)
                {
                    // Summary request headers come after the summary alert items.
                    Validate(i);
                }
            }

            // Each custom element goes through overload resolution on its element type.
            if (value.ListCustomTestDataElements != null)
            {
                foreach (var i in value.ListCustomTestDataElements)
                {
                    // A failing custom element stops the test before labels are checked.
                    Validate(i);
                }
            }

            if (value.ListLabels != null)
            {
                foreach (var i in value.ListLabels)
                {
                    // Labels are checked after custom data elements.
                    Validate(i);
                }
            }

            if (value.ListNodeToNodeInfo != null)
            {
                foreach (var i in value.ListNodeToNodeInfo)
                {
                    // Node-to-node targets are checked after labels.
                    Validate(i);
                }
            }

            // Each proxy config goes to the IFeederProxyConfig overload, which also checks every
            // authentication it holds.
            if (value.ListProxyConfig != null)
            {
                foreach (var i in value.ListProxyConfig)
                {
                    // A failing proxy config stops the test before request headers are checked.
                    Validate(i);
                }
            }

            if (value.ListRequestHeaders != null)
            {
                foreach (var i in value.ListRequestHeaders)
                {
                    // Request headers are the last list. After them, only scalar fields remain.
                    Validate(i);
                }
            }

            // MaxDownloadBytes 0 skips both tests.
            if (value.MaxDownloadBytes != 0 && value.MaxDownloadBytes < int.MinValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.MaxDownloadBytes) + " < int.min");
            }

            if (value.MaxDownloadBytes != 0 && value.MaxDownloadBytes > int.MaxValue)
            {
                // The text reads "MaxDownloadBytes > int.max".
                throw new ArgumentOutOfRangeException(nameof(value.MaxDownloadBytes) + " > int.max");
            }

            if (value.MaxStepRuntimeSecOverride != 0 && value.MaxStepRuntimeSecOverride < 0)
            {
                // A negative override throws "MaxStepRuntimeSecOverride < 0".
                throw new ArgumentOutOfRangeException(nameof(value.MaxStepRuntimeSecOverride) + " < " + 0);
            }

            // MaxStepRuntimeSecOverride must be in 0..300 seconds.
            if (value.MaxStepRuntimeSecOverride > 300)
            {
                // An override of 301 seconds throws "MaxStepRuntimeSecOverride > 300".
                throw new ArgumentOutOfRangeException(nameof(value.MaxStepRuntimeSecOverride) + " > " + 300);
            }

            // Zero passes. Any other value must be in 1..17592186044415, the same cap as the alert
            // items.
            if (value.MonitorTypeBitFlags != 0 && (long)value.MonitorTypeBitFlags < 1)
            {
                // A negative long mask throws "MonitorTypeBitFlags < 1".
                throw new ArgumentOutOfRangeException(nameof(value.MonitorTypeBitFlags) + " < " + 1);
            }

            if ((long)value.MonitorTypeBitFlags > 17592186044415)
            {
                // A mask of 17592186044416 is the first value that throws.
                throw new ArgumentOutOfRangeException(nameof(value.MonitorTypeBitFlags) + " > " + 17592186044415);
            }

            if ((value.MonitorVersion?.Length ?? 0) > byte.MaxValue)
            {
                // A 256-character monitor version throws "MonitorVersion > byte.max".
                throw new ArgumentOutOfRangeException(nameof(value.MonitorVersion) + " > byte.max");
            }

            if (value.MonitorVersionId.HasValue && value.MonitorVersionId.Value != 0 && value.MonitorVersionId.Value < int.MinValue)
            {
                // A present MonitorVersionId of 0 skips both tests, the same as a null one.
                throw new ArgumentOutOfRangeException(nameof(value.MonitorVersionId) + " < int.min");
            }

            if (value.MonitorVersionId.HasValue && value.MonitorVersionId.Value != 0 && value.MonitorVersionId.Value > int.MaxValue)
            {
                // The text reads "MonitorVersionId > int.max".
                throw new ArgumentOutOfRangeException(nameof(value.MonitorVersionId) + " > int.max");
            }

            // A null MonitorVersionType is accepted. A present nonzero value, cast to byte, must
            // be in 1..3.
            if (value.MonitorVersionType.HasValue && value.MonitorVersionType.Value != 0 && (byte) value.MonitorVersionType.Value < 1)
            {
                // A present zero passes, because it skips this test and is not above 3.
                throw new ArgumentOutOfRangeException(nameof(value.MonitorVersionType) + " < " + 1);
            }

            if (value.MonitorVersionType.HasValue && (byte) value.MonitorVersionType.Value > 3)
            {
                // A present MonitorVersionType of 4 throws "MonitorVersionType > 3".
                throw new ArgumentOutOfRangeException(nameof(value.MonitorVersionType) + " > " + 3);
            }

            // PingAttempts and PingBufferSize must each be in 0..32767.
            if (value.PingAttempts != 0 && value.PingAttempts < 0)
            {
                // A negative PingAttempts throws "PingAttempts < 0".
                throw new ArgumentOutOfRangeException(nameof(value.PingAttempts) + " < " + 0);
            }

            if (value.PingAttempts > short.MaxValue)
            {
                // 32768 throws "PingAttempts > short.max".
                throw new ArgumentOutOfRangeException(nameof(value.PingAttempts) + " > short.max");
            }

            if (value.PingBufferSize != 0 && value.PingBufferSize < 0)
            {
                // A negative PingBufferSize throws "PingBufferSize < 0".
                throw new ArgumentOutOfRangeException(nameof(value.PingBufferSize) + " < " + 0);
            }

            if (value.PingBufferSize > short.MaxValue)
            {
                // 32768 throws "PingBufferSize > short.max".
                throw new ArgumentOutOfRangeException(nameof(value.PingBufferSize) + " > short.max");
            }

            if ((value.PingOverride?.Length ?? 0) > byte.MaxValue)
            {
                // A 256-character override throws "PingOverride > byte.max".
                throw new ArgumentOutOfRangeException(nameof(value.PingOverride) + " > byte.max");
            }

            if (value.PingsPerHop != 0 && value.PingsPerHop < 0)
            {
                // A negative PingsPerHop throws "PingsPerHop < 0".
                throw new ArgumentOutOfRangeException(nameof(value.PingsPerHop) + " < " + 0);
            }

            // PingsPerHop must be in 0..10.
            if (value.PingsPerHop > 10)
            {
                // PingsPerHop 11 throws "PingsPerHop > 10".
                throw new ArgumentOutOfRangeException(nameof(value.PingsPerHop) + " > " + 10);
            }

            if (value.PlaybackTime != 0 && value.PlaybackTime < byte.MinValue)
            {
                // Only a negative PlaybackTime can fail this test.
                throw new ArgumentOutOfRangeException(nameof(value.PlaybackTime) + " < " + byte.MinValue);
            }

            if (value.PlaybackTime > byte.MaxValue)
            {
                // A PlaybackTime of 256 throws "PlaybackTime > byte.max".
                throw new ArgumentOutOfRangeException(nameof(value.PlaybackTime) + " > byte.max");
            }

            // PublishMessage and PublishTopic are each capped at 2048 characters. SubscribeTopic
            // allows only 255.
            if ((value.PublishMessage?.Length ?? 0) > 2048)
            {
                // A 2049-character message throws "PublishMessage > 2048".
                throw new ArgumentOutOfRangeException(nameof(value.PublishMessage) + " > " + 2048);
            }

            if ((value.PublishTopic?.Length ?? 0) > 2048)
            {
                // A 2049-character topic throws "PublishTopic > 2048".
                throw new ArgumentOutOfRangeException(nameof(value.PublishTopic) + " > " + 2048);
            }

            if ((value.RequestPostData?.Length ?? 0) > ushort.MaxValue)
            {
                // A 65536-character post body throws "RequestPostData > ushort.max".
                throw new ArgumentOutOfRangeException(nameof(value.RequestPostData) + " > ushort.max");
            }

            if (value.RequestPostDataFormatType != 0 && (int) value.RequestPostDataFormatType < 0)
            {
                // A zero format type skips this test. A negative result of the int cast throws
                // "RequestPostDataFormatType < 0".
                throw new ArgumentOutOfRangeException(nameof(value.RequestPostDataFormatType) + " < " + 0);
            }

            // RequestPostDataFormatType must be in 0..2.
            if ((int) value.RequestPostDataFormatType > 2)
            {
                // A format type of 3 throws "RequestPostDataFormatType > 2".
                throw new ArgumentOutOfRangeException(nameof(value.RequestPostDataFormatType) + " > " + 2);
            }

            if (value.RunMinutesFrequency != 0 && value.RunMinutesFrequency < int.MinValue)
            {
                // RunMinutesFrequency has no lower limit above int.MinValue, so 0 and negative
                // frequencies pass.
                throw new ArgumentOutOfRangeException(nameof(value.RunMinutesFrequency) + " < int.min");
            }

            if (value.RunMinutesFrequency != 0 && value.RunMinutesFrequency > int.MaxValue)
            {
                // The text reads "RunMinutesFrequency > int.max".
                throw new ArgumentOutOfRangeException(nameof(value.RunMinutesFrequency) + " > int.max");
            }

            // SelfZonePattern is capped at 1024 characters.
            if ((value.SelfZonePattern?.Length ?? 0) > 1024)
            {
                // A 1025-character pattern throws "SelfZonePattern > 1024".
                throw new ArgumentOutOfRangeException(nameof(value.SelfZonePattern) + " > " + 1024);
            }

            if (value.SelfZoneRegexFlag != 0 && value.SelfZoneRegexFlag < byte.MinValue)
            {
                // The lower test compares the flag without a cast. The upper test casts it to
                // ulong.
                throw new ArgumentOutOfRangeException(nameof(value.SelfZoneRegexFlag) + " < " + byte.MinValue);
            }

            // SelfZoneRegexFlag must be in 0..31, the same range as the other regex flag fields.
            if ((ulong)value.SelfZoneRegexFlag > 31)
            {
                // A regex flag of 32 throws "SelfZoneRegexFlag > 31".
                throw new ArgumentOutOfRangeException(nameof(value.SelfZoneRegexFlag) + " > " + 31);
            }

            if ((value.SubscribeTopic?.Length ?? 0) > byte.MaxValue)
            {
                // A 256-character topic throws "SubscribeTopic > byte.max".
                throw new ArgumentOutOfRangeException(nameof(value.SubscribeTopic) + " > byte.max");
            }

            // SyntheticLocationId has no zero exemption. It must fit short.
            if (value.SyntheticLocationId < short.MinValue)
            {
                // Location ids from -32768 to 32767 pass, 0 included. The results data requires at
                // least 1.
                throw new ArgumentOutOfRangeException(nameof(value.SyntheticLocationId) + " < short.min");
            }

            if (value.SyntheticLocationId > short.MaxValue)
            {
                // 32768 throws "SyntheticLocationId > short.max".
                throw new ArgumentOutOfRangeException(nameof(value.SyntheticLocationId) + " > short.max");
            }

            if (value.TestBitFlags != 0 && value.TestBitFlags < byte.MinValue)
            {
                // The lower test compares TestBitFlags without a cast.
                throw new ArgumentOutOfRangeException(nameof(value.TestBitFlags) + " < " + byte.MinValue);
            }

            // TestBitFlags above 55 throws.
            if ((ulong)value.TestBitFlags > 55)
            {
                // TestBitFlags 55 passes and 56 throws "TestBitFlags > 55".
                throw new ArgumentOutOfRangeException(nameof(value.TestBitFlags) + " > " + 55);
            }

            if (value.TestId != 0 && value.TestId < long.MinValue)
            {
                // TestId 0 skips the lower test.
                throw new ArgumentOutOfRangeException(nameof(value.TestId) + " < long.min");
            }

            if (value.TestId > long.MaxValue)
            {
                // The text reads "TestId > long.max".
                throw new ArgumentOutOfRangeException(nameof(value.TestId) + " > long.max");
            }

            if (value.TestIdDeprecated != 0 && value.TestIdDeprecated < long.MinValue)
            {
                // TestIdDeprecated gets the same long bounds as TestId and is checked right after
                // it.
                throw new ArgumentOutOfRangeException(nameof(value.TestIdDeprecated) + " < long.min");
            }

            if (value.TestIdDeprecated > long.MaxValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.TestIdDeprecated) + " > long.max");
            }

            if ((value.TestName?.Length ?? 0) > 128)
            {
                // A 129-character test name throws "TestName > 128".
                throw new ArgumentOutOfRangeException(nameof(value.TestName) + " > " + 128);
            }

            if (value.TestTypeId != 0 && (int) value.TestTypeId < 0)
            {
                // A zero test type skips this test. A negative result of the int cast throws
                // "TestTypeId < 0".
                throw new ArgumentOutOfRangeException(nameof(value.TestTypeId) + " < " + 0);
            }

            // TestTypeId must be in 0..5.
            if ((int) value.TestTypeId > 5)
            {
                // TestTypeId 6 throws "TestTypeId > 5".
                throw new ArgumentOutOfRangeException(nameof(value.TestTypeId) + " > " + 5);
            }

            if (value.TestVersion != 0 && value.TestVersion < byte.MinValue)
            {
                // TestVersion and Version are separate fields, each held to 0..255 and checked at
                // different points.
                throw new ArgumentOutOfRangeException(nameof(value.TestVersion) + " < " + byte.MinValue);
            }

            if (value.TestVersion > byte.MaxValue)
            {
                // A TestVersion of 256 throws "TestVersion > byte.max".
                throw new ArgumentOutOfRangeException(nameof(value.TestVersion) + " > byte.max");
            }

            if (value.ThresholdForContinuousFailingHops != 0 && value.ThresholdForContinuousFailingHops < 0)
            {
                // A negative threshold throws "ThresholdForContinuousFailingHops < 0".
                throw new ArgumentOutOfRangeException(nameof(value.ThresholdForContinuousFailingHops) + " < " + 0);
            }

            if (value.ThresholdForContinuousFailingHops > 20)
            {
                // 21 throws "ThresholdForContinuousFailingHops > 20".
                throw new ArgumentOutOfRangeException(nameof(value.ThresholdForContinuousFailingHops) + " > " + 20);
            }

            // Url is capped at 2048 characters.
            if ((value.Url?.Length ?? 0) > 2048)
            {
                // A 2049-character Url throws "Url > 2048".
                throw new ArgumentOutOfRangeException(nameof(value.Url) + " > " + 2048);
            }

            // Version is not the last check here. WaitForNoRequestOverride and Width follow it.
            if (value.Version != 0 && value.Version < byte.MinValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.Version) + " < " + byte.MinValue);
            }

            if (value.Version > byte.MaxValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.Version) + " > byte.max");
            }

            // WaitForNoRequestOverride must fit short.
            if (value.WaitForNoRequestOverride != 0 && value.WaitForNoRequestOverride < short.MinValue)
            {
                // The override accepts any value from -32768 to 32767.
                throw new ArgumentOutOfRangeException(nameof(value.WaitForNoRequestOverride) + " < short.min");
            }

            if (value.WaitForNoRequestOverride > short.MaxValue)
            {
                // 32768 throws "WaitForNoRequestOverride > short.max".
                throw new ArgumentOutOfRangeException(nameof(value.WaitForNoRequestOverride) + " > short.max");
            }

            if (value.Width != 0 && value.Width < 300)
            {
                // Width follows the same rule as Height: 299 throws "Width < 300", and 0 passes.
                throw new ArgumentOutOfRangeException(nameof(value.Width) + " < " + 300);
            }

            if (value.Width > 2000)
            {
                // A Width of 2001 throws "Width > 2000". This is the last check on a test.
                throw new ArgumentOutOfRangeException(nameof(value.Width) + " > " + 2000);
            }
        }
        /// <summary>
        /// Checks one bottleneck entry. Host is required here, and this is the only null check in
        /// the class that throws.
        /// </summary>
        public void Validate(ISyntheticNodeTriggeredAlertBottleneckData value)
        {
            // A null Host throws ArgumentNullException instead of ArgumentOutOfRangeException, so
            // callers that catch only the range exception will not catch it.
            if (value.Host == null)
            {
                // ArgumentNullException's string constructor also takes a parameter name, so the
                // text "Host == null" ends up in ParamName.
                throw new ArgumentNullException(nameof(value.Host) + " == null");
            }

            // Host is already known to be non-null here. Its length cap is 255.
            if ((value.Host?.Length ?? 0) > byte.MaxValue)
            {
                // A 256-character host throws "Host > byte.max".
                throw new ArgumentOutOfRangeException(nameof(value.Host) + " > byte.max");
            }

            if (value.ImpactTimeMSec != 0 && value.ImpactTimeMSec < int.MinValue)
            {
                // ImpactTimeMSec 0 skips both tests.
                throw new ArgumentOutOfRangeException(nameof(value.ImpactTimeMSec) + " < int.min");
            }

            if (value.ImpactTimeMSec != 0 && value.ImpactTimeMSec > int.MaxValue)
            {
                // The text reads "ImpactTimeMSec > int.max".
                throw new ArgumentOutOfRangeException(nameof(value.ImpactTimeMSec) + " > int.max");
            }

            // Version is the last check on a bottleneck entry.
            if (value.Version != 0 && value.Version < byte.MinValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.Version) + " < " + byte.MinValue);
            }

            if (value.Version > byte.MaxValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.Version) + " > byte.max");
            }
        }
        /// <summary>
        /// Checks one triggered alert item and each bottleneck entry it lists.
        /// </summary>
        public void Validate(ISyntheticNodeTriggeredAlertGroupItemData value)
        {
            // AlertGroupItemId 0 skips both tests, unlike the Id rule in IFeederAlertGroupItem.
            if (value.AlertGroupItemId != 0 && value.AlertGroupItemId < int.MinValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.AlertGroupItemId) + " < int.min");
            }

            // The text reads "AlertGroupItemId > int.max".
            if (value.AlertGroupItemId != 0 && value.AlertGroupItemId > int.MaxValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.AlertGroupItemId) + " > int.max");
            }

            // AlertSubTypeId must fit ushort here, while AlertSubTypeIdOld must fit byte.
            if (value.AlertSubTypeId != 0 && value.AlertSubTypeId < ushort.MinValue)
            {
                // Only a negative subtype can fail this test, with text "AlertSubTypeId < 0".
                throw new ArgumentOutOfRangeException(nameof(value.AlertSubTypeId) + " < " + ushort.MinValue);
            }

            if (value.AlertSubTypeId > ushort.MaxValue)
            {
                // A subtype of 65536 throws "AlertSubTypeId > ushort.max".
                throw new ArgumentOutOfRangeException(nameof(value.AlertSubTypeId) + " > ushort.max");
            }

            if (value.AlertSubTypeIdOld != 0 && value.AlertSubTypeIdOld < byte.MinValue)
            {
                // Only a negative old subtype can fail this test.
                throw new ArgumentOutOfRangeException(nameof(value.AlertSubTypeIdOld) + " < " + byte.MinValue);
            }

            if (value.AlertSubTypeIdOld > byte.MaxValue)
            {
                // An old subtype of 256 throws "AlertSubTypeIdOld > byte.max".
                throw new ArgumentOutOfRangeException(nameof(value.AlertSubTypeIdOld) + " > byte.max");
            }

            // AlertTypeId here allows 0..255, wider than the 0..30 in IFeederAlertGroupItem.
            if (value.AlertTypeId != 0 && value.AlertTypeId < byte.MinValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.AlertTypeId) + " < " + byte.MinValue);
            }

            if (value.AlertTypeId > byte.MaxValue)
            {
                // An alert type of 256 throws "AlertTypeId > byte.max".
                throw new ArgumentOutOfRangeException(nameof(value.AlertTypeId) + " > byte.max");
            }

            // Only a negative code can fail this test.
            if (value.ErrorCode != 0 && value.ErrorCode < ushort.MinValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.ErrorCode) + " < " + ushort.MinValue);
            }

            if (value.ErrorCode > ushort.MaxValue)
            {
                // ErrorCode 65535 passes and 65536 throws "ErrorCode > ushort.max".
                throw new ArgumentOutOfRangeException(nameof(value.ErrorCode) + " > ushort.max");
            }

            // ErrorKey is capped at 512 characters and ErrorValue at 64.
            if ((value.ErrorKey?.Length ?? 0) > 512)
            {
                // A 513-character key throws "ErrorKey > 512".
                throw new ArgumentOutOfRangeException(nameof(value.ErrorKey) + " > " + 512);
            }

            if ((value.ErrorValue?.Length ?? 0) > 64)
            {
                // A 65-character value throws "ErrorValue > 64".
                throw new ArgumentOutOfRangeException(nameof(value.ErrorValue) + " > " + 64);
            }

            // Each bottleneck entry must have a non-null Host, or the whole item fails with
            // ArgumentNullException.
            if (value.ListBottleneckData != null)
            {
                foreach (var i in value.ListBottleneckData)
                {
                    // The loop stops at the first bad bottleneck entry. The remaining entries and
                    // every field after the list go unchecked.
                    Validate(i);
                }
            }

            // TransactionStepIndex must be in 0..255.
            if (value.TransactionStepIndex != 0 && value.TransactionStepIndex < byte.MinValue)
            {
                // Only a negative step index can fail this test.
                throw new ArgumentOutOfRangeException(nameof(value.TransactionStepIndex) + " < " + byte.MinValue);
            }

            if (value.TransactionStepIndex > byte.MaxValue)
            {
                // A step index of 256 throws "TransactionStepIndex > byte.max".
                throw new ArgumentOutOfRangeException(nameof(value.TransactionStepIndex) + " > byte.max");
            }

            // A 256-character step name throws "TransactionStepName > byte.max".
            if ((value.TransactionStepName?.Length ?? 0) > byte.MaxValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.TransactionStepName) + " > byte.max");
            }

            if (value.TriggerValue != 0 && value.TriggerValue < float.MinValue)
            {
                // TriggerValue uses float bounds, so ordinary negative trigger values pass.
                throw new ArgumentOutOfRangeException(nameof(value.TriggerValue) + " < float.min");
            }

            if (value.TriggerValue != 0 && value.TriggerValue > float.MaxValue)
            {
                // The text reads "TriggerValue > float.max".
                throw new ArgumentOutOfRangeException(nameof(value.TriggerValue) + " > float.max");
            }

            // Version is the last check on a triggered alert item.
            if (value.Version != 0 && value.Version < byte.MinValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.Version) + " < " + byte.MinValue);
            }

            if (value.Version > byte.MaxValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.Version) + " > byte.max");
            }
        }
        /// <summary>
        /// Checks one waterfall request.
        /// </summary>
        public void Validate(ISyntheticNodeWaterfallMetric value)
        {
            // BlockedTimeMSec 0 skips both tests, and negative times inside the int range pass.
            if (value.BlockedTimeMSec != 0 && value.BlockedTimeMSec < int.MinValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.BlockedTimeMSec) + " < int.min");
            }

            // The text reads "BlockedTimeMSec > int.max".
            if (value.BlockedTimeMSec != 0 && value.BlockedTimeMSec > int.MaxValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.BlockedTimeMSec) + " > int.max");
            }

            // BrowserErrorString is capped at 64 characters.
            if ((value.BrowserErrorString?.Length ?? 0) > 64)
            {
                // A 65-character browser error throws "BrowserErrorString > 64".
                throw new ArgumentOutOfRangeException(nameof(value.BrowserErrorString) + " > " + 64);
            }

            if (value.ConnectionIndex != 0 && value.ConnectionIndex < short.MinValue)
            {
                // ConnectionIndex accepts values from -32768 to 32767.
                throw new ArgumentOutOfRangeException(nameof(value.ConnectionIndex) + " < short.min");
            }

            if (value.ConnectionIndex > short.MaxValue)
            {
                // 32768 throws "ConnectionIndex > short.max".
                throw new ArgumentOutOfRangeException(nameof(value.ConnectionIndex) + " > short.max");
            }

            // ConnectTimeMSec follows the int rule of the other timing phases.
            if (value.ConnectTimeMSec != 0 && value.ConnectTimeMSec < int.MinValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.ConnectTimeMSec) + " < int.min");
            }

            if (value.ConnectTimeMSec != 0 && value.ConnectTimeMSec > int.MaxValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.ConnectTimeMSec) + " > int.max");
            }

            // A nonzero ContentBytes below 0 throws, so negative sizes are rejected.
            // ContentBytesDecompressed follows the same rule.
            if (value.ContentBytes != 0 && value.ContentBytes < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(value.ContentBytes) + " < " + 0);
            }

            if (value.ContentBytes != 0 && value.ContentBytes > int.MaxValue)
            {
                // Sizes up to 2147483647 pass. Larger values throw "ContentBytes > int.max".
                throw new ArgumentOutOfRangeException(nameof(value.ContentBytes) + " > int.max");
            }

            if (value.ContentBytesDecompressed != 0 && value.ContentBytesDecompressed < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(value.ContentBytesDecompressed) + " < " + 0);
            }

            // The text reads "ContentBytesDecompressed > int.max".
            if (value.ContentBytesDecompressed != 0 && value.ContentBytesDecompressed > int.MaxValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.ContentBytesDecompressed) + " > int.max");
            }

            // A 65-character content type throws "ContentType > 64".
            if ((value.ContentType?.Length ?? 0) > 64)
            {
                throw new ArgumentOutOfRangeException(nameof(value.ContentType) + " > " + 64);
            }

            // DnsTimeMSec 0 skips both tests.
            if (value.DnsTimeMSec != 0 && value.DnsTimeMSec < int.MinValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.DnsTimeMSec) + " < int.min");
            }

            if (value.DnsTimeMSec != 0 && value.DnsTimeMSec > int.MaxValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.DnsTimeMSec) + " > int.max");
            }

            if (value.ErrorCode != 0 && (int) value.ErrorCode < 0)
            {
                // A zero code skips this test. A negative result of the int cast throws "ErrorCode
                // < 0".
                throw new ArgumentOutOfRangeException(nameof(value.ErrorCode) + " < " + 0);
            }

            // ErrorCode is compared as int against 0..65535.
            if ((int) value.ErrorCode > 65535)
            {
                // 65536 throws "ErrorCode > 65535".
                throw new ArgumentOutOfRangeException(nameof(value.ErrorCode) + " > " + 65535);
            }

            if (value.FlagsForSerialization != 0 && (int) value.FlagsForSerialization < 0)
            {
                // Zero flags skip this test. A negative result of the int cast throws
                // "FlagsForSerialization < 0".
                throw new ArgumentOutOfRangeException(nameof(value.FlagsForSerialization) + " < " + 0);
            }

            // FlagsForSerialization must be in 0..131071.
            if ((int) value.FlagsForSerialization > 131071)
            {
                // 131071 passes and 131072 throws "FlagsForSerialization > 131071".
                throw new ArgumentOutOfRangeException(nameof(value.FlagsForSerialization) + " > " + 131071);
            }

            if (value.HeaderBytes != 0 && value.HeaderBytes < short.MinValue)
            {
                // HeaderBytes accepts any value from -32768 up.
                throw new ArgumentOutOfRangeException(nameof(value.HeaderBytes) + " < short.min");
            }

            // HeaderBytes must fit short, at most 32767.
            if (value.HeaderBytes > short.MaxValue)
            {
                // 32768 throws "HeaderBytes > short.max".
                throw new ArgumentOutOfRangeException(nameof(value.HeaderBytes) + " > short.max");
            }

            // HttpRequestHeaders is capped at 16384 characters.
            if ((value.HttpRequestHeaders?.Length ?? 0) > 16384)
            {
                // A 16385-character header block throws "HttpRequestHeaders > 16384".
                throw new ArgumentOutOfRangeException(nameof(value.HttpRequestHeaders) + " > " + 16384);
            }

            if (value.MethodType != 0 && (int) value.MethodType < 0)
            {
                // A zero method type skips this test. A negative result of the int cast throws
                // "MethodType < 0".
                throw new ArgumentOutOfRangeException(nameof(value.MethodType) + " < " + 0);
            }

            // MethodType must be in 0..38.
            if ((int) value.MethodType > 38)
            {
                // MethodType 39 throws "MethodType > 38".
                throw new ArgumentOutOfRangeException(nameof(value.MethodType) + " > " + 38);
            }

            // ReceiveTimeMSec follows the same int rule as the other phases.
            if (value.ReceiveTimeMSec != 0 && value.ReceiveTimeMSec < int.MinValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.ReceiveTimeMSec) + " < int.min");
            }

            if (value.ReceiveTimeMSec != 0 && value.ReceiveTimeMSec > int.MaxValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.ReceiveTimeMSec) + " > int.max");
            }

            // Only a negative redirect level can fail this test.
            if (value.RedirectLevel != 0 && value.RedirectLevel < byte.MinValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.RedirectLevel) + " < " + byte.MinValue);
            }

            // A redirect level of 256 throws "RedirectLevel > byte.max".
            if (value.RedirectLevel > byte.MaxValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.RedirectLevel) + " > byte.max");
            }

            // A zero return code skips this test. A negative result of the int cast throws
            // "ReturnCodeForSerialization < 0".
            if (value.ReturnCodeForSerialization != 0 && (int) value.ReturnCodeForSerialization < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(value.ReturnCodeForSerialization) + " < " + 0);
            }

            // ReturnCodeForSerialization must be in 0..505.
            if ((int) value.ReturnCodeForSerialization > 505)
            {
                // 505 passes and 506 throws "ReturnCodeForSerialization > 505".
                throw new ArgumentOutOfRangeException(nameof(value.ReturnCodeForSerialization) + " > " + 505);
            }

            // SendTimeMSec 0 skips both tests.
            if (value.SendTimeMSec != 0 && value.SendTimeMSec < int.MinValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.SendTimeMSec) + " < int.min");
            }

            if (value.SendTimeMSec != 0 && value.SendTimeMSec > int.MaxValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.SendTimeMSec) + " > int.max");
            }

            // SslTimeMSec here is checked directly, not through HasValue as in the host collection
            // overload.
            if (value.SslTimeMSec != 0 && value.SslTimeMSec < int.MinValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.SslTimeMSec) + " < int.min");
            }

            if (value.SslTimeMSec != 0 && value.SslTimeMSec > int.MaxValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.SslTimeMSec) + " > int.max");
            }

            // VersionFull is checked between SslTimeMSec and WaitTimeMSec, not at the end.
            if (value.VersionFull != 0 && value.VersionFull < byte.MinValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.VersionFull) + " < " + byte.MinValue);
            }

            // A VersionFull of 256 throws "VersionFull > byte.max".
            if (value.VersionFull > byte.MaxValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.VersionFull) + " > byte.max");
            }

            // WaitTimeMSec 0 skips both tests.
            if (value.WaitTimeMSec != 0 && value.WaitTimeMSec < int.MinValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.WaitTimeMSec) + " < int.min");
            }

            if (value.WaitTimeMSec != 0 && value.WaitTimeMSec > int.MaxValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.WaitTimeMSec) + " > int.max");
            }

            // All three waterfall indexes must fit ushort. A null initiator index is accepted.
            if (value.WaterfallIndex != 0 && value.WaterfallIndex < ushort.MinValue)
            {
                // Only a negative index can fail this test.
                throw new ArgumentOutOfRangeException(nameof(value.WaterfallIndex) + " < " + ushort.MinValue);
            }

            if (value.WaterfallIndex > ushort.MaxValue)
            {
                // An index of 65536 throws "WaterfallIndex > ushort.max".
                throw new ArgumentOutOfRangeException(nameof(value.WaterfallIndex) + " > ushort.max");
            }

            // A present initiator index of 0 passes both tests.
            if (value.WaterfallIndexInitiator.HasValue && value.WaterfallIndexInitiator.Value != 0 && value.WaterfallIndexInitiator.Value < ushort.MinValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.WaterfallIndexInitiator) + " < " + ushort.MinValue);
            }

            if (value.WaterfallIndexInitiator.HasValue && value.WaterfallIndexInitiator.Value > ushort.MaxValue)
            {
                // A present initiator index of 65536 throws "WaterfallIndexInitiator >
                // ushort.max".
                throw new ArgumentOutOfRangeException(nameof(value.WaterfallIndexInitiator) + " > ushort.max");
            }

            if (value.WaterfallIndexParent != 0 && value.WaterfallIndexParent < ushort.MinValue)
            {
                // Only a negative parent index can fail this test.
                throw new ArgumentOutOfRangeException(nameof(value.WaterfallIndexParent) + " < " + ushort.MinValue);
            }

            if (value.WaterfallIndexParent > ushort.MaxValue)
            {
                // WaterfallIndexParent is the last check. Nothing compares it with WaterfallIndex.
                throw new ArgumentOutOfRangeException(nameof(value.WaterfallIndexParent) + " > ushort.max");
            }
        }
        /// <summary>
        /// Checks a trace route and each ping reply in it. Replies are checked after Host and
        /// before the segment size fields.
        /// </summary>
        public void Validate(ITraceRouteData value)
        {
            // A present DscpValue of 0 skips this test. A null one skips both.
            if (value.DscpValue.HasValue && value.DscpValue.Value != 0 && value.DscpValue.Value < byte.MinValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.DscpValue) + " < " + byte.MinValue);
            }

            if (value.DscpValue.HasValue && value.DscpValue.Value > byte.MaxValue)
            {
                // A present DscpValue of 256 throws "DscpValue > byte.max".
                throw new ArgumentOutOfRangeException(nameof(value.DscpValue) + " > byte.max");
            }

            // EcnValue here allows 0..255. The test definition allows only 0..3.
            if (value.EcnValue.HasValue && value.EcnValue.Value != 0 && value.EcnValue.Value < byte.MinValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.EcnValue) + " < " + byte.MinValue);
            }

            if (value.EcnValue.HasValue && value.EcnValue.Value > byte.MaxValue)
            {
                // A present EcnValue of 256 throws "EcnValue > byte.max".
                throw new ArgumentOutOfRangeException(nameof(value.EcnValue) + " > byte.max");
            }

            if (value.ErrorCode != 0 && (byte) value.ErrorCode < 0)
            {
                // A zero error code skips this test. The literal 0 gives the text "ErrorCode < 0".
                throw new ArgumentOutOfRangeException(nameof(value.ErrorCode) + " < " + 0);
            }

            // ErrorCode, cast to byte, must be in 0..131.
            if ((byte) value.ErrorCode > 131)
            {
                // A cast result of 132 throws "ErrorCode > 131".
                throw new ArgumentOutOfRangeException(nameof(value.ErrorCode) + " > " + 131);
            }

            if (value.FallbackReason != 0 && (int) value.FallbackReason < 0)
            {
                // A zero reason skips this test. A negative result of the int cast throws
                // "FallbackReason < 0".
                throw new ArgumentOutOfRangeException(nameof(value.FallbackReason) + " < " + 0);
            }

            // FallbackReason must be in 0..255.
            if ((int) value.FallbackReason > 255)
            {
                // A reason of 256 throws "FallbackReason > 255".
                throw new ArgumentOutOfRangeException(nameof(value.FallbackReason) + " > " + 255);
            }

            if (value.Flags != 0 && (int) value.Flags < 0)
            {
                // Zero flags skip this test. A negative result of the int cast throws "Flags < 0".
                throw new ArgumentOutOfRangeException(nameof(value.Flags) + " < " + 0);
            }

            // Flags must be in 0..7.
            if ((int) value.Flags > 7)
            {
                // Flags 8 throws "Flags > 7".
                throw new ArgumentOutOfRangeException(nameof(value.Flags) + " > " + 7);
            }

            if ((value.Host?.Length ?? 0) > byte.MaxValue)
            {
                // A 256-character host throws "Host > byte.max" before any reply is checked.
                throw new ArgumentOutOfRangeException(nameof(value.Host) + " > byte.max");
            }

            // Each reply goes through overload resolution on its element type.
            if (value.ListPingReplyData != null)
            {
                foreach (var i in value.ListPingReplyData)
                {
                    // A bad reply stops the trace route check before MaxSegmentSize.
                    Validate(i);
                }
            }

            // A null MaxSegmentSize is accepted. A present one must fit ushort.
            if (value.MaxSegmentSize.HasValue && value.MaxSegmentSize.Value != 0 && value.MaxSegmentSize.Value < ushort.MinValue)
            {
                // A present MaxSegmentSize of 0 skips this test.
                throw new ArgumentOutOfRangeException(nameof(value.MaxSegmentSize) + " < " + ushort.MinValue);
            }

            if (value.MaxSegmentSize.HasValue && value.MaxSegmentSize.Value > ushort.MaxValue)
            {
                // A present segment size of 65536 throws "MaxSegmentSize > ushort.max".
                throw new ArgumentOutOfRangeException(nameof(value.MaxSegmentSize) + " > ushort.max");
            }

            if (value.PathMtu.HasValue && value.PathMtu.Value != 0 && value.PathMtu.Value < int.MinValue)
            {
                // A present PathMtu of 0 skips both tests, the same as a null one.
                throw new ArgumentOutOfRangeException(nameof(value.PathMtu) + " < int.min");
            }

            if (value.PathMtu.HasValue && value.PathMtu.Value != 0 && value.PathMtu.Value > int.MaxValue)
            {
                // The text reads "PathMtu > int.max".
                throw new ArgumentOutOfRangeException(nameof(value.PathMtu) + " > int.max");
            }

            // SpanMSec 0 skips both tests.
            if (value.SpanMSec != 0 && value.SpanMSec < int.MinValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.SpanMSec) + " < int.min");
            }

            if (value.SpanMSec != 0 && value.SpanMSec > int.MaxValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.SpanMSec) + " > int.max");
            }

            if (value.TraceRouteType.HasValue && value.TraceRouteType.Value != 0 && (int) value.TraceRouteType.Value < 0)
            {
                // A present zero type skips this test. A present negative value throws
                // "TraceRouteType < 0".
                throw new ArgumentOutOfRangeException(nameof(value.TraceRouteType) + " < " + 0);
            }

            // A null TraceRouteType is accepted. A present one must be in 0..44.
            if (value.TraceRouteType.HasValue && (int) value.TraceRouteType.Value > 44)
            {
                throw new ArgumentOutOfRangeException(nameof(value.TraceRouteType) + " > " + 44);
            }

            // A present TransportLayerEcnId of 0 skips the lower test.
            if (value.TransportLayerEcnId.HasValue && value.TransportLayerEcnId.Value != 0 && value.TransportLayerEcnId.Value < byte.MinValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.TransportLayerEcnId) + " < " + byte.MinValue);
            }

            if (value.TransportLayerEcnId.HasValue && value.TransportLayerEcnId.Value > byte.MaxValue)
            {
                // A present value of 256 throws "TransportLayerEcnId > byte.max".
                throw new ArgumentOutOfRangeException(nameof(value.TransportLayerEcnId) + " > byte.max");
            }

            if (value.Version != 0 && value.Version < byte.MinValue)
            {
                // Version is not the last check here. WindowScale follows it.
                throw new ArgumentOutOfRangeException(nameof(value.Version) + " < " + byte.MinValue);
            }

            if (value.Version > byte.MaxValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.Version) + " > byte.max");
            }

            // WindowScale is the last check, after Version. A present 0 skips the lower test.
            if (value.WindowScale.HasValue && value.WindowScale.Value != 0 && value.WindowScale.Value < byte.MinValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.WindowScale) + " < " + byte.MinValue);
            }

            if (value.WindowScale.HasValue && value.WindowScale.Value > byte.MaxValue)
            {
                // A present window scale of 256 throws "WindowScale > byte.max".
                throw new ArgumentOutOfRangeException(nameof(value.WindowScale) + " > byte.max");
            }
        }
        /// <summary>
        /// Checks one compact URL. SerializationUrl may be 2048 characters, while Url is capped at
        /// 1024.
        /// </summary>
        public void Validate(IUrlCompact value)
        {
            // SchemeForSerialization is compared as int against 0..255.
            if ((int) value.SchemeForSerialization != 0 && (int) value.SchemeForSerialization < 0)
            {
                // The zero guard is written on the int cast, the same value the comparisons use.
                throw new ArgumentOutOfRangeException(nameof(value.SchemeForSerialization) + " < " + 0);
            }

            if ((int) value.SchemeForSerialization > 255)
            {
                // A scheme value of 256 throws "SchemeForSerialization > 255".
                throw new ArgumentOutOfRangeException(nameof(value.SchemeForSerialization) + " > " + 255);
            }

            if ((value.SerializationUrl?.Length ?? 0) > 2048)
            {
                // A 2049-character serialized URL throws "SerializationUrl > 2048".
                throw new ArgumentOutOfRangeException(nameof(value.SerializationUrl) + " > " + 2048);
            }

            if ((value.Url?.Length ?? 0) > 1024)
            {
                // A 1025-character Url throws "Url > 1024".
                throw new ArgumentOutOfRangeException(nameof(value.Url) + " > " + 1024);
            }

            // Version is the last check on a compact URL.
            if (value.Version != 0 && value.Version < byte.MinValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.Version) + " < " + byte.MinValue);
            }

            if (value.Version > byte.MaxValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.Version) + " > byte.max");
            }
        }
        /// <summary>
        /// Checks machine diagnostics. The capacity and usage figures are each checked on their
        /// own, and nothing requires usage to be at or below capacity.
        /// </summary>
        public void Validate(IWebPageTestMachineDiagnostics value)
        {
            // AvgTestProcessTimeMsec uses long bounds, and zero skips only the lower test.
            if (value.AvgTestProcessTimeMsec != 0 && value.AvgTestProcessTimeMsec < long.MinValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.AvgTestProcessTimeMsec) + " < long.min");
            }

            if (value.AvgTestProcessTimeMsec > long.MaxValue)
            {
                // The text reads "AvgTestProcessTimeMsec > long.max".
                throw new ArgumentOutOfRangeException(nameof(value.AvgTestProcessTimeMsec) + " > long.max");
            }

            // A zero CpuUsage skips both float checks.
            if (value.CpuUsage != 0 && value.CpuUsage < float.MinValue)
            {
                // CpuUsage uses float bounds, not 0..100, so a value of 250 passes.
                throw new ArgumentOutOfRangeException(nameof(value.CpuUsage) + " < float.min");
            }

            if (value.CpuUsage != 0 && value.CpuUsage > float.MaxValue)
            {
                // The text reads "CpuUsage > float.max".
                throw new ArgumentOutOfRangeException(nameof(value.CpuUsage) + " > float.max");
            }

            // DiskCapacity comes before DiskUsage in the check order.
            if (value.DiskCapacity != 0 && value.DiskCapacity < long.MinValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.DiskCapacity) + " < long.min");
            }

            if (value.DiskCapacity > long.MaxValue)
            {
                // The text reads "DiskCapacity > long.max".
                throw new ArgumentOutOfRangeException(nameof(value.DiskCapacity) + " > long.max");
            }

            // DiskUsage follows the same long rule as DiskCapacity.
            if (value.DiskUsage != 0 && value.DiskUsage < long.MinValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.DiskUsage) + " < long.min");
            }

            if (value.DiskUsage > long.MaxValue)
            {
                // The text reads "DiskUsage > long.max".
                throw new ArgumentOutOfRangeException(nameof(value.DiskUsage) + " > long.max");
            }

            // MemoryCapacity is checked after both disk figures.
            if (value.MemoryCapacity != 0 && value.MemoryCapacity < long.MinValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.MemoryCapacity) + " < long.min");
            }

            if (value.MemoryCapacity > long.MaxValue)
            {
                // The text reads "MemoryCapacity > long.max".
                throw new ArgumentOutOfRangeException(nameof(value.MemoryCapacity) + " > long.max");
            }

            // MemoryUsage follows the same long rule as MemoryCapacity.
            if (value.MemoryUsage != 0 && value.MemoryUsage < long.MinValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.MemoryUsage) + " < long.min");
            }

            if (value.MemoryUsage > long.MaxValue)
            {
                // The text reads "MemoryUsage > long.max".
                throw new ArgumentOutOfRangeException(nameof(value.MemoryUsage) + " > long.max");
            }

            // SyntheticLocationId 0 skips both tests here.
            if (value.SyntheticLocationId != 0 && value.SyntheticLocationId < int.MinValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.SyntheticLocationId) + " < int.min");
            }

            if (value.SyntheticLocationId != 0 && value.SyntheticLocationId > int.MaxValue)
            {
                // The text reads "SyntheticLocationId > int.max".
                throw new ArgumentOutOfRangeException(nameof(value.SyntheticLocationId) + " > int.max");
            }

            // Version is the last check on machine diagnostics.
            if (value.Version != 0 && value.Version < byte.MinValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.Version) + " < " + byte.MinValue);
            }

            if (value.Version > byte.MaxValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.Version) + " > byte.max");
            }
        }
        /// <summary>
        /// Checks the running tests, the location id, each queued test and the version, in that
        /// order.
        /// </summary>
        public void Validate(IWebPageTestQueueOld value)
        {
            // Only the values of RunningTests are checked.
            if (value.RunningTests != null)
            {
                foreach (var i in value.RunningTests)
                {
                    // Values are validated in the dictionary's enumeration order, and the first
                    // bad run ends the call.
                    Validate(i.Value);
                }
            }

            // SyntheticLocationId is checked only after every running test has passed.
            if (value.SyntheticLocationId != 0 && value.SyntheticLocationId < int.MinValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.SyntheticLocationId) + " < int.min");
            }

            if (value.SyntheticLocationId != 0 && value.SyntheticLocationId > int.MaxValue)
            {
                // The text reads "SyntheticLocationId > int.max".
                throw new ArgumentOutOfRangeException(nameof(value.SyntheticLocationId) + " > int.max");
            }

            if (value.TestData != null)
            {
                foreach (var i in value.TestData)
                {
                    // Queued tests are walked after the location id, and the first bad one ends
                    // the loop.
                    Validate(i);
                }
            }

            // Version is read only after every queued test has passed.
            if (value.Version != 0 && value.Version < byte.MinValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.Version) + " < " + byte.MinValue);
            }

            if (value.Version > byte.MaxValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.Version) + " > byte.max");
            }
        }
        /// <summary>
        /// Checks one queued test run.
        /// </summary>
        public void Validate(IWebPageTestRunData value)
        {
            // InstantDivisionId 0 skips both tests.
            if (value.InstantDivisionId != 0 && value.InstantDivisionId < int.MinValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.InstantDivisionId) + " < int.min");
            }

            // The text reads "InstantDivisionId > int.max".
            if (value.InstantDivisionId != 0 && value.InstantDivisionId > int.MaxValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.InstantDivisionId) + " > int.max");
            }

            // InstantTestId uses long bounds, and zero skips only the lower test.
            if (value.InstantTestId != 0 && value.InstantTestId < long.MinValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.InstantTestId) + " < long.min");
            }

            // The text reads "InstantTestId > long.max".
            if (value.InstantTestId > long.MaxValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.InstantTestId) + " > long.max");
            }

            // NodeId 0 skips both tests.
            if (value.NodeId != 0 && value.NodeId < int.MinValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.NodeId) + " < int.min");
            }

            // The text reads "NodeId > int.max".
            if (value.NodeId != 0 && value.NodeId > int.MaxValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.NodeId) + " > int.max");
            }

            // Priority uses int bounds, so negative priorities inside the int range pass.
            if (value.Priority != 0 && value.Priority < int.MinValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.Priority) + " < int.min");
            }

            // The text reads "Priority > int.max".
            if (value.Priority != 0 && value.Priority > int.MaxValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.Priority) + " > int.max");
            }

            // A null or zero RetryCount skips both checks.
            if (value.RetryCount.HasValue && value.RetryCount.Value != 0 && value.RetryCount.Value < int.MinValue)
            {
                // With int bounds, a present negative retry count inside the int range passes.
                throw new ArgumentOutOfRangeException(nameof(value.RetryCount) + " < int.min");
            }

            if (value.RetryCount.HasValue && value.RetryCount.Value != 0 && value.RetryCount.Value > int.MaxValue)
            {
                // The text reads "RetryCount > int.max".
                throw new ArgumentOutOfRangeException(nameof(value.RetryCount) + " > int.max");
            }

            // A present SaasTestId of 0 skips only the lower test.
            if (value.SaasTestId.HasValue && value.SaasTestId.Value != 0 && value.SaasTestId.Value < long.MinValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.SaasTestId) + " < long.min");
            }

            // The text reads "SaasTestId > long.max".
            if (value.SaasTestId.HasValue && value.SaasTestId.Value > long.MaxValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.SaasTestId) + " > long.max");
            }

            // A zero Slippage skips this test. A negative result of the int cast throws "Slippage
            // < 0".
            if (value.Slippage != 0 && (int) value.Slippage < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(value.Slippage) + " < " + 0);
            }

            // Slippage must be in 0..5.
            if ((int) value.Slippage > 5)
            {
                // Slippage 6 throws "Slippage > 5".
                throw new ArgumentOutOfRangeException(nameof(value.Slippage) + " > " + 5);
            }

            // Status must be in 0..255.
            if (value.Status != 0 && value.Status < byte.MinValue)
            {
                // Only a negative Status can fail this test.
                throw new ArgumentOutOfRangeException(nameof(value.Status) + " < " + byte.MinValue);
            }

            if (value.Status > byte.MaxValue)
            {
                // A Status of 256 throws "Status > byte.max".
                throw new ArgumentOutOfRangeException(nameof(value.Status) + " > byte.max");
            }

            // Version is the last check on a queued run.
            if (value.Version != 0 && value.Version < byte.MinValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.Version) + " < " + byte.MinValue);
            }

            if (value.Version > byte.MaxValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.Version) + " > byte.max");
            }
        }
        /// <summary>
        /// Checks one Wi-Fi sample. Every nullable field is skipped when null.
        /// </summary>
        public void Validate(IWifiData value)
        {
            // A present Channel of 0 skips the lower test.
            if (value.Channel.HasValue && value.Channel.Value != 0 && value.Channel.Value < byte.MinValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.Channel) + " < " + byte.MinValue);
            }

            if (value.Channel.HasValue && value.Channel.Value > byte.MaxValue)
            {
                // A present Channel of 256 throws "Channel > byte.max".
                throw new ArgumentOutOfRangeException(nameof(value.Channel) + " > byte.max");
            }

            // A present ConnectionDuration of 0 skips both tests, the same as a null one.
            if (value.ConnectionDuration.HasValue && value.ConnectionDuration.Value != 0 && value.ConnectionDuration.Value < int.MinValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.ConnectionDuration) + " < int.min");
            }

            if (value.ConnectionDuration.HasValue && value.ConnectionDuration.Value != 0 && value.ConnectionDuration.Value > int.MaxValue)
            {
                // The text reads "ConnectionDuration > int.max".
                throw new ArgumentOutOfRangeException(nameof(value.ConnectionDuration) + " > int.max");
            }

            // A zero error code skips this test. The literal 0 gives the text "ErrorCode < 0".
            if (value.ErrorCode != 0 && (byte) value.ErrorCode < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(value.ErrorCode) + " < " + 0);
            }

            // ErrorCode, cast to byte, must be in 0..255.
            if ((byte) value.ErrorCode > 255)
            {
                // The text carries the literal bound, "ErrorCode > 255".
                throw new ArgumentOutOfRangeException(nameof(value.ErrorCode) + " > " + 255);
            }

            // Frequency uses float bounds, so a negative frequency passes.
            if (value.Frequency.HasValue && value.Frequency.Value != 0 && value.Frequency.Value < float.MinValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.Frequency) + " < float.min");
            }

            if (value.Frequency.HasValue && value.Frequency.Value != 0 && value.Frequency.Value > float.MaxValue)
            {
                // The text reads "Frequency > float.max".
                throw new ArgumentOutOfRangeException(nameof(value.Frequency) + " > float.max");
            }

            // MacAddress is capped at 12 characters, so a MAC written with separators is too long
            // to pass.
            if ((value.MacAddress?.Length ?? 0) > 12)
            {
                throw new ArgumentOutOfRangeException(nameof(value.MacAddress) + " > " + 12);
            }

            // MaxReceiveRate follows the float-only rule, with present zero treated like null.
            if (value.MaxReceiveRate.HasValue && value.MaxReceiveRate.Value != 0 && value.MaxReceiveRate.Value < float.MinValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.MaxReceiveRate) + " < float.min");
            }

            if (value.MaxReceiveRate.HasValue && value.MaxReceiveRate.Value != 0 && value.MaxReceiveRate.Value > float.MaxValue)
            {
                // The text reads "MaxReceiveRate > float.max".
                throw new ArgumentOutOfRangeException(nameof(value.MaxReceiveRate) + " > float.max");
            }

            // MaxTransmitRate is checked after MaxReceiveRate, with the same rule.
            if (value.MaxTransmitRate.HasValue && value.MaxTransmitRate.Value != 0 && value.MaxTransmitRate.Value < float.MinValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.MaxTransmitRate) + " < float.min");
            }

            if (value.MaxTransmitRate.HasValue && value.MaxTransmitRate.Value != 0 && value.MaxTransmitRate.Value > float.MaxValue)
            {
                // The text reads "MaxTransmitRate > float.max".
                throw new ArgumentOutOfRangeException(nameof(value.MaxTransmitRate) + " > float.max");
            }

            if (value.Mode.HasValue && value.Mode.Value != 0 && (int) value.Mode.Value < 0)
            {
                // A present negative Mode throws "Mode < 0".
                throw new ArgumentOutOfRangeException(nameof(value.Mode) + " < " + 0);
            }

            // Mode must be in 0..8 when present.
            if (value.Mode.HasValue && (int) value.Mode.Value > 8)
            {
                // A present Mode of 9 throws "Mode > 8".
                throw new ArgumentOutOfRangeException(nameof(value.Mode) + " > " + 8);
            }

            // A present ReceivedBytes of 0 skips both tests.
            if (value.ReceivedBytes.HasValue && value.ReceivedBytes.Value != 0 && value.ReceivedBytes.Value < int.MinValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.ReceivedBytes) + " < int.min");
            }

            if (value.ReceivedBytes.HasValue && value.ReceivedBytes.Value != 0 && value.ReceivedBytes.Value > int.MaxValue)
            {
                // The text reads "ReceivedBytes > int.max".
                throw new ArgumentOutOfRangeException(nameof(value.ReceivedBytes) + " > int.max");
            }

            // A present Rssi or RssiMax must be in 0..65535.
            if (value.Rssi.HasValue && value.Rssi.Value != 0 && value.Rssi.Value < ushort.MinValue)
            {
                // A present negative Rssi throws "Rssi < 0".
                throw new ArgumentOutOfRangeException(nameof(value.Rssi) + " < " + ushort.MinValue);
            }

            if (value.Rssi.HasValue && value.Rssi.Value > ushort.MaxValue)
            {
                // A present Rssi of 65536 throws "Rssi > ushort.max".
                throw new ArgumentOutOfRangeException(nameof(value.Rssi) + " > ushort.max");
            }

            if (value.RssiMax.HasValue && value.RssiMax.Value != 0 && value.RssiMax.Value < ushort.MinValue)
            {
                // RssiMax is bounded on its own. Nothing compares it with Rssi.
                throw new ArgumentOutOfRangeException(nameof(value.RssiMax) + " < " + ushort.MinValue);
            }

            if (value.RssiMax.HasValue && value.RssiMax.Value > ushort.MaxValue)
            {
                // A present RssiMax of 65536 throws "RssiMax > ushort.max".
                throw new ArgumentOutOfRangeException(nameof(value.RssiMax) + " > ushort.max");
            }

            if (value.SecurityType.HasValue && value.SecurityType.Value != 0 && (int) value.SecurityType.Value < 0)
            {
                // A present negative SecurityType throws "SecurityType < 0".
                throw new ArgumentOutOfRangeException(nameof(value.SecurityType) + " < " + 0);
            }

            // SecurityType must be in 0..5 when present.
            if (value.SecurityType.HasValue && (int) value.SecurityType.Value > 5)
            {
                // A present SecurityType of 6 throws "SecurityType > 5".
                throw new ArgumentOutOfRangeException(nameof(value.SecurityType) + " > " + 5);
            }

            // SignalQuality uses float bounds, not a percentage range.
            if (value.SignalQuality.HasValue && value.SignalQuality.Value != 0 && value.SignalQuality.Value < float.MinValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.SignalQuality) + " < float.min");
            }

            if (value.SignalQuality.HasValue && value.SignalQuality.Value != 0 && value.SignalQuality.Value > float.MaxValue)
            {
                // The text reads "SignalQuality > float.max".
                throw new ArgumentOutOfRangeException(nameof(value.SignalQuality) + " > float.max");
            }

            // SignalStrength uses int bounds, so negative strengths pass.
            if (value.SignalStrength.HasValue && value.SignalStrength.Value != 0 && value.SignalStrength.Value < int.MinValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.SignalStrength) + " < int.min");
            }

            if (value.SignalStrength.HasValue && value.SignalStrength.Value != 0 && value.SignalStrength.Value > int.MaxValue)
            {
                // The text reads "SignalStrength > int.max".
                throw new ArgumentOutOfRangeException(nameof(value.SignalStrength) + " > int.max");
            }

            // Ssid is capped at 32 characters.
            if ((value.Ssid?.Length ?? 0) > 32)
            {
                // A 33-character SSID throws "Ssid > 32".
                throw new ArgumentOutOfRangeException(nameof(value.Ssid) + " > " + 32);
            }

            // A present TransmittedBytes of 0 skips both tests.
            if (value.TransmittedBytes.HasValue && value.TransmittedBytes.Value != 0 && value.TransmittedBytes.Value < int.MinValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.TransmittedBytes) + " < int.min");
            }

            if (value.TransmittedBytes.HasValue && value.TransmittedBytes.Value != 0 && value.TransmittedBytes.Value > int.MaxValue)
            {
                // The text reads "TransmittedBytes > int.max".
                throw new ArgumentOutOfRangeException(nameof(value.TransmittedBytes) + " > int.max");
            }

            // Version is the last Wi-Fi check.
            if (value.Version != 0 && value.Version < byte.MinValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.Version) + " < " + byte.MinValue);
            }

            if (value.Version > byte.MaxValue)
            {
                throw new ArgumentOutOfRangeException(nameof(value.Version) + " > byte.max");
            }
        }
    }
}
