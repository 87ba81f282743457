/*
 * Builds an ISyntheticNodeTest from a deserialized payload whose fields are stored under integer
 * keys, acting as an AutoMapper type converter. Convert casts the source to an int-keyed
 * dictionary, reuses the destination it is given or creates one through the factory, and writes
 * through the mutable interface. For each known key that is present, the raw value is mapped to
 * the property's type by context.Mapper; absent keys leave that property untouched. Key 72 is
 * first offered to InternalMapDictionaryFileData, which turns flat key-value arrays or loose
 * dictionaries into the typed file-data dictionary. The same destination instance is returned.
 */
using AutoMapper;
using AutoMapper.Internal;
using MivoRia.Agent.Domain.Entities.Hawk.Interfaces;
using MivoRia.Agent.Serializer.Interfaces;
using System;
using System.Collections.Generic;

namespace MivoRia.Agent.Serializer.Internal.MessagePack.AutoMapper {
  /// <summary>
  /// Converter from an untyped object to ISyntheticNodeTest; it depends on context.Mapper holding
  /// maps for every nested interface type, list and dictionary it asks for.
  /// </summary>
  public class SyntheticNodeTestConverter : ITypeConverter<object, ISyntheticNodeTest> {

    /// <summary>
    /// Used only when Convert is called without a destination, so a caller that supplies an
    /// existing instance never touches the factory.
    /// </summary>
    protected IDtoEntityFactory Factory { get; }

    /// <summary>
    /// The factory is stored as given; nothing checks it here, and it is first dereferenced inside
    /// Convert when dst is null.
    /// </summary>
    public SyntheticNodeTestConverter(IDtoEntityFactory factory) { this.Factory = factory; }

    /// <summary>
    /// Fills dst field by field from the source dictionary and returns it. Keys 0 through 88 are
    /// read, except 10; an entry under key 10 or any higher key is ignored. Because only present
    /// keys are written, passing an existing dst gives a partial update: a payload holding just
    /// keys 0 and 59 changes only Version and TestName.
    /// </summary>
    public ISyntheticNodeTest Convert(
      object                 src,
      ISyntheticNodeTest     dst,
      ResolutionContext      context
    ) {
      // The source must implement IDictionary<int, object>; any other runtime type makes this cast
      // throw InvalidCastException before anything is written.
      var objArrObj = (IDictionary<int, object>) src;
      // A null destination is replaced by a factory-made instance, so the return value is not null
      // unless the factory returns null.
      dst = dst ?? Factory.Create<ISyntheticNodeTest>();
      // Whether supplied or created, the destination must also implement
      // ISyntheticNodeTestMutable, since the read-only interface exposes no setters; otherwise
      // this cast throws.
      var mutableEntity = (ISyntheticNodeTestMutable) dst;
      // One variable is shared by every lookup below; each TryGetValue overwrites it, so a value
      // read for one key never carries over to the next block.
      object? valueObj;

      // Each block follows the same pattern: look up the wire key, start with handled false, let
      // an optional custom step claim the value, and otherwise map it to the property type. A key
      // that is present with a null value still reaches the mapper.
      if (objArrObj.TryGetValue(1, out valueObj)) {
  // No custom step runs in this block, so handled stays false and the generic mapping on the next
  // line always executes when key 1 exists.
  var handled = false;
  if (!handled) { mutableEntity.ActualRuntime = context.Mapper.Map<System.DateTime>(valueObj); }
}
      if (objArrObj.TryGetValue(2, out valueObj)) {
  var handled = false;
  if (!handled) { mutableEntity.ActualRuntimeSpanOffset = context.Mapper.Map<System.TimeSpan>(valueObj); }
}
      if (objArrObj.TryGetValue(3, out valueObj)) {
  var handled = false;
  if (!handled) { mutableEntity.AdditionalConfigurationData = context.Mapper.Map<System.String>(valueObj); }
}
      if (objArrObj.TryGetValue(4, out valueObj)) {
  var handled = false;
  if (!handled) { mutableEntity.ApiPostUrlRealTime = context.Mapper.Map<System.String>(valueObj); }
}
      if (objArrObj.TryGetValue(5, out valueObj)) {
  var handled = false;
  // The enum value is produced by context.Mapper, so how a raw integer or string becomes
  // AvailableApiPostFormatType depends on the maps it holds.
  if (!handled) { mutableEntity.ApiPostUrlRealTimeFormatType = context.Mapper.Map<MivoRia.Agent.Domain.Entities.Hawk.Enumerations.AvailableApiPostFormatType>(valueObj); }
}
      if (objArrObj.TryGetValue(6, out valueObj)) {
  var handled = false;
  if (!handled) { mutableEntity.ApiPostUrlRealTimeNumOfAttemptsBeforeAlert = context.Mapper.Map<System.Byte>(valueObj); }
}
      // Blocks run in property-name order, not key order, so key 71 is read before key 7; the key,
      // not its position here, decides which property receives the value.
      if (objArrObj.TryGetValue(71, out valueObj)) {
  var handled = false;
  if (!handled) { mutableEntity.ApiTransactionScriptType = context.Mapper.Map<MivoRia.Agent.Domain.Entities.Hawk.Enumerations.AvailableApiTransactionScriptType>(valueObj); }
}
      if (objArrObj.TryGetValue(7, out valueObj)) {
  var handled = false;
  if (!handled) { mutableEntity.AuthenticationMethodTypeId = context.Mapper.Map<MivoRia.Agent.Domain.Entities.Hawk.Enumerations.AvailableAuthenticationMethodType>(valueObj); }
}
      if (objArrObj.TryGetValue(8, out valueObj)) {
  var handled = false;
  // Byte arrays go through the mapper like any other type, so the stored array is whatever the
  // mapper yields for the raw value.
  if (!handled) { mutableEntity.AuthenticationPassword = context.Mapper.Map<System.Byte[]>(valueObj); }
}
      if (objArrObj.TryGetValue(9, out valueObj)) {
  var handled = false;
  if (!handled) { mutableEntity.AuthenticationPasswordKey = context.Mapper.Map<System.Byte[]>(valueObj); }
}
      // Key 10 is skipped between this block and the previous one; nothing in this converter reads
      // it.
      if (objArrObj.TryGetValue(11, out valueObj)) {
  var handled = false;
  if (!handled) { mutableEntity.AuthenticationUserNameEncrypted = context.Mapper.Map<System.Byte[]>(valueObj); }
}
      if (objArrObj.TryGetValue(12, out valueObj)) {
  var handled = false;
  // A nested object becomes IFeederBandwidthThrottleSettings through whatever map context.Mapper
  // has registered for that interface; mapping of nested parts recurses through the same context.
  if (!handled) { mutableEntity.BandwidthThrottleSettings = context.Mapper.Map<IFeederBandwidthThrottleSettings>(valueObj); }
}
      if (objArrObj.TryGetValue(13, out valueObj)) {
  var handled = false;
  if (!handled) { mutableEntity.CaptureSnapshotFilmStripFreq = context.Mapper.Map<System.Int16>(valueObj); }
}
      if (objArrObj.TryGetValue(14, out valueObj)) {
  var handled = false;
  if (!handled) { mutableEntity.CertificateData = context.Mapper.Map<System.Byte[]>(valueObj); }
}
      if (objArrObj.TryGetValue(69, out valueObj)) {
  var handled = false;
  if (!handled) { mutableEntity.CertificateThumbprint = context.Mapper.Map<System.Byte[]>(valueObj); }
}
      if (objArrObj.TryGetValue(83, out valueObj)) {
  var handled = false;
  if (!handled) { mutableEntity.ContinuousFrequencyMSec = context.Mapper.Map<System.Int16>(valueObj); }
}
      if (objArrObj.TryGetValue(15, out valueObj)) {
  var handled = false;
  if (!handled) { mutableEntity.CustomizedFormatData = context.Mapper.Map<System.String>(valueObj); }
}
      if (objArrObj.TryGetValue(73, out valueObj)) {
  var handled = false;
  if (!handled) { mutableEntity.CustomizedFormatType = context.Mapper.Map<MivoRia.Agent.Domain.Entities.Hawk.Enumerations.AvailableApiPostFormatType>(valueObj); }
}
      if (objArrObj.TryGetValue(16, out valueObj)) {
  var handled = false;
  // Both key 16 and key 81 map to the same dictionary type but fill different properties, so the
  // two payload entries stay independent.
  if (!handled) { mutableEntity.DictionaryAuthentication = context.Mapper.Map<System.Collections.Generic.Dictionary<System.String, IFeederAuthentication>>(valueObj); }
}
      if (objArrObj.TryGetValue(81, out valueObj)) {
  var handled = false;
  if (!handled) { mutableEntity.DictionaryAuthenticationTokens = context.Mapper.Map<System.Collections.Generic.Dictionary<System.String, IFeederAuthentication>>(valueObj); }
}
      if (objArrObj.TryGetValue(17, out valueObj)) {
  var handled = false;
  if (!handled) { mutableEntity.DictionaryDivisionInsightIndicators = context.Mapper.Map<System.Collections.Generic.Dictionary<System.String, System.Int32>>(valueObj); }
}
      if (objArrObj.TryGetValue(18, out valueObj)) {
  var handled = false;
  if (!handled) { mutableEntity.DictionaryDivisionInsightTracepoints = context.Mapper.Map<System.Collections.Generic.Dictionary<System.String, System.Int32>>(valueObj); }
}
      // Key 72 is the only key with a custom step; its value may arrive in several shapes, which
      // InternalMapDictionaryFileData normalizes.
      if (objArrObj.TryGetValue(72, out valueObj)) {
  var handled = false;
  // The helper sets handled to true before anything else, so it alone decides this property; the
  // generic mapping on the next line would run only if handled came back false.
  InternalMapDictionaryFileData(context, mutableEntity, valueObj, ref handled);
  if (!handled) { mutableEntity.DictionaryFileData = context.Mapper.Map<System.Collections.Generic.Dictionary<System.Int32, IFileReferenceData>>(valueObj); }
}
      if (objArrObj.TryGetValue(19, out valueObj)) {
  var handled = false;
  if (!handled) { mutableEntity.DictionaryFileReferences = context.Mapper.Map<System.Collections.Generic.Dictionary<System.String, IFeederFileReference>>(valueObj); }
}
      if (objArrObj.TryGetValue(20, out valueObj)) {
  var handled = false;
  if (!handled) { mutableEntity.DivisionId = context.Mapper.Map<System.Int32>(valueObj); }
}
      if (objArrObj.TryGetValue(21, out valueObj)) {
  var handled = false;
  // DivisionParentId is read as Int64 while DivisionId above is Int32; each is converted by the
  // mapper to its own width.
  if (!handled) { mutableEntity.DivisionParentId = context.Mapper.Map<System.Int64>(valueObj); }
}
      if (objArrObj.TryGetValue(22, out valueObj)) {
  var handled = false;
  if (!handled) { mutableEntity.DivisionParentType = context.Mapper.Map<MivoRia.Agent.Domain.Entities.Hawk.Enumerations.AvailableObjectType>(valueObj); }
}
      if (objArrObj.TryGetValue(85, out valueObj)) {
  var handled = false;
  if (!handled) { mutableEntity.DnsQueryAttempts = context.Mapper.Map<System.Byte>(valueObj); }
}
      if (objArrObj.TryGetValue(86, out valueObj)) {
  var handled = false;
  if (!handled) { mutableEntity.DnsQueryTimeout = context.Mapper.Map<System.Int16>(valueObj); }
}
      if (objArrObj.TryGetValue(23, out valueObj)) {
  var handled = false;
  if (!handled) { mutableEntity.DnsQueryTypeId = context.Mapper.Map<MivoRia.Agent.Domain.Entities.Hawk.Enumerations.AvailableDnsQueryType>(valueObj); }
}
      if (objArrObj.TryGetValue(75, out valueObj)) {
  var handled = false;
  if (!handled) { mutableEntity.DscpValue = context.Mapper.Map<System.Byte>(valueObj); }
}
      if (objArrObj.TryGetValue(84, out valueObj)) {
  var handled = false;
  // Signed byte, so the mapper must produce a value in -128..127 for this property.
  if (!handled) { mutableEntity.EcnValue = context.Mapper.Map<System.SByte>(valueObj); }
}
      if (objArrObj.TryGetValue(65, out valueObj)) {
  var handled = false;
  if (!handled) { mutableEntity.EmulatedPlusUserAgentString = context.Mapper.Map<System.String>(valueObj); }
}
      if (objArrObj.TryGetValue(24, out valueObj)) {
  var handled = false;
  if (!handled) { mutableEntity.EmulatedPlusUserAgentType = context.Mapper.Map<MivoRia.Agent.Domain.Entities.Hawk.Enumerations.AvailableUserAgentType>(valueObj); }
}
      if (objArrObj.TryGetValue(25, out valueObj)) {
  var handled = false;
  if (!handled) { mutableEntity.ExpectedRuntime = context.Mapper.Map<System.DateTime>(valueObj); }
}
      if (objArrObj.TryGetValue(26, out valueObj)) {
  var handled = false;
  if (!handled) { mutableEntity.FtpTestBitFlags = context.Mapper.Map<MivoRia.Agent.Domain.Entities.Hawk.Enumerations.AvailableFtpTestFlag>(valueObj); }
}
      if (objArrObj.TryGetValue(27, out valueObj)) {
  var handled = false;
  if (!handled) { mutableEntity.FtpTestUploadFileSize = context.Mapper.Map<System.Int32>(valueObj); }
}
      if (objArrObj.TryGetValue(28, out valueObj)) {
  var handled = false;
  if (!handled) { mutableEntity.GroupNumber = context.Mapper.Map<System.Byte>(valueObj); }
}
      if (objArrObj.TryGetValue(29, out valueObj)) {
  var handled = false;
  if (!handled) { mutableEntity.Height = context.Mapper.Map<System.Int16>(valueObj); }
}
      if (objArrObj.TryGetValue(30, out valueObj)) {
  var handled = false;
  if (!handled) { mutableEntity.HttpMethodTypeId = context.Mapper.Map<MivoRia.Agent.Domain.Entities.Hawk.Enumerations.AvailableTestHttpMethod>(valueObj); }
}
      if (objArrObj.TryGetValue(82, out valueObj)) {
  var handled = false;
  if (!handled) { mutableEntity.HttpSettingsId = context.Mapper.Map<MivoRia.Agent.Domain.Entities.Hawk.Enumerations.AvailableHttpTestSettings>(valueObj); }
}
      if (objArrObj.TryGetValue(31, out valueObj)) {
  var handled = false;
  if (!handled) { mutableEntity.InstantaneousId = context.Mapper.Map<System.Int64>(valueObj); }
}
      if (objArrObj.TryGetValue(32, out valueObj)) {
  var handled = false;
  // Boolean flags are also routed through the mapper rather than cast, so their raw form depends
  // on the registered map.
  if (!handled) { mutableEntity.IsMivoRia = context.Mapper.Map<System.Boolean>(valueObj); }
}
      if (objArrObj.TryGetValue(33, out valueObj)) {
  var handled = false;
  if (!handled) { mutableEntity.IsSelfZonePatternInRegexFormat = context.Mapper.Map<System.Boolean>(valueObj); }
}
      if (objArrObj.TryGetValue(34, out valueObj)) {
  var handled = false;
  if (!handled) { mutableEntity.IsUsingCloudStorageOverride = context.Mapper.Map<System.Boolean>(valueObj); }
}
      if (objArrObj.TryGetValue(76, out valueObj)) {
  var handled = false;
  if (!handled) { mutableEntity.LastHopProbeCount = context.Mapper.Map<System.SByte>(valueObj); }
}
      if (objArrObj.TryGetValue(35, out valueObj)) {
  var handled = false;
  // Lists are built by the mapper from the raw value; key 35 and key 37 share an element type but
  // land in different properties.
  if (!handled) { mutableEntity.ListAlertGroupItems = context.Mapper.Map<System.Collections.Generic.List<IFeederAlertGroupItem>>(valueObj); }
}
      if (objArrObj.TryGetValue(37, out valueObj)) {
  var handled = false;
  if (!handled) { mutableEntity.ListApiRealTimeSummaryAlertGroupItems = context.Mapper.Map<System.Collections.Generic.List<IFeederAlertGroupItem>>(valueObj); }
}
      if (objArrObj.TryGetValue(36, out valueObj)) {
  var handled = false;
  if (!handled) { mutableEntity.ListApiRealTimeSummaryRequestHeaders = context.Mapper.Map<System.Collections.Generic.List<IFeederAssociatedRequestHeaderFlyweight>>(valueObj); }
}
      if (objArrObj.TryGetValue(38, out valueObj)) {
  var handled = false;
  if (!handled) { mutableEntity.ListCustomTestDataElements = context.Mapper.Map<System.Collections.Generic.List<IFeederCustomTestDataElementFlyweight>>(valueObj); }
}
      if (objArrObj.TryGetValue(74, out valueObj)) {
  var handled = false;
  if (!handled) { mutableEntity.ListLabels = context.Mapper.Map<System.Collections.Generic.List<IFeederLabel>>(valueObj); }
}
      if (objArrObj.TryGetValue(80, out valueObj)) {
  var handled = false;
  if (!handled) { mutableEntity.ListNodeToNodeInfo = context.Mapper.Map<System.Collections.Generic.List<INodeToNodeInfo>>(valueObj); }
}
      if (objArrObj.TryGetValue(88, out valueObj)) {
  var handled = false;
  if (!handled) { mutableEntity.ListProxyConfig = context.Mapper.Map<System.Collections.Generic.List<IFeederProxyConfig>>(valueObj); }
}
      if (objArrObj.TryGetValue(39, out valueObj)) {
  var handled = false;
  if (!handled) { mutableEntity.ListRequestHeaders = context.Mapper.Map<System.Collections.Generic.List<IFeederAssociatedRequestHeaderFlyweight>>(valueObj); }
}
      if (objArrObj.TryGetValue(40, out valueObj)) {
  var handled = false;
  if (!handled) { mutableEntity.MaxDownloadBytes = context.Mapper.Map<System.Int32>(valueObj); }
}
      if (objArrObj.TryGetValue(41, out valueObj)) {
  var handled = false;
  if (!handled) { mutableEntity.MaxStepRuntimeSecOverride = context.Mapper.Map<System.Int16>(valueObj); }
}
      if (objArrObj.TryGetValue(42, out valueObj)) {
  var handled = false;
  // A single nested object, mapped to IMiniHarLog through the shared context like the other nested
  // types.
  if (!handled) { mutableEntity.MiniHarLogObject = context.Mapper.Map<IMiniHarLog>(valueObj); }
}
      if (objArrObj.TryGetValue(43, out valueObj)) {
  var handled = false;
  if (!handled) { mutableEntity.MonitorTypeBitFlags = context.Mapper.Map<MivoRia.Agent.Domain.Entities.Hawk.Enumerations.AvailableMonitorTypeFlags>(valueObj); }
}
      if (objArrObj.TryGetValue(66, out valueObj)) {
  var handled = false;
  if (!handled) { mutableEntity.MonitorVersion = context.Mapper.Map<System.String>(valueObj); }
}
      if (objArrObj.TryGetValue(68, out valueObj)) {
  var handled = false;
  if (!handled) { mutableEntity.MonitorVersionId = context.Mapper.Map<System.Int32>(valueObj); }
}
      if (objArrObj.TryGetValue(67, out valueObj)) {
  var handled = false;
  if (!handled) { mutableEntity.MonitorVersionType = context.Mapper.Map<MivoRia.Agent.Domain.Entities.Hawk.Enumerations.AvailableApplicationVersionType>(valueObj); }
}
      if (objArrObj.TryGetValue(44, out valueObj)) {
  var handled = false;
  if (!handled) { mutableEntity.PingAttempts = context.Mapper.Map<System.Int16>(valueObj); }
}
      if (objArrObj.TryGetValue(45, out valueObj)) {
  var handled = false;
  if (!handled) { mutableEntity.PingBufferSize = context.Mapper.Map<System.Int16>(valueObj); }
}
      if (objArrObj.TryGetValue(46, out valueObj)) {
  var handled = false;
  if (!handled) { mutableEntity.PingOverride = context.Mapper.Map<System.String>(valueObj); }
}
      if (objArrObj.TryGetValue(77, out valueObj)) {
  var handled = false;
  if (!handled) { mutableEntity.PingsPerHop = context.Mapper.Map<System.SByte>(valueObj); }
}
      if (objArrObj.TryGetValue(87, out valueObj)) {
  var handled = false;
  if (!handled) { mutableEntity.PlaybackTime = context.Mapper.Map<System.Byte>(valueObj); }
}
      if (objArrObj.TryGetValue(70, out valueObj)) {
  var handled = false;
  if (!handled) { mutableEntity.PublicKeyThumbprint = context.Mapper.Map<System.Byte[]>(valueObj); }
}
      if (objArrObj.TryGetValue(47, out valueObj)) {
  var handled = false;
  if (!handled) { mutableEntity.PublishMessage = context.Mapper.Map<System.String>(valueObj); }
}
      if (objArrObj.TryGetValue(48, out valueObj)) {
  var handled = false;
  if (!handled) { mutableEntity.PublishTopic = context.Mapper.Map<System.String>(valueObj); }
}
      if (objArrObj.TryGetValue(49, out valueObj)) {
  var handled = false;
  if (!handled) { mutableEntity.ReportWindowTime = context.Mapper.Map<System.DateTime>(valueObj); }
}
      if (objArrObj.TryGetValue(50, out valueObj)) {
  var handled = false;
  if (!handled) { mutableEntity.RequestPostData = context.Mapper.Map<System.String>(valueObj); }
}
      if (objArrObj.TryGetValue(51, out valueObj)) {
  var handled = false;
  if (!handled) { mutableEntity.RequestPostDataFormatType = context.Mapper.Map<MivoRia.Agent.Domain.Entities.Hawk.Enumerations.AvailableTextFormatType>(valueObj); }
}
      if (objArrObj.TryGetValue(52, out valueObj)) {
  var handled = false;
  if (!handled) { mutableEntity.RunMinutesFrequency = context.Mapper.Map<System.Int32>(valueObj); }
}
      if (objArrObj.TryGetValue(53, out valueObj)) {
  var handled = false;
  if (!handled) { mutableEntity.SelfZonePattern = context.Mapper.Map<System.String>(valueObj); }
}
      if (objArrObj.TryGetValue(54, out valueObj)) {
  var handled = false;
  if (!handled) { mutableEntity.SelfZoneRegexFlag = context.Mapper.Map<MivoRia.Agent.Domain.Entities.Hawk.Enumerations.AvailableRegexFlag>(valueObj); }
}
      if (objArrObj.TryGetValue(55, out valueObj)) {
  var handled = false;
  if (!handled) { mutableEntity.SubscribeTopic = context.Mapper.Map<System.String>(valueObj); }
}
      if (objArrObj.TryGetValue(56, out valueObj)) {
  var handled = false;
  if (!handled) { mutableEntity.SyntheticLocationId = context.Mapper.Map<System.Int16>(valueObj); }
}
      if (objArrObj.TryGetValue(57, out valueObj)) {
  var handled = false;
  if (!handled) { mutableEntity.TestBitFlags = context.Mapper.Map<MivoRia.Agent.Domain.Entities.Hawk.Enumerations.AvailableTestFlag>(valueObj); }
}
      if (objArrObj.TryGetValue(79, out valueObj)) {
  var handled = false;
  // TestId (key 79) and TestIdDeprecated (key 58) are separate keys and properties; each is set
  // only when its own key is present, so a payload may fill either, both or neither.
  if (!handled) { mutableEntity.TestId = context.Mapper.Map<System.Int64>(valueObj); }
}
      if (objArrObj.TryGetValue(58, out valueObj)) {
  var handled = false;
  if (!handled) { mutableEntity.TestIdDeprecated = context.Mapper.Map<System.Int64>(valueObj); }
}
      if (objArrObj.TryGetValue(59, out valueObj)) {
  var handled = false;
  if (!handled) { mutableEntity.TestName = context.Mapper.Map<System.String>(valueObj); }
}
      if (objArrObj.TryGetValue(60, out valueObj)) {
  var handled = false;
  if (!handled) { mutableEntity.TestTypeId = context.Mapper.Map<MivoRia.Agent.Domain.Entities.Hawk.Enumerations.AvailableTestType>(valueObj); }
}
      if (objArrObj.TryGetValue(61, out valueObj)) {
  var handled = false;
  if (!handled) { mutableEntity.TestVersion = context.Mapper.Map<System.Byte>(valueObj); }
}
      if (objArrObj.TryGetValue(78, out valueObj)) {
  var handled = false;
  if (!handled) { mutableEntity.ThresholdForContinuousFailingHops = context.Mapper.Map<System.SByte>(valueObj); }
}
      if (objArrObj.TryGetValue(62, out valueObj)) {
  var handled = false;
  if (!handled) { mutableEntity.Url = context.Mapper.Map<System.String>(valueObj); }
}
      // Key 0 is read near the end, so Version is assigned after most other properties rather than
      // first.
      if (objArrObj.TryGetValue(0, out valueObj)) {
  var handled = false;
  if (!handled) { mutableEntity.Version = context.Mapper.Map<System.Byte>(valueObj); }
}
      if (objArrObj.TryGetValue(63, out valueObj)) {
  var handled = false;
  if (!handled) { mutableEntity.WaitForNoRequestOverride = context.Mapper.Map<System.Int16>(valueObj); }
}
      if (objArrObj.TryGetValue(64, out valueObj)) {
  var handled = false;
  if (!handled) { mutableEntity.Width = context.Mapper.Map<System.Int16>(valueObj); }
}
      // dst and mutableEntity refer to the same object, so every assignment above is visible
      // through the returned reference.
      return dst;
    }

    /// <summary>
    /// Maps the raw value of key 72 to DictionaryFileData, accepting a flat array of alternating
    /// keys and values, an already typed dictionary, or a dictionary with object keys and values.
    /// It reports through isHandled that the generic mapping should be skipped, and throws
    /// InvalidOperationException for any other shape.
    /// </summary>
    private void InternalMapDictionaryFileData(
      ResolutionContext                                          context,
      ISyntheticNodeTestMutable                                  mutableEntity,
      object?                                                    valueObj,
      ref bool                                                   isHandled
    ) {
      // Set before any check so that the null, success and throwing paths all count as handled for
      // the caller.
      isHandled = true;
      // A null value returns without assigning, so DictionaryFileData keeps whatever the
      // destination already held, such as the value from a supplied instance or from the factory.
      if (valueObj == null) {
        return;
      }
      // Cases are tried top to bottom against the runtime type; the two dictionary cases match
      // different closed types, so a value fits at most one of them.
      switch (valueObj) {
        // A flat array holds pairs in order, key at even index and value at the following odd
        // index.
        case object?[] objArr: {
          // An odd length cannot form whole pairs; a five-element array, for example, throws here
          // with 5 in the message and nothing is assigned.
          if (objArr.Length % 2 != 0) throw new InvalidOperationException($"INTERNAL INTEGRITY FAILURE: The deserialized object array {nameof(valueObj)} for the " +
            $"{nameof(ISyntheticNodeTest)}.{nameof(ISyntheticNodeTest.DictionaryFileData)} is in incorrect format " +
            $"({objArr.Length}). It needs to contain a list of key-value pairs.");
          // Keys are kept as object here; turning them into int is left to the mapper call below.
          var internalDict = new Dictionary<object, object?>();
          // For example [1, a, 2, b] becomes {1: a, 2: b}. A repeated key makes Add throw
          // ArgumentException, and a null key throws ArgumentNullException, since the
          // null-forgiving operator only quiets the compiler.
          for (int n = 0; n < objArr.Length; n += 2) internalDict.Add(key: objArr[n]!, objArr[n + 1]);
          // The mapper converts the object keys to int and each value to IFileReferenceData using
          // its registered dictionary and element maps.
          mutableEntity.DictionaryFileData = context.Mapper.Map<Dictionary<int,IFileReferenceData>>(internalDict);
          break;
        }
        case Dictionary<int, IFileReferenceData> dict: {
          // Already the target type, but still passed through the mapper so its values go through
          // the same maps as the other shapes.
          mutableEntity.DictionaryFileData = context.Mapper.Map<Dictionary<int,IFileReferenceData>>(dict);
          break;
        }
        case Dictionary<object, object?> dict: {
          // A loose dictionary with object keys and values is converted the same way as the
          // rebuilt pairs from the array case.
          mutableEntity.DictionaryFileData = context.Mapper.Map<Dictionary<int,IFileReferenceData>>(dict);
          break;
        }
        // Any other shape, such as a list or a dictionary with different type arguments, throws
        // with its runtime type in the message; because handled is already true, the caller's
        // generic mapping is never reached either way.
        default: {
          throw new InvalidOperationException("INTERNAL INTEGRITY FAILURE! The deserialized object " +
            $"{nameof(valueObj)} for the {nameof(ISyntheticNodeTest)}.{nameof(ISyntheticNodeTest.DictionaryFileData)} " +
            $"is in an incompatible format ({valueObj.GetType()}).");
        }
      }
    }

  }

}
