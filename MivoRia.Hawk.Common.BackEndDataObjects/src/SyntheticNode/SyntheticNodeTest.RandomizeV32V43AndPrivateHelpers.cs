/*
 * Fills a synthetic test with random field values according to a serialization version, and holds
 * the private helpers the rest of the partial class relies on. RandomizeV32AndUp covers versions
 * above 31 and hands off to RandomizeV43AndUp only from deep inside its own nesting. The other
 * helpers resolve request headers when a host header changes the target, decrypt stored passwords,
 * convert child objects and lists to and from JsonObject dictionaries, and build authentication
 * dictionaries. ApplyAssociatedAdvancedSettings copies advanced settings onto the test's fields
 * and merges monitor type bit flags. It also calls ParseAdditionalConfigurationData, whose result
 * depends on _monitorTypeBitFlags at the moment of that call.
 */
using System;
using System.Collections.Generic;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Security;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Shared.SafeRegex;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode {
	/// <summary>
	/// Represents a test that gets shipped down to a Synthetic/Agent that is executed.
	/// </summary>
	public partial class SyntheticNodeTest : BaseVersionedData, ICloneable, IComparable <SyntheticNodeTest>, IDataValidator, IEquatable <SyntheticNodeTest>, IInstantTestDefinition, IJsonReaderWriter, IJsonRequestReader, IJsonReaderWriterByteDictionary, IKey, IRandomize {
		/// <summary>
		/// Each nested version check adds the fields of that version, so a field is only reached
		/// when every outer check passes. From the Specific check onward, any other monitor version
		/// type stops the chain after _monitorVersionType, which also skips everything in
		/// RandomizeV43AndUp.
		/// </summary>
		private void RandomizeV32AndUp (IDictionary <string, RandomizeParameter> parameters, byte version) {

			if (version > 31) {
				// A count of zero or less sets the dictionary to null rather than to an empty
				// dictionary.
				int count = RandomizeUtility.RandomInt (parameters, RandomizeCountAuthenticationUsernamePasswords);
				if (0 < count) {
					// Every item is randomized with version 3 parameters, whatever this test's own
					// version is.
					IDictionary <string, RandomizeParameter> versionParameters = FeederAuthentication.GetVersionParameters (3);

					_dictionaryAuthenticationUsernamePasswords = new Dictionary <string, FeederAuthentication> (count);
					for (int index = 0; index < count; index++) {
						FeederAuthentication item = new FeederAuthentication ();
						item.Randomize (versionParameters);
						// Items are keyed by alias, so equal aliases overwrite each other: a count
						// of 3 with two equal aliases leaves 2 entries.
						_dictionaryAuthenticationUsernamePasswords [item.AuthenticationAlias] = item;
					}
				} else {
					_dictionaryAuthenticationUsernamePasswords = null;
				}

				if (version > 32) {
					// When the boolean comes up false, _bandwidthThrottleSettings keeps whatever
					// value it already had.
					if (RandomizeUtility.RandomBoolean (parameters, RandomizeHasBandwidthThrottleSettings)) {
						_bandwidthThrottleSettings = RandomizeUtility.RandomizeObject <FeederBandwidthThrottleSettings> (parameters);
					}

					if (version > 33) {
						// The publish and subscribe strings are only filled for tests that already
						// carry the SynthMqtt monitor type.
						if (HasMonitorType (AvailableMonitorType.SynthMqtt)) {
							PublishMessage = RandomizeUtility.RandomString (parameters, RandomizePublishMessage);
							PublishTopic = RandomizeUtility.RandomString (parameters, RandomizePublishTopic);
							SubscribeTopic = RandomizeUtility.RandomString (parameters, RandomizeSubscribeTopic);
						}

						if (version > 35) {
							MaxDownloadBytes = RandomizeUtility.RandomInt (parameters, RandomizeMaxDownloadBytes);
							if (version > 36) {
								// The header count is drawn from parameters, and the list field is
								// passed by ref so RandomizeList can create or replace it.
								RandomizeUtility.RandomizeList <FeederAssociatedRequestHeaderFlyweight> (ref _listApiRealTimeSummaryRequestHeaders, parameters, RandomizeUtility.RandomInt (parameters, RandomizeCountApiRealTimeSummaryRequestHeaders));
								if (version > SyntheticNodeTest.JsonSizeV10) {
									EmulatedPlusUserAgentString = RandomizeUtility.RandomString (parameters, RandomizeEmulatedPlusUserAgentString);

									if (version > 39) {
										_monitorVersionType = (AvailableApplicationVersionType)RandomizeUtility.RandomByte (parameters, RandomizeMonitorVersionTypeId);
										// MonitorVersion and the later fields depend on the enum
										// value just cast from a random byte.
										if (_monitorVersionType.Value == AvailableApplicationVersionType.Specific) {
											MonitorVersion = RandomizeUtility.RandomString (parameters, RandomizeMonitorVersion);

											if (version > 40) {
												_monitorVersionId = RandomizeUtility.RandomInt (parameters, RandomizeMonitorVersionId);
												if (RandomizeUtility.RandomBoolean (parameters, RandomizeHasCertificateThumbprint)) {
													CertificateThumbprint = RandomizeUtility.RandomBinary (parameters, RandomizeCertificateThumbprint);
												}

												if (RandomizeUtility.RandomBoolean (parameters, RandomizeHasPublicKeyThumbprint)) {
													PublicKeyThumbprint = RandomizeUtility.RandomBinary (parameters, RandomizePublicKeyThumbprint);
												}

												if (version > 41) {
													// The script type is only randomized for
													// transactional tests; the call below runs either
													// way.
													if (IsTransactionalTest) {
														_apiTransactionScriptType = (AvailableApiTransactionScriptType)RandomizeUtility.RandomByte (parameters, RandomizeApiTransactionScriptType);
													}

													RandomizeV43AndUp (parameters, version);
												}
											}
										}
									}
								}
							}
						}
					}
				}
			}
		}

		private void RandomizeV43AndUp (IDictionary <string, RandomizeParameter> parameters, byte version) {
			// Later checks mix literal versions with JsonSizeV constants, so each nested block
			// still requires every outer condition.
			if (version > 42) {
				byte count = RandomizeUtility.RandomByte (parameters, RandomizeCountFileData);
				if (0 < count) {
					// Capacity is 1 + 2 * count, for example 11 for a count of 5. A count of zero
					// leaves _dictionaryFileData as it was instead of setting it to null.
					_dictionaryFileData = new Dictionary <int, FileReferenceData> (1 + (2 * count));

					FileReferenceData fileRef;
					for (byte index = 0; index < count; index++) {
						fileRef = RandomizeUtility.RandomizeObject <FileReferenceData> (parameters);
						// Entries are keyed by Id, so duplicate ids keep only the last object.
						_dictionaryFileData [fileRef.Id] = fileRef;
					}
				}

				if (version > SyntheticNodeTest.JsonSizeV13) {
					// The format type is only chosen when customized format data is already
					// present on the test.
					if (!string.IsNullOrEmpty (_customizedFormatData)) {
						_customizedFormatType = (AvailableApiPostFormatType)RandomizeUtility.RandomByte (parameters, RandomizeCustomizedFormatType);
					}
					if (version > 44) {
						if (RandomizeUtility.RandomBoolean (parameters, RandomizeHasLabels)) {
							// The label count comes from RandomInt (1, 10) rather than from
							// parameters, so callers cannot steer it.
							RandomizeUtility.RandomizeList <FeederLabel> (ref _listLabels, parameters, RandomizeUtility.RandomInt (1, 10));
						}
						if (version > 46) {
							// Below JsonSizeV21 the DSCP value is always set; from that version on
							// it depends on a random boolean.
							if (version < SyntheticNodeTest.JsonSizeV21 || RandomizeUtility.RandomBoolean (parameters, RandomizeHasDscpValue)) {
								_dscpValue = RandomizeUtility.RandomByte (parameters, RandomizeDscpValue);
							}

							// These three bytes are set for every version above 46, with no test
							// type check.
							_lastHopProbeCount = RandomizeUtility.RandomByte (parameters, RandomizeLastHopProbeCount);
							_pingsPerHop = RandomizeUtility.RandomByte (parameters, RandomizePingsPerHop);
							_thresholdForContinuousFailingHops = RandomizeUtility.RandomByte (parameters, RandomizeThresholdForContinuousFailingHops);

							if (version > SyntheticNodeTest.JsonSizeV14) {
								if (IsNodeToNodeTest) {
									// The node list count is a byte from parameters and is only
									// used for node to node tests.
									RandomizeUtility.RandomizeList <NodeToNodeInfo> (ref _listNodeToNodeInfo, parameters, RandomizeUtility.RandomByte (parameters, RandomizeCountNodeToNodeInfo));
								}

								if (version > SyntheticNodeTest.JsonSizeV15) {
									// Same pattern as the username and password dictionary: a
									// non-positive count gives null, and duplicate aliases
									// collapse.
									int count2 = RandomizeUtility.RandomInt (parameters, RandomizeCountAuthenticationTokens);
									if (0 < count2) {
										IDictionary <string, RandomizeParameter> versionParameters = FeederAuthentication.GetVersionParameters (3);

										_dictionaryAuthenticationTokens = new Dictionary <string, FeederAuthentication> (count2);
										for (int index = 0; index < count2; index++) {
											FeederAuthentication item = new FeederAuthentication ();
											item.Randomize (versionParameters);
											_dictionaryAuthenticationTokens [item.AuthenticationAlias] = item;
										}
									} else {
										_dictionaryAuthenticationTokens = null;
									}
									if (version > SyntheticNodeTest.JsonSizeV17) {
										HttpSettingsId = RandomizeUtility.RandomByte (parameters, RandomizeHttpSettingsId);
										if (version > SyntheticNodeTest.JsonSizeV18) {
											// ContinuousFrequencyMSec depends on _testBitFlags, so
											// flags must be randomized before this point.
											if (HasTestFlag (_testBitFlags, AvailableTestFlag.HttpSnapshotMonitor)) {
												ContinuousFrequencyMSec = RandomizeUtility.RandomShort (parameters, RandomizeContinuousFrequencyMSec);
											}
											if (version > SyntheticNodeTest.JsonSizeV21) {
												if (RandomizeUtility.RandomBoolean (parameters, RandomizeHasEcnValue)) {
													_ecnValue = RandomizeUtility.RandomByte (parameters, RandomizeEcnValue);
												}
												if (RandomizeUtility.RandomBoolean (parameters, RandomizeHasDisplayTestType)) {
													DisplayTestType = (AvailableDisplayTestType)RandomizeUtility.RandomByte (parameters, RandomizeDisplayTestType);
												}
												if (version > SyntheticNodeTest.JsonSizeV28) {
													if (RandomizeUtility.RandomBoolean (parameters, RandomizeHasDnsQueryAttempts)) {
														DnsQueryAttempts = RandomizeUtility.RandomByte (parameters, RandomizeDnsQueryAttempts);
													}
													if (RandomizeUtility.RandomBoolean (parameters, RandomizeHasDnsQueryTimeout)) {
														DnsQueryTimeout = RandomizeUtility.RandomShort (parameters, RandomizeDnsQueryTimeout);
													}

													if (version > 58) {
														// This call uses the overload that takes only the
														// key, not the parameters dictionary.
														PlaybackTime = RandomizeUtility.RandomByte (RandomizePlaybackTime);
														// Proxy configs also require version above 59, with
														// a count drawn from RandomInt (1, 4).
														if (version > 59 && RandomizeUtility.RandomBoolean (parameters, RandomizeHasProxyConfigs)) {
															RandomizeUtility.RandomizeList (ref _listProxyConfig, parameters, RandomizeUtility.RandomInt (1, 4));
														}
													}
												}
											}
										}
									}
								}
							}
						}
					}
				}
			}
		}

		private void SetDivisionInsightDictionaries (FeederDivision division) {
			// A null division or a non-transactional test leaves both insight dictionaries
			// unchanged.
			if (division != null && IsTransactionalTest) {
				_dictionaryDivisionInsightIndicators = division.DictionaryInsightIndicators;
				_dictionaryDivisionInsightTracepoints = division.DictionaryInsightTracepoints;
			}
		}

		/// <summary>
		/// Recursion is bounded by callDepth. A first call with 0 can go through depths 0 to 3, so
		/// at most four header strings are joined. A call above depth 3 returns null with
		/// didHostChange false.
		/// </summary>
		private string GetRequestHeadersStringAndUrl (uint callDepth, ref string host, ref string url, out bool didHostChange) {
			string requestHeadersString = null;
			if (callDepth <= 3) {
				string originalUrl = url;
				string urlParameters = null;

				// urlParameters is filled here and later passed to FinalizeHostUrl to rebuild the
				// URL.
				requestHeadersString = GetRequestHeadersString (url, ref urlParameters);
				didHostChange = ValidateHostRequestHeader (ref requestHeadersString, ref host, url, out bool didHostRequestHeaderChange);

				if (didHostChange) {
					// we have to rebuild our url with the parameters and the host request header because this may change which profile should be used
					FinalizeHostUrl (ref host, ref url, urlParameters, didHostRequestHeaderChange);

					// A relative or unparsable original URL skips the recursion. Host names are
					// compared without regard to case.
					if (Uri.TryCreate (originalUrl, UriKind.Absolute, out Uri urlCheck) && !string.Equals (urlCheck.Host, host, StringComparison.OrdinalIgnoreCase)) {
						// Copies are passed so changes made by the child call do not flow back
						// into this call's host and url.
						string newHost = host;
						string newUrl = url;
						string childRequestHeadersString = GetRequestHeadersStringAndUrl (
							(callDepth + 1), ref newHost, ref newUrl, out bool childDidHostChange);
						if (childRequestHeadersString != null) {
							// If requestHeadersString is still null, concatenating gives just the
							// child string.
							requestHeadersString += childRequestHeadersString;
						}
					}
				}
			} else {
				didHostChange = false;
			}

			return requestHeadersString;
		}

		/// <summary>
		/// Null bytes or a null key return defaultReturnValue. A decryption exception returns null,
		/// not the default.
		/// </summary>
		private string DecryptBytes (byte[] bytes, string defaultReturnValue = null) {
			string result = null;
			if (bytes != null && _authenticationPasswordKey != null) {
				try {
					result = EncryptSymmetricRinjdael.DecryptString (bytes, _authenticationPasswordKey);
				} catch (Exception) {
				}
			} else {
				result = defaultReturnValue;
			}

			return result;
		}

		/// <summary>
		/// Null input returns null. Otherwise the data writes into a string-keyed dictionary sized
		/// by its own DictionaryCapacity.
		/// </summary>
		private static JsonObject WriteForSyntheticNodeTest (IJsonReaderWriterDictionary data) {
			JsonObject jsonData = null;
			if (data != null) {
				Dictionary <string, JsonObject> dictionaryChild = new Dictionary <string, JsonObject> (data.DictionaryCapacity);
				data.Write (dictionaryChild);
				jsonData = new JsonObject (dictionaryChild);
			}

			return jsonData;
		}

		/// <summary>
		/// Same as WriteForSyntheticNodeTest but with byte keys and the byte dictionary Write.
		/// </summary>
		private static JsonObject WriteByteDictionaryForSyntheticNodeTest (IJsonReaderWriterByteDictionary data) {
			JsonObject jsonData = null;
			if (data != null) {
				Dictionary <byte, JsonObject> dictionaryChild = new Dictionary <byte, JsonObject> (data.DictionaryCapacity);
				data.Write (dictionaryChild);
				jsonData = new JsonObject (dictionaryChild);
			}

			return jsonData;
		}

		/// <summary>
		/// A null or empty list returns null rather than an empty list. Each element writes into
		/// its own new dictionary, wrapped as one JsonObject.
		/// </summary>
		private List <JsonObject> ListWriteForSyntheticNodeTest <TValue> (IList <TValue> list) where TValue : IFeederSyntheticNodeTestDictionaryReaderWriter {
			List <JsonObject> listWrite = null;
			Dictionary <string, JsonObject> dictionaryWrite;
			int listCount = (list != null) ? list.Count : 0;
			if (listCount > 0) {
				listWrite = new List <JsonObject> ();
				for (int index = 0; index < listCount; index++) {
					dictionaryWrite = new Dictionary <string, JsonObject> ();
					list [index].WriteForSyntheticNodeTest (dictionaryWrite);
					listWrite.Add (new JsonObject (dictionaryWrite));
				}
			}

			return listWrite;
		}

		/// <summary>
		/// Byte-keyed counterpart of ListWriteForSyntheticNodeTest, with the same null result for a
		/// null or empty list.
		/// </summary>
		private List <JsonObject> ListWriteByteDictionaryForSyntheticNodeTest <TValue> (IList <TValue> list) where TValue : IFeederSyntheticNodeTestByteDictionaryReaderWriter {
			List <JsonObject> listWrite = null;
			Dictionary <byte, JsonObject> dictionaryWrite;
			int listCount = (list != null) ? list.Count : 0;
			if (listCount > 0) {
				listWrite = new List <JsonObject> ();
				for (int index = 0; index < listCount; index++) {
					dictionaryWrite = new Dictionary <byte, JsonObject> ();
					list [index].WriteForSyntheticNodeTest (dictionaryWrite);
					listWrite.Add (new JsonObject (dictionaryWrite));
				}
			}

			return listWrite;
		}

		/// <summary>The single-object readers matching WriteForSyntheticNodeTest and WriteByteDictionaryForSyntheticNodeTest.</summary>
		private T ReadForSyntheticNodeTest <T> (JsonObject json) where T : IJsonReaderWriterDictionary, new() {
			// json is dereferenced without a null check, so callers must pass a value.
			T data = new T ();
			data.Read (json.DictionaryObject);
			return data;
		}

		private T ReadByteDictionaryForSyntheticNodeTest <T> (JsonObject json) where T : IJsonReaderWriterByteDictionary, new() {
			T data = new T ();
			data.Read (json.ByteDictionaryObject);
			return data;
		}

		/// <summary>
		/// list itself must not be null because Count is read directly. An empty list returns null,
		/// and version is passed to every element read.
		/// </summary>
		private List <T> ListReadForSyntheticNodeTest <T> (IList <JsonObject> list, byte version) where T : IFeederSyntheticNodeTestDictionaryReaderWriter, new() {
			List <T> listRead = null;
			T classRead;
			int listCount = list.Count;
			if (listCount > 0) {
				listRead = new List <T> (listCount);
				foreach (JsonObject jsonChild in list) {
					classRead = new T ();
					classRead.ReadForSyntheticNodeTest (jsonChild.DictionaryObject, version);
					listRead.Add (classRead);
				}
			}

			return listRead;
		}

		/// <summary>
		/// Byte-keyed counterpart of ListReadForSyntheticNodeTest, with the same non-null
		/// precondition and null result for an empty list.
		/// </summary>
		private List <T> ListReadByteDictionaryForSyntheticNodeTest <T> (IList <JsonObject> list, byte version) where T : IFeederSyntheticNodeTestByteDictionaryReaderWriter, new() {
			List <T> listRead = null;
			T classRead;
			int listCount = list.Count;
			if (listCount > 0) {
				listRead = new List <T> (listCount);
				foreach (JsonObject jsonChild in list) {
					classRead = new T ();
					classRead.ReadForSyntheticNodeTest (jsonChild.ByteDictionaryObject, version);
					listRead.Add (classRead);
				}
			}

			return listRead;
		}
		/// <summary>
		/// Nothing is added unless both alias and password are non-empty; username may be empty.
		/// The dictionary is created on first use through ref, and a repeated alias replaces the
		/// earlier entry.
		/// </summary>
		private void TryAddToAuthentication (string alias, string username, string password, ref Dictionary<string, FeederAuthentication> dictionaryAuthentication, AvailableAuthenticationType authType) {
			if (!string.IsNullOrEmpty (alias) && !string.IsNullOrEmpty (password)) {
				if (dictionaryAuthentication == null) {
					dictionaryAuthentication = new Dictionary<string, FeederAuthentication> ();
				}
				dictionaryAuthentication[alias] = new FeederAuthentication (alias, username, password, true, authType);
			}
		}
		private void ApplyAssociatedAdvancedSettings (IAssociatedAdvancedSettings associatedAdvancedSettings) {
			// A missing job instance or location skips the per-hop settings below but applies
			// everything else.
			FeederSyntheticLocation syntheticLocation = FeederSyntheticLocationJob.Instance?[_syntheticLocationId];
			if (syntheticLocation != null) {
				switch (syntheticLocation.SyntheticNetworkTypeId) {
					// Only these network type ids copy pings per hop and the failing hops
					// threshold; other ids keep the existing values.
					case 4:
					case 9:
					case 3:
					case 5:
						_pingsPerHop = associatedAdvancedSettings.PingsPerHop;
						_thresholdForContinuousFailingHops = associatedAdvancedSettings.ThresholdForContinuousFailingHops;
						break;
				}
			}
			_lastHopProbeCount = associatedAdvancedSettings.LastHopProbeCount;
			DnsQueryAttempts = associatedAdvancedSettings.DnsQueryAttempts;
			DnsQueryTimeout = associatedAdvancedSettings.DnsQueryTimeout;
			// A null DSCP value is stored as 255.
			_dscpValue = associatedAdvancedSettings.DscpValue ?? 255;
			_ecnValue = associatedAdvancedSettings.EcnValue;
			// Parsing reads _monitorTypeBitFlags before the merge below, so it sees the flags as
			// they were before this call.
			_additionalConfigurationData = ParseAdditionalConfigurationData (associatedAdvancedSettings.AdditionalConfigurationData);
			CaptureSnapshotFilmStripFreq = associatedAdvancedSettings.CaptureSnapshotFilmStripFreq;
			MaxStepRuntimeSecOverride = associatedAdvancedSettings.MaxStepRuntimeSecOverride;

			long monitorTypeBitFlags = associatedAdvancedSettings.MonitorTypeBitFlags;
			// Flags are merged only when positive and different from the current ones. Ping bits
			// are added only if the test has no ping or traceroute bits. Traceroute bits are
			// considered only when the incoming flags have no ping bits. Example: incoming ping
			// plus traceroute bits take the ping branch only. Wifi bits are always added.
			if (0L < monitorTypeBitFlags && monitorTypeBitFlags != _monitorTypeBitFlags) {
				long monitorTypeBitFlagsFromAdvancedSettingsPingType = monitorTypeBitFlags & SyntheticUtility.MonitorTypeBitFlagsAnySyntheticPing;
				long monitorTypeBitFlagsFromAdvancedSettingsTracerouteType = monitorTypeBitFlags & SyntheticUtility.MonitorTypeBitFlagsAnySyntheticTraceRoute;

				if (0L < monitorTypeBitFlagsFromAdvancedSettingsPingType) {
					if ((_monitorTypeBitFlags & SyntheticUtility.MonitorTypeBitFlagsAnySyntheticTraceRouteOrPing) == 0L) {
						_monitorTypeBitFlags |= monitorTypeBitFlagsFromAdvancedSettingsPingType;
					}
				} else if (0L < monitorTypeBitFlagsFromAdvancedSettingsTracerouteType && (_monitorTypeBitFlags & SyntheticUtility.MonitorTypeBitFlagsAnySyntheticTraceRoute) == 0L) {
					_monitorTypeBitFlags |= monitorTypeBitFlagsFromAdvancedSettingsTracerouteType;
				}

				_monitorTypeBitFlags |= monitorTypeBitFlags & SyntheticUtility.MonitorTypeBitFlagsAnySyntheticWifi;
			}

			_height = associatedAdvancedSettings.Height;
			HttpSettingsId = associatedAdvancedSettings.HttpSettingsId;
			// A present playback time is passed through the parameter limits' Validate; an absent
			// one falls back to DefaultPlaybackTimeSec.
			PlaybackTime = associatedAdvancedSettings.PlaybackTime.HasValue
				? ParameterDefaultPlaybackTimeSecLimits.Validate (associatedAdvancedSettings.PlaybackTime.Value)
				: DefaultPlaybackTimeSec;

			// Test flags are replaced wholesale and HttpSnapshotMonitor is then cleared, so that
			// flag never survives from the settings.
			_testBitFlags = associatedAdvancedSettings.TestBitFlags;
			this.SetTestFlag (AvailableTestFlag.HttpSnapshotMonitor, false);
			_waitForNoRequestOverride = associatedAdvancedSettings.WaitForNoRequestOverride;
			_width = associatedAdvancedSettings.Width;

			// Self zone settings are only copied when DoSelfVersusThirdPartyZones is true; null
			// regex flags become the default value.
			if (DoSelfVersusThirdPartyZones) {
				_selfZonePattern = associatedAdvancedSettings.SelfZonePattern;
				_selfZoneRegexFlags = associatedAdvancedSettings.SelfZoneRegexFlags.GetValueOrDefault ();
				_isSelfZonePatternInRegexFormat = associatedAdvancedSettings.IsSelfZonePatternInRegexFormat;
			}

			// This runs last, after the flags above have been set.
			AdjustBackwardsCompatibleTestFlags ();
		}

		/// <summary>
		/// parses a string like: { "dns": { "ednsSubnet": "10.173.144.1/24" } }
		/// or
		/// { "mqtt": { "clientId": "testClientId" } }
		/// <para>
		/// and extracts the field value for dns or MQTT test types
		/// </para>
		/// </summary>
		/// <param name="additionalConfigurationData">the original additionalConfigurationData string</param>
		/// <returns>the parsed string, otherwise null if config is invalid</returns>
		internal string ParseAdditionalConfigurationData (string additionalConfigurationData) {
			// The trimmed copy is used for the checks, but the untrimmed string is what gets
			// returned or parsed.
			string trimmedAdditionalConfigurationData = additionalConfigurationData?.Trim ();
			if (string.IsNullOrEmpty (trimmedAdditionalConfigurationData)) {
				return null;
			}

			if (!trimmedAdditionalConfigurationData.StartsWith ("{")) {
				// we return the raw string value for other test types (for legacy purposes, before we may have supported
				// the use of the original additional configuration data field for other features so it may not be json)
				return additionalConfigurationData;
			}

			// DNS takes precedence: when both DNS and MQTT bits are set, only the dns field is
			// extracted.
			bool isDnsTest = (_monitorTypeBitFlags & SyntheticUtility.MonitorTypeBitFlagsAnySyntheticDns) > 0L;
			bool isSyntheticMqttTest = (_monitorTypeBitFlags & SyntheticUtility.MonitorTypeBitFlagsAnySyntheticMqtt) > 0L;
			if (!isDnsTest && !isSyntheticMqttTest) {
				// json configuration is only used for Synthetic DNS or MQTT
				return null;
			}

			// now we parse our JSON object
			JsonObject jsonAdditionalConfigurationData = new JsonObject ();
			try {
				jsonAdditionalConfigurationData.Parse (additionalConfigurationData, JsonObject.StringType.Full, true);
				IDictionary <string, JsonObject> dictionaryJsonObject = jsonAdditionalConfigurationData.DictionaryObject;
				if (dictionaryJsonObject == null || dictionaryJsonObject.Count == 0) {
					return null;
				}

				if (isDnsTest) {
					return ExtractTestTypeField ("dns", "ednsSubnet", dictionaryJsonObject);
				} else if (isSyntheticMqttTest) {
					return ExtractTestTypeField ("mqtt", "clientId", dictionaryJsonObject);
				}
			} catch (JsonObjectException) {
				LoggerSingleton.Log?.Warn (
					$"{nameof (SyntheticNodeTest)}.{nameof (ParseAdditionalConfigurationData)} - malformed JSON in test #{_testId}");
			}
			return null;
		}

		private static string ExtractTestTypeField (
			string testType, string fieldName, IDictionary <string, JsonObject> dictionaryTestTypeFields) {
			// Example: {"dns":{"ednsSubnet":"x"}} with testType dns and fieldName ednsSubnet
			// returns x. A missing type or field returns null.
			if (dictionaryTestTypeFields.TryGetValue (testType, out JsonObject jsonObjectTestType)) {
				IDictionary <string, JsonObject> dictionaryJsonObject = jsonObjectTestType.DictionaryObject;
				if (dictionaryJsonObject == null || dictionaryJsonObject.Count == 0) {
					return null;
				}

				if (dictionaryJsonObject.TryGetValue (fieldName, out JsonObject jsonObjectTestTypeField)) {
					// A non-string value comes back as its JSON text, so a number 5 gives "5".
					return jsonObjectTestTypeField.IsString
						? jsonObjectTestTypeField.StringObject
						// if for some reason the value is not a string, we just get the raw JSON string
						: jsonObjectTestTypeField.ToString ();
				}
			}

			return null;
		}

		private partial class RegexRequestHeaders : IComparable <RegexRequestHeaders> {
			private bool _hasHostRequestMacros;
			private bool _hasNestedGroup;
			private bool _hasPort;
			private bool _hasQueryString;
			private bool _hasRequestBlock;
			private bool _hasScheme;
			private int _countSegments;
			private int _requestDelayMSec;
			private Regex _regexChildHostPattern;
			private string _childHostPattern;
			private IList <FeederAssociatedRequestHeaderFlyweight> _listRequestHeaders;
			public IList <FeederAssociatedRequestHeaderFlyweight> ListRequestHeaders => _listRequestHeaders;
			public bool HasRequestBlock => _hasRequestBlock;
			/// <summary>
			/// A regex is present only when a child host pattern has been compiled.
			/// </summary>
			public bool HasRegex => _regexChildHostPattern != null;
			/// <summary>
			/// True only for a pattern with at most one segment and no port or scheme.
			/// </summary>
			public bool IsHostPatternOnly => (_countSegments <= 1) && !_hasPort && !_hasScheme;
			public int RequestDelayMSec => _requestDelayMSec;
		}
	}
}
