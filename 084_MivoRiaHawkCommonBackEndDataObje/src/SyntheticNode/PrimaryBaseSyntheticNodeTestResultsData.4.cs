/*
 * Fills a synthetic node test result with random values, and evaluates it against alert rules:
 * availability, response time, ping values and document content matches. It also writes the result
 * as an HTML monitor table and checks the versions of nested objects. Randomize fills fields step
 * by step according to the randomized Version, so each higher version adds the fields gated behind
 * it. Subclasses are told apart with type checks. BGP and Wifi results skip the ping-only fields,
 * and for BGP results the destination-ID slot is used for BgpFlags, both when randomizing and when
 * writing the monitor output. Most alert hooks here return neutral defaults for subclasses to
 * override.
 */
using MivoRia.Common.Core;
using MivoRia.Common.Core.Assert;
using MivoRia.Common.Core.DynamicCode;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.IO.Special;
using MivoRia.Common.Core.IO.Streams;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.FileSystem;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Bgp;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.BackEndDataObjects.InternetWeather;
using MivoRia.Hawk.Common.BackEndDataObjects.Repository;
using MivoRia.Hawk.Common.BackEndDataObjects.Sample;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml.Serialization;

namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{
	public abstract partial class PrimaryBaseSyntheticNodeTestResultsData : BaseVersionedData, IComparable<PrimaryBaseSyntheticNodeTestResultsData>, IDataValidator, IEquatable<PrimaryBaseSyntheticNodeTestResultsData>, IIsSsl, IKey, IRandomize, ITestResultsGlobalVariableData, IWifiData
	{
		#region Implementation: IRandomize

		/// <summary>
		/// Clears the object first so fields gated by a higher version never keep values from an
		/// earlier state. Each nested block then adds the fields introduced after that version. For
		/// example, Version 3 fills the base fields, ExpectedRuntime and GroupNumber, but nothing
		/// from version 4 on.
		/// </summary>
		public virtual void Randomize(IDictionary<string, RandomizeParameter> parameters)
		{
			Clear();

			Version = ((byte)RandomizeUtility.RandomByte(parameters, RandomizeVersion));
			byte versionToTest = Version;
			// True for every result type except BGP and Wifi. Those two never get triggered alert
			// items, group number, JSON data, monitor version, wifi data or SSL fields.
			bool isPing = ((this is Bgp.SyntheticNodeBgpTestResultsData) == false && (this is SyntheticNodeWifiTestResultsData) == false);

			TotalTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeTotalTimeMSec);
			_reportWindowTime = RandomizeUtility.RandomDateTime(parameters, RandomizeReportWindowTime);
			// Removes only the minute component, so seconds and fractions of the random time are
			// kept. For example, 10:37:15 becomes 10:00:15; the actual run time is then offset
			// from it by a random number of seconds.
			_reportWindowTime = _reportWindowTime.AddMinutes(-_reportWindowTime.Minute);
			int randomSeconds = RandomizeUtility.RandomInt(parameters, RandomizeActualRunTime);
			_actualRuntime = _reportWindowTime.AddSeconds(randomSeconds);

			if (isPing)
			{
				RandomizeUtility.RandomizeDictionary(ref _dictionaryTriggeredAlertGroupItems, parameters, RandomizeUtility.RandomInt(parameters, RandomizeCountTriggeredAlertGroupItems));
			}

			_syntheticLocationId = RandomizeUtility.RandomShort(parameters, RandomizeSyntheticLocationId);
			SyntheticMachineName = RandomizeUtility.RandomString(parameters, RandomizeSyntheticMachineName);


			if (1 < versionToTest)
			{
				// Expected run time is derived from the actual run time plus a random offset in
				// minutes, so the two stay related.
				_expectedRuntime = _actualRuntime.AddMinutes(RandomizeUtility.RandomInt(parameters, RandomizeExpectedRunTimeOffsetFromActual));

				if (2 < versionToTest)
				{
					if (isPing)
					{
						_groupNumber = RandomizeUtility.RandomByte(parameters, RandomizeGroupNumber);
					}

					if (3 < versionToTest)
					{
						// NoSQL processing time is the actual run time plus a random number of
						// seconds.
						_noSqlProcessingTime = _actualRuntime.AddSeconds(RandomizeUtility.RandomInt(parameters, RandomizeNoSqlProcessingTime));

						if (4 < versionToTest)
						{
							if (isPing && RandomizeUtility.RandomBoolean(parameters, RandomizeHasJsonData))
							{
								Dictionary<string, JsonObject> jsonData = new Dictionary<string, JsonObject>();
								byte countRandom = RandomizeUtility.RandomByte(parameters, RandomizeJsonDataCount);

								// Keys are random strings, so a repeated key overwrites the
								// earlier entry. The dictionary can end up with fewer entries than
								// countRandom.
								for (byte i = ((byte)0); i < countRandom; ++i)
								{
									jsonData[RandomizeUtility.RandomString(parameters, RandomizeJsonDataKey)] = new JsonObject(RandomizeUtility.RandomInt(parameters, RandomizeJsonDataValue));
								}

								// A count of zero leaves _jsonData unset rather than holding an
								// empty object.
								if ((byte)0 < countRandom)
								{
									_jsonData = new JsonObject(jsonData);
								}
							}

							if (5 < versionToTest)
							{
								RandomizeGlobalVariables(parameters);

								if (6 < versionToTest)
								{
									if (isPing)
									{
										MonitorVersion = RandomizeUtility.RandomString(parameters, RandomizeMonitorVersion);
									}

									if (7 < versionToTest)
									{
										if (isPing && RandomizeUtility.RandomBoolean(parameters, RandomizeHasWifi))
										{
											_wifiData = new WifiData();
											_wifiData.Randomize(parameters);
										}

										if (8 < versionToTest)
										{
											if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasErrorMessage))
											{
												ErrorMessage = RandomizeUtility.RandomString(parameters, RandomizeErrorMessage);
											}

											if (9 < versionToTest)
											{
												if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasSyntheticLocationDestinationId))
												{
													if (this is SyntheticNodePingTestResultsData || this is SyntheticNodeTraceRouteTestResultsData)
													{
														SyntheticLocationDestinationId = RandomizeUtility.RandomInt(parameters, RandomizeSyntheticLocationDestinationId);
													}
													else if (this is MivoRia.Hawk.Common.BackEndDataObjects.Bgp.SyntheticNodeBgpTestResultsData) //hack
														{
														BgpFlags = RandomizeUtility.RandomByte(parameters, RandomizeBgpFlags); //hack to put bgp in as a hack for destination ID.
													}
												}

												if (10 < versionToTest)
												{
													// The SSL issuer is only filled inside this branch,
													// so a randomized issuer always comes with a
													// valid-to date and capture flags.
													if (isPing && RandomizeUtility.RandomBoolean(parameters, RandomizeHasSslCertificateValidTo))
													{
														CaptureDataFlags = (AvailableSyntheticNodeCaptureDataFlags)(byte)RandomizeUtility.RandomByte(parameters, RandomizeCaptureDataFlags);
														SslCertificateValidTo = RandomizeUtility.RandomDateTime(parameters, RandomizeSslCertificateValidTo);

														if (11 < versionToTest)
														{
															SslCertificateIssuer = RandomizeUtility.RandomString(parameters, RandomizeSslCertificateIssuer);
														}
													}

													if (12 < versionToTest)
													{
														// Node processing time is kept at least as large as
														// the total time. For example, a total of 500 with a
														// random value of 300 gives 500.
														NodeProcessingTimeMSec = Math.Max(_totalTimeMSec, RandomizeUtility.RandomInt(parameters, RandomizeNodeProcessingTimeMSec));

														if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasRealTimeProcessingTime))
														{
															RealTimeProcessingTime = RandomizeUtility.RandomDateTime(parameters, RandomizeRealTimeProcessingTime);
														}

														if (13 < versionToTest)
														{
															// Internet services are drawn as short IDs; stack
															// map services below use the same ID parameter but
															// as ints.
															_setInternetServicesUsed = InternetServiceLookupJob.RandomizeInternetServicesShort(parameters, RandomizeHasInternetServices, RandomizeInternetServicesCount, RandomizeInternetServicesId);

															if (14 < versionToTest)
															{
																if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasTracingId))
																{
																	_tracingId = RandomizeUtility.RandomString(parameters, RandomizeTracingId);
																}

																if (15 < versionToTest)
																{
																	SetStackMapServicesUsed = InternetServiceLookupJob.RandomizeInternetServicesInt(parameters, RandomizeHasStackMapServices, RandomizeStackMapServicesCount, RandomizeInternetServicesId);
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
			}
		}

        #endregion

        #region Implementation: CustomData

        /// <summary>
        /// A null or empty list returns 0 without starting the stopwatch and leaves IsInsightOK
        /// untouched. Otherwise the overload does the work, and IsInsightOK records whether the
        /// regex stopwatch was still running when it finished.
        /// </summary>
        public virtual int CheckCustomData(IList<FeederCustomTestDataElementFlyweight> listCustomElements)
		{
			int count = listCustomElements?.Count ?? 0;
			if (count == 0)
			{
				return 0;
			}

			StopWatch watchTimeout = SyntheticNodeUtility.CreateRegexStopWatchInsight();
			int result = CheckCustomData(listCustomElements, watchTimeout);
			IsInsightOK = watchTimeout.IsRunning();

			return result;
		}

		/// <summary>
		/// The base class has no custom data to check, so it reports 0; subclasses override this
		/// overload and are expected to watch the timeout stopwatch.
		/// </summary>
		public virtual int CheckCustomData(IList<FeederCustomTestDataElementFlyweight> listCustomElements, StopWatch watchTimeout)
		{
			return 0;
		}

        #endregion

        #region Implementation: Alert Access

        public virtual void CheckAlertHostTagFailures(FeederAlertGroupItem alertGroupItem, HostFailureData hostFailureData, TagFailureData tagFailureData)
		{
		}

		/// <summary>
		/// Returns null for any alert that is neither an expire-time nor a response-time alert.
		/// </summary>
		public virtual int? GetAlertResponseTime(FeederAlertGroupItem alertGroupItem, bool? forceTransactionValue)
		{
			int? result = null;

			// An explicit forceTransactionValue wins over the alert's own setting. For example,
			// false with UseTransactionValue true still picks TotalTimeMSec.
			bool useTransaction = forceTransactionValue ?? alertGroupItem.UseTransactionValue;

			// The expire-time alert is recognized by the alert subtype when no metric type is set,
			// and by the metric type otherwise. Whenever the transaction choice is forced, it
			// yields null instead of ExpirationTimeInDays.
			if (alertGroupItem.MetricTypeId == null ? alertGroupItem.AlertSubtypeId == (int)AvailableAlertSubtype.ExpireTime : alertGroupItem.MetricTypeId == (int)AvailablePartitionTestReportMetricType.ExpireTime)
			{
				return (forceTransactionValue != null ? null : ExpirationTimeInDays);
			}


			if (alertGroupItem.MetricTypeId == null) //This block used for Waterfall & PingTest
			{
				switch (alertGroupItem.AlertSubtypeId)
				{
					case (int)AvailableAlertSubtype.ResponseTime:
						result = (useTransaction ? TotalTimeMSecTransaction : TotalTimeMSec);
						break;
				}
			}
			else   //This block used for TransactionStep
			{
				switch ((AvailablePartitionTestReportMetricType)alertGroupItem.MetricTypeId)
				{
					case AvailablePartitionTestReportMetricType.AvgResponseTime:
					case AvailablePartitionTestReportMetricType.ResponseTimePercentile:
					case AvailablePartitionTestReportMetricType.SlowestResponseTime:
						result = (useTransaction ? TotalTimeMSecTransaction : TotalTimeMSec);
						break;
				}
			}

			return result;
		}

		public virtual double? GetAlertScore(FeederAlertGroupItem alertGroupItem, bool? forceTransactionValue)
		{
			return null;
		}


		public virtual byte? GetAlertScriptFailures(FeederAlertGroupItem alertGroupItem)
		{
			return null;
		}

        #endregion

        #region Methods: Raw Data

        public virtual BaseSyntheticNodeRawData CreateRawData()
		{
			return null; //default implementation
		}

		public virtual void ResetCapturedData()
		{
			//intentionally empty
		}

        #endregion

        #region Implementation: Alert

        /// <summary>
        /// Available when there is no error, or when the error is a content system failure and
        /// system errors are ignored. For example, HasError and a system failure with
        /// ignoreSystemError true gives true.
        /// </summary>
        public virtual bool IsAvailablePageCheck(bool ignoreSystemError)
        {
            return (!HasError || (ignoreSystemError && HasObjectContentSystemFailure));
        }

        public virtual bool IsAvailablePageTransactionCheck(bool ignoreSystemError)
        {
            return IsAvailablePageCheck(ignoreSystemError);
        }
        public bool IsAvailableContentTransactionCheck(bool ignoreSystemError)
        {
            return !HasErrorTransactionCheck(ignoreSystemError);
        }
        /// <summary>
        /// This is the exact negation of IsAvailablePageCheck. So in this class the content
        /// transaction check agrees with the plain content check unless a subclass overrides it.
        /// </summary>
        public virtual bool HasErrorTransactionCheck(bool ignoreSystemError)
        {
            return (HasError && (!ignoreSystemError || (!HasObjectContentSystemFailure)));
        }

        public bool IsAvailableContentCheck(bool ignoreSystemError)
        {
            return (!HasError || (HasObjectContentSystemFailure && ignoreSystemError));
        }

        /// <summary>
        /// Any subtype other than content availability, including unknown ones, falls back to the
        /// page availability checks.
        /// </summary>
        public virtual bool GetAlertAvailability(FeederAlertGroupItem alertGroupItem, bool? forceTransactionValue)
		{
			bool useTransaction = forceTransactionValue ?? alertGroupItem.UseTransactionValue;
			bool ignoreSystemError = alertGroupItem.IgnoreSystemErrors;

            switch ((AvailableAlertSubtype)alertGroupItem.AlertSubtypeId)
			{
                case AvailableAlertSubtype.ContentAvailability:
                    return useTransaction ? IsAvailableContentTransactionCheck(ignoreSystemError) : IsAvailableContentCheck(ignoreSystemError);
                case AvailableAlertSubtype.PageAvailability:
                default:
                    return useTransaction ? IsAvailablePageTransactionCheck(ignoreSystemError) : IsAvailablePageCheck(ignoreSystemError);
            }
		}


		public virtual bool GetAlertAsn(FeederAlertGroupItem alertGroupItem, ref uint countTriggers)
		{
			return false;
		}

		/// <summary>
		/// Ping data is tried first, and trace-route data only when ping gave no value. Data
		/// captured only for debugging after a failure is never used for alerting.
		/// </summary>
		public virtual double? GetAlertPingValue(FeederAlertGroupItem alertGroupItem)
		{
			double? result = null;
			IPingData pingData = this as IPingData;
			ITraceRouteData traceRouteData = this as ITraceRouteData;

			if (pingData != null)
			{
				PingData ping = pingData.Ping;
				if (ping != null && ping.IsFromDebugOnFailure == false)
				{
					result = GetAlertPingValue(alertGroupItem, ping);
				}
			}

			if (traceRouteData != null && !result.HasValue)
			{
				TraceRouteData traceRoute = traceRouteData.TraceRoute;
				if (traceRoute != null && traceRoute.IsFromDebugOnFailure == false)
				{
					result = GetAlertPingValue(alertGroupItem, traceRoute);
				}
			}
			return result;
		}

		/// <summary>
		/// isCritical and errorValue are only written by the numeric-value case. Every subtype not
		/// listed returns false.
		/// </summary>
		protected virtual bool CheckAlertContentMatch(FeederAlertGroupItem alertGroupItem, object docSourceOrig, ref bool isCritical, ref string errorValue)
		{
			bool result = false;
			// A ContentDataBoth wrapper is unwrapped to its object content, or to its binary
			// content when the object is null. Plain strings and byte arrays pass through
			// unchanged.
			object docSource = (docSourceOrig is ContentDataBoth) ? ((((ContentDataBoth)docSourceOrig).ContentDataObject != null) ? ((ContentDataBoth)docSourceOrig).ContentDataObject : ((ContentDataBoth)docSourceOrig).ContentDataBinary) : docSourceOrig;

			switch ((AvailableAlertSubtype)alertGroupItem.AlertSubtypeId)
			{
				case AvailableAlertSubtype.DocumentContent:
					if (docSource is byte[])
						result = alertGroupItem.IsValueTriggered(Encoding.UTF8.GetString(((byte[])docSource)));
					else if (docSource is string)
						result = alertGroupItem.IsValueTriggered(((string)docSource));
					break;
				// This case works on the original wrapper so that both the object content and the
				// binary content can be hashed.
				case AvailableAlertSubtype.DocumentContentHash:
					if (docSourceOrig is ContentDataBoth)
					{
						bool resultStringHash;
						ContentDataBoth cd = (ContentDataBoth) docSourceOrig;

						bool resultObjectHash;
						// A missing or unsupported half is given the value IsOperatorTypeNotEquals
						// so it cannot change the combined result. It counts as true under the AND
						// used for not-equals, and as false under the OR used otherwise.
						if (cd.ContentDataObject is string)
							resultObjectHash = alertGroupItem.IsValueTriggered(GetEncryptionStringHashMD5(((string)cd.ContentDataObject))); //for backward comparability, do not turn on SHA option for contentHash. !!!DONT UESE THIS VERSION for hash - backwards compatible only, use contentHashID
						else if (cd.ContentDataObject is byte[])
							resultObjectHash = alertGroupItem.IsValueTriggered(GetEncryptionStringHashMD5(((byte[])cd.ContentDataObject)));
						else resultObjectHash = alertGroupItem.IsOperatorTypeNotEquals;

						if (cd.ContentDataBinary != null)
							resultStringHash = alertGroupItem.IsValueTriggered(GetEncryptionStringHashMD5(cd.ContentDataBinary));
						else resultStringHash = alertGroupItem.IsOperatorTypeNotEquals;

						if (alertGroupItem.IsOperatorTypeNotEquals)
							result = (resultStringHash && resultObjectHash);
						else result = (resultStringHash || resultObjectHash);
					}
					else if (docSourceOrig is string)
						result = alertGroupItem.IsValueTriggered(GetEncryptionStringHashMD5(((string)docSourceOrig))); //for backward comparability, turn off SHA option !!!DONT UESE THIS VERSION for hash - backwards compatible only, use contentHashID
					else if (docSourceOrig is byte[])
						result = alertGroupItem.IsValueTriggered(GetEncryptionStringHashMD5(((byte[])docSourceOrig)));
					break;

				// Only stores the DJB2 hash in ContentHashCodeDJB2 for later use; the result stays
				// false.
				case AvailableAlertSubtype.DocumentContentHashDJB2:
					if (docSource is byte[])
						ContentHashCodeDJB2 = GetEncryptionStringHashDJB2(((byte[])docSource));
					else if (docSource is string)
						ContentHashCodeDJB2 = GetEncryptionStringHashDJB2(((string)docSource));
					break;
				case AvailableAlertSubtype.DocumentContentNumericValue:
					if (docSource is byte[])
						result = alertGroupItem.IsValueTriggeredWithNumericCheck(Encoding.UTF8.GetString(((byte[])docSource)), ref isCritical, ref errorValue);
					else if (docSource is string)
						result = alertGroupItem.IsValueTriggeredWithNumericCheck(((string)docSource), ref isCritical, ref errorValue);
					break;
			}

			return result;
		}


		/// <summary>
		/// The base class has no byte-length data, so it reports a failure by default; subclasses
		/// override this.
		/// </summary>
		protected virtual bool CheckAlertByteLengthPageFailure(FeederAlertGroupItem alertGroupItem)
		{
			return true;
		}
		protected virtual bool CheckAlertHttpHeader(FeederAlertGroupItem alertGroupItem)
		{
			return false;
		}

		protected virtual bool CheckAlertPageFailure(FeederAlertGroupItem alertGroupItem, ref ushort errorCode, ref string errorValue, ref byte transactionStepIndex, ref string transactionStepName)
		{
			return false;
		}

		#endregion

		#region Implementation: IResultsData & ITestResultsData

		/// <summary>
		/// Randomize fills every versioned field for any version above 15, so version 17 includes
		/// all of them.
		/// </summary>
		public virtual void SetToLatestVersion()
		{
			Version = ((byte)17);
		}

		#endregion

	    #region Implementation: Internet Services & Stack Map Services
	    /// <summary>
	    /// The address is ignored in the base class; the same stored set is returned for any
	    /// monitor.
	    /// </summary>
	    public virtual IEnumerable<int> GetStackMapServicesForAdditionalMonitor(IPAddress address) => SetStackMapServicesUsed;
        #endregion

        #region Methods: Monitor

	    /// <summary>
	    /// Writes one key/value row per field into the monitor HTML table. Optional fields appear
	    /// only when set: nullable times with a value, non-empty strings, a positive destination
	    /// ID, and a valid-to date other than DateTime.MinValue.
	    /// </summary>
	    protected virtual void GetMonitorContent(HtmlWriter writer)
		{
			// Zero is passed to every monitor helper below as the output format.
			MonitorFormat monitorOutputType = 0;

			writer.Append(MonitorQuerySingleton.GetMonitorHeaderKeyValue(monitorOutputType));
			writer.TableKeyValueRecord("Total-Time (msec)", _totalTimeMSec);
			if (0 != NodeProcessingTimeMSec)
			{
				writer.TableKeyValueRecord("Node-Processing-Time (msec)", BaseWaterfallMetric.GetNormalizedMSec(NodeProcessingTimeMSec));
			}
			writer.TableKeyValueRecord("Report-Window-Time (UTC)", DateTimeUtility.GetString(_reportWindowTime, DateTimeUtility.Format.UTCWithTimeZone));
			writer.TableKeyValueRecord("Actual-Run-Time (UTC)", DateTimeUtility.GetString(_actualRuntime, DateTimeUtility.Format.UTCWithTimeZone));
			if (_expectedRuntime.HasValue)
			{
				writer.TableKeyValueRecord("Expected-Run-Time (UTC)", DateTimeUtility.GetString(_expectedRuntime.Value, DateTimeUtility.Format.UTCWithTimeZone));
			}
			if (_noSqlProcessingTime.HasValue)
			{
				writer.TableKeyValueRecord("NoSQL-Processing-Time (UTC)", DateTimeUtility.GetString(_noSqlProcessingTime.Value, DateTimeUtility.Format.UTCWithTimeZone));
			}
            if (RealTimeProcessingTime.HasValue)
            {
                writer.TableKeyValueRecord("Realtime-Processing-Time (UTC)", DateTimeUtility.GetString(RealTimeProcessingTime.Value, DateTimeUtility.Format.UTCWithTimeZone));
            }
            writer.TableKeyValueRecord("Synthetic-Location-ID", MonitorQuerySingleton.GetMonitorAnchor(FeederSyntheticLocationJob.Instance, _syntheticLocationId));
			// Matches Randomize: BGP results carry BgpFlags instead of a destination ID, so the
			// flags are shown only when no positive destination ID exists.
			if (0 < SyntheticLocationDestinationId)
			{
				writer.TableKeyValueRecord("Synthetic-Location-Destination-ID", MonitorQuerySingleton.GetMonitorAnchor(FeederSyntheticLocationJob.Instance, SyntheticLocationDestinationId));
			}
			else if ((object)this is MivoRia.Hawk.Common.BackEndDataObjects.Bgp.SyntheticNodeBgpTestResultsData)
			{
				writer.TableKeyValueRecord("BGP-Flags", EnumerationUtility.GetBitFlagsString<MivoRia.Hawk.Common.BackEndDataObjects.Bgp.BgpPushRequestData.BgpPushRequestFlags>(BgpFlags));
			}
			// A non-breaking space keeps the table cell from rendering empty when the machine name
			// is null.
			writer.TableKeyValueRecord("Synthetic-MachineName", _syntheticMachineName ?? "&nbsp;");
			if (HasTriggeredAlertGroupItems)
			{
				writer.TableKeyValueRecord("Triggered-Alert-Group-Items", HasTriggeredAlertGroupItems ? MonitorQuerySingleton.GetMonitorHeaderContentFooter(monitorOutputType, _dictionaryTriggeredAlertGroupItems) : "&nbsp;");
			}
			if (_groupNumber.HasValue)
			{
				writer.TableKeyValueRecord("Group-Number", _groupNumber.Value);
			}
            if (_jsonData != null)
			{
				writer.TableKeyValueRecord("Json-Data", JsonDataString);
			}
			if (!string.IsNullOrEmpty(_monitorVersion))
			{
				writer.TableKeyValueRecord("Monitor-Version", _monitorVersion);
			}
			if (!string.IsNullOrEmpty(_errorMessage))
			{
				writer.TableKeyValueRecord("Error-Message", _errorMessage);
			}
			if (!string.IsNullOrEmpty(_sslCertificateIssuer))
			{
				writer.TableKeyValueRecord("SSL-Certificate-Issuer", _sslCertificateIssuer);
			}
			if (!(SslCertificateValidTo.Equals(DateTime.MinValue)))
			{
				writer.TableKeyValueRecord("SSL-Certificate-Valid-To (UTC)", DateTimeUtility.GetString(SslCertificateValidTo, DateTimeUtility.Format.UTCWithTimeZone));
			}
			if (InternetServicesUsed != null)
			{
				writer.TableKeyValueRecord("Internet-Services-Used", string.Join(", ", InternetServicesUsed));
			}
			if (StackMapServicesUsed != null)
			{
				writer.TableKeyValueRecord("Stack-Map-Services-Used", string.Join(", ", StackMapServicesUsed));
			}
			byte countVars = CountGlobalVariables;
			// Global variables are written as a nested table: one header, one row per variable,
			// then the closing tags for the table, cell and row opened here.
			if ((byte)0 < countVars)
			{
				writer.Tr().Td("Global-Variables").Td().Append(GlobalVariableData.GetMonitorHeaderLight(monitorOutputType));
				for (short i = (short)0; i < countVars; ++i)
				{
					writer.Append(GlobalVariableData.GetMonitorContentLight(monitorOutputType, _listGlobalVariables[i]));
				}
				writer.TableEnd().TdEnd().TrEnd();
			}

			if (_wifiData != null)
			{
				writer.TableKeyValueRecord("Wifi", MonitorQuerySingleton.GetMonitorHeaderContentFooter(monitorOutputType, _wifiData));
			}
		}

		#endregion


		#region ISerialize

		/// <summary>
		/// Checks the base fields first, then each nested versioned object. The JSON data and wifi
		/// data are optional, so each is checked only when it is present.
		/// </summary>
		public override void ValidateVersion()
		{
			base.ValidateVersion();

			BinaryFileUtility.ValidateDictionaryValueOnlyVersion(_dictionaryTriggeredAlertGroupItems);

            _jsonData?.ValidateVersion();

            BinaryFileUtility.ValidateListVersion(_listGlobalVariables);

			_wifiData?.ValidateVersion();
		}

        #endregion
    }
}
