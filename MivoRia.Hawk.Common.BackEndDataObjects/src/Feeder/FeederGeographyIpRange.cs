using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.Serialization;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Threading;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Server.Restricted;
using MivoRia.Hawk.Common.DataObjectsEF;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{

    /// <summary>
    /// backend version of Geography Ip Range
    /// </summary>
    [DataContract]
    [Serializable]
    public class FeederGeographyIpRange : FeederGeographyIpRangeFlyweight, ICloneable, IComparable<FeederGeographyIpRange>, IEquatable<FeederGeographyIpRange>, IKey
    {
        #region Constants

        /// <summary>
        /// Version of the fields this class adds on top of the flyweight. Binary records with value
        /// 1 store the range as two Int64 numbers; later values store full IP addresses.
        /// </summary>
        public const byte CurrentVersionValueFull = 2;

        /// <summary>
        /// class name
        /// </summary>
        public const string ClassName = "FeederGeographyIpRange";

        /// <summary>
        /// Keys for the randomization dictionary. Each is prefixed with ClassName so that it cannot
        /// collide with keys from the base class.
        /// </summary>
        public const string RandomizeVersionFullKey = ClassName + ".VersionFull";
        public const string RandomizeIpRangeStartKey = ClassName + ".IpRangeStart";
        public const string RandomizeIpRangeEndOffsetKey = ClassName + ".IpRangeEndOffset";

        /// <summary>
        /// Upper bound on how many prefixes one range may expand into. Both the IPv4 and IPv6 walks
        /// stop once the list reaches this count.
        /// </summary>
        private const int MaxPrefixes = 255;

        #endregion

        #region Data Members

        /// <summary>
        /// start of the range
        /// </summary>
        private IPAddressStruct _ipRangeStart;
        private IPAddressStruct _ipRangeEnd;

        private byte _versionFull = CurrentVersionValueFull;

        #endregion

        #region Properties

        /// <summary>
        /// start of the range
        /// </summary>
        [DataMember]
        public IPAddressStruct IpRangeStart
        {
            get { return _ipRangeStart; }
            set { _ipRangeStart = value; }
        }

        /// <summary>
        /// end of the range
        /// </summary>
        [DataMember]
        public IPAddressStruct IpRangeEnd
        {
            get { return _ipRangeEnd; }
            set { _ipRangeEnd = value; }
        }

        /// <summary>
        /// key based on ip-range
        /// </summary>
        public string KeyIpRange { get { return GetIpRangeKey(_ipRangeStart, _ipRangeEnd); } }

        /// <summary>
        /// aggregate based on main version (versionFlyweight) plus version full
        /// </summary>
        [DataMember]
        public byte VersionFull
        {
            get { return _versionFull; }
            // The incoming value goes through ValidateVersionForReading against
            // CurrentVersionValueFull, so it is not stored as-is.
            set { _versionFull = ValidateVersionForReading(value, CurrentVersionValueFull); }
        }

        #endregion

        #region specific key for this DO - IKey interface
        //------------------------------------------------------------------------------------------
        // Key
        //
        // overridden from Common.Interfaces.Core.IKey encapsulates 
        // all of the key fields of this DO into 1 object so that it can be passed 
        // to functions in a consistent and all-encompassing way.
        //------------------------------------------------------------------------------------------
        public object Key
        {
            // Unlike GetIpRangeKey, this key is formatted with the invariant culture, so both keys
            // only match if the addresses format the same way under either culture.
            get { return string.Format(CultureInfo.InvariantCulture, "{0}|{1}", _ipRangeStart, _ipRangeEnd); }
        }
        #endregion

        public FeederGeographyIpRange()
        {
        }

        public FeederGeographyIpRange(GeographyIpRange data)
            : base(data)
        {
            // The EF record holds the bounds as numbers. They are converted through the same
            // helper that the version-1 binary format uses.
            _ipRangeStart = FeederGeographyIpRangeJob.ConvertNumberIPAddressStruct(data.IpRangeStart);
            _ipRangeEnd = FeederGeographyIpRangeJob.ConvertNumberIPAddressStruct(data.IpRangeEnd);
        }

        /// <summary>
        /// constructor
        /// </summary>
        /// <copyFrom>
        /// Constructor parameter specifying the object to copy from
        /// </copyFrom>
        public FeederGeographyIpRange(FeederGeographyIpRange copyFrom)
            : base(copyFrom)
        {
            _versionFull = copyFrom._versionFull;
            // _versionFull is copied here because CopyFrom only copies the base fields and the two
            // addresses.
            CopyFrom(copyFrom);
        }

        #region Randomize
        private static readonly RandomizeParameter RandomizeVersionFull = new RandomizeParameter(RandomizeVersionFullKey, CurrentVersionValueFull);

        private static readonly RandomizeParameter RandomizeIpRangeStart = new RandomizeParameter(RandomizeIpRangeStartKey, 1000000, 9999999);
        /// <summary>
        /// The end is drawn as an offset of 0 to 255 from the start, so random ranges never end
        /// before they start.
        /// </summary>
        private static readonly RandomizeParameter RandomizeIpRangeEndOffset = new RandomizeParameter(RandomizeIpRangeEndOffsetKey, 0, byte.MaxValue);

        /// <summary>
        /// Get the versioned parameters for testing.
        /// NOTE: Version only limits version upto BaseVersionedData.DefaultCurrentVersion
        /// </summary>
        /// <param name="version">Version of BEDO</param>
        /// <param name="parameters">Current set of randomization parameters</param>
        /// <returns>The current set of randomization parameters with the versioned ones added.</returns>
        public new static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            IDictionary<string, RandomizeParameter> result = FeederGeographyIpRangeFlyweight.GetVersionParameters(version, parameters);
            // The flyweight's parameters are gathered first, and the full-version key is then
            // layered over that result.
            return RandomizeUtility.GetVersionParameters(version, result, CurrentVersionValueFull, RandomizeVersionFullKey);
        }
        #endregion

        public static string GetIpRangeKey(IPAddressStruct ipRangeStart, IPAddressStruct ipRangeEnd)
        {
            return string.Format("{0}|{1}", ipRangeStart, ipRangeEnd);
        }

        /// <summary>
        /// Returns the first prefix in list order that matches addr, or null. A null or empty list
        /// also gives null.
        /// </summary>
        public static RestrictedIPData GetIpPrefix(IPAddressStruct addr, List<RestrictedIPData> listPrefixes)
        {
            RestrictedIPData rVal = null;
            int count = listPrefixes?.Count ?? 0;
            for (int i = 0; i < count; i++)
            {
                RestrictedIPData ipData = listPrefixes[i];
                if (ipData.IsMatch(addr))
                {
                    rVal = ipData;
                    break;
                }
            }
            return rVal;
        }

        /// <summary>
        /// Obtains a list of IP address prefixes which when combined construct the CIDR range consistent with this IP data.
        /// </summary>
        /// <param name="ipRangeStart">The start of the IP range from which to obtain the prefixes.</param>
        /// <param name="ipRangeEnd">The end of the IP range from which to obtain the prefixes.</param>
        /// <returns>A list of the prefixes which corresponds to <see cref="ipRangeStart"/> and <see cref="ipRangeEnd"/>.</returns>
        public static List<RestrictedIPData> GetIpPrefixes(IPAddressStruct ipRangeStart, IPAddressStruct ipRangeEnd)
        {
            // Mixed IPv4 and IPv6 bounds cannot describe one range, so null is returned instead of
            // a list.
            bool isIpv4 = ipRangeStart.IsIPv4;
            if (isIpv4 != ipRangeEnd.IsIPv4)
                return null;

            // Correct the order if it was flipped.
            if (0 < ipRangeStart.CompareTo(ipRangeEnd))
            {
                // The swap builds new structs from the other bound, so each bound gets its own
                // copy.
                IPAddressStruct swap = new IPAddressStruct(ipRangeStart);
                ipRangeStart = new IPAddressStruct(ipRangeEnd);
                ipRangeEnd = swap;
            }

            if (isIpv4)
                return GetIpPrefixesIPv4(ipRangeStart.AddressIPv4, ipRangeEnd.AddressIPv4);

            return GetIpPrefixesIPv6(ipRangeStart, ipRangeEnd);
        }

        private static List<RestrictedIPData> GetIpPrefixesIPv4(int ipStart, int ipEnd)
        {
            var rVal = new List<RestrictedIPData>();
            uint iStart = (uint)ipStart;
            uint iEnd = (uint)ipEnd;

            // The loop ends when iStart passes iEnd or when the prefix cap is reached. If adding
            // the last block carries past uint.MaxValue, iStart wraps to a small value and the
            // loop keeps going until one of the breaks fires.
            while (iStart <= iEnd)
            {
                byte powerOf2 = 32;
                uint mask = uint.MaxValue;

                // If iStart is like 64.0.0.0, so actual value is 64, 1000000 as binary, and given we're masking 32 digits, 
                //  iStart is 01000000 00000000 00000000 0000000 binary.  Determine the largest mask we can apply to that, will ultimately be
                //  fairly small as high bits are 0s.  So arrive with mask big enough to make iStart the same after application.
                for (; powerOf2 > 0; powerOf2--)
                {
                    mask <<= 1;

                    uint result = iStart & mask;
                    if (result != iStart)
                        break;
                }

                // This stops the massive loop where iStart is now huge exceeding the ints supported, power of 2 is 0.
                //      May have been caused by legacy outliers...going to fortify here and move on, 
                //      can deal with the correct ranges of CIDRs by "clipping" the top and storing tha fact as we do v4 ranges
                if (powerOf2 == 0)
                    break;

                // Now, gets mask MUST be such that the endpoint is <= this powerOf2, and the above loop is guaranteed to win.
                // log2(ipEnd+epsilon) means log of ipEnd, the ending IP address. +epsilon 255.255.255.2555 gets ridiculous high for 1 above, so non issue.
                // This is a rough jam to see how many binary bits the end address is, where the highest bit is. Determines what to limit the 
                //  subnets to throughout the rest of the loop.  If powerOf2Limit were 24, we know that only in /24 subnets where the high bits are
                //  of the 32 of the address are not 0, and thus we can restrict the CIDR specification we".
                double powerOf2Limit = Math.Log(iEnd - iStart + 1, 2);

                // Avoid fractional subnets by rounding to integral power of 2.
                // From our example case powerOf2Limit is 24,  and is floor'ed to 24 (owrOf2 is an integral result),
                //      so it remains 24, which leaves powerOf2Above also at 24.
                byte powerOf2Above = (byte)(32 - Math.Floor(powerOf2Limit));

                // Max achievable Power of 2 for all the bits to be applied uniformly to remaining space.
                // If the result of the iStart operation is insufficient, we'll widen powerOf2.
                // powerOf2Above is 24, so powerOf2 becomes 24 here.
                powerOf2 = Math.Max(powerOf2Above, powerOf2);

                // assuming (maxSize < 32) would not hurt.
                if (IPAddressStruct.TryParse(string.Format("{0}", iStart), out IPAddressStruct ipAddress))
                {
                    // This would correspond to 64.0.0.0/24, giving that powerOf2 is correctly calculated as 24 from ^.
                    rVal.Add(new RestrictedIPData(ipAddress, powerOf2));

                    // Do not produce too many, per story/Jira 2552 from 05/03:
                    //      IP range for all IPv4 “0.0.0.0/0” is a reserved address.
                    // If we do not limit how many we find, then the database can have 32+ thousand of these rows making
                    // the entire Back End unstable.
                    if (MaxPrefixes <= rVal.Count)
                        break;
                }

                // Now we move ahead by effectively doing +powerOf2 number of addresses to iStart (plus 1 due to overlaps) 
                //      to get more of the remaining subnets and AddRangePrefixCollection repeatedly until the entire range is covered one by one.
                AdjustStartIPv4(ref iStart, powerOf2, true);
            }

            return rVal;
        }

        /// <summary>
        /// IPv6 walk over 64-bit windows of the address bytes. It starts with the low half (ending
        /// at index 15) and then moves to windows ending at lower indices. Each window repeats the
        /// IPv4-style greedy cover with a 64-bit width.
        /// </summary>
        private static List<RestrictedIPData> GetIpPrefixesIPv6(IPAddressStruct ipStart, IPAddressStruct ipEnd)
        {
            var rVal = new List<RestrictedIPData>();
            IPAddressStruct ipAddressStruct;

            // This point, the IP address consist of 16 parts, and can be shared on the initial 64 bits so lets focus on the last 64 bits.
            // (sizeof (byte) * 16 = sizeof(ulong) * 2)

            // IPv6				    0000:0000:0000:0000:0000:ffff:iiii:iiii	
            // Parts array index	00|01|02|03|04|05|06|07|08|09|10|11|12|13|14|15
            //                  		                         |---- Last ulong value -----7-0-|

            byte[] partsStart = ipStart.GetAddressBytes(null);
            byte[] partsEnd = ipEnd.GetAddressBytes(null);
            // This is true when the low 64 bits of start and end are equal. In that case the
            // prefix lengths below are capped at 64 before the window offset is added.
            bool isHighFlatFirstPartMatch = GetULongFromParts(partsStart, 15) == GetULongFromParts(partsEnd, 15);

            bool wasCheckedIncludesValues = false;

            // Match on last 64 bits of address.
            // So iStart can now become the low bits starting at the bit offset of 64.

            HashSet<RestrictedIPData> uniqueHashSet = new HashSet<RestrictedIPData>();
            // Only the first step is by 8, which goes from index 15 to index 7, unless the
            // start>end case has been hit. After that, the window moves one byte at a time.
            for (int partIndex = 15; partIndex >= 7; partIndex -= wasCheckedIncludesValues ? 1 : 8)
            {
                ulong iStart = GetULongFromParts(partsStart, partIndex);
                ulong iEnd = GetULongFromParts(partsEnd, partIndex);

                bool isRangeDataEqual = iStart == iEnd;

                if (partIndex < 15)
                {
                    if (iStart == iEnd)
                    {
                        bool areUnequalHighData = true;
                        if (partIndex > 7)
                        {
                            // This scans only the bytes above the current window. If any start
                            // byte is below the matching end byte, the range still spans higher
                            // bits, and the walk continues.
                            for (int i = partIndex - 7; i >= 0; i--)
                            {
                                if (partsStart[i] < partsEnd[i])
                                {
                                    areUnequalHighData = false;
                                    break;
                                }
                            }
                        }
                        if (areUnequalHighData)
                            break;
                    }
                    else if (0 < rVal.Count)
                    {
                        // If we are stepping back with the same byte, but we moved forward without a subnet, then we must have
                        //  determined a subnet.  So mark it unequal, and do subsequent calling to GetIPv6FromBytes correctly.
                        //  Only @ and after 1 time though.
                        iStart |= 0x1;
                    }
                }

                // Equal here meaning that the byte(s) are zero; nothing to do as loop moves forward.
                if (!isRangeDataEqual || iStart != 0)
                {
                    // The first start>end window is recorded as a metric and skipped. From then on
                    // the step becomes one byte, so the window slides instead of jumping.
                    if (iStart > iEnd && !wasCheckedIncludesValues)
                    {
                        // Some instances of this legacy data find this instead of iStart < iEnd, log it for awareness to see
                        //  how often it still happens should it take another deep restructure of the algorithm.
                        wasCheckedIncludesValues = true;
                        TimeIntervalMetricJob.Instance?.AddMetric($"{nameof(FeederGeographyIpRange)}.{nameof(GetIpPrefixesIPv6)}.Beyond64Bit", DateTime.UtcNow,
                            0L, true, 0L, false, null, null,
                            "Specifies how often a request to obtain the IPv6 prefix from an IP-range winds up hitting a 64-bit block where the start is greater than the end.");
                        continue;
                    }

                    // Strip off the final 64 bits, then proceed similar to IPv4 subnet calculations from part index 7 and above.
                    while (iStart <= iEnd)
                    {
                        // A single remaining address is emitted as a /128 built from the end
                        // bytes.
                        if (iStart == iEnd)
                        {
                            ipAddressStruct = PopulateAddressByIPv6Section(partIndex, iEnd, partsEnd);
                            AddRestrictedIPData(new RestrictedIPData(ipAddressStruct, 128), uniqueHashSet, rVal);
                            break;
                        }

                        byte powerOf2 = 64;
                        ulong mask = ulong.MaxValue;

                        for (; powerOf2 > 0; powerOf2--)
                        {
                            mask <<= 1;

                            ulong result = iStart & mask;
                            if (result != iStart)
                                break;
                        }

                        if (powerOf2 == 0)
                            break;

                        double powerOf2Limit = Math.Log(iEnd - iStart + 1, 2);
                        byte powerOf2Above = (byte)(64 - Math.Floor(powerOf2Limit));
                        powerOf2 = Math.Max(powerOf2Above, powerOf2);

                        ipAddressStruct = PopulateAddressByIPv6Section(partIndex, iStart, partsStart);

                        // Each byte the window sits below index 15 adds 8 to the prefix length.
                        // This converts a length inside the window into a length for the full
                        // 128-bit address.
                        byte additionalBits = (byte)(8 * (partIndex - 7));

                        RestrictedIPData data;

                        // If it is so flat that it is only about the low 64-bits of this address, it must be capped at 64.
                        if (!isHighFlatFirstPartMatch)
                            data = new RestrictedIPData(ipAddressStruct, (byte)(powerOf2 + additionalBits));
                        else
                            data = new RestrictedIPData(ipAddressStruct, (byte)(Math.Min((byte)64, powerOf2) + additionalBits));
                        // Duplicates are dropped through the set, so only a newly added prefix can
                        // trigger the cap.
                        if (AddRestrictedIPData(data, uniqueHashSet, rVal) && MaxPrefixes <= rVal.Count)
                            break;

                        AdjustStartIPv6(ref iStart, powerOf2, true);
                        // A zero start means the 64-bit add overflowed past the top of the window,
                        // so the walk leaves this window.
                        if (iStart == 0)
                            break;
                    }
                }

                if (MaxPrefixes <= rVal.Count)
                    break;
                // The progress made in this window is written back into partsStart, so the next
                // window is computed from the advanced start.
                SetPartsFromULong(partsStart, partIndex, iStart);
            }

            return rVal;
        }

        /// <summary>
        /// Adds a new RestrictedIPData to a list which manages the included set for preventing duplicates.
        /// </summary>
        /// <param name="data">New restricted IP data to try to add.</param>
        /// <param name="setUnique">The hash set for which to manage unique restricted data prefixes.</param>
        /// <param name="list">The list to which to add the new unique data.</param>
        /// <returns>True if the data is new (unique) for the aggregate list, false on a duplicate entry.</returns>
        private static bool AddRestrictedIPData(RestrictedIPData data, HashSet<RestrictedIPData> setUnique, List<RestrictedIPData> list)
        {
            bool isUnique = setUnique.Add(data);

            if (isUnique)
            {
                list.Add(data);
            }

            return isUnique;
        }

        /// <summary>
        /// The byte at parts[index] is least significant, and the seven bytes before it are more
        /// significant (big-endian). index must be at least 7.
        /// </summary>
        private static ulong GetULongFromParts(byte[] parts, int index)
        {
            // Gets a ulong value from the section of parts specified by the index.
            //  Caller must make sure the index is >= 7 so that it has an entire ulong of data available.
            ulong rVal = ((ulong)parts[index]) +
                 (((ulong)parts[index - 1]) << 8) +
                 (((ulong)parts[index - 2]) << 16) +
                 (((ulong)parts[index - 3]) << 24) +
                 (((ulong)parts[index - 4]) << 32) +
                 (((ulong)parts[index - 5]) << 40) +
                 (((ulong)parts[index - 6]) << 48) +
                 (((ulong)parts[index - 7]) << 56);
            return rVal;
        }

        private static void SetPartsFromULong(byte[] parts, int index, ulong value)
        {
            // Sets the values in a byte[] from the section of the bytes' binary data with an array index btarget as the MSB, 
            //  i.e. if index = 7, value = 0x00ff then parts becomes { ..., 0x00, 0xff, ..., 0x00 }.
            //  ^ non inclusive index at parts[index] to parts[index - 8]

            parts[index] = (byte)(value & 0xff);
            parts[index - 1] = (byte)((value >> 8) & 0xff);
            parts[index - 2] = (byte)((value >> 16) & 0xff);
            parts[index - 3] = (byte)((value >> 24) & 0xff);
            parts[index - 4] = (byte)((value >> 32) & 0xff);
            parts[index - 5] = (byte)((value >> 40) & 0xff);
            parts[index - 6] = (byte)((value >> 48) & 0xff);
            parts[index - 7] = (byte)((value >> 56) & 0xff);
        }

        private static void AdjustStartIPv4(ref uint start, byte maxSize, bool doIncrement)
        {
            // Adjust to the next logical CIDR range in the range.  Max size is the largest subnet the ip range can support (of a smaller range of IP addresses).
            if (doIncrement)
            {
                if (maxSize < 32)
                {
                    // 2u << (31 - maxSize) equals 2^(32 - maxSize). It is used instead of 1u <<
                    // (32 - maxSize) because for maxSize 0 that shift count would be masked to 0.
                    start += 2u << (32 - maxSize - 1);
                }
                else
                {
                    ++start;
                }
            }
            else
            {
                if (maxSize < 32)
                {
                    start -= 2u << (32 - maxSize - 1);
                }
                else
                {
                    --start;
                }
            }
        }

        private static void AdjustStartIPv6(ref ulong start, byte maxSize, bool doIncrement)
        {
            // Adjust to the next logical CIDR range in the range.  Max size is the largest subnet the ip range can support (of a smaller range of IP addresses).

            if (doIncrement)
            {
                if (maxSize < 64)
                    start += 2ul << (64 - maxSize - 1);
                else
                    ++start;
            }
            else
            {
                if (maxSize < 64)
                {
                    start -= 2ul << (64 - maxSize - 1);
                }
                else
                {
                    --start;
                }
            }
        }

        /// <summary>
        /// Works on a copy of parts, so the caller's array is not changed. Only the 8-byte window
        /// ending at index is replaced.
        /// </summary>
        private static IPAddressStruct PopulateAddressByIPv6Section(int index, ulong currentPart, byte[] parts)
        {
            byte[] ipv6 = new byte[16];
            Array.Copy(parts, ipv6, 16);
            SetPartsFromULong(ipv6, index, currentPart);
            return new IPAddressStruct(ipv6, false);
        }

        public override bool IsDataValid()
        {
            // A range is valid only if both ends are the same address family, judged by their byte
            // length.
            bool rVal = base.IsDataValid() && _ipRangeStart.GetAddressBytes(null).Length == _ipRangeEnd.GetAddressBytes(null).Length;
            return rVal;
        }

        #region overrides of IEquatable - ICloneable - IComparable - IDataValidator

        //-----------------------------------------------------------------------------------------------
        // Clone
        //
        // public function for cloning the content in this object
        //-----------------------------------------------------------------------------------------------
        public override object Clone()
        {
            return new FeederGeographyIpRange(this);
        }

        //-----------------------------------------------------------------------------------------------
        // CopyFrom
        //
        // public function for cloning the content in this object
        //-----------------------------------------------------------------------------------------------
        public void CopyFrom(FeederGeographyIpRange copyFrom)
        {
            base.CopyFrom(copyFrom);
            _ipRangeEnd = copyFrom._ipRangeEnd;
            _ipRangeStart = copyFrom._ipRangeStart;
        }

        //-----------------------------------------------------------------------------------------------
        // CompareTo
        //
        // public function for comparing 2 object to implement IComparable interface
        //-----------------------------------------------------------------------------------------------
        public int CompareTo(FeederGeographyIpRange other)
        {
            // Orders by the range start only, so two ranges with the same start and different ends
            // compare as equal here.
            int compare = IPAddressUtility.CompareIPAddresses(_ipRangeStart, other._ipRangeStart);
            return compare;
        }
        #endregion

        #region overrides of IWriteObject

        private const string JsonKeyIpRangeStart = "IS";
        private const string JsonKeyIpRangeEnd = "IE";

        //------------------------------------------------------------------------------------------
        // Write(json [Dictionary])
        //
        // This is an override of the Write function to serialize access for geography attributes
        // to a Json Dictionary for storage in an external database (such as MongoDB).
        //------------------------------------------------------------------------------------------
        public override void Write(IDictionary<string, JsonObject> w)
        {
            JsonSerializationBuilder builder = new JsonSerializationBuilder(w);
            base.Write(w);

            builder.AddEntry(JsonKeyIpRangeStart, _ipRangeStart)
                .AddEntry(JsonKeyIpRangeEnd, _ipRangeEnd);
        }

        //------------------------------------------------------------------------------------------
        // Read(json [Dictionary])
        //
        // This is an override of the Read function to deserialize from a Json Dictionary to access
        // geography attributes which reside in an external database (such as MongoDB).
        //------------------------------------------------------------------------------------------
        public override void Read(IDictionary<string, JsonObject> r)
        {
            JsonDeserializer def = new JsonDeserializer(r);

            base.Read(r);

            // A missing key reads as the default struct, not as an error.
            _ipRangeStart = def.GetIPAddressStructNullable(JsonKeyIpRangeStart) ?? default(IPAddressStruct);
            _ipRangeEnd = def.GetIPAddressStructNullable(JsonKeyIpRangeEnd) ?? default(IPAddressStruct);
        }
        #endregion

        #region overrides of IWriteObjectFixed
        //------------------------------------------------------------------------------------------
        // WriteNoEndOfRecord
        //
        // New overloaded Write function takes a binary file stream as its parameter.
        //------------------------------------------------------------------------------------------
        public override void WriteNoEndOfRecord(BinaryWriter writer)
        {
            base.WriteNoEndOfRecord(writer);

            // Base versions above 3 carry none of these fields, and the reader skips them under
            // the same check. Both sides must keep the same threshold.
            if (Version > 3)
                return;

            writer.Write(ValidateVersionForWriting(ref _versionFull, CurrentVersionValueFull));
            // An unused DateTime slot is written as a placeholder to keep the layout.
            // ReadNoEndOfRecord reads it and discards it.
            BinaryFileUtility.WriteDateTime(writer, DateTime.MinValue);

            if (_versionFull == 1)
            {
                writer.Write(FeederGeographyIpRangeJob.ConvertIPAddressToNumber(_ipRangeStart.ToIPAddressObject()));
                writer.Write(FeederGeographyIpRangeJob.ConvertIPAddressToNumber(_ipRangeEnd.ToIPAddressObject()));
            }
            else
            {
                BinaryFileUtility.WriteIPAddress(writer, _ipRangeStart);
                BinaryFileUtility.WriteIPAddress(writer, _ipRangeEnd);
            }
        }

        /// <summary>
        /// Write the current record as a fixed-length record.  This implementation writes version-specific unique data.
        /// </summary>
        /// <param name="w">A variable to which update the stream position.</param>
#pragma warning disable S1172
        protected override void WriteNoEndOfRecordFixedLength(BinaryWriter w)
        {
            // Field order must match ReadNoEndOfRecordFixedLength: start, end, then the base
            // fields.
            _ipRangeStart.WriteFixed(w);
            _ipRangeEnd.WriteFixed(w);
            base.WriteNoEndOfRecordFixedLength(w);
        }
#pragma warning restore S1172

        //------------------------------------------------------------------------------------------
        // ReadNoEndOfRecord
        //
        // New overloaded Read function takes a binary file stream as its parameter.
        //------------------------------------------------------------------------------------------
        public override void ReadNoEndOfRecord(BinaryReader reader)
        {
            base.ReadNoEndOfRecord(reader);

            if (Version > 3)
                return;

            // This goes through the property so that the stored byte is validated before it picks
            // the branch below.
            VersionFull = reader.ReadByte();
            DateTime mustDeleteDate = DateTime.MinValue;
            BinaryFileUtility.ReadDateTime(reader, ref mustDeleteDate);

            if (_versionFull == 1)
            {
                long bucket = reader.ReadInt64();
                _ipRangeStart = FeederGeographyIpRangeJob.ConvertNumberIPAddressStruct(bucket);
                bucket = reader.ReadInt64();
                _ipRangeEnd = FeederGeographyIpRangeJob.ConvertNumberIPAddressStruct(bucket);
            }
            else
            {
                BinaryFileUtility.ReadIPAddress(reader, ref _ipRangeStart);
                BinaryFileUtility.ReadIPAddress(reader, ref _ipRangeEnd);
            }
        }

        /// <summary>
        /// Read the current record as a fixed-length record.  This implementation reads version-specific unique data.
        /// </summary>
        /// <param name="r">A variable to which update the stream position.</param>
#pragma warning disable S1172
        protected override void ReadNoEndOfRecordFixedLength(BinaryReader r)
        {
            _ipRangeStart.ReadFixed(r);
            _ipRangeEnd.ReadFixed(r);
            base.ReadNoEndOfRecordFixedLength(r);
        }
#pragma warning restore S1172
        #endregion

        #region Overrides of IMonitorContent
        //------------------------------------------------------------------------------------------
        // GetMonitorContent
        //
        // overriden from IMonitorContent
        //------------------------------------------------------------------------------------------
        public override string GetMonitorContent(MonitorFormat format)
        {
            HtmlWriter hb = new HtmlWriter();

            hb.TableKeyValueRecord("IP-Range-Start", _ipRangeStart);
            hb.TableKeyValueRecord("IP-Range-End", _ipRangeEnd);

            hb.Append(base.GetMonitorContent(format));

            return hb.ToString();
        }
        #endregion

        /// <summary>
        /// Override this function with a polymorphic function to determine equality.
        /// NOTE: Include all data members tested for equality in the Object.Equals();
        /// </summary>
        /// <param name="other">The object to compare to.</param>
        /// <returns></returns>
        public bool Equals(FeederGeographyIpRange other)
        {
            bool result = base.Equals(other)
                && _ipRangeStart.Equals(other._ipRangeStart)
                && _ipRangeEnd.Equals(other._ipRangeEnd);

            return result;
        }

        /// <summary>
        /// Randomize the contents of the object.
        /// </summary>
        /// <param name="parameters">A dictionary for randomizaion parameters indexed by the parameter name.</param>
        public override void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            base.Randomize(parameters);

            VersionFull = RandomizeUtility.RandomByte(parameters, RandomizeVersionFull);
            long bucket = RandomizeUtility.RandomLong(parameters, RandomizeIpRangeStart);
            _ipRangeStart = FeederGeographyIpRangeJob.ConvertNumberIPAddressStruct(bucket);
            _ipRangeEnd = FeederGeographyIpRangeJob.ConvertNumberIPAddressStruct(bucket + RandomizeUtility.RandomLong(parameters, RandomizeIpRangeEndOffset));
        }

        public List<RestrictedIPData> GetIpPrefixes()
        {
            return GetIpPrefixes(_ipRangeStart, _ipRangeEnd);
        }

        public RestrictedIPData GetIpPrefix(IPAddressStruct ipAddress)
        {
            return GetIpPrefix(ipAddress, GetIpPrefixes());
        }

    }

}
