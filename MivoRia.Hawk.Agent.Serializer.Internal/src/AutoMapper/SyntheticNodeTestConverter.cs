/*
 * Builds an ISyntheticNodeTest from a map whose integer keys number its fields, the shape an
 * untyped binary decode yields. Convert takes the caller's destination or resolves a new one from
 * the Autofac scope, then writes through the mutable interface only the fields whose keys are
 * present. Absent keys leave a property as it was. Enums, nested objects and lists go back through
 * the AutoMapper instance in the ResolutionContext, so other registered converters build them.
 * Their inner maps are first re-keyed from object to int so those converters receive the same map
 * shape this one takes.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Linq;
using AutoMapper;
using Autofac;
using AgentDom = MivoRia.Hawk.Agent.Domain.Entities.Hawk;
using MivoRia.Hawk.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Hawk.Agent.Domain.Entities.Hawk.Interfaces;

#endregion

namespace MivoRia.Hawk.Agent.Serializer.Internal.MessagePack.AutoMapper
{
    /// <summary>
    /// AutoMapper calls this converter whenever a mapping from IDictionary&lt;int, object&gt; to
    /// ISyntheticNodeTest is requested, including the nested and list mappings that sibling
    /// converters start.
    /// </summary>
    public class SyntheticNodeTestConverter :
        ITypeConverter<IDictionary<int, object>, ISyntheticNodeTest>
    {
        /// <summary>
        /// The container scope from which the destination and the nested throttle-settings and
        /// HAR-log objects are resolved; it is held for the converter's lifetime.
        /// </summary>
        private ILifetimeScope _globalScope;
        public SyntheticNodeTestConverter(ILifetimeScope globalScope)
        {
            _globalScope = globalScope;
        }
        /// <summary>
        /// Reads each known key with TryGetValue and applies a per-field conversion. Conversions
        /// are numeric widening or narrowing through System.Convert, direct casts for strings, byte
        /// arrays and booleans, and Mapper calls for enums and nested types. An empty src returns
        /// the destination unchanged, and a value of the wrong runtime type throws instead of being
        /// skipped.
        /// </summary>
        public ISyntheticNodeTest Convert(IDictionary<int, object> src,
                                                ISyntheticNodeTest dst,
                                                ResolutionContext context)
        {
            // With no existing destination, a new instance comes from the container, so the
            // concrete type is whatever is registered for ISyntheticNodeTest.
            if (dst == null)
            {
                dst = _globalScope.Resolve<ISyntheticNodeTest>();
            }

            // The setters exist only on the mutable interface; a destination that does not
            // implement it makes this cast throw InvalidCastException before any field is written.
            var dstMut = (ISyntheticNodeTestMutable)dst;

            #region 1
            // Keys are looked up independently, so the order of these blocks does not affect the
            // result; key 71 sitting between 6 and 7 is harmless.
            if (src.TryGetValue(1, out var tempObj_1))
            {
                // The value is the 64-bit form produced by DateTime.ToBinary, which keeps the
                // DateTimeKind; Convert.ToInt64 accepts whatever integer width the decoder boxed,
                // for example a byte or a uint.
                dstMut.ActualRuntime = DateTime.FromBinary(System.Convert.ToInt64(tempObj_1));
            }
            #endregion
            #region 2
            if (src.TryGetValue(2, out var tempObj_2))
            {
                // The stored number is a tick count of 100 ns units, so 36,000,000,000 yields an
                // offset of exactly one hour.
                dstMut.ActualRuntimeSpanOffset = TimeSpan.FromTicks(System.Convert.ToInt64(tempObj_2));
            }
            #endregion
            #region 3
            if (src.TryGetValue(3, out var tempObj_3))
            {
                // A direct cast: a null value assigns null, while a non-string value throws
                // InvalidCastException rather than being converted.
                dstMut.AdditionalConfigurationData = (string)tempObj_3;
            }
            #endregion
            #region 4
            if (src.TryGetValue(4, out var tempObj_4))
            {
                dstMut.ApiPostUrlRealTime = (string)tempObj_4;
            }
            #endregion
            #region 5
            if (src.TryGetValue(5, out var tempObj_5))
            {
                // Delegating the enum to the Mapper lets AutoMapper turn the boxed integer into
                // the enum value.
                dstMut.ApiPostUrlRealTimeFormatType = context.Mapper.Map<AvailableApiPostFormatType>(tempObj_5);
            }
            #endregion
            #region 6
            if (src.TryGetValue(6, out var tempObj_6))
            {
                // Convert.ToByte throws OverflowException for values outside 0 to 255, so 300
                // fails rather than wrapping.
                dstMut.ApiPostUrlRealTimeNumOfAttemptsBeforeAlert = System.Convert.ToByte(tempObj_6);
            }
            #endregion
            #region 71
            if (src.TryGetValue(71, out var tempObj_71))
            {
                dstMut.ApiTransactionScriptType = context.Mapper.Map<AvailableApiTransactionScriptType>(tempObj_71);
            }
            #endregion
            #region 7
            if (src.TryGetValue(7, out var tempObj_7))
            {
                dstMut.AuthenticationMethodTypeId = context.Mapper.Map<AvailableAuthenticationMethodType>(tempObj_7);
            }
            #endregion
            #region 8
            if (src.TryGetValue(8, out var tempObj_8))
            {
                // Binary fields must arrive as byte arrays; the cast keeps the same array
                // reference without copying its contents.
                dstMut.AuthenticationPassword = (byte[])tempObj_8;
            }
            #endregion
            #region 9
            if (src.TryGetValue(9, out var tempObj_9))
            {
                dstMut.AuthenticationPasswordKey = (byte[])tempObj_9;
            }
            #endregion
            #region 11
            if (src.TryGetValue(11, out var tempObj_11))
            {
                dstMut.AuthenticationUserNameEncrypted = (byte[])tempObj_11;
            }
            #endregion
            #region 12
            if (src.TryGetValue(12, out var tempObj_12))
            {
                // The nested map arrives keyed by object and is rebuilt with int keys so the
                // nested converter receives IDictionary<int, object>. Two keys that convert to the
                // same int, such as a boxed 1 and 1L, make ToDictionary throw ArgumentException.
                tempObj_12 = ((IDictionary<object, object>)tempObj_12).ToDictionary(kvp => System.Convert.ToInt32(kvp.Key), kvp => kvp.Value);
                // A fresh instance is stored on the destination before mapping, so the next call
                // fills that same object in place through dst's getter. Reversing the two lines
                // would map into whatever instance was there before.
                dstMut.BandwidthThrottleSettings = _globalScope.Resolve<IFeederBandwidthThrottleSettings>();
                // The overload with a destination argument populates the given object, and its
                // return value is not needed.
                context.Mapper.Map<object, IFeederBandwidthThrottleSettings>(tempObj_12, dst.BandwidthThrottleSettings);
            }
            #endregion
            #region 13
            if (src.TryGetValue(13, out var tempObj_13))
            {
                // Convert.ToInt16 limits the value to -32768 through 32767 and throws
                // OverflowException beyond that.
                dstMut.CaptureSnapshotFilmStripFreq = System.Convert.ToInt16(tempObj_13);
            }
            #endregion
            #region 14
            if (src.TryGetValue(14, out var tempObj_14))
            {
                dstMut.CertificateData = (byte[])tempObj_14;
            }
            #endregion
            #region 69
            if (src.TryGetValue(69, out var tempObj_69))
            {
                dstMut.CertificateThumbprint = (byte[])tempObj_69;
            }
            #endregion
            #region 15
            if (src.TryGetValue(15, out var tempObj_15))
            {
                dstMut.CustomizedFormatData = (string)tempObj_15;
            }
            #endregion
            #region 73
            if (src.TryGetValue(73, out var tempObj_73))
            {
                dstMut.CustomizedFormatType = context.Mapper.Map<AvailableApiPostFormatType>(tempObj_73);
            }
            #endregion
            #region 16
            src.TryGetValue(16, out var tempObj_16);
            #endregion
            #region 17
            if (src.TryGetValue(17, out var tempObj_17))
            {
                // Keys must already be strings, since the cast does not convert them, while values
                // may be any numeric type that Convert.ToInt32 accepts.
                var tempColl_17 = ((IDictionary<object, object>)tempObj_17).ToDictionary(kvp => (string)kvp.Key, kvp => System.Convert.ToInt32(kvp.Value));
                // Mapping yields a dictionary assigned to the property, so the destination does
                // not share the intermediate tempColl_17.
                dstMut.DictionaryDivisionInsightIndicators = context.Mapper.Map<Dictionary<string, int>>(tempColl_17);
            }
            #endregion
            #region 18
            if (src.TryGetValue(18, out var tempObj_18))
            {
                var tempColl_18 = ((IDictionary<object, object>)tempObj_18).ToDictionary(kvp => (string)kvp.Key, kvp => System.Convert.ToInt32(kvp.Value));
                // Uses the same string-to-int shape as key 17, so the same key and value rules
                // apply.
                dstMut.DictionaryDivisionInsightTracepoints = context.Mapper.Map<Dictionary<string, int>>(tempColl_18);
            }
            #endregion
            #region 72
            src.TryGetValue(72, out var tempObj_72);
            #endregion
            #region 19
            src.TryGetValue(19, out var tempObj_19);
            #endregion
            #region 20
            if (src.TryGetValue(20, out var tempObj_20))
            {
                // Values beyond the Int32 range throw OverflowException instead of being
                // truncated.
                dstMut.DivisionId = System.Convert.ToInt32(tempObj_20);
            }
            #endregion
            #region 21
            if (src.TryGetValue(21, out var tempObj_21))
            {
                dstMut.DivisionParentId = System.Convert.ToInt64(tempObj_21);
            }
            #endregion
            #region 22
            if (src.TryGetValue(22, out var tempObj_22))
            {
                // The parent id and parent type arrive under separate keys, and each is set only
                // if its own key is present.
                dstMut.DivisionParentType = context.Mapper.Map<AvailableObjectType>(tempObj_22);
            }
            #endregion
            #region 23
            if (src.TryGetValue(23, out var tempObj_23))
            {
                dstMut.DnsQueryTypeId = context.Mapper.Map<AvailableDnsQueryType>(tempObj_23);
            }
            #endregion
            #region 65
            if (src.TryGetValue(65, out var tempObj_65))
            {
                dstMut.EmulatedPlusUserAgentString = (string)tempObj_65;
            }
            #endregion
            #region 24
            if (src.TryGetValue(24, out var tempObj_24))
            {
                dstMut.EmulatedPlusUserAgentType = context.Mapper.Map<AvailableUserAgentType>(tempObj_24);
            }
            #endregion
            #region 25
            if (src.TryGetValue(25, out var tempObj_25))
            {
                // Decoded with the same ToBinary encoding as ActualRuntime.
                dstMut.ExpectedRuntime = DateTime.FromBinary(System.Convert.ToInt64(tempObj_25));
            }
            #endregion
            #region 26
            if (src.TryGetValue(26, out var tempObj_26))
            {
                // A flags enum: a combined integer such as 5 becomes the OR of the members valued
                // 1 and 4, provided AutoMapper's enum mapping accepts it.
                dstMut.FtpTestBitFlags = context.Mapper.Map<AvailableFtpTestFlag>(tempObj_26);
            }
            #endregion
            #region 27
            if (src.TryGetValue(27, out var tempObj_27))
            {
                dstMut.FtpTestUploadFileSize = System.Convert.ToInt32(tempObj_27);
            }
            #endregion
            #region 28
            if (src.TryGetValue(28, out var tempObj_28))
            {
                // The group number must fit in a byte, so values outside 0 to 255 throw
                // OverflowException.
                dstMut.GroupNumber = System.Convert.ToByte(tempObj_28);
            }
            #endregion
            #region 29
            if (src.TryGetValue(29, out var tempObj_29))
            {
                dstMut.Height = System.Convert.ToInt16(tempObj_29);
            }
            #endregion
            #region 30
            if (src.TryGetValue(30, out var tempObj_30))
            {
                dstMut.HttpMethodTypeId = context.Mapper.Map<AvailableTestHttpMethod>(tempObj_30);
            }
            #endregion
            #region 31
            if (src.TryGetValue(31, out var tempObj_31))
            {
                dstMut.InstantaneousId = System.Convert.ToInt64(tempObj_31);
            }
            #endregion
            #region 32
            if (src.TryGetValue(32, out var tempObj_32))
            {
                // An unboxing cast: the value must be a boxed bool, so an integer 0 or 1 throws
                // InvalidCastException, unlike the Convert-based fields.
                dstMut.IsMivoRia = (bool)tempObj_32;
            }
            #endregion
            #region 33
            if (src.TryGetValue(33, out var tempObj_33))
            {
                dstMut.IsSelfZonePatternInRegexFormat = (bool)tempObj_33;
            }
            #endregion
            #region 34
            if (src.TryGetValue(34, out var tempObj_34))
            {
                dstMut.IsUsingCloudStorageOverride = (bool)tempObj_34;
            }
            #endregion
            #region 35
            if (src.TryGetValue(35, out var tempObj_35))
            {
                // Each list element must itself be a map; it is re-keyed to int and the whole list
                // is handed to the Mapper, so the element converter runs once per item. An empty
                // list yields an empty list, and a non-map element throws during Cast.
                var tempColl_35 = ((IList<object>)tempObj_35).Cast<IDictionary<object, object>>().ToList().ConvertAll<Dictionary<int, object>>(c => ((IDictionary<object, object>)c).ToDictionary(kvp => System.Convert.ToInt32(kvp.Key), kvp => kvp.Value));
                // The Mapper builds a new List of alert group items from the re-keyed maps, and
                // that new list is assigned.
                dstMut.ListAlertGroupItems = context.Mapper.Map<List<IFeederAlertGroupItem>>(tempColl_35);
            }
            #endregion
            #region 37
            if (src.TryGetValue(37, out var tempObj_37))
            {
                var tempColl_37 = ((IList<object>)tempObj_37).Cast<IDictionary<object, object>>().ToList().ConvertAll<Dictionary<int, object>>(c => ((IDictionary<object, object>)c).ToDictionary(kvp => System.Convert.ToInt32(kvp.Key), kvp => kvp.Value));
                // Uses the same list-of-maps handling as key 35, feeding the same element type
                // into a separate property.
                dstMut.ListApiRealTimeSummaryAlertGroupItems = context.Mapper.Map<List<IFeederAlertGroupItem>>(tempColl_37);
            }
            #endregion
            #region 36
            if (src.TryGetValue(36, out var tempObj_36))
            {
                var tempColl_36 = ((IList<object>)tempObj_36).Cast<IDictionary<object, object>>().ToList().ConvertAll<Dictionary<int, object>>(c => ((IDictionary<object, object>)c).ToDictionary(kvp => System.Convert.ToInt32(kvp.Key), kvp => kvp.Value));
                // Keys 36 and 39 both produce request-header lists but fill different properties.
                dstMut.ListApiRealTimeSummaryRequestHeaders = context.Mapper.Map<List<IFeederAssociatedRequestHeaderFlyweight>>(tempColl_36);
            }
            #endregion
            #region 38
            if (src.TryGetValue(38, out var tempObj_38))
            {
                var tempColl_38 = ((IList<object>)tempObj_38).Cast<IDictionary<object, object>>().ToList().ConvertAll<Dictionary<int, object>>(c => ((IDictionary<object, object>)c).ToDictionary(kvp => System.Convert.ToInt32(kvp.Key), kvp => kvp.Value));
                // The re-keyed maps are mapped to custom test data element instances by their
                // registered converter.
                dstMut.ListCustomTestDataElements = context.Mapper.Map<List<IFeederCustomTestDataElementFlyweight>>(tempColl_38);
            }
            #endregion
            #region 74
            if (src.TryGetValue(74, out var tempObj_74))
            {
                var tempColl_74 = ((IList<object>)tempObj_74).Cast<IDictionary<object, object>>().ToList().ConvertAll<Dictionary<int, object>>(c => ((IDictionary<object, object>)c).ToDictionary(kvp => System.Convert.ToInt32(kvp.Key), kvp => kvp.Value));
                // Labels follow the same per-element map conversion as the other lists.
                dstMut.ListLabels = context.Mapper.Map<List<IFeederLabel>>(tempColl_74);
            }
            #endregion
            #region 39
            if (src.TryGetValue(39, out var tempObj_39))
            {
                var tempColl_39 = ((IList<object>)tempObj_39).Cast<IDictionary<object, object>>().ToList().ConvertAll<Dictionary<int, object>>(c => ((IDictionary<object, object>)c).ToDictionary(kvp => System.Convert.ToInt32(kvp.Key), kvp => kvp.Value));
                // A missing key 39 leaves any existing header list on a supplied destination
                // untouched.
                dstMut.ListRequestHeaders = context.Mapper.Map<List<IFeederAssociatedRequestHeaderFlyweight>>(tempColl_39);
            }
            #endregion
            #region 40
            if (src.TryGetValue(40, out var tempObj_40))
            {
                // The byte limit is read as a 32-bit integer, so values above Int32.MaxValue throw
                // OverflowException.
                dstMut.MaxDownloadBytes = System.Convert.ToInt32(tempObj_40);
            }
            #endregion
            #region 41
            if (src.TryGetValue(41, out var tempObj_41))
            {
                dstMut.MaxStepRuntimeSecOverride = System.Convert.ToInt16(tempObj_41);
            }
            #endregion
            #region 42
            if (src.TryGetValue(42, out var tempObj_42))
            {
                tempObj_42 = ((IDictionary<object, object>)tempObj_42).ToDictionary(kvp => System.Convert.ToInt32(kvp.Key), kvp => kvp.Value);
                // As with the throttle settings, the HAR log instance is resolved and attached
                // before being filled in place from the re-keyed map.
                dstMut.MiniHarLogObject = _globalScope.Resolve<IMiniHarLog>();
                context.Mapper.Map<object, IMiniHarLog>(tempObj_42, dst.MiniHarLogObject);
            }
            #endregion
            #region 43
            if (src.TryGetValue(43, out var tempObj_43))
            {
                // Monitor type flags combine bits like the other flag enums mapped above.
                dstMut.MonitorTypeBitFlags = context.Mapper.Map<AvailableMonitorTypeFlags>(tempObj_43);
            }
            #endregion
            #region 66
            if (src.TryGetValue(66, out var tempObj_66))
            {
                dstMut.MonitorVersion = (string)tempObj_66;
            }
            #endregion
            #region 68
            if (src.TryGetValue(68, out var tempObj_68))
            {
                dstMut.MonitorVersionId = System.Convert.ToInt32(tempObj_68);
            }
            #endregion
            #region 67
            if (src.TryGetValue(67, out var tempObj_67))
            {
                // Version string, numeric version id and version type are independent keys and may
                // be set partially.
                dstMut.MonitorVersionType = context.Mapper.Map<AvailableApplicationVersionType>(tempObj_67);
            }
            #endregion
            #region 44
            if (src.TryGetValue(44, out var tempObj_44))
            {
                // Ping attempts and buffer size are both narrowed to Int16, so out-of-range values
                // throw OverflowException.
                dstMut.PingAttempts = System.Convert.ToInt16(tempObj_44);
            }
            #endregion
            #region 45
            if (src.TryGetValue(45, out var tempObj_45))
            {
                dstMut.PingBufferSize = System.Convert.ToInt16(tempObj_45);
            }
            #endregion
            #region 46
            if (src.TryGetValue(46, out var tempObj_46))
            {
                dstMut.PingOverride = (string)tempObj_46;
            }
            #endregion
            #region 70
            if (src.TryGetValue(70, out var tempObj_70))
            {
                // Like the certificate thumbprint, this byte array is assigned by reference.
                dstMut.PublicKeyThumbprint = (byte[])tempObj_70;
            }
            #endregion
            #region 47
            if (src.TryGetValue(47, out var tempObj_47))
            {
                dstMut.PublishMessage = (string)tempObj_47;
            }
            #endregion
            #region 48
            if (src.TryGetValue(48, out var tempObj_48))
            {
                dstMut.PublishTopic = (string)tempObj_48;
            }
            #endregion
            #region 49
            if (src.TryGetValue(49, out var tempObj_49))
            {
                // The report window uses the same DateTime binary encoding as the runtime fields.
                dstMut.ReportWindowTime = DateTime.FromBinary(System.Convert.ToInt64(tempObj_49));
            }
            #endregion
            #region 50
            if (src.TryGetValue(50, out var tempObj_50))
            {
                dstMut.RequestPostData = (string)tempObj_50;
            }
            #endregion
            #region 51
            if (src.TryGetValue(51, out var tempObj_51))
            {
                dstMut.RequestPostDataFormatType = context.Mapper.Map<AvailableTextFormatType>(tempObj_51);
            }
            #endregion
            #region 52
            if (src.TryGetValue(52, out var tempObj_52))
            {
                // The run frequency in minutes is taken as a plain Int32 with no range check
                // beyond the conversion itself.
                dstMut.RunMinutesFrequency = System.Convert.ToInt32(tempObj_52);
            }
            #endregion
            #region 53
            if (src.TryGetValue(53, out var tempObj_53))
            {
                dstMut.SelfZonePattern = (string)tempObj_53;
            }
            #endregion
            #region 54
            if (src.TryGetValue(54, out var tempObj_54))
            {
                // Regex flags are mapped as an enum, so combined bit values pass through the
                // Mapper as with the other flag types.
                dstMut.SelfZoneRegexFlag = context.Mapper.Map<AvailableRegexFlag>(tempObj_54);
            }
            #endregion
            #region 55
            if (src.TryGetValue(55, out var tempObj_55))
            {
                dstMut.SubscribeTopic = (string)tempObj_55;
            }
            #endregion
            #region 56
            if (src.TryGetValue(56, out var tempObj_56))
            {
                // The location id is narrowed to Int16, so an id above 32767 throws
                // OverflowException.
                dstMut.SyntheticLocationId = System.Convert.ToInt16(tempObj_56);
            }
            #endregion
            #region 57
            if (src.TryGetValue(57, out var tempObj_57))
            {
                dstMut.TestBitFlags = context.Mapper.Map<AvailableTestFlag>(tempObj_57);
            }
            #endregion
            #region 58
            if (src.TryGetValue(58, out var tempObj_58))
            {
                // Test ids are 64-bit, so any integer width the decoder produces converts without
                // loss.
                dstMut.TestId = System.Convert.ToInt64(tempObj_58);
            }
            #endregion
            #region 59
            if (src.TryGetValue(59, out var tempObj_59))
            {
                dstMut.TestName = (string)tempObj_59;
            }
            #endregion
            #region 60
            if (src.TryGetValue(60, out var tempObj_60))
            {
                dstMut.TestTypeId = context.Mapper.Map<AvailableTestType>(tempObj_60);
            }
            #endregion
            #region 61
            if (src.TryGetValue(61, out var tempObj_61))
            {
                // The test version must fit in a byte.
                dstMut.TestVersion = System.Convert.ToByte(tempObj_61);
            }
            #endregion
            #region 62
            if (src.TryGetValue(62, out var tempObj_62))
            {
                dstMut.Url = (string)tempObj_62;
            }
            #endregion
            #region 63
            if (src.TryGetValue(63, out var tempObj_63))
            {
                dstMut.WaitForNoRequestOverride = System.Convert.ToInt16(tempObj_63);
            }
            #endregion
            #region 64
            if (src.TryGetValue(64, out var tempObj_64))
            {
                // Width and Height are both Int16 and share the same range limit.
                dstMut.Width = System.Convert.ToInt16(tempObj_64);
            }
            #endregion

            // Returns the same object that was written to, either the caller's destination or the
            // newly resolved one.
            return dst;
        }
    }
}
