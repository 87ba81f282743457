using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using MivoRia.Common.Core.Collections;
using MivoRia.Common.Core.ExceptionsManagement;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Serialization;
using MivoRia.Common.Core.String;
using MivoRia.Common.Core.TypeUtility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Diagnostics.Monitoring.Start;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Server.Restricted;
using MivoRia.Common.Core.Threading;
using MivoRia.Hawk.Common.DataObjectsEF;
using ProtoBuf;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
    [Serializable]
    [DataContract]
    public class FeederGeographyIpRange : FeederGeographyIpRangeFlyweight, ICloneable, IComparable<FeederGeographyIpRange>, IEquatable<FeederGeographyIpRange>
    {
        public const byte CurrentVersionValueFull = 0x02;
        public const string ClassName = nameof(FeederGeographyIpRange);
        public const string RandomizeVersionFullKey = ClassName + ".VersionFull";
        public const string RandomizeIpRangeStartKey = ClassName + ".IpRangeStart";
        public const string RandomizeIpRangeEndOffsetKey = ClassName + ".IpRangeEndOffset";
        private const string JsonKeyIpRangeStart = "IS";
        private const string JsonKeyIpRangeEnd = "IE";
        /// <summary>
        /// This caps the number of prefixes any single range can produce in both address families.
        /// </summary>
        private const int MaxPrefixes = 255; // Maximum of 255 IP-Prefixes that you can enter. 
        private IPAddressStruct _ipRangeStart;
        private IPAddressStruct _ipRangeEnd;
        private static readonly RandomizeParameter RandomizeVersionFull = new RandomizeParameter(RandomizeVersionFullKey, 0x02);
        /// <summary>
        /// The start is drawn from 1000000 to 9999999, and the end offset from 0 to 0xFF. This
        /// means a randomized end is never below its start.
        /// </summary>
        private static readonly RandomizeParameter RandomizeIpRangeStart = new RandomizeParameter(RandomizeIpRangeStartKey, 1000000, (long) 9999999);
        private static readonly RandomizeParameter RandomizeIpRangeEndOffset = new RandomizeParameter(RandomizeIpRangeEndOffsetKey, 0x00, 0xFF);

        [DataMember]
        public IPAddressStruct IpRangeStart
        {
            get => _ipRangeStart;
            set => _ipRangeStart = value;
        }

        [DataMember]
        public IPAddressStruct IpRangeEnd
        {
            get => _ipRangeEnd;
            set => _ipRangeEnd = value;
        }

        public string KeyIpRange => GetIpRangeKey(_ipRangeStart, _ipRangeEnd);

        private byte _versionFull = CurrentVersionValueFull;

        [DataMember]
        public byte VersionFull
        {
            get => _versionFull;
            set => _versionFull = BaseVersionedData.ValidateVersionForReading(value, CurrentVersionValueFull);
        }

        public FeederGeographyIpRange()
        {
        }

        public FeederGeographyIpRange(GeographyIpRange data) : base(data)
        {
            _ipRangeStart = FeederGeographyIpRangeJob.ConvertNumberIPAddressStruct(data.IpRangeStart);
            _ipRangeEnd = FeederGeographyIpRangeJob.ConvertNumberIPAddressStruct(data.IpRangeEnd);
        }

        public FeederGeographyIpRange(FeederGeographyIpRange copyFrom) : base(copyFrom)
        {
            // CopyFrom does not copy the full version, so it is taken here first.
            _versionFull = copyFrom._versionFull;
            CopyFrom(copyFrom);
        }

        public new static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            var p = FeederGeographyIpRangeFlyweight.GetVersionParameters(version, parameters);
            return RandomizeUtility.GetVersionParameters(version, p, CurrentVersionValueFull, RandomizeVersionFullKey);
        }

        /// <summary>
        /// This has the same text as KeyIpRange but is formatted with the invariant culture.
        /// </summary>
        public object Key => string.Format(CultureInfo.InvariantCulture, "{0}|{1}", _ipRangeStart, _ipRangeEnd);
        public static string GetIpRangeKey(IPAddressStruct ipRangeStart, IPAddressStruct ipRangeEnd) => $"{ipRangeStart}|{ipRangeEnd}";

        public static RestrictedIPData GetIpPrefix(IPAddressStruct addr, List<RestrictedIPData> listPrefixes)
        {
            RestrictedIPData result = null;
            // A null list is treated like an empty one, so the result is null. Otherwise the first
            // matching prefix in list order wins.
            int maxLength = listPrefixes?.Count ?? 0;
            for (int i = 0; i < maxLength; i++)
            {
                RestrictedIPData restrictedIpBlock = listPrefixes[i];
                if (!restrictedIpBlock.IsMatch(addr))
                {
                    continue;
                }
                result = restrictedIpBlock;
                break;
            }
            return result;
        }

        public static List<RestrictedIPData> GetIpPrefixes(IPAddressStruct ipRangeStart, IPAddressStruct ipRangeEnd)
        {
            bool isIpV4Start = ipRangeStart.IsIPv4;
            // Mixed address families give null, not an empty list, so callers must check for null.
            if (isIpV4Start != ipRangeEnd.IsIPv4)
            {
                return null;
            }
            if (ipRangeStart.CompareTo(ipRangeEnd) > 0)
            {
                // We want to make sure whichever one is smaller in the arithmetic sense is taken into the 'start'
                // This will help in cases where the user inputs the end-range and start-range in the incorrect order
                IPAddressStruct tmp = new IPAddressStruct(ipRangeStart);
                // The swap makes the prefix algorithms always get start <= end.
                ipRangeStart = new IPAddressStruct(ipRangeEnd);
                ipRangeEnd = tmp;
            }
            return isIpV4Start ? GetIpPrefixesIPv4(ipRangeStart.AddressIPv4, ipRangeEnd.AddressIPv4) : GetIpPrefixesIPv6(ipRangeStart, ipRangeEnd);
        }

        // This is the primary algorithm that calculates the IP-Prefixes in a given IP-Range
        // It starts with the IP block and creates a list of prefixes from that block.
        // This list confirms to the minimalist algorithm of creating the fewest number of IP prefixes that match the given IP-range
        private static List<RestrictedIPData> GetIpPrefixesIPv4(int ipStart, int ipEnd)
        {
            List<RestrictedIPData> list = new List<RestrictedIPData>();
            uint currentStart = (uint)ipStart;
            uint currentEnd = (uint)ipEnd;
            while (currentStart <= currentEnd)
            {
                // Identify the block within which the IP-address falls
                // This gives us the maximum size of the prefix, 
                // it can not be larger as to extend beyond the identified block
                // We start with a mask of 32-0 bits and check if the masked IP matches the block we are currently checking
                // At 32-0 bits, the size of our block is 0 so we should _always_ have a match
                // We stop when we get a match
                byte maxBits = 32;
                uint mask = 0xFFFFFFFF;
                for (; maxBits > 0; maxBits--)
                {
                    // Each shift clears one more low bit. The first bit of currentStart that a
                    // mask clears stops the loop, leaving maxBits at the longest prefix length
                    // that currentStart is aligned to. Example: for a start ending in binary 100,
                    // the masks ...FE and ...FC match and ...F8 does not, so maxBits stays at 30.
                    mask <<= 1; 
                    uint control = currentStart & mask;
                    if (control != currentStart)
                    {
                        // Since we got a mismatch, we shoot back one in size by restoring the 'maxBits' to to what we had right before the moment of mismatch
                        break;
                    }
                }
                // We should always have a match, this means we are at /0 and we can break.
                // We should _never_ reach this break. However, this is a sanity check on an unexpected condition.
                if (maxBits == 0)
                {
                    break;
                }
                // Identify the largest prefix that would fit the remaining block range
                double logBase2 = Math.Log(currentEnd - currentStart + 1, 2);
                // Doing some to convert the mask to a prefix
                var logBase2RoundedUp = (byte) (32 - (Math.Floor(logBase2)));
                // Figure out the maximum bits we can use, this cannot be larger than the identified block maximum
                maxBits = Math.Max(logBase2RoundedUp, maxBits);
                // Create the prefix to add to the list
                IPAddressStruct currentIp;
                // The start is formatted as a decimal number. If parsing fails, no prefix is
                // added, but start still advances past the block.
                if (IPAddressStruct.TryParse($"{currentStart}", out currentIp))
                {
                    list.Add(new RestrictedIPData(currentIp, maxBits));
                    // The result stops at MaxPrefixes entries. Past that point the list does not
                    // cover the whole range.
                    if (list.Count >= MaxPrefixes)
                    {
                        break;
                    }
                }
                // If we get here, we want to move the current start past the recorded block
                AdjustStartIPv4(ref currentStart, maxBits, true);
            }
            return list;
        }

        // This is the primary algorithm that calculates the IP-Prefixes in a given IP-Range
        // It starts with the IP block and creates a list of prefixes from that block.
        // This list confirms to the minimalist algorithm of creating the fewest number of IP prefixes that match the given IP-range
        private static List<RestrictedIPData> GetIpPrefixesIPv6(IPAddressStruct ipStart, IPAddressStruct ipEnd)
        {
            var list = new List<RestrictedIPData>();
            // We break the IP-addresses into 8 sections and morph each into a number (64-bits)
            // We don't have 128-bit numbers in C#, hence the breakup
            var partsStart = ipStart.GetAddressBytes();
            var partsEnd = ipEnd.GetAddressBytes();
            // This is true when bytes 8 to 15 of both addresses are equal. It decides whether the
            // window prefix is capped at 64 bits below.
            bool initialSameHighPart = GetULongFromParts(partsStart, 15) == GetULongFromParts(partsEnd, 15);
            var goBeyond64Bits = false;
            // The set rejects a prefix that was already produced by an earlier window, and it
            // keeps the list free of duplicates.
            var setUnique = new HashSet<RestrictedIPData>();

            for (int idx = 15; idx >= 7; idx -= goBeyond64Bits ? 1 : 8)
            {
                var currentStart = GetULongFromParts(partsStart, idx);
                var currentEnd = GetULongFromParts(partsEnd, idx);
                // This is a sanity check. In case the user punched in an IP-Address with the netmask, you get weird cases where the compare does not recognize the IP as the same
                // We need to do a sanity check to see if the two IP-Addresses are exactly the same and break if they are. This prevents errors at the end.
                var initialSameCurrentPart = (currentStart == currentEnd); 
                // The first window, 15, is taken as is. Later windows compare their start and end
                // parts to decide whether the range is already covered.
                if (idx < 15)
                {
                    if (currentStart == currentEnd)
                    {
                        bool hasMatchedEnd = true;
                        if (idx > 7)
                        {
                            // Any remaining start byte below the window that is lower than the
                            // end's byte means the range is not yet covered, so the window loop
                            // has to keep going.
                            for (var i = idx - 7; i >= 0; i--)
                            {
                                if (partsStart[i] < partsEnd[i])
                                {
                                    hasMatchedEnd = false;
                                    break;
                                }
                            }
                        }

                        if (hasMatchedEnd)
                            break;
                    }
                    else if (list.Count > 0)
                    {
                        // This following is fairly hairy. 
                        // Example: 1.0.5.0 - 1.0.5.255
                        // At index 3, we have currentStart = 0 and currentEnd = 0. We ignore that. 
                        // We move on to index = 2 / currentStart = 0 + 5 / currentEnd = 0
                        // Because these are segregated sections, we cannot mask here. It needs to be a different and deeper match
                        // So, in scenario where we are building a prefix list ("$list.Count > 0") we "force" the match count. No better way to do it we did not rule out early pre-1996 style prefix match in this case
                        // This "forcing" will be taken care of later in the process (in the next section)
                        // Another example. Consider 3.0.0.0 to 3.0.1.255; here the fallthrough will take care of this. 
                        currentStart |= 0x01L; 
                    }
                }
                // A window that is zero and equal in start and end adds no prefix, so it is
                // skipped without writing anything back to partsStart.
                if (currentStart == 0 && initialSameCurrentPart) 
                    continue;
                // Once start exceeds end within a 64-bit window, the loop switches from 8-byte
                // steps to 1-byte steps, so idx then visits 14, 13 and so on down to 7.
                if (currentStart > currentEnd  && !goBeyond64Bits)
                {
                    goBeyond64Bits = true;
                    TimeIntervalMetricJob.Instance?.AddMetric($"{ClassName}.GetIpPrefixesIPv6.Beyond64Bit", DateTime.UtcNow, 0, true, description: "Specifies how often a request to obtain the IPv6 prefix from an IP-range winds up hitting a 64-bit block where the start is greater than the end.");
                    continue;
                }
                while (currentStart <= currentEnd)
                {
                    if (currentStart == currentEnd)
                    {
                        // This handles the case of 1) a /128 and 2) when the match goes so deep that 64-bits are the same. It simply adds a /128-IP address at the end of the IP-portion of the algorithm
                        var finalIp = PopulateAddressByIPv6Section(idx, currentEnd, partsEnd);
                        AddRestrictedIPData(new RestrictedIPData(finalIp, 128), setUnique, list);
                        break;
                    } else
                    {
                        // Identify the block within which the ULong prefix falls
                        // This gives us the maximum size of the prefix, 
                        // it can not be larger as to extend beyond the identified block
                        // We start with a mask of 64-0 bits and check if the masked int matches the int we are currently checking
                        // At 64-0 bits, the size of our block is 0 so we should _always_ have a match
                        // We stop when we get a match
                        byte maxBits = 64;
                        ulong mask = 0xFFFFFFFFFFFFFFFF;
                        for (; maxBits > 0; maxBits--)
                        {
                            mask <<= 1; 
                            ulong control = currentStart & mask;
                            if (control != currentStart)
                            {
                                // Since we got a mismatch, we shoot back one in size by restoring the 'maxBits' to to what we had right before the moment of mismatch
                                break;
                            }
                        }
                        // We should always have a match, this means we are at /0 and we can break.
                        // We should _never_ reach this break. However, this is a sanity check on an unexpected condition.
                        if (maxBits == 0)
                        {
                            break;
                        }
                        // Identify the largest (smallest) prefix that would fit the remaining block range
                        // Use ulong here to avoid int overflow for log values
                        double logBase2 = Math.Log(currentEnd - currentStart + 1, 2);
                        var logBase2RoundedUp = (byte) (64 - (Math.Floor(logBase2)));
                        // Figure out the maximum bits we can use, this cannot be larger than the identified block maximum
                        maxBits = Math.Max(logBase2RoundedUp, maxBits);

                        // Create the prefix to add to the list
                        // We need to create IP-Prefix: We create by creating an initial array based off the start IP (which is the smallest value) and then tweak the high-end of the first group (or in this case of the last group)
                        // Because our range from [currentStart -> currentEnd] is smaller (or equal) to the initial range [ipStart -> ipEnd], it ought to fit within this array
                        var ip = PopulateAddressByIPv6Section(idx, currentStart, partsStart);
                        // The bytes before the window are fixed, so they count toward the prefix
                        // length. With idx 15, defaultBits is 64 and a window maxBits of 56 gives
                        // /120; with idx 7, defaultBits is 0.
                        var defaultBits = (byte) (8 * (idx - 7));
                        RestrictedIPData ipData;
                        // When bytes 8 to 15 of start and end are equal, the window part is capped
                        // at 64 bits before the preceding bits are added.
                        if (!initialSameHighPart)
                            ipData = new RestrictedIPData(ip, (byte) (maxBits + defaultBits)); 
                        else
                            ipData = new RestrictedIPData(ip, (byte) (Math.Min((byte)64, maxBits) + defaultBits));
                        // The cap is only checked when the entry was really new, because
                        // duplicates never grow the list.
                        if (AddRestrictedIPData(ipData, setUnique, list) && list.Count >= MaxPrefixes)
                        {
                            break;
                        }
                        AdjustStartIPv6(ref currentStart, maxBits, true);
                        // A start of zero here means the addition wrapped past the end of the
                        // 64-bit window, so this window is done.
                        if (currentStart == 0)
                        {
                            break;
                        }
                    } // end if (currentStart == currentEnd) else
                }

                if (list.Count >= MaxPrefixes)
                {
                    break;
                }

                // The advanced start is written back into partsStart, so later windows and
                // PopulateAddressByIPv6Section work from the uncovered remainder.
                SetPartsFromULong(partsStart, idx, currentStart);
            }
            return list;
        }
    
        // Adding RestrictedIpData to the list. This function tries to handle duplications when it comes to IPv6. These are the cases of our normal/vanilla RestrictedIpData algorithm trying to do a comparison when we are looking at IPv6 and the 64-bit targeting; the "meaningful" part of the IP would have the same ending IP, e.g.: 2001:5000:e68::1c6c for the start of the range and 2001:5000:e68::1dff for the end: these BOTH calculate to /64 with a suffix of ::e68:0000
        private static bool AddRestrictedIPData(RestrictedIPData data, HashSet<RestrictedIPData> setUnique, List<RestrictedIPData> list)
        {
            // The result is true only when the entry is new. Callers rely on this before testing
            // the MaxPrefixes cap.
            var retVal = setUnique.Add(data);
            if (retVal) list.Add(data);
            return retVal;
        }

        // We break the IP-addresses into 8 sections and morph each into a number (64-bits)
        // We don't have 128-bit numbers in C#, hence the breakup
        // Takes 8 individual parts from index -> (index + 8) and combines them to form a ULong
        private static ulong GetULongFromParts(byte[] parts, int index)
        {
            // Bytes are in network order, with parts[index] as the lowest byte. Index 15 reads
            // bytes 8 to 15, and index 7 reads bytes 0 to 7. The caller must pass an index of 7 or
            // more.
            var address = (ulong)parts[index] + ((ulong)parts[index - 1] << 8) + ((ulong)parts[index - 2] << 16) +
                          ((ulong)parts[index - 3] << 24) + ((ulong)parts[index - 4] << 32) + ((ulong)parts[index - 5] << 40) +
                          ((ulong)parts[index - 6] << 48) + ((ulong)parts[index - 7] << 56);
            return address;
        }
        // Takes a 64-bit number and breaks it up into 8 bit-parts which are assigned from index -> index - 7.
        private static void SetPartsFromULong(byte[] parts, int index, ulong value)
        {
            // This is the inverse of GetULongFromParts for the same index, so a read and then a
            // write leaves the array unchanged.
            parts[index]     = (byte)( value             & 0xFF);
            parts[index - 1] = (byte)((value >> 8)       & 0xFF);
            parts[index - 2] = (byte)((value >> 16)      & 0xFF);
            parts[index - 3] = (byte)((value >> 24)      & 0xFF);
            parts[index - 4] = (byte)((value >> 32)      & 0xFF);
            parts[index - 5] = (byte)((value >> 40)      & 0xFF);
            parts[index - 6] = (byte)((value >> 48)      & 0xFF);
            parts[index - 7] = (byte)((value >> 56)      & 0xFF);
        }

        // Update the start bytes by doing a division by two or half of the mask maxBits
        // We use this to handle the rollover of addition due to occassional overflows in the int
        private static void AdjustStartIPv4(ref uint start, byte maxSize, bool doIncrement)
        {
            if (doIncrement)
            {
                if (maxSize < 32)
                    start += (uint)(2L << 32 - maxSize - 1);
                else
                    start += 1;
            } else
            {
                if (maxSize < 32)
                    start -= (uint)(2L << 32 - maxSize - 1);
                else
                    start -= 1;                
            }
        }

        // Update the start bytes by doing a division by two or half of the mask maxBits. We need to do the math on a 64-bit ulong and out-of this for efficiency.
        // We use this to handle the rollover of addition
        private static void AdjustStartIPv6(ref ulong start, byte maxSize, bool doIncrement)
        {
            if (doIncrement)
            {
                if (maxSize < 64)
                    start += (ulong)(2L << 64 - maxSize - 1);
                else
                    start += 1;
            }
            else
            {
                if (maxSize < 64)
                    start -= (ulong)(2L << 64 - maxSize - 1);
                else
                    start -= 1;                
            }
        }

        private static IPAddressStruct PopulateAddressByIPv6Section(int index, ulong currentPart, byte[] parts)
        {
            // We need to create IP-Prefix: We create by creating an initial array based off the start IP (which is the smallest value) and then tweak the high-end of the first group (or in this case of the last group)
            // Because our range from [currentStart -> currentEnd] is smaller (or equal) to the initial range [ipStart -> ipEnd], it ought to fit within this array
            var intermediate = new byte[16];
            // The bytes are copied so that the caller's partsStart or partsEnd stays unchanged by
            // building this address.
            Array.Copy(parts, intermediate, 16);
            SetPartsFromULong(intermediate, index, currentPart);
            return new IPAddressStruct(intermediate, false);
        }

        public override bool IsDataValid()
        {
            // Equal byte lengths mean both addresses belong to the same family, which
            // GetIpPrefixes requires.
            return base.IsDataValid() && (_ipRangeStart.GetAddressBytes().Length == _ipRangeEnd.GetAddressBytes().Length);
        }

        public override object Clone() => new FeederGeographyIpRange(this);

        public void CopyFrom(FeederGeographyIpRange copyFrom)
        {
            base.CopyFrom(copyFrom);
            _ipRangeEnd = copyFrom._ipRangeEnd;
            _ipRangeStart = copyFrom._ipRangeStart;
        }

        public int CompareTo(FeederGeographyIpRange other)
        {
            // Ordering uses the start address only. Two ranges with the same start compare as 0
            // even when Equals is false.
            int comparison = IPAddressUtility.CompareIPAddresses(_ipRangeStart, other._ipRangeStart);
            return comparison;
        }

        public override void Write(IDictionary<string, JsonObject> w)
        {
            JsonSerializationBuilder builder = new JsonSerializationBuilder(w);
            base.Write(w);
            builder.AddEntry(JsonKeyIpRangeStart, _ipRangeStart)
                .AddEntry(JsonKeyIpRangeEnd, _ipRangeEnd);
        }

        public override void Read(IDictionary<string, JsonObject> r)
        {
            JsonDeserializer d = new JsonDeserializer(r);
            base.Read(r);
            // A missing key leaves the address at its default value, not null.
            _ipRangeStart = d.GetIPAddressStructNullable(JsonKeyIpRangeStart).GetValueOrDefault();
            _ipRangeEnd = d.GetIPAddressStructNullable(JsonKeyIpRangeEnd).GetValueOrDefault();
        }

        public override void WriteNoEndOfRecord(BinaryWriter writer)
        {
            base.WriteNoEndOfRecord(writer);
            // From version 4 on, the record carries no full-version block, and ReadNoEndOfRecord
            // skips it under the same test. Both sides must keep the same condition.
            if (Version > 3)
                return;
            // We are changing the IP Address functions so we can support IPv6, so we have to version for this change.
            writer.Write(BaseVersionedData.ValidateVersionForWriting(ref _versionFull, CurrentVersionValueFull));
            // This is a placeholder timestamp. The reader consumes it and discards it, so it must
            // stay in the stream to keep the layout aligned.
            BinaryFileUtility.WriteDateTime(writer, DateTime.MinValue);
            // Version 0x01 stores each address as a number, and the reader converts it back the
            // same way. Later versions store the address form.
            if (_versionFull == 0x01)
            {
                writer.Write(FeederGeographyIpRangeJob.ConvertIPAddressToNumber(_ipRangeStart.ToIPAddressObject()));
                writer.Write(FeederGeographyIpRangeJob.ConvertIPAddressToNumber(_ipRangeEnd.ToIPAddressObject()));
            } else
            {
                BinaryFileUtility.WriteIPAddress(writer, _ipRangeStart);
                BinaryFileUtility.WriteIPAddress(writer, _ipRangeEnd);
            }
        }

        protected override void WriteNoEndOfRecordFixedLength(BinaryWriter w)
        {
            // The fixed-length layout writes the addresses before the base fields. This order is
            // the reverse of the variable layout, and ReadNoEndOfRecordFixedLength mirrors it.
            _ipRangeStart.WriteFixed(w);
            _ipRangeEnd.WriteFixed(w);
            base.WriteNoEndOfRecordFixedLength(w);
        }

        public override void ReadNoEndOfRecord(BinaryReader reader)
        {
            base.ReadNoEndOfRecord(reader);
            if (Version > 3)
                return;
            // The value goes through the property so an unsupported version is validated before
            // the layout branch depends on it.
            VersionFull = reader.ReadByte();
            DateTime timeStamp = DateTime.MinValue;
            BinaryFileUtility.ReadDateTime(reader, ref timeStamp);
            if (_versionFull == 0x01)
            {
                long l = reader.ReadInt64();
                _ipRangeStart = FeederGeographyIpRangeJob.ConvertNumberIPAddressStruct(l);
                l = reader.ReadInt64();
                _ipRangeEnd = FeederGeographyIpRangeJob.ConvertNumberIPAddressStruct(l);
            } else
            {
                BinaryFileUtility.ReadIPAddress(reader, ref _ipRangeStart);
                BinaryFileUtility.ReadIPAddress(reader, ref _ipRangeEnd);
            }
        }

        protected override void ReadNoEndOfRecordFixedLength(BinaryReader r)
        {
            _ipRangeStart.ReadFixed(r);
            _ipRangeEnd.ReadFixed(r);
            base.ReadNoEndOfRecordFixedLength(r);
        }

        public override string GetMonitorContent(MonitorFormat format)
        {
            MivoRia.Common.Core.Web.HtmlWriter html = new MivoRia.Common.Core.Web.HtmlWriter();
            html.TableKeyValueRecord("IP-Range-Start", _ipRangeStart);
            html.TableKeyValueRecord("IP-Range-End", _ipRangeEnd);
            html.Append(base.GetMonitorContent(format));
            return html.ToString();
        }

        public bool Equals(FeederGeographyIpRange other)
        {
            bool areEqual = base.Equals(other) &&
                            _ipRangeStart.Equals(other._ipRangeStart) &&
                            _ipRangeEnd.Equals(other._ipRangeEnd);
            return areEqual;
        }

        public override void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            base.Randomize(parameters);
            // The value is set through the property so the drawn version passes the same
            // validation as a read.
            VersionFull = RandomizeUtility.RandomByte(parameters, RandomizeVersionFull);
            var smallerRange = RandomizeUtility.RandomLong(parameters, RandomizeIpRangeStart);
            _ipRangeStart = FeederGeographyIpRangeJob.ConvertNumberIPAddressStruct(smallerRange);
            _ipRangeEnd = FeederGeographyIpRangeJob.ConvertNumberIPAddressStruct(smallerRange + RandomizeUtility.RandomLong(parameters, RandomizeIpRangeEndOffset));
        }

        public List<RestrictedIPData> GetIpPrefixes() => GetIpPrefixes(_ipRangeStart, _ipRangeEnd);

        /// <summary>
        /// The prefixes are recomputed on every call.
        /// </summary>
        public RestrictedIPData GetIpPrefix(IPAddressStruct ipAddress) => GetIpPrefix(ipAddress, GetIpPrefixes());
    }
}
