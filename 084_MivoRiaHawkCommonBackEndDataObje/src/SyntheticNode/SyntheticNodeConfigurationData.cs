#region using

using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

#endregion

namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{
	/// <summary>
	/// Data object that is part of the slim version file of a node.<br/>
	/// </summary>
	[CPDataContract(10)] public class SyntheticNodeConfigurationData : BaseVersionedData, ICloneable, IEquatable<SyntheticNodeConfigurationData>, IJsonReaderWriter, IJsonReaderWriterByteDictionary, IRandomize
	{
		#region function and members used for randomizing data for the unit test

		private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, CurrentVersionValue);
		private static readonly RandomizeParameter RandomizeApplicationTypeId = new RandomizeParameter(RandomizeApplicationTypeIdKey, 21L);
		private static readonly RandomizeParameter RandomizeAsnValue = new RandomizeParameter(RandomizeAsnValueKey, 100, 999);
		private static readonly RandomizeParameter RandomizeBgpServerUrl = new EnglishStringRandomizeParameter(RandomizeBgpServerUrlKey, RandomizeStringCase.Uri, 1, 5);
		private static readonly RandomizeParameter RandomizeCaptureServerUrl = new EnglishStringRandomizeParameter(RandomizeCaptureServerUrlKey, RandomizeStringCase.Uri, 1, 5);
		private static readonly RandomizeParameter RandomizeCoresPerMachine = new RandomizeParameter(RandomizeCoresPerMachineKey, 1, MaxCoresPerMachine);
		private static readonly RandomizeParameter RandomizeCountApplicationTypeVersions = new RandomizeParameter(RandomizeCountApplicationTypeVersionsKey, 0, 1);
		private static readonly RandomizeParameter RandomizeCountApplicationVersions = new RandomizeParameter(RandomizeCountApplicationVersionsKey, 0, 5);
		private static readonly RandomizeParameter RandomizeCountMonitorSets = new RandomizeParameter(RandomizeCountMonitorSetsKey, 1, 5);
		private static readonly RandomizeParameter RandomizeCreateDateUtc = new RandomizeParameter(RandomizeCreateDateUtcKey, 0L, 100L);
		private static readonly RandomizeParameter RandomizeDataCenterCaptureServerUrl = new EnglishStringRandomizeParameter(RandomizeDataCenterCaptureServerUrlKey, RandomizeStringCase.Uri, 6, 11);
		private static readonly RandomizeParameter RandomizeHasLatitudeLongitude = new BooleanRandomizeParameter(RandomizeHasLatitudeLongitudeKey);
		private static readonly RandomizeParameter RandomizeIndexLogServerUrlOverride = new RandomizeParameter(RandomizeIndexLogServerUrlOverrideKey, 0, 2);
		private static readonly RandomizeParameter RandomizeIspName = new EnglishStringRandomizeParameter(RandomizeIspNameKey, 1, 32);
		private static readonly RandomizeParameter RandomizeCityName = new EnglishStringRandomizeParameter(RandomizeCityNameKey, 1, 255);
		private static readonly RandomizeParameter RandomizeCountryName = new EnglishStringRandomizeParameter(RandomizeCountryNameKey, 1, 128);
		private static readonly RandomizeParameter RandomizeContinentId = new RandomizeParameter(RandomizeContinentIdKey, Enum.GetValues(typeof(AvailableContinent)).Cast<AvailableContinent>().Select(x => (long)x).ToArray());
		private static readonly RandomizeParameter RandomizeIndexScheduleServerUrlOverride = new RandomizeParameter(RandomizeIndexScheduleServerUrlOverrideKey, 0, 2);
		private static readonly RandomizeParameter RandomizeMachineName = new AlphaNumericStringRandomizeParameter(RandomizeMachineNameKey, 5, 64);
		private static readonly RandomizeParameter RandomizeLatitude = new RandomizeParameter(RandomizeLatitudeKey, -180, 180);
		private static readonly RandomizeParameter RandomizeLogServerUrl = new EnglishStringRandomizeParameter(RandomizeLogServerUrlKey, RandomizeStringCase.Uri, 1, 5);
		private static readonly RandomizeParameter RandomizeLongitude = new RandomizeParameter(RandomizeLongitudeKey, -180, 180);
		private static readonly RandomizeParameter RandomizeMonitorTypeBitFlags = new RandomizeParameter(RandomizeMonitorTypeBitFlagsKey, 0L, 2L * SyntheticUtility.ConvertMonitorTypeToMonitorTypeBitFlags(SyntheticUtility.MaxMonitorType) - 1);
		private static readonly RandomizeParameter RandomizeScheduleServerUrl = new EnglishStringRandomizeParameter(RandomizeScheduleServerUrlKey, RandomizeStringCase.Uri, 1, 5);
		private static readonly RandomizeParameter RandomizeServerTimestampUtc = new RandomizeParameter(RandomizeServerTimestampUtcKey, 1L, 50L);
		private static readonly RandomizeParameter RandomizeSpanNodeToServerOffsetUtc = new RandomizeParameter(RandomizeSpanNodeToServerOffsetKey, 1L, 50L);
		private static readonly RandomizeParameter RandomizeSyntheticLocationBitFlags = new RandomizeParameter(RandomizeSyntheticLocationBitFlagsKey, 1, 15);
		private static readonly RandomizeParameter RandomizeSyntheticLocationId = new RandomizeParameter(RandomizeSyntheticLocationIdKey, 1L, 100L);
		private static readonly RandomizeParameter RandomizeSyntheticLocationName = new EnglishStringRandomizeParameter(RandomizeSyntheticLocationNameKey, RandomizeStringCase.Upper, 8, 16);
		private static readonly RandomizeParameter RandomizeSyntheticNetworkType = new RandomizeParameter(RandomizeSyntheticNetworkTypeKey, 0, 7);
		public const string RandomizeApplicationTypeIdKey = "SyntheticNodeConfigurationData.ApplicationTypeId";
		public const string RandomizeAsnValueKey = "SyntheticNodeConfigurationData.AsnValue";
		public const string RandomizeBgpServerUrlKey = "SyntheticNodeConfigurationData.BgpServerUrl";
		public const string RandomizeCaptureServerUrlKey = "SyntheticNodeConfigurationData.CaptureServerUrl";
		public const string RandomizeCoresPerMachineKey = "SyntheticNodeConfigurationData.CoresPerMachine";
		public const string RandomizeCountApplicationTypeVersionsKey = "SyntheticNodeConfigurationData.CountApplicationTypeVersions";
		public const string RandomizeCountApplicationVersionsKey = "SyntheticNodeConfigurationData.CountApplicationVersions";
		public const string RandomizeCountMonitorSetsKey = "SyntheticNodeConfigurationData.CountMonitorSets";
		public const string RandomizeCreateDateUtcKey = "SyntheticNodeConfigurationData.CreateDateUtc";
		public const string RandomizeDataCenterCaptureServerUrlKey = "SyntheticNodeConfigurationData.DataCenterCaptureServerUrl";
		public const string RandomizeHasLatitudeLongitudeKey = "SyntheticNodeConfigurationData.HasLatitudeLongitude";
		public const string RandomizeIndexLogServerUrlOverrideKey = "SyntheticNodeConfigurationData.IndexLogServerUrlOverride";
		public const string RandomizeIspNameKey = "SyntheticNodeConfigurationData.IspName";
		public const string RandomizeCityNameKey = "SyntheticNodeConfigurationData.CityName";
		public const string RandomizeCountryNameKey = "SyntheticNodeConfigurationData.CountryName";
		public const string RandomizeContinentIdKey = "SyntheticNodeConfigurationData.ContinentId";
		public const string RandomizeIndexScheduleServerUrlOverrideKey = "SyntheticNodeConfigurationData.IndexScheduleServerUrlOverride";
		public const string RandomizeLatitudeKey = "SyntheticNodeConfigurationData.Latitude";
		public const string RandomizeLogServerUrlKey = "SyntheticNodeConfigurationData.LogServerUrl";
		public const string RandomizeLongitudeKey = "SyntheticNodeConfigurationData.Longitude";
		public const string RandomizeMachineNameKey = "SyntheticNodeConfigurationData.MachineName";
		public const string RandomizeMonitorTypeBitFlagsKey = "SyntheticNodeConfigurationData.MonitorTypeBitFlags";
		public const string RandomizeScheduleServerUrlKey = "SyntheticNodeConfigurationData.ScheduleServerUrl";
		public const string RandomizeServerTimestampUtcKey = "SyntheticNodeConfigurationData.ServerTimestampUtc";
		public const string RandomizeSpanNodeToServerOffsetKey = "SyntheticNodeConfigurationData.SpanNodeToServerOffset";
		public const string RandomizeSyntheticLocationBitFlagsKey = "SyntheticNodeConfigurationData.SyntheticLocationBitFlags";
		public const string RandomizeSyntheticLocationIdKey = "SyntheticNodeConfigurationData.SyntheticLocationId";
		public const string RandomizeSyntheticLocationNameKey = "SyntheticNodeConfigurationData.SyntheticLocationName";
		public const string RandomizeSyntheticNetworkTypeKey = "SyntheticNodeConfigurationData.SyntheticNetworkType";
		public const string RandomizeVersionKey = "SyntheticNodeConfigurationData.Version";

		/// <summary>
		/// Randomizes this instance according to version settings inside parameters.
		/// </summary>
		/// <param name="parameters">The parameters.</param>
		public void Randomize(IDictionary<string, RandomizeParameter> parameters)
		{
			Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
			byte version = Version;
			_indexLogServerUrlOverride = RandomizeUtility.RandomByte(parameters, RandomizeIndexLogServerUrlOverride);
			_indexScheduleServerUrlOverride = RandomizeUtility.RandomByte(parameters, RandomizeIndexScheduleServerUrlOverride);
			_asnValue = default;
			_monitorTypeBitFlags = 0;
			_serverTimestampUtc = DateTime.MinValue;
			_spanNodeToServerOffset = TimeSpan.Zero;
			_syntheticLocationBitFlags = 0;
			_syntheticLocationId = 0;
			_syntheticLocationName = null;
			_createDateUtc = DateTime.MinValue;
			_bgpServerUrl = null;
			_captureServerUrl = null;
			_dictionaryApplicationTypeVersionsConfig = null;
			_latitude = default;
			_longitude = default;
			_coresPerMachine = 0;
			_monitorSets = null;
			_syntheticNetworkType = 0;
			_listApplicationVersions = null;
			_dictionaryApplicationTypeVersionsConfig = null;
			_ispName = null;
			_cityName = null;
			_countryName = null;
			_continentId = 0;
			ScheduleServerUrl = string.Format(CultureInfo.InvariantCulture, "http://s{0}.nodes.example/hawkscheduleserver/sn.ashx", RandomizeUtility.RandomString(parameters, RandomizeScheduleServerUrl));
			LogServerUrl = string.Format(CultureInfo.InvariantCulture, "http://l{0}.nodes.example/hawklogserver/sn.ashx", RandomizeUtility.RandomString(parameters, RandomizeLogServerUrl));
			if (1 < version)
			{
				_syntheticLocationId = RandomizeUtility.RandomShort(parameters, RandomizeSyntheticLocationId);
				SyntheticLocationName = RandomizeUtility.RandomString(parameters, RandomizeSyntheticLocationName);
				if (2 < version)
				{
					_createDateUtc = RandomizeUtility.RandomDateTime(parameters, RandomizeCreateDateUtc);
					if (3 < version)
					{
						if (7 < version)
							_monitorTypeBitFlags = RandomizeUtility.RandomLong(parameters, RandomizeMonitorTypeBitFlags);
						else
							_monitorTypeBitFlags = RandomizeUtility.RandomInt(parameters, RandomizeMonitorTypeBitFlags);
						_syntheticLocationBitFlags = (AvailableSyntheticLocationFlags)RandomizeUtility.RandomInt(parameters, RandomizeSyntheticLocationBitFlags);
						if (4 < version)
						{
							_spanNodeToServerOffset = RandomizeUtility.RandomTimeSpan(parameters, RandomizeSpanNodeToServerOffsetUtc);
							_serverTimestampUtc = RandomizeUtility.RandomDateTime(parameters, RandomizeServerTimestampUtc);
							if (5 < version)
							{
								CaptureServerUrl = string.Format(CultureInfo.InvariantCulture, "http://img{0}.nodes.example/hawkscheduleserver/sn.ashx", RandomizeUtility.RandomString(parameters, RandomizeCaptureServerUrl));
								if (6 < version)
								{
									if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasLatitudeLongitude))
									{
										_latitude = RandomizeUtility.RandomFloat(parameters, RandomizeLatitude);
										_longitude = RandomizeUtility.RandomFloat(parameters, RandomizeLongitude);
									}
									if (7 < version)
									{
										CoresPerMachine = RandomizeUtility.RandomByte(parameters, RandomizeCoresPerMachine);
										byte count = RandomizeUtility.RandomByte(parameters, RandomizeCountMonitorSets);
										if (0 < count)
										{
											_monitorSets = new FeederSyntheticMonitorSet[count];
											for (byte idx = 0; idx < count; idx++)
											{
												_monitorSets[idx] = RandomizeUtility.RandomizeObject<FeederSyntheticMonitorSet>(parameters);
												_monitorSets[idx].GroupNumber = 0;
											}
										}
										_asnValue = RandomizeUtility.RandomInt(parameters, RandomizeAsnValue);
										if (8 < version)
										{
											_syntheticNetworkType = (AvailableSyntheticNetworkType)RandomizeUtility.RandomByte(parameters, RandomizeSyntheticNetworkType);
											if (9 < version)
											{
												byte countApplicationVersions = RandomizeUtility.RandomByte(parameters, RandomizeCountApplicationVersions);
												if (0 < countApplicationVersions)
												{
													_listApplicationVersions = new List<FeederAssociatedApplicationVersion>(countApplicationVersions);
													for (int idx = 0; idx < countApplicationVersions; idx++)
													{
														_listApplicationVersions.Add(RandomizeUtility.RandomizeObject<FeederAssociatedApplicationVersion>(parameters));
													}
												}
												if (10 < version)
												{
													_ispName = RandomizeUtility.RandomString(parameters, RandomizeIspName);
													if (12 < version)
													{
														byte countApplicationTypeVersions = RandomizeUtility.RandomByte(parameters, RandomizeCountApplicationTypeVersions);
														if (0 < countApplicationTypeVersions)
														{
															_dictionaryApplicationTypeVersionsConfig = new Dictionary<AvailableApplicationType, SyntheticNodeConfigurationApplicationTypeVersionsData>(1 + (2 * countApplicationTypeVersions));
															for (byte idx = 0; idx < countApplicationTypeVersions; idx++)
															{
																_dictionaryApplicationTypeVersionsConfig[(AvailableApplicationType)(byte)RandomizeUtility.RandomShort(parameters, RandomizeApplicationTypeId)] = RandomizeUtility.RandomizeObject<SyntheticNodeConfigurationApplicationTypeVersionsData>(parameters);
															}
														}
														if (13 < version)
														{
															if (SyntheticNetworkType == AvailableSyntheticNetworkType.Enterprise_7)
																BgpServerUrl = "http://bgp" + RandomizeUtility.RandomString(parameters, RandomizeBgpServerUrl) + ".nodes.example";
															if (14 < version)
															{
																_cityName = RandomizeUtility.RandomString(parameters, RandomizeCityName);
																_countryName = RandomizeUtility.RandomString(parameters, RandomizeCountryName);
																_continentId = (byte)RandomizeUtility.RandomLong(parameters, RandomizeContinentId);
																if (15 < version)
																{
																	DataCenterCaptureServerUrl = string.Format(CultureInfo.InvariantCulture, "http://img{0}.nodes.example/hawkscheduleserver/sn.ashx", RandomizeUtility.RandomString(parameters, RandomizeDataCenterCaptureServerUrl));
																	if (16 < version)
																		MachineName = RandomizeUtility.RandomString(parameters, RandomizeMachineName);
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
			UpdateNonSerializedMembers();
		}


		#endregion

		/// <summary>
		/// The class name used in CPSerialization.
		/// </summary>
		public const string ClassName = "SyntheticNodeConfigurationData";

		/// <summary>
		/// Writes to a binary file.
		/// </summary>
		/// <param name="writer">The writer.</param>
		public override void Write(BinaryWriter writer)
		{
			// From version 12 on, the whole object is written as a byte-keyed BSON dictionary
			// through the IJsonReaderWriterByteDictionary members, and the versioned positional
			// layout below is skipped entirely. Read must take the same branch at the same version
			// threshold, or the stream will be misparsed.
			base.Write(writer);
			byte version = Version;
			if (11 < version)
			{
				// Returning here also skips WriteEndOfRecord, so the BSON form carries no
				// end-of-record marker from this method. Read returns early at the same point and
				// likewise never looks for one.
				JsonObject.WriteByteBson(this, writer, true, 4);
				return;
			}
			// The order of the positional fields below is the wire format for versions 1 to 11.
			// Read consumes them in exactly this order under the same version thresholds, so a
			// field can only be appended inside the deepest branch, never inserted or reordered.
			writer.Write(_indexScheduleServerUrlOverride);
			BinaryFileUtility.WriteVarString1(writer, _scheduleServerUrl);
			writer.Write(_indexLogServerUrlOverride);
			BinaryFileUtility.WriteVarString1(writer, _logServerUrl);
			if (1 < version)
			{
				writer.Write(_syntheticLocationId);
				BinaryFileUtility.WriteVarString1(writer, _syntheticLocationName);
				if (2 < version)
				{
					BinaryFileUtility.WriteDateTime(writer, _createDateUtc);
					if (3 < version)
					{
						// Version 8 widened the monitor type flags from int to long. Older readers
						// expect four bytes here, so the width has to follow the version and not
						// the field type.
						if (7 < version)
							writer.Write(_monitorTypeBitFlags);
						else
						{
							// Clamps instead of truncating, so a long flag set larger than
							// Int32.MaxValue is written as Int32.MaxValue rather than wrapping to
							// a negative number. Any bits above bit 31 are lost for versions below
							// 8.
							int flags = (int)Math.Min(Int32.MaxValue, _monitorTypeBitFlags);
							writer.Write(flags);
						}
						writer.Write((int)_syntheticLocationBitFlags);
						if (4 < version)
						{
							// Only the offset is written from version 5 on. The server timestamp
							// that Randomize also sets at version 5 is not part of the binary
							// layout, so it reads back as DateTime.MinValue.
							BinaryFileUtility.WriteTimeSpan(writer, _spanNodeToServerOffset);
							if (5 < version)
							{
								BinaryFileUtility.WriteVarString1(writer, _captureServerUrl);
								if (6 < version)
								{
									BinaryFileUtility.WriteNullable(writer, _latitude);
									BinaryFileUtility.WriteNullable(writer, _longitude);
									if (7 < version)
									{
										writer.Write(_coresPerMachine);
										// Monitor sets, cores per machine and ASN value all
										// arrived in version 8. They must stay together in this
										// branch in this order, to match Read.
										BinaryFileUtility.WriteArray1(writer, _monitorSets);
										BinaryFileUtility.WriteNullable(writer, _asnValue);
										if (8 < version)
										{
											writer.Write((byte)_syntheticNetworkType);
											if (9 < version)
											{
												// The application type versions dictionary, BGP URL,
												// city, country, continent, data center capture URL
												// and machine name are never written in this binary
												// form. They exist only in the JSON and BSON forms,
												// which cover version 12 and later.
												BinaryFileUtility.WriteCollection1(writer, _listApplicationVersions);
												if (10 < version)
												{
													BinaryFileUtility.WriteVarString1(writer, _ispName);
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
			// Read checks for this marker after the last field. A mismatch between the written and
			// read field sets at any version surfaces there rather than silently shifting the next
			// record.
			BinaryFileUtility.WriteEndOfRecord(writer);
		}

		/// <summary>
		/// Reads from a binary file.
		/// </summary>
		/// <param name="reader">The reader.</param>
		public override void Read(BinaryReader reader)
		{
			// Cleared before anything else so that Equals knows this instance came from the binary
			// path. The JSON readers set the flag to true instead.
			_isJsonSerialization = false;
			base.Read(reader);
			byte version = Version;
			// Mirrors Write: version 12 and later is BSON with no end-of-record marker.
			// UpdateNonSerializedMembers runs on this path too, so the browser flags follow the
			// monitor sets and type flags just read.
			if (11 < version)
			{
				JsonObject.ReadByteBson(this, reader, true);
				UpdateNonSerializedMembers();
				return;
			}
			_indexScheduleServerUrlOverride = reader.ReadByte();
			BinaryFileUtility.ReadVarString1(reader, ref _scheduleServerUrl);
			_indexLogServerUrlOverride = reader.ReadByte();
			BinaryFileUtility.ReadVarString1(reader, ref _logServerUrl);

			// Set to Default Values
			_asnValue = default;
			_monitorTypeBitFlags = 0;
			_serverTimestampUtc = DateTime.MinValue;
			_spanNodeToServerOffset = TimeSpan.Zero;
			_syntheticLocationBitFlags = 0;
			_syntheticLocationId = 0;
			_syntheticLocationName = null;
			_bgpServerUrl = null;
			_captureServerUrl = null;
			_latitude = default;
			_longitude = default;
			_coresPerMachine = 0;
			_monitorSets = null;
			_syntheticNetworkType = 0;
			_listApplicationVersions = null;
			if (1 < version)
			{
				// No reset is needed for _createDateUtc, _ispName, the city, country and continent
				// fields, the application type versions dictionary or the data center capture URL.
				// The first two are always overwritten when present. The rest keep their previous
				// values on this path, because binary versions below 12 never contain them.
				_syntheticLocationId = reader.ReadInt16();
				BinaryFileUtility.ReadVarString1(reader, ref _syntheticLocationName);
				if (2 < version)
				{
					BinaryFileUtility.ReadDateTime(reader, ref _createDateUtc);
					if (3 < version)
					{
						// Must match the width chosen by Write for the same version: int32 below
						// version 8 and int64 from version 8 on.
						if (7 < version)
							_monitorTypeBitFlags = reader.ReadInt64();
						else
							_monitorTypeBitFlags = reader.ReadInt32();
						_syntheticLocationBitFlags = (AvailableSyntheticLocationFlags)reader.ReadInt32();
						if (4 < version)
						{
							BinaryFileUtility.ReadTimeSpan(reader, ref _spanNodeToServerOffset);
							if (5 < version)
							{
								BinaryFileUtility.ReadVarString1(reader, ref _captureServerUrl);
								if (6 < version)
								{
									BinaryFileUtility.ReadNullable(reader, out _latitude);
									BinaryFileUtility.ReadNullable(reader, out _longitude);
									if (7 < version)
									{
										// Goes through the property setter, so the value is passed
										// through CoresPerMachineLimits.Validate instead of being
										// taken raw from the stream.
										CoresPerMachine = reader.ReadByte();
										BinaryFileUtility.ReadArray1(reader, ref _monitorSets);
										BinaryFileUtility.ReadNullable(reader, out _asnValue);
										if (8 < version)
										{
											_syntheticNetworkType = (AvailableSyntheticNetworkType)reader.ReadByte();
											if (9 < version)
											{
												BinaryFileUtility.ReadList1(reader, ref _listApplicationVersions);
												if (10 < version)
												{
													BinaryFileUtility.ReadVarString1(reader, ref _ispName);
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
			// Browser flags depend on both the monitor sets and the monitor type flags, so they
			// can only be derived after both have been read.
			BinaryFileUtility.ReadEndOfRecord(reader);
			UpdateNonSerializedMembers();
		}

		/// <summary>
		/// Returns a <see cref="string" /> that represents this instance.
		/// </summary>
		/// <returns>A <see cref="string" /> that represents this instance.</returns>
		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();
			sb.AppendFormat(CultureInfo.InvariantCulture, "location='{0} [{1}]', schedule_server='{2}', log_server='{3}', capture_server='{4}'", _syntheticLocationName, _syntheticLocationId, _scheduleServerUrl, _logServerUrl, _captureServerUrl);
			// Optional parts are appended only when set, to keep the log line short. The ISP,
			// city, country, continent and machine name are always appended, even when null, which
			// shows as empty quotes.
			if (!string.IsNullOrEmpty(_dataCenterCaptureServerUrl))
				sb.Append($", data_center_capture_server='{_dataCenterCaptureServerUrl}'");
			if (!string.IsNullOrEmpty(_bgpServerUrl))
				sb.Append($", bgp_server='{_bgpServerUrl}'");
			// Zero means every monitor type is enabled, not none. It is therefore omitted here
			// rather than printed as an empty flag list.
			if (0 < _monitorTypeBitFlags)
				sb.AppendFormat(CultureInfo.InvariantCulture, ", mflags={0}", SyntheticUtility.GetMonitorTypeBitFlagsString(_monitorTypeBitFlags));
			if (0 < (int)_syntheticLocationBitFlags)
				sb.AppendFormat(CultureInfo.InvariantCulture, ", nflags={0}", EnumerationUtility.GetBitFlagsString<AvailableSyntheticLocationFlags>((long)_syntheticLocationBitFlags, false, true));
			if (!_spanNodeToServerOffset.Equals(TimeSpan.Zero))
				sb.AppendFormat(CultureInfo.InvariantCulture, ", node_to_server_offset={0}", TimeSpanUtility.GetString(_spanNodeToServerOffset, TimeSpanUtility.Format.Long));
			if (_latitude.HasValue && _longitude.HasValue)
				sb.AppendFormat(CultureInfo.InvariantCulture, ", coordinates={0:f3};{1:f3}", _latitude.Value, _longitude.Value);
			if (0 < _coresPerMachine)
				sb.AppendFormat(CultureInfo.InvariantCulture, ", cores_per_machine={0}", _coresPerMachine);
			if (_monitorSets != null)
				sb.AppendFormat(CultureInfo.InvariantCulture, ", monitor_sets={0}", _monitorSets.Length);
			sb.AppendFormat(CultureInfo.InvariantCulture, ", network_type={0}", _syntheticNetworkType);
			if (_listApplicationVersions != null)
				sb.AppendFormat(CultureInfo.InvariantCulture, ", list_application_versions={0}", _listApplicationVersions.Count);
			sb.AppendFormat(CultureInfo.InvariantCulture, ", isp_name='{0}'", _ispName);
			sb.AppendFormat(CultureInfo.InvariantCulture, ", city_name='{0}'", _cityName);
			sb.AppendFormat(CultureInfo.InvariantCulture, ", country_name='{0}'", _countryName);
			sb.AppendFormat(CultureInfo.InvariantCulture, ", continent_id='{0}'", _continentId);
			sb.Append(", machine-name='").Append(MachineName).Append("'");
			return sb.ToString();
		}

		#region ICloneable

		/// <summary>
		/// Clones this instance from this object.
		/// </summary>
		/// <returns>A copy of this.</returns>
		public object Clone()
		{
			// The copy constructor deep-copies the application versions list and the type-versions
			// dictionary. It copies only the monitor sets array, so the clone shares the monitor
			// set objects with the source.
			return new SyntheticNodeConfigurationData(this);
		}

		#endregion

		#region Fields

		private AvailableSyntheticLocationFlags _syntheticLocationBitFlags;
		private AvailableSyntheticNetworkType _syntheticNetworkType;
		private byte _coresPerMachine;
		private byte _indexLogServerUrlOverride;
		private byte _indexScheduleServerUrlOverride;
		private float? _latitude;
		private float? _longitude;
		private int? _asnValue;
		private string _bgpServerUrl;
		private string _captureServerUrl;
		private string _dataCenterCaptureServerUrl;
		private string _ispName;
		private string _cityName;
		private string _countryName;
		private byte _continentId;
		private string _logServerUrl;
		private string _scheduleServerUrl;
		private short _syntheticLocationId;
		private string _syntheticLocationName;
		private DateTime _createDateUtc;
		private long _monitorTypeBitFlags;
		private TimeSpan _spanNodeToServerOffset;
		private FeederSyntheticMonitorSet[] _monitorSets;
		private List<FeederAssociatedApplicationVersion> _listApplicationVersions;
		private Dictionary<AvailableApplicationType, SyntheticNodeConfigurationApplicationTypeVersionsData> _dictionaryApplicationTypeVersionsConfig;
		/// <summary>
		/// These two flags are never serialized. They are recomputed by UpdateNonSerializedMembers
		/// after each read, and copied in the copy constructor and cleared in Clear.
		/// </summary>
		private bool _isEnabledBrowserChrome;
		private bool _isEnabledBrowserIE;
		/// <summary>
		/// Records whether the last load came through a JSON reader. Equals uses it to skip fields
		/// that the JSON forms do not carry.
		/// </summary>
		private bool _isJsonSerialization;
		private DateTime _serverTimestampUtc;

		#endregion

		#region Properties

		/// <summary>
		/// Gets or sets the ASN value.<br/>
		/// Only for Enterprise Network types.
		/// </summary>
		/// <value>The ASN value.</value>
		[CPMember(1)]
		public int? AsnValue
		{
			get { return _asnValue; }
			set { _asnValue = value; }
		}

		/// <summary>
		/// Gets or sets the BGP server URL.<br/>
		/// Only for Enterprise Network types.<br/>
		/// Max 255 chars when true, null when false.<br/>
		/// </summary>
		/// <value>The BGP server URL.</value>
		[CPMember(22, Max = MaxUrlLength)]
		public string BgpServerUrl
		{
			get { return _bgpServerUrl; }
			// LimitLength caps the stored URL at MaxUrlLength, which is 255 characters, according
			// to the option name passed to the shared setter.
			set { ConfigParameter.SetMember(ref _bgpServerUrl, value, MaxUrlLength, RandomizeBgpServerUrlKey, ConfigParameter.SetMemberOptions.LimitLength); }
		}

		/// <summary>
		/// Gets or sets the capture server URL.<br/>
		/// Max 255 chars.
		/// </summary>
		/// <value>The capture server URL.</value>
		[CPMember(2, Max = MaxUrlLength)]
		public string CaptureServerUrl
		{
			get { return _captureServerUrl; }
			set { ConfigParameter.SetMember(ref _captureServerUrl, value, MaxUrlLength, RandomizeCaptureServerUrlKey, ConfigParameter.SetMemberOptions.LimitLength); }
		}

		/// <summary>
		/// Gets or sets the data center capture server URL.<br/>
		/// Max 255 chars.
		/// </summary>
		/// <value>The capture server URL.</value>
		[CPMember(26, Max = MaxUrlLength)]
		public string DataCenterCaptureServerUrl
		{
			get { return _dataCenterCaptureServerUrl; }
			set { ConfigParameter.SetMember(ref _dataCenterCaptureServerUrl, value, MaxUrlLength, RandomizeDataCenterCaptureServerUrlKey, ConfigParameter.SetMemberOptions.LimitLength); }
		}

		/// <summary>
		/// Gets or sets the dictionary application type versions configuration (optional).<br/>
		/// </summary>
		/// <value>The dictionary application type versions configuration.</value>
		[CPMember(20)]
		public Dictionary<AvailableApplicationType, SyntheticNodeConfigurationApplicationTypeVersionsData> DictionaryApplicationTypeVersionsConfig
		{
			get { return _dictionaryApplicationTypeVersionsConfig; }
			set { _dictionaryApplicationTypeVersionsConfig = value; }
		}

		/// <summary>
		/// Gets or sets the monitor sets (<see cref="AvailableApplicationType"/>, <see cref="SyntheticNodeConfigurationApplicationTypeVersionsData"/>) to and from the Proto wrapper.<br/>
		/// </summary>
		/// <value>The monitor sets to and from the proto wrapper.</value>
		public Dictionary<int, SyntheticNodeConfigurationApplicationTypeVersionsData> DictionaryApplicationTypeVersionsConfigProto
		{
			// Converts between the enum-keyed dictionary and int keys for the proto wrapper. On
			// the way in, keys pass through a byte cast, so an int key of 256 becomes application
			// type 0. Two keys that collide after this truncation make ToDictionary throw.
			get { return _dictionaryApplicationTypeVersionsConfig?.ToDictionary(kv => (int)kv.Key, kv => kv.Value); }
			set => _dictionaryApplicationTypeVersionsConfig = value?.ToDictionary(kv => (AvailableApplicationType)(byte)kv.Key, kv => kv.Value);
		}

		/// <summary>
		/// Gets or sets the cores per machine (optional).<br/>
		/// Agent starts with 1 core, and adjusts if needed.
		/// </summary>
		/// <value>The cores per machine.</value>
		[CPMember(3)]
		public byte CoresPerMachine
		{
			get { return _coresPerMachine; }
			// The setter validates against the location limits. Code that assigns _coresPerMachine
			// directly, such as the constructor and the JSON byte reader, bypasses this check.
			set { _coresPerMachine = FeederSyntheticLocation.CoresPerMachineLimits.Validate(value); }
		}

		/// <summary>Gets the cores per machine to use.</summary>
		/// <value>The cores per machine to use.</value>
		public byte CoresPerMachineToUse
		{
			// The result is always between 1 and the machine's processor count, if that count is
			// at least 1. Zero means "not configured" and caps the result at MaxCoresPerMachine,
			// which is 8. An explicit value caps it at MaxCoresPerMachineEnterprise, which is 16.
			// For example, on a 12-core host, 0 gives 8, 10 gives 10 and 20 gives 12.
			get
			{
				// Fixes old bug where the Agent can get zero as the number of cores.
				// This fix has to stay forever, otherwise we would have different versions of agent
				byte coresPerMachineToUse = 0;
				if (_coresPerMachine == 0)
					coresPerMachineToUse = (byte)Math.Max(1, Math.Min(MaxCoresPerMachine, Environment.ProcessorCount));
				else
					coresPerMachineToUse = (byte)Math.Max(1, Math.Min(MaxCoresPerMachineEnterprise, Math.Min(_coresPerMachine, Environment.ProcessorCount)));
				return coresPerMachineToUse;
			}
		}

		/// <summary>Gets the count of List application versions.</summary>
		/// <value>The count of List application versions.</value>
		public byte CountListApplicationVersions
		{
			// Cast to byte. A list with more than 255 entries wraps around, so 256 entries report
			// 0. The comparisons and the HTML rendering then treat the list as empty.
			get { return (byte)(_listApplicationVersions != null ? _listApplicationVersions.Count : 0); }
		}

		/// <summary>Gets the name of the continent.</summary>
		/// <value>The name of the continent.</value>
		public string ContinentName => ((AvailableContinent)_continentId).ToString();

		/// <summary>Gets the count of monitor sets.</summary>
		/// <value>The count of monitor sets.</value>
		public byte CountMonitorSets
		{
			// Same byte wrap as CountListApplicationVersions: 256 sets report 0, so
			// EqualsMonitorSets compares no elements and the count check passes for two arrays
			// that differ only by a multiple of 256 in length.
			get { return (byte)(_monitorSets != null ? _monitorSets.Length : 0); }
		}

		/// <summary>
		/// Gets or sets the create date in UTC.
		/// </summary>
		/// <value>The create date UTC.</value>
		[CPMember(4)]
		public DateTime CreateDateUtc
		{
			get { return _createDateUtc; }
			set { _createDateUtc = value; }
		}

		/// <summary>
		/// Gets or sets the index of the log server URL override.<br/>
		/// 0: no override, 1: primary, 2: secondary
		/// </summary>
		/// <value>The index of the log server URL override.</value>
		[CPMember(5)]
		public byte IndexLogServerUrlOverride
		{
			get { return _indexLogServerUrlOverride; }
			set { _indexLogServerUrlOverride = value; }
		}

		/// <summary>
		/// Gets or sets the index of the schedule server URL override.<br/>
		/// 0: no override, 1: primary, 2: secondary
		/// </summary>
		/// <value>The index of the schedule server URL override.</value>
		[CPMember(6)]
		public byte IndexScheduleServerUrlOverride
		{
			get { return _indexScheduleServerUrlOverride; }
			set { _indexScheduleServerUrlOverride = value; }
		}

		/// <summary>
		/// Return true if any web application type needs the DNS client to be enabled.
		/// </summary>
		/// <value><c>true</c> if [is enabled for DNS client service]; otherwise, <c>false</c>.</value>
		public bool IsEnabledForDnsClientService
		{
			// The last argument to HasSyntheticLocationFlag differs between these properties:
			// false for DNS client, extra verbosity and force SSL; true for emulated plus, file
			// size limits, instantaneous and scheduled tests. Changing it changes each property's
			// result independently of the shown flag bits.
			get { return FeederSyntheticLocation.HasSyntheticLocationFlag((int)_syntheticLocationBitFlags, AvailableSyntheticLocationFlags.EnableDnsClientService, false); }
		}

		/// <summary>
		/// Gets a value indicating whether this instance is enabled for emulated plus feeding.
		/// </summary>
		/// <value><c>true</c> if this instance is enabled for emulated plus feeding; otherwise, <c>false</c>.</value>
		public bool IsEnabledForEmulatedPlusFeeding
		{
			get { return FeederSyntheticLocation.HasSyntheticLocationFlag((int)_syntheticLocationBitFlags, AvailableSyntheticLocationFlags.EnableMonitorEmulatedPlus, true); }
		}

		/// <summary>
		/// Determines whether is enabled for extra verbosity.
		/// </summary>
		/// <returns></returns>
		public bool IsEnabledForExtraVerbosity
		{
			get { return FeederSyntheticLocation.HasSyntheticLocationFlag((int)_syntheticLocationBitFlags, AvailableSyntheticLocationFlags.EnableExtraVerbosity, false); }
		}

		/// <summary>
		/// Return true if force SSL usage for the monitoring purpose
		/// It has no effect for WebServer
		/// Completely moot for Browser tests since use VPN
		/// </summary>
		/// <value><c>true</c> if [is enabled for force SSL usage]; otherwise, <c>false</c>.</value>
		public bool IsEnabledForForceSslUsage
		{
			get { return FeederSyntheticLocation.HasSyntheticLocationFlag((int)_syntheticLocationBitFlags, AvailableSyntheticLocationFlags.EnableForceSslUsage, false); }
		}

		/// <summary>
		/// Return true if any web application type need to ignore the document and file size limits.
		/// </summary>
		/// <value><c>true</c> if [is enabled for ignore file size limits]; otherwise, <c>false</c>.</value>
		public bool IsEnabledForIgnoreFileSizeLimits
		{
			get { return FeederSyntheticLocation.HasSyntheticLocationFlag((int)_syntheticLocationBitFlags, AvailableSyntheticLocationFlags.EnableIgnoreFileSizeLimits, true); }
		}

		/// <summary>
		/// Return true if any web application type is scheduled according to user's configuration.
		/// </summary>
		/// <value><c>true</c> if [is enabled for instantaneous tests]; otherwise, <c>false</c>.</value>
		public bool IsEnabledForInstantaneousTests
		{
			get { return FeederSyntheticLocation.HasSyntheticLocationFlag((int)_syntheticLocationBitFlags, AvailableSyntheticLocationFlags.EnableMonitorInstantaneousTests, true); }
		}

		/// <summary>
		/// Return true if any web application type is scheduled according to user's configuration.
		/// </summary>
		/// <value><c>true</c> if [is enabled for scheduled tests]; otherwise, <c>false</c>.</value>
		public bool IsEnabledForScheduledTests
		{
			get { return FeederSyntheticLocation.HasSyntheticLocationFlag((int)_syntheticLocationBitFlags, AvailableSyntheticLocationFlags.EnableMonitorScheduledTests, true); }
		}

		/// <summary>
		/// Determines whether [is enabled for monitor type browser chrome].
		/// </summary>
		public bool IsEnabledForMonitorTypeBrowserChrome
		{
			get { return _isEnabledBrowserChrome; }
		}

		/// <summary>
		/// Determines whether [is enabled for monitor type browser ie].
		/// </summary>
		public bool IsEnabledForMonitorTypeBrowserIE
		{
			get { return _isEnabledBrowserIE; }
		}

		/// <summary>
		/// Return true if any web application type requests a browser for its monitors.
		/// </summary>
		/// <value><c>true</c> if [is enabled for monitor type group browser]; otherwise, <c>false</c>.</value>
		public bool IsEnabledForMonitorTypeGroupBrowser
		{
			get { return _isEnabledBrowserIE || _isEnabledBrowserChrome; }
		}

		/// <summary>
		/// Return true if any web application type requests a DNS trace for its monitors.
		/// </summary>
		public bool IsEnabledForMonitorTypeGroupDns
		{
			// These group checks return true whenever _monitorTypeBitFlags is zero, because zero
			// means every monitor type is enabled.
			get { return HasMonitorTypeBitFlags(SyntheticUtility.MonitorTypeQueueBitFlagsDnsTrace); }
		}

		/// <summary>
		/// Return true if any web application type requests an emulated loader for its monitors.
		/// We allow inverse read of emulated monitor flags, unless whether is isn't used
		/// in the situation the php or java agent requests the emulated loader with other monitor flags
		/// </summary>
		/// <value><c>true</c> if [is enabled for monitor type group browser]; otherwise, <c>false</c>.</value>
		public bool IsEnabledForMonitorTypeGroupEmulated
		{
			get { return HasMonitorTypeBitFlags(SyntheticUtility.MonitorTypeQueueBitFlagsEmulated); }
		}

		/// <summary>
		/// Gets a value indicating whether [is enabled for monitor type group single object].
		/// </summary>
		/// <value><c>true</c> if [is enabled for monitor type group single object]; otherwise, <c>false</c>.</value>
		public bool IsEnabledForMonitorTypeGroupSingleObject
		{
			get { return HasMonitorTypeBitFlags(SyntheticUtility.MonitorTypeQueueBitFlagsSingleObject); }
		}

		/// <summary>
		/// Return true if any web application type requests a traceroute trace for its monitors.
		/// </summary>
		public bool IsEnabledForMonitorTypeGroupTraceRoute
		{
			get { return HasMonitorTypeBitFlags(SyntheticUtility.MonitorTypeQueueBitFlagsTraceRoute); }
		}

		/// <summary>Gets a value indicating whether this instance is synthetic network type enterprise.</summary>
		/// <value><c>true</c> if this instance is synthetic network type enterprise; otherwise, <c>false</c>.</value>
		public bool IsSyntheticNetworkTypeEnterprise
		{
			// Only the two enterprise network types count. Any other value, including out-of-range
			// numbers cast from the wire, is treated as non-enterprise.
			get { return _syntheticNetworkType == AvailableSyntheticNetworkType.Enterprise_7 || _syntheticNetworkType == AvailableSyntheticNetworkType.EmulatedEnterprise_F; }
		}

		/// <summary>
		/// Gets or sets the name of the internet service provider.<br/>
		/// Optional Max 255 chars.
		/// </summary>
		/// <value>The name of the internet service provider.</value>
		[CPMember(7, Max = MaxIspNameLength)]
		public string IspName
		{
			get { return _ispName; }
			// Null is stored as an empty string. After assigning null through this setter, the
			// value reads back as "" and not null, which matters for string.Equals in the
			// comparisons. The same applies to CityName and CountryName.
			set { ConfigParameter.SetMember(ref _ispName, value ?? string.Empty, MaxIspNameLength, RandomizeIspNameKey, ConfigParameter.SetMemberOptions.None); }
		}

		/// <summary>
		/// Gets or sets the name of the city.<br/>
		/// Optional Max 255 chars.
		/// </summary>
		/// <value>The name of the city.</value>
		[CPMember(23, Max = MaxCityNameLength)]
		public string CityName
		{
			get { return _cityName; }
			set { ConfigParameter.SetMember(ref _cityName, value ?? string.Empty, MaxCityNameLength, RandomizeCityNameKey, ConfigParameter.SetMemberOptions.None); }
		}

		/// <summary>
		/// Gets or sets the name of the country.<br/>
		/// Optional Max 255 chars.
		/// </summary>
		/// <value>The name of the country.</value>
		[CPMember(24, Max = MaxCountryNameLength)]
		public string CountryName
		{
			get { return _countryName; }
			set { ConfigParameter.SetMember(ref _countryName, value ?? string.Empty, MaxCountryNameLength, RandomizeCountryNameKey, ConfigParameter.SetMemberOptions.None); }
		}

		/// <summary>
		/// Gets or sets the continent id.
		/// </summary>
		/// <value>The continent id.</value>
		[CPMember(25)]
		public byte ContinentId { get => _continentId; set => _continentId = value; }

		/// <summary>
		/// Gets or sets the latitude.
		/// </summary>
		/// <value>The latitude.</value>
		[CPMember(8)]
		public float? Latitude
		{
			get { return _latitude; }
			set { _latitude = value; }
		}

		/// <summary>
		/// Gets or sets the log server URL.<br/>
		/// Max 255 chars.
		/// </summary>
		/// <value>The log server URL.</value>
		[CPMember(10, Max = MaxUrlLength)]
		public string LogServerUrl
		{
			get { return _logServerUrl; }
			set { ConfigParameter.SetMember(ref _logServerUrl, value, MaxUrlLength, RandomizeLogServerUrlKey, ConfigParameter.SetMemberOptions.LimitLength); }
		}

		/// <summary>
		/// Gets or sets the longitude.
		/// </summary>
		/// <value>The longitude.</value>
		[CPMember(11)]
		public float? Longitude
		{
			get { return _longitude; }
			set { _longitude = value; }
		}

		/// <summary>
		/// Gets or sets the machine name.
		/// </summary>
		/// <value>The machine name.</value>
		[CPMember(27, Max = 64)]
		public string MachineName { get; set; }

		/// <summary>Gets or sets the monitor sets.</summary>
		/// <value>The monitor sets.</value>
		[CPMember(12)]
		public FeederSyntheticMonitorSet[] MonitorSets
		{
			get { return _monitorSets; }
			set { _monitorSets = value; }
		}

		/// <summary>Gets the monitor set browser.</summary>
		/// <value>The monitor set browser.</value>
		public FeederSyntheticMonitorSet MonitorSetBrowser
		{
			// Returns the first heavy set only. Later heavy sets are ignored, which matches how
			// UpdateNonSerializedMembers picks a single heavy set.
			get
			{
				FeederSyntheticMonitorSet monitorSet = null;
				if (_monitorSets != null)
				{
					foreach (var item in _monitorSets)
					{
						if (item.IsHeavy)
						{
							monitorSet = item;
							break;
						}
					}
				}

				return monitorSet;
			}
		}

		/// <summary>
		/// Gets or sets the monitor type bit flags.<br/>
		/// It is a combination of possible monitor types.<br/>
		/// If 0, all are enabled for backward compatibility, else 1 for ping, 2 for ngs, 4 for network.
		/// </summary>
		/// <value>The monitor type bit flags.</value>
		[CPMember(13)]
		public long MonitorTypeBitFlags
		{
			get { return _monitorTypeBitFlags; }
			set { _monitorTypeBitFlags = value; }
		}

		/// <summary>
		/// Gets or sets the schedule server URL.<br/>
		/// Max 255 chars.
		/// </summary>
		/// <value>The schedule server URL.</value>
		[CPMember(14, Max = MaxUrlLength)]
		public string ScheduleServerUrl
		{
			get { return _scheduleServerUrl; }
			set { ConfigParameter.SetMember(ref _scheduleServerUrl, value, MaxUrlLength, RandomizeScheduleServerUrlKey, ConfigParameter.SetMemberOptions.LimitLength); }
		}

		/// <summary>
		/// Gets or sets the server timestamp UTC.
		/// </summary>
		/// <value>The server timestamp UTC.</value>
		[CPMember(21)]
		public DateTime ServerTimestampUtc
		{
			get { return _serverTimestampUtc; }
			set { _serverTimestampUtc = value; }
		}

		/// <summary>
		/// Gets or sets the span node to server offset UTC.
		/// </summary>
		/// <value>The span node to server offset UTC.</value>
		[CPMember(15)]
		public TimeSpan SpanNodeToServerOffset
		{
			get { return _spanNodeToServerOffset; }
			set { _spanNodeToServerOffset = value; }
		}

		/// <summary>
		/// Gets or sets the synthetic location bit flags.<br/>
		/// It is a combination of possible options (see SyntheticLocationFlags enum).
		/// </summary>
		/// <value>The synthetic location bit flags.</value>
		[CPMember(16)]
		public AvailableSyntheticLocationFlags SyntheticLocationBitFlags
		{
			get { return _syntheticLocationBitFlags; }
			set { _syntheticLocationBitFlags = value; }
		}

		/// <summary>
		/// Gets or sets the synthetic location id.
		/// </summary>
		/// <value>The synthetic location id.</value>
		[CPMember(17, IsRequired = true)]
		public short SyntheticLocationId
		{
			get { return _syntheticLocationId; }
			set { _syntheticLocationId = value; }
		}

		/// <summary>
		/// Gets or sets the name of the synthetic location.<br/>
		/// Max 128 chars.
		/// </summary>
		/// <value>The name of the synthetic location.</value>
		[CPMember(18, Max = 128)]
		public string SyntheticLocationName
		{
			get { return _syntheticLocationName; }
			set { ConfigParameter.SetMember(ref _syntheticLocationName, value, 128, RandomizeSyntheticLocationNameKey, ConfigParameter.SetMemberOptions.None); }
		}

		/// <summary>
		/// Gets or sets the type of the synthetic network.
		/// </summary>
		/// <value>The type of the synthetic network.</value>
		[CPMember(19)]
		public AvailableSyntheticNetworkType SyntheticNetworkType
		{
			get { return _syntheticNetworkType; }
			set { _syntheticNetworkType = value; }
		}

		#region List application versions

		/// <summary>
		/// Gets or sets the list application versions.<br/>
		/// Optional.
		/// </summary>
		/// <value>The providers.</value>
		[CPMember(9)]
		public List<FeederAssociatedApplicationVersion> ListApplicationVersions
		{
			get { return _listApplicationVersions; }
			set { _listApplicationVersions = value; }
		}

		#endregion

		/// <summary>
		/// Gets the current version.
		/// </summary>
		/// <value>The current version.</value>
		public override byte CurrentVersion
		{
			get { return CurrentVersionValue; }
		}

		/// <summary>
		/// Gets the size of the json array for the version of this instance.
		/// </summary>
		/// <value>The size of the json array.</value>
		public virtual int JsonSize
		{
			get
			{
				byte version = Version;
				// Each branch returns the exact element count that Write(out JsonObject) produces
				// for that version, including the version element itself. There is no separate
				// size for version 12, because version 12 adds no positional element. Version 3
				// has the same size as version 2 for the same reason.
				return 16 < version ? JsonSizeV17
					: 15 < version ? JsonSizeV16
					: 14 < version ? JsonSizeV15
					: 13 < version ? JsonSizeV14
					: 12 < version ? JsonSizeV13
					: 10 < version ? JsonSizeV11
					: 9 < version ? JsonSizeV10
					: 8 < version ? JsonSizeV9
					: 7 < version ? JsonSizeV8
					: 6 < version ? JsonSizeV7
					: 5 < version ? JsonSizeV6
					: 4 < version ? JsonSizeV5
					: 3 < version ? JsonSizeV4
					: 2 < version ? JsonSizeV3
					: 1 < version ? JsonSizeV2
					: JsonSizeV1;
			}
		}

		#endregion

		#region Constructors

		/// <summary>
		/// The default constructor.
		/// </summary>
		public SyntheticNodeConfigurationData()
		{
		}

		/// <summary>
		/// The constructor with basic parameters.
		/// </summary>
		/// <param name="scheduleServerUrl">The schedule server URL.</param>
		/// <param name="logServerUrl">The log server URL.</param>
		/// <param name="captureServerUrl">The capture server URL.</param>
		public SyntheticNodeConfigurationData(string scheduleServerUrl, string logServerUrl, string captureServerUrl, string dataCenterCaptureUrl = null)
			: this(scheduleServerUrl, logServerUrl, captureServerUrl, 0, null, DateTime.MinValue, null, null, null, dataCenterCaptureUrl, null)
		{
		}

		/// <summary>
		/// The constructor with basic parameters.
		/// </summary>
		/// <param name="scheduleServerUrl">The schedule server URL.</param>
		/// <param name="logServerUrl">The log server URL.</param>
		/// <param name="captureServerUrl">The capture server URL.</param>
		/// <param name="syntheticLocationId">The synthetic location id.</param>
		/// <param name="syntheticLocation">The synthetic location.</param>
		/// <param name="serverTimestampUtc">The server timestamp UTC.</param>
		/// <param name="monitorSets">The monitor sets.</param>
		/// <param name="listApplicationVersions">The list application versions.</param>
		/// <param name="applicationTypeVersionsConfig"></param>
		/// <param name="dataCenterCaptureUrl"></param>
		/// <param name="machineName"></param>
		public SyntheticNodeConfigurationData(string scheduleServerUrl, string logServerUrl, string captureServerUrl, short syntheticLocationId, FeederSyntheticLocation syntheticLocation, DateTime serverTimestampUtc, FeederSyntheticMonitorSet[] monitorSets, List<FeederAssociatedApplicationVersion> listApplicationVersions, Dictionary<AvailableApplicationType, SyntheticNodeConfigurationApplicationTypeVersionsData> applicationTypeVersionsConfig = null, string dataCenterCaptureUrl = null, string machineName=null)
		{
			// The URL setters apply the length limit. In contrast, _syntheticLocationId and
			// several location fields below are assigned straight to the backing field and are not
			// validated.
			ScheduleServerUrl = scheduleServerUrl;
			LogServerUrl = logServerUrl;
			CaptureServerUrl = captureServerUrl;
			DataCenterCaptureServerUrl = dataCenterCaptureUrl;
			_syntheticLocationId = syntheticLocationId;

			if (syntheticLocation != null)
			{
				_asnValue = syntheticLocation.AsnValue;
				SyntheticLocationName = syntheticLocation.Name;
				BgpServerUrl = syntheticLocation.BgpServerUrl;
				// For any enterprise location the monitor type flags stay at zero. Zero means all
				// monitor types are enabled.
				if (!syntheticLocation.IsSyntheticNetworkTypeEnterpriseAny)
					_monitorTypeBitFlags = syntheticLocation.MonitorTypeBitFlags ?? 0;
				// The cores per machine value is taken raw here, so it skips the
				// CoresPerMachineLimits validation that the property setter would apply.
				_syntheticLocationBitFlags = (AvailableSyntheticLocationFlags)syntheticLocation.SyntheticLocationBitFlags;
				_latitude = syntheticLocation.GeographyCityLatitude;
				_longitude = syntheticLocation.GeographyCityLongitude;
				_coresPerMachine = syntheticLocation.CoresPerMachine;
				_syntheticNetworkType = (AvailableSyntheticNetworkType)syntheticLocation.SyntheticNetworkTypeId;
				IspName = syntheticLocation.InternetServiceProviderName;
				_cityName = syntheticLocation.GeographyCityName;
				_countryName = syntheticLocation.CountryName;
				_continentId = syntheticLocation.ContinentId;
			}
			_serverTimestampUtc = serverTimestampUtc;
			// The monitor sets array is kept by reference, while the application versions are
			// copied element by element below. Later changes to the caller's array are therefore
			// visible in this instance.
			_monitorSets = monitorSets;
			int countProviders = listApplicationVersions?.Count ?? 0;
			if (0 < countProviders)
			{
				_listApplicationVersions = new List<FeederAssociatedApplicationVersion>(countProviders);
				for (int idx = 0; idx < countProviders; idx++)
				{
					_listApplicationVersions.Add(new FeederAssociatedApplicationVersion(listApplicationVersions[idx]));
				}
			}
			// Kept by reference as well. The copy constructor is the place that deep-copies this
			// dictionary.
			_dictionaryApplicationTypeVersionsConfig = applicationTypeVersionsConfig;
			MachineName = machineName;
		}

		/// <summary>
		/// The constructor used by the cloning function.
		/// </summary>
		/// <param name="copyFrom">The copy from.</param>
		public SyntheticNodeConfigurationData(SyntheticNodeConfigurationData copyFrom)
			: base(copyFrom)
		{
			_asnValue = copyFrom._asnValue;
			_bgpServerUrl = copyFrom._bgpServerUrl;
			_captureServerUrl = copyFrom._captureServerUrl;
			_dataCenterCaptureServerUrl = copyFrom._dataCenterCaptureServerUrl;
			// This assignment is overwritten below when the source dictionary is not null. When
			// the source is null it leaves null, so the net effect is a deep copy or null.
			_dictionaryApplicationTypeVersionsConfig = copyFrom._dictionaryApplicationTypeVersionsConfig;
			_createDateUtc = copyFrom._createDateUtc;
			_indexLogServerUrlOverride = copyFrom._indexLogServerUrlOverride;
			_indexScheduleServerUrlOverride = copyFrom._indexScheduleServerUrlOverride;
			_ispName = copyFrom._ispName;
			_logServerUrl = copyFrom._logServerUrl;
			_monitorTypeBitFlags = copyFrom._monitorTypeBitFlags;
			_scheduleServerUrl = copyFrom._scheduleServerUrl;
			_spanNodeToServerOffset = copyFrom._spanNodeToServerOffset;
			_syntheticLocationBitFlags = copyFrom._syntheticLocationBitFlags;
			_syntheticLocationId = copyFrom._syntheticLocationId;
			_syntheticLocationName = copyFrom._syntheticLocationName;
			_latitude = copyFrom._latitude;
			_longitude = copyFrom._longitude;
			_coresPerMachine = copyFrom._coresPerMachine;
			_syntheticNetworkType = copyFrom._syntheticNetworkType;
			_cityName = copyFrom._cityName;
			_countryName = copyFrom._countryName;
			_continentId = copyFrom._continentId;
			MachineName = copyFrom.MachineName;
			if (copyFrom._monitorSets != null)
			{
				// A shallow array copy: the new array holds the same FeederSyntheticMonitorSet
				// instances as the source.
				_monitorSets = new FeederSyntheticMonitorSet[copyFrom._monitorSets.Length];
				copyFrom._monitorSets.CopyTo(_monitorSets, 0);
			}
			_isEnabledBrowserChrome = copyFrom._isEnabledBrowserChrome;
			_isEnabledBrowserIE = copyFrom._isEnabledBrowserIE;
			int countListApplicationVersions = copyFrom.CountListApplicationVersions;
			if (0 < countListApplicationVersions)
			{
				_listApplicationVersions = new List<FeederAssociatedApplicationVersion>(countListApplicationVersions);
				for (int idx = 0; idx < countListApplicationVersions; idx++)
				{
					_listApplicationVersions.Add(new FeederAssociatedApplicationVersion(copyFrom._listApplicationVersions[idx]));
				}
			}
			if (copyFrom._dictionaryApplicationTypeVersionsConfig != null)
			{
				_dictionaryApplicationTypeVersionsConfig = new Dictionary<AvailableApplicationType, SyntheticNodeConfigurationApplicationTypeVersionsData>();
				foreach (KeyValuePair<AvailableApplicationType, SyntheticNodeConfigurationApplicationTypeVersionsData> kvPair in copyFrom._dictionaryApplicationTypeVersionsConfig)
				{
					_dictionaryApplicationTypeVersionsConfig[kvPair.Key] = new SyntheticNodeConfigurationApplicationTypeVersionsData(kvPair.Value);
				}
			}
		}

		#endregion

		#region Static methods / member

		/// <summary>
		/// Gets the version parameters.
		/// </summary>
		/// <param name="version">The version.</param>
		/// <param name="parameters">The parameters.</param>
		/// <returns></returns>
		public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
		{
			// Produces a parameter set that makes Randomize emit the given version. The key is
			// RandomizeVersionKey, which Randomize reads first.
			return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
		}

		/// <summary>
		/// These must equal the number of elements Write(out JsonObject) emits per version.
		/// Read(JsonObject) validates the array against them. For example, version 7 gives 3 base
		/// elements, plus location id and name (5), plus two flag fields (7), plus the timestamp
		/// (8), plus the capture URL (9), plus latitude and longitude (11).
		/// </summary>
		private const int JsonSizeV1 = 3;
		private const int JsonSizeV2 = 5;
		private const int JsonSizeV3 = 5;
		private const int JsonSizeV4 = 7;
		private const int JsonSizeV5 = 8;
		private const int JsonSizeV6 = 9;
		private const int JsonSizeV7 = 11;
		private const int JsonSizeV8 = 14;
		private const int JsonSizeV9 = 15;
		private const int JsonSizeV10 = 16;
		private const int JsonSizeV11 = 17;
		private const int JsonSizeV13 = 18;
		private const int JsonSizeV14 = 19;
		private const int JsonSizeV15 = 22;
		private const int JsonSizeV16 = 23;
		private const int JsonSizeV17 = 24;

		#endregion

		#region Constants

		/// <summary>
		/// Gets the current version value.
		/// </summary>
		/// <value>The current version value.</value>
		public const byte CurrentVersionValue = 17;

		/// <summary>Gets the maximum cores per machine.</summary>
		/// <value>The maximum cores per machine.</value>
		private const int MaxCoresPerMachine = 8;

		/// <summary>Gets the maximum cores per machine.</summary>
		/// <value>The maximum cores per machine.</value>
		private const int MaxCoresPerMachineEnterprise = 16;

		/// <summary>Gets the maximum version for json array.</summary>
		/// <value>The maximum version for json array.</value>
		public const byte MaxVersionForJsonArray = 17;

		/// <summary>The max URL length.</summary>
		private const int MaxUrlLength = 255;

		/// <summary>The max City name length.</summary>
		private const int MaxCityNameLength = 255;

		/// <summary>The max contry name length.</summary>
		private const int MaxCountryNameLength = 255;

		/// <summary>The max ISP name length.</summary>
		private const int MaxIspNameLength = 255;

		#endregion

		#region Json

		#region Json Constants

		/// <summary>
		/// These keys are the field identity in the BSON form used from version 12. They match the
		/// CPMember numbers on the properties. Changing or reusing a value breaks reading of data
		/// already stored.
		/// </summary>
		private const byte ByteKeyAsnValue = 1;
		private const byte ByteKeyCaptureServerUrl = 2;
		private const byte ByteKeyCoresPerMachine = 3;
		private const byte ByteKeyCreateDateUtc = 4;
		private const byte ByteKeyIndexLogServerUrlOverride = 5;
		private const byte ByteKeyIndexScheduleServerUrlOverride = 6;
		private const byte ByteKeyIspName = 7;
		private const byte ByteKeyLatitude =8;
		private const byte ByteKeyListApplicationVersions = 9;
		private const byte ByteKeyLogServerUrl = 10;
		private const byte ByteKeyLongitude = 11;
		private const byte ByteKeyMonitorSets = 12;
		private const byte ByteKeyMonitorTypeBitFlags = 13;
		private const byte ByteKeyScheduleServerUrl = 14;
		private const byte ByteKeySpanNodeToServerOffset = 15;
		private const byte ByteKeySyntheticLocationBitFlags = 16;
		private const byte ByteKeySyntheticLocationId = 17;
		private const byte ByteKeySyntheticLocationName = 18;
		private const byte ByteKeySyntheticNetworkType = 19;
		private const byte ByteKeyDictionaryApplicationTypeVersionsConfig = 20;
		private const byte ByteKeyServerTimestampUtc = 21;
		private const byte ByteKeyBgpServerUrl = 22;
		private const byte ByteKeyCityName = 23;
		private const byte ByteKeyCountryName = 24;
		private const byte ByteKeyContinentId = 25;
		private const byte ByteKeyDataCenterCaptureServerUrl = 26;
		private const byte ByteKeyMachineName = 27;
		#endregion

		/// <summary>
		/// <see cref="IJsonReader.Read(IDictionary{string, JsonObject})" />.
		/// </summary>
		/// <param name="reader">The reader.</param>
		public void Read(IDictionary<byte, JsonObject> reader)
		{
			_isJsonSerialization = true;
			JsonByteDeserializer d = new JsonByteDeserializer(reader);
			// Every field is read from its own key, so the order here does not matter. A missing
			// key is left to the deserializer's default for that call.
			_asnValue = d.GetIntNullable(ByteKeyAsnValue);
			_bgpServerUrl = d.GetString(ByteKeyBgpServerUrl);
			_captureServerUrl = d.GetString(ByteKeyCaptureServerUrl);
			_dataCenterCaptureServerUrl = d.GetString(ByteKeyDataCenterCaptureServerUrl);
			// Assigned raw, so no CoresPerMachineLimits validation is applied on this path.
			// UpdateNonSerializedMembers is also not called here, so the browser flags are left as
			// they were.
			_coresPerMachine = d.GetByte(ByteKeyCoresPerMachine);
			_createDateUtc = d.GetDateTime(ByteKeyCreateDateUtc);
			_indexLogServerUrlOverride = d.GetByte(ByteKeyIndexLogServerUrlOverride);
			_indexScheduleServerUrlOverride = d.GetByte(ByteKeyIndexScheduleServerUrlOverride);
			_ispName = d.GetString(ByteKeyIspName);
			_cityName = d.GetString(ByteKeyCityName);
			_countryName = d.GetString(ByteKeyCountryName);
			_continentId = d.GetByte(ByteKeyContinentId);
			_latitude = d.GetFloatNullable(ByteKeyLatitude);
			// The BGP URL, ISP, city and country are read into the fields directly, without the
			// setters, so their length limits and the null to empty-string mapping are not
			// applied.
			d.GetListWithObjects(ByteKeyListApplicationVersions, out _listApplicationVersions, null, null, true);
			_logServerUrl = d.GetString(ByteKeyLogServerUrl);
			_longitude = d.GetFloatNullable(ByteKeyLongitude);
			MachineName = d.GetString(ByteKeyMachineName);
			d.GetArrayWithObjects(ByteKeyMonitorSets, out _monitorSets);
			_monitorTypeBitFlags = d.GetLong(ByteKeyMonitorTypeBitFlags);
			_scheduleServerUrl = d.GetString(ByteKeyScheduleServerUrl);
			_spanNodeToServerOffset = d.GetTimeSpan(ByteKeySpanNodeToServerOffset);
			_syntheticLocationBitFlags = (AvailableSyntheticLocationFlags)d.GetLong(ByteKeySyntheticLocationBitFlags);
			_syntheticLocationId = d.GetShort(ByteKeySyntheticLocationId);
			_syntheticLocationName = d.GetString(ByteKeySyntheticLocationName);
			_syntheticNetworkType = (AvailableSyntheticNetworkType)d.GetByte(ByteKeySyntheticNetworkType);
			_serverTimestampUtc = d.GetDateTime(ByteKeyServerTimestampUtc);
			// The dictionary travels with short keys. Each key is cast through byte to the enum
			// type, so the same truncation applies as in
			// DictionaryApplicationTypeVersionsConfigProto.
			d.GetDictionaryWithObjects(ByteKeyDictionaryApplicationTypeVersionsConfig, out Dictionary<Int16, SyntheticNodeConfigurationApplicationTypeVersionsData> d1, true);
			if (d1 != null)
			{
				_dictionaryApplicationTypeVersionsConfig = new Dictionary<AvailableApplicationType, SyntheticNodeConfigurationApplicationTypeVersionsData>();
				foreach (var item in d1)
				{
					_dictionaryApplicationTypeVersionsConfig[(AvailableApplicationType)(byte)item.Key] = item.Value;
				}
			}
			else
			{
				_dictionaryApplicationTypeVersionsConfig = null;
			}
		}

		/// <summary>
		/// <see cref="IJsonWriter.Add(IDictionary{string, JsonObject})" />.
		/// </summary>
		/// <param name="writer">The writer.</param>
		public void Write(IDictionary<byte, JsonObject> writer)
		{
			// Every field is added under its own byte key, so adding a new field only needs a new
			// key. Reordering these calls does not change how the data is read back.
			new JsonSerializationByteBuilder(writer)
				.AddEntry(ByteKeyAsnValue, _asnValue)
				.AddEntry(ByteKeyBgpServerUrl, _bgpServerUrl)
				.AddEntry(ByteKeyCaptureServerUrl, _captureServerUrl)
				.AddEntry(ByteKeyDataCenterCaptureServerUrl, _dataCenterCaptureServerUrl)
				.AddEntry(ByteKeyCoresPerMachine, _coresPerMachine)
				.AddEntry(ByteKeyCreateDateUtc, _createDateUtc)
				.AddEntry(ByteKeyIndexLogServerUrlOverride, _indexLogServerUrlOverride)
				.AddEntry(ByteKeyIndexScheduleServerUrlOverride, _indexScheduleServerUrlOverride)
				.AddEntry(ByteKeyIspName, _ispName)
				.AddEntry(ByteKeyLatitude, _latitude)
				.AddEntry(ByteKeyListApplicationVersions, _listApplicationVersions)
				.AddEntry(ByteKeyLogServerUrl, _logServerUrl)
				.AddEntry(ByteKeyLongitude, _longitude)
				.AddEntry(ByteKeyMachineName, MachineName)
				.AddEntry(ByteKeyMonitorSets, _monitorSets)
				.AddEntry(ByteKeyMonitorTypeBitFlags, _monitorTypeBitFlags)
				.AddEntry(ByteKeyScheduleServerUrl, _scheduleServerUrl)
				.AddEntry(ByteKeySpanNodeToServerOffset, _spanNodeToServerOffset)
				.AddEntry(ByteKeySyntheticLocationBitFlags, (long)_syntheticLocationBitFlags)
				.AddEntry(ByteKeySyntheticLocationId, _syntheticLocationId)
				.AddEntry(ByteKeySyntheticLocationName, _syntheticLocationName)
				.AddEntry(ByteKeySyntheticNetworkType, (long)_syntheticNetworkType)
				.AddEntryAsList(ByteKeyDictionaryApplicationTypeVersionsConfig, _dictionaryApplicationTypeVersionsConfig)
				.AddEntry(ByteKeyServerTimestampUtc, _serverTimestampUtc)
				.AddEntry(ByteKeyCityName, _cityName)
				.AddEntry(ByteKeyCountryName, _countryName)
				.AddEntry(ByteKeyContinentId, _continentId)
				;
		}

		/// <summary>
		/// <see cref="IJsonReader.Read(JsonObject)" />.
		/// </summary>
		/// <param name="reader">The reader.</param>
		public void Read(JsonObject reader)
		{
			_isJsonSerialization = true;
			// Checks the minimum size first, so the version can be read safely. It is then checked
			// again against the size that version requires.
			reader.ValidateArray(JsonSizeV1);
			IList<JsonObject> jsons = reader.ArrayObject;
			int jsonIndex = 0;
			// Version comes from the first array element and selects the whole layout. Positions
			// after this one shift by version, so jsonIndex must be advanced exactly as Write
			// appends.
			Version = (byte)jsons[jsonIndex++].IntegerObject;
			byte version = Version;
			reader.ValidateArray(JsonSize);
			ScheduleServerUrl = jsons[jsonIndex++].StringObject;
			LogServerUrl = jsons[jsonIndex++].StringObject;
			// Set to Default Values
			_asnValue = default;
			_monitorTypeBitFlags = 0;
			_serverTimestampUtc = DateTime.MinValue;
			_spanNodeToServerOffset = TimeSpan.Zero;
			_syntheticLocationBitFlags = 0;
			_syntheticLocationId = 0;
			_syntheticLocationName = null;
			_bgpServerUrl = null;
			_captureServerUrl = null;
			_latitude = default;
			_longitude = default;
			_coresPerMachine = 0;
			_monitorSets = null;
			_syntheticNetworkType = 0;
			_listApplicationVersions = null;
			_dictionaryApplicationTypeVersionsConfig = null;
			_cityName = null;
			_countryName = null;
			_continentId = 0;
			if (1 < version)
			{
				_syntheticLocationId = (short)jsons[jsonIndex++].IntegerObject;
				SyntheticLocationName = jsons[jsonIndex++].StringObject;
				// There is no branch for version 3. The create date and span offset that the
				// binary form carries are never part of the JSON array, which is why Equals skips
				// them for JSON-loaded instances.
				if (3 < version)
				{
					_monitorTypeBitFlags = jsons[jsonIndex++].IntegerObject;
					_syntheticLocationBitFlags = (AvailableSyntheticLocationFlags)jsons[jsonIndex++].IntegerObject;
					if (4 < version)
					{
						_serverTimestampUtc = jsons[jsonIndex++].DateTimeObject;
						if (5 < version)
						{
							CaptureServerUrl = jsons[jsonIndex++].StringObject;
							if (6 < version)
							{
								var jsonLatitude = jsons[jsonIndex++];
								// A JSON null leaves the coordinate as null. Write emits null for
								// both coordinates unless both are set, so a single coordinate
								// never survives a round trip.
								if (jsonLatitude.IsFloat) _latitude = (float)jsonLatitude.FloatObject;
								var jsonLongitude = jsons[jsonIndex++];
								if (jsonLongitude.IsFloat) _longitude = (float)jsonLongitude.FloatObject;
								if (7 < version)
								{
									CoresPerMachine = (byte)jsons[jsonIndex++].IntegerObject;
									var jsonMonitorSets = jsons[jsonIndex++];
									if (jsonMonitorSets.IsArray)
									{
										List<FeederSyntheticMonitorSet> tmp = null;
										JsonObject.ConvertJsonObjectToList(jsonMonitorSets, ref tmp);
										if (tmp != null) _monitorSets = tmp.ToArray();
									}
									var jsonAsnValue = jsons[jsonIndex++];
									if (jsonAsnValue.IsInteger) _asnValue = (int)jsonAsnValue.IntegerObject;
									if (8 < version)
									{
										_syntheticNetworkType = (AvailableSyntheticNetworkType)jsons[jsonIndex++].IntegerObject;
										if (9 < version)
										{
											var jsonApplVersions = jsons[jsonIndex++];
											if (jsonApplVersions.IsArray)
											{
												JsonObject.ConvertJsonObjectToList(jsonApplVersions, ref _listApplicationVersions);
											}
											if (10 < version)
											{
												var jsonIspName = jsons[jsonIndex++];
												if (jsonIspName.IsString) _ispName = jsonIspName.StringObject;
												// The element for version 12 is the type-versions
												// dictionary. Version 11 has none, so its size is
												// one less than version 13.
												if (12 < version)
												{
													var jsonDictionaryApplicationTypeVersionsConfig = jsons[jsonIndex++];
													if (jsonDictionaryApplicationTypeVersionsConfig.IsDictionary)
													{
														IDictionary<string, JsonObject> jsonDictionaryApplicationTypeVersionsConfigObjects = jsonDictionaryApplicationTypeVersionsConfig.DictionaryObject;
														_dictionaryApplicationTypeVersionsConfig = new Dictionary<AvailableApplicationType, SyntheticNodeConfigurationApplicationTypeVersionsData>();
														SyntheticNodeConfigurationApplicationTypeVersionsData value = null;
														foreach (KeyValuePair<string, JsonObject> item in jsonDictionaryApplicationTypeVersionsConfigObjects)
														{
															short key;
															// Keys that are not numbers are skipped, not
															// rejected, so malformed entries drop out silently.
															if (!Int16.TryParse(item.Key, out key)) continue;
															// value is passed by reference and shared across
															// iterations. A null result keeps its previous
															// content, and the null check then passes, so a
															// stale object from an earlier key can be stored
															// under this key. This depends on how
															// ConvertJsonObjectToObject handles the reference.
															JsonObject.ConvertJsonObjectToObject(item.Value, ref value, true);
															if (value != null) _dictionaryApplicationTypeVersionsConfig[(AvailableApplicationType)(byte)key] = value;
														}
													}
													if (13 < version)
													{
														BgpServerUrl = jsons[jsonIndex++].StringObject;
														if (14 < version)
														{
															_cityName = jsons[jsonIndex++].StringObject;
															_countryName = jsons[jsonIndex++].StringObject;
															_continentId = (byte)jsons[jsonIndex++].IntegerObject;
															if (15 < version)
															{
																// Assigned directly, not through the setter, so the
																// 255-character limit is not applied on this path.
																// The BGP URL above uses the setter and is limited.
																_dataCenterCaptureServerUrl = jsons[jsonIndex++].StringObject;
																if (16 < version)
																	MachineName = jsons[jsonIndex++].StringObject;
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
			UpdateNonSerializedMembers();
		}

		/// <summary>
		/// Writes the specified writer.
		/// </summary>
		/// <param name="writer">The writer.</param>
		public void Write(out JsonObject writer)
		{
			// The capacity is the exact size for this version. The appends below must total
			// JsonSize, or Read(JsonObject) rejects the array.
			List<JsonObject> jsons = new List<JsonObject>(JsonSize);
			byte version = Version;
			jsons.Add(new JsonObject(version));
			jsons.Add(new JsonObject(_scheduleServerUrl));
			jsons.Add(new JsonObject(_logServerUrl));
			if (1 < version)
			{
				jsons.Add(new JsonObject(_syntheticLocationId));
				jsons.Add(new JsonObject(_syntheticLocationName));
				if (3 < version)
				{
					jsons.Add(new JsonObject(_monitorTypeBitFlags));
					jsons.Add(new JsonObject((long)_syntheticLocationBitFlags));
					if (4 < version)
					{
						jsons.Add(new JsonObject(_serverTimestampUtc));
						if (5 < version)
						{
							jsons.Add(new JsonObject(_captureServerUrl));
							if (6 < version)
							{
								// Both coordinates are written, or neither is. A lone latitude or
								// longitude is dropped to keep the pair consistent.
								if (_latitude.HasValue && _longitude.HasValue)
								{
									jsons.Add(new JsonObject(_latitude.Value));
									jsons.Add(new JsonObject(_longitude.Value));
								}
								else
								{
									jsons.Add(JsonObject.Null);
									jsons.Add(JsonObject.Null);
								}
								if (7 < version)
								{
									jsons.Add(new JsonObject(_coresPerMachine));
									if (_monitorSets != null)
										jsons.Add(JsonObject.ConvertArrayToJsonObject(_monitorSets));
									else
										jsons.Add(JsonObject.Null);
									jsons.Add(_asnValue.HasValue ? new JsonObject(_asnValue.Value) : JsonObject.Null);
									if (8 < version)
									{
										jsons.Add(new JsonObject((byte)_syntheticNetworkType));
										if (9 < version)
										{
											jsons.Add(JsonObject.ConvertListToJsonObject(_listApplicationVersions));
											if (10 < version)
											{
												jsons.Add(new JsonObject(_ispName));
												if (12 < version)
												{
													// Both an empty dictionary and a null dictionary are
													// written as JSON null, so an empty dictionary reads
													// back as null. EqualsApplicationTypeVersionsConfig
													// treats null and empty as equal.
													if (0 < (_dictionaryApplicationTypeVersionsConfig?.Count ?? 0))
													{
														Dictionary<string, JsonObject> dict = new Dictionary<string, JsonObject>();
														foreach (KeyValuePair<AvailableApplicationType, SyntheticNodeConfigurationApplicationTypeVersionsData> item in _dictionaryApplicationTypeVersionsConfig)
														{
															SyntheticNodeConfigurationApplicationTypeVersionsData innerObject = item.Value;
															if (innerObject != null)
																dict[((byte)item.Key).ToString()] = JsonObject.ConvertObjectToJsonObject(innerObject);
														}
														jsons.Add(new JsonObject(dict));
													}
													else
													{
														jsons.Add(JsonObject.Null);
													}
													if (13 < version)
													{
														jsons.Add(new JsonObject(_bgpServerUrl));
														if (14 < version)
														{
															jsons.Add(new JsonObject(_cityName));
															jsons.Add(new JsonObject(_countryName));
															jsons.Add(new JsonObject(_continentId));
															if (15 < version)
															{
																jsons.Add(new JsonObject(_dataCenterCaptureServerUrl));
																if (16 < version)
																{
																	jsons.Add(new JsonObject(MachineName));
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
			writer = new JsonObject(jsons);
		}

		#endregion

		/// <summary>
		/// Return the string for monitor table header.
		/// </summary>
		/// <param name="format">The format.</param>
		/// <returns></returns>
		public override string GetMonitorHeader(MonitorFormat format)
		{
			HtmlWriter writer = new HtmlWriter();
			writer.Table()
				.Tr()
				.Th("Create-Date (UTC)")
				.Th("Synthetic-Location<br/>ID")
				.Th("Synthetic-Location<br/>Name")
				.Th("Monitor-Type-Bit-Flags")
				.Th("Synthetic-Location-Bit-Flags")
				.Th("Log-Server<br/>Index - URL")
				.Th("Schedule-Server<br/>Index - URL")
				.Th("Capture-Server<br/>URL")
				.Th("Data-Center-Capture-Server<br/>URL")
				.Th("BGP-Server<br/>URL")
				.Th("Span-Node-To-Server-Offset")
				.Th("Latitude")
				.Th("Longitude")
				.Th("Cores-per-Machine")
				.Th("Monitor-Sets")
				.Th("ASN-Value")
				.Th("Synthetic-Network-Type")
				.Th("Application-Version")
				.Th("ISP-Name")
				.Th("City-Name")
				.Th("Country-Name")
				.Th("Continent-Id")
				.Th("Application-Type-Versions<br/>Configuration")
				.TrEnd();

			return writer.ToString();
		}

		/// <summary>
		/// Return the string for monitor table content.
		/// </summary>
		/// <param name="format">The format.</param>
		/// <returns></returns>
		public override string GetMonitorContent(MonitorFormat format)
		{
			HtmlWriter writer = new HtmlWriter();
			writer.Tr()
				.Td(!_createDateUtc.Equals(DateTime.MinValue) ? HtmlUtility.Nobr(DateTimeUtility.GetString(_createDateUtc, DateTimeUtility.Format.Json)) : "&nbsp;")
				.Td(0 < _syntheticLocationId ? _syntheticLocationId.ToString(CultureInfo.InvariantCulture) : "&nbsp;")
				.Td(HtmlUtility.Nobr(_syntheticLocationName) ?? "&nbsp;")
				.Td(0 < _monitorTypeBitFlags ? HtmlUtility.Nobr(SyntheticUtility.GetMonitorTypeBitFlagsString(_monitorTypeBitFlags)) : "ALL")
				.Td(HtmlUtility.Nobr(EnumerationUtility.GetBitFlagsString<AvailableSyntheticLocationFlags>((long)_syntheticLocationBitFlags, false, true)))
				.Td(!string.IsNullOrEmpty(_logServerUrl) ? HtmlUtility.Nobr(string.Format(CultureInfo.InvariantCulture, "{0} - {1}", _indexLogServerUrlOverride, _logServerUrl)) : "&nbsp;")
				.Td(!string.IsNullOrEmpty(_scheduleServerUrl) ? HtmlUtility.Nobr(string.Format(CultureInfo.InvariantCulture, "{0} - {1}", _indexScheduleServerUrlOverride, _scheduleServerUrl)) : "&nbsp;")
				.Td(!string.IsNullOrEmpty(_captureServerUrl) ? _captureServerUrl : "&nbsp;")
				.Td(!string.IsNullOrEmpty(_dataCenterCaptureServerUrl) ? _dataCenterCaptureServerUrl : "&nbsp;")
				.Td(!string.IsNullOrEmpty(_bgpServerUrl) ? _bgpServerUrl : "&nbsp;")
				.Td(!_spanNodeToServerOffset.Equals(TimeSpan.Zero) ? HtmlUtility.Nobr(TimeSpanUtility.GetString(_spanNodeToServerOffset, TimeSpanUtility.Format.Long)) : "&nbsp;")
				.Td(_latitude.HasValue ? _latitude.Value.ToString("f3", CultureInfo.InvariantCulture) : "&nbsp;")
				.Td(_longitude.HasValue ? _longitude.Value.ToString("f3", CultureInfo.InvariantCulture) : "&nbsp;")
				.Td(0 < _coresPerMachine ? _coresPerMachine.ToString("n0", CultureInfo.InvariantCulture) : "&nbsp;")
				.Td();
			// The monitor sets are rendered as a nested pivoted table inside this one cell. The
			// cell is opened by the empty Td call above and closed by TdEnd below.
			if (_monitorSets != null)
			{
				writer.Append(MonitorQuerySingleton.GetMonitorHeaderContentFooterPivoted(format, _monitorSets));
			}
			else
			{
				writer.Space();
			}

			writer.TdEnd()
				.Td(_asnValue.HasValue ? _asnValue.Value.ToString(CultureInfo.InvariantCulture) : "&nbsp;")
				.Td(_syntheticNetworkType)
				.Td()
				;

			if (0 < CountListApplicationVersions)
			{
				writer.Append(MonitorQuerySingleton.GetMonitorHeaderContentFooterPivoted(format, _listApplicationVersions));
			}
			else
			{
				writer.Space();
			}

			writer
				.TdEnd()
				.Td(_ispName ?? "&nbsp;")
				.Td(_cityName ?? "&nbsp;")
				.Td(_countryName ?? "&nbsp;")
				.Td(_continentId > 0 ? ContinentName : "&nbsp;")
				.Td();
			if (0 < (_dictionaryApplicationTypeVersionsConfig?.Count ?? 0))
			{
				writer.Table()
					.Tr().Th("Application-Type").Th("Configuration").TrEnd();
				foreach (KeyValuePair<AvailableApplicationType, SyntheticNodeConfigurationApplicationTypeVersionsData> item in _dictionaryApplicationTypeVersionsConfig)
				{
					if (item.Value != null)
						writer.Tr().Td(item.Key).Td(MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, item.Value)).TrEnd();
				}
				writer.TableEnd();
			}
			else
			{
				writer.Space();
			}
			writer.TdEnd();
			writer.TrEnd();
			return writer.ToString();
		}

		#region IEquatable

		/// <summary>
		/// Returns true if both instances are equivalent, except the server timestamp which is not taken in account.
		/// </summary>
		/// <param name="other">The other.</param>
		/// <returns></returns>
		public bool Equals(SyntheticNodeConfigurationData other)
		{
			// Compares every field except the server timestamp, which is passed as false to
			// EqualsForAgentSerialization.
			return Equals(other, false);
		}

		/// <summary>
		/// Determines whether the specified <see cref="object" /> is equal to this instance.
		/// </summary>
		/// <param name="other">The <see cref="SyntheticNodeConfigurationData" /> to compare with this instance.</param>
		/// <param name="onlyCheckUrlsAndLocation">if set to <c>true</c> [only check urls and location].</param>
		/// <returns>
		///   <c>true</c> if the specified <see cref="object" /> is equal to this instance; otherwise, <c>false</c>.
		/// </returns>
		public bool Equals(SyntheticNodeConfigurationData other, bool onlyCheckUrlsAndLocation)
		{
			// json cannot equal you other
			bool isJsonReadWrite = (11 < Version || 11 < other.Version);
			bool isJson = _isJsonSerialization || other._isJsonSerialization;
			// When onlyCheckUrlsAndLocation is true, the base comparison and the create date,
			// index and offset checks are all bypassed, and only EqualsForAgentSerialization
			// decides the result.
			bool ret = (onlyCheckUrlsAndLocation || ((isJsonReadWrite && !isJson) || base.Equals(other)) && (isJson || _createDateUtc.Equals(other._createDateUtc)
				&& _indexLogServerUrlOverride.Equals(other._indexLogServerUrlOverride)
				&& _indexScheduleServerUrlOverride.Equals(other._indexScheduleServerUrlOverride)
				&& _spanNodeToServerOffset.Equals(other._spanNodeToServerOffset)))
				&& EqualsForAgentSerialization(other, false);
			return ret;
		}

		/// <summary>
		/// Equalses for agent serialization.
		/// </summary>
		/// <param name="other">The other.</param>
		/// <param name="assertServerTimestampUtc"></param>
		/// <returns></returns>
		public bool EqualsForAgentSerialization(SyntheticNodeConfigurationData other, bool assertServerTimestampUtc)
		{
			bool ret = string.Equals(_scheduleServerUrl, other._scheduleServerUrl)
									 && string.Equals(_logServerUrl, other._logServerUrl)
									 && string.Equals(_captureServerUrl, other._captureServerUrl)
									 && string.Equals(_dataCenterCaptureServerUrl, other._dataCenterCaptureServerUrl)
									 && string.Equals(_bgpServerUrl, other._bgpServerUrl)
									 && _syntheticLocationId.Equals(other._syntheticLocationId)
									 && string.Equals(_syntheticLocationName, other._syntheticLocationName)
									 && (!assertServerTimestampUtc || _serverTimestampUtc.Equals(other._serverTimestampUtc))
									 && _monitorTypeBitFlags.Equals(other._monitorTypeBitFlags)
									 && _syntheticLocationBitFlags.Equals(other._syntheticLocationBitFlags)
									 && (ObjectUtility.Equals(_latitude, other._latitude) || (Math.Abs(_latitude.GetValueOrDefault() - other._latitude.GetValueOrDefault()) <= 0.00015f))
									 && (ObjectUtility.Equals(_longitude, other._longitude) || (Math.Abs(_longitude.GetValueOrDefault() - other._longitude.GetValueOrDefault()) <= 0.00015f))
									 && ObjectUtility.Equals(_asnValue, other._asnValue)
									 && EqualsMonitorSets(other, false)
									 && CountListApplicationVersions == other.CountListApplicationVersions
									 && string.Equals(_ispName, other._ispName)
									 && string.Equals(_cityName, other._cityName)
									 && string.Equals(_countryName, other._countryName)
									 && _continentId == other._continentId
									 && EqualsApplicationTypeVersionsConfig(other)
									 && string.Equals(MachineName, other.MachineName);
			if (ret)
			{
				int countListApplicationVersion = CountListApplicationVersions;
				for (int idx = 0; idx < countListApplicationVersion; idx++)
				{
					// The lists are compared by position, so the same entries in a different order
					// count as different.
					ret = _listApplicationVersions[idx].Equals(other._listApplicationVersions[idx]);
					if (!ret)
						break;
				}
			}

			return ret;
		}

		/// <summary>
		/// Equalses the monitor sets.
		/// </summary>
		/// <param name="other">The other.</param>
		/// <param name="checkVitalFieldsOnly">if set to <c>true</c> [check vital fields only].</param>
		/// <returns></returns>
		public bool EqualsMonitorSets(SyntheticNodeConfigurationData other, bool checkVitalFieldsOnly)
		{
			bool ret = _coresPerMachine.Equals(other._coresPerMachine)
					   && _syntheticNetworkType.Equals(other._syntheticNetworkType)
					   && CountMonitorSets.Equals(other.CountMonitorSets);
			byte count = CountMonitorSets;
			if (ret && 0 < count)
			{
				for (byte idx = 0; idx < count; idx++)
				{
					if (checkVitalFieldsOnly)
						ret = _monitorSets[idx].EqualsVitalFields(other._monitorSets[idx]);
					else
						ret = _monitorSets[idx].Equals(other._monitorSets[idx]);
					if (!ret)
						break;
				}
			}

			return ret;
		}

		/// <summary>
		/// Compares the application type versions configurations.
		/// </summary>
		/// <param name="other">The other.</param>
		/// <returns></returns>
		public bool EqualsApplicationTypeVersionsConfig(SyntheticNodeConfigurationData other)
		{
			// A null dictionary and an empty one both count as zero, so they compare as equal. Key
			// order does not matter, but a null value on this side would throw in
			// item.Value.Equals.
			int count = _dictionaryApplicationTypeVersionsConfig?.Count ?? 0;
			bool ret = count.Equals(other._dictionaryApplicationTypeVersionsConfig?.Count ?? 0);
			if (ret && 0 < count)
			{
				foreach (KeyValuePair<AvailableApplicationType, SyntheticNodeConfigurationApplicationTypeVersionsData> item in _dictionaryApplicationTypeVersionsConfig)
				{
					if (other._dictionaryApplicationTypeVersionsConfig.TryGetValue(item.Key, out SyntheticNodeConfigurationApplicationTypeVersionsData other1) && item.Value.Equals(other1))
						continue;
					ret = false;
					break;
				}
			}

			return ret;
		}

		/// <summary>
		/// Equalses the URLS synthetic location and index overrides.
		/// </summary>
		/// <param name="other">The other.</param>
		/// <returns></returns>
		public bool EqualsUrlsSyntheticLocationAndIndexOverrides(SyntheticNodeConfigurationData other)
		{
			// Unlike EqualsForAgentSerialization, the coordinates here must match exactly, with no
			// tolerance. The ISP, city, country, continent, machine name and application versions
			// are not compared.
			bool ret = _indexLogServerUrlOverride.Equals(other._indexLogServerUrlOverride)
					   && _indexScheduleServerUrlOverride.Equals(other._indexScheduleServerUrlOverride)
					   && string.Equals(_scheduleServerUrl, other._scheduleServerUrl)
					   && string.Equals(_logServerUrl, other._logServerUrl)
					   && string.Equals(_captureServerUrl, other._captureServerUrl)
					   && string.Equals(_dataCenterCaptureServerUrl, other._dataCenterCaptureServerUrl)
					   && string.Equals(_bgpServerUrl, other._bgpServerUrl)
					   && _syntheticLocationId.Equals(other._syntheticLocationId)
					   && string.Equals(_syntheticLocationName, other._syntheticLocationName)
					   && _monitorTypeBitFlags.Equals(other._monitorTypeBitFlags)
					   && _syntheticLocationBitFlags.Equals(other._syntheticLocationBitFlags)
					   && ObjectUtility.Equals(_latitude, other._latitude)
					   && ObjectUtility.Equals(_longitude, other._longitude)
					   && ObjectUtility.Equals(_asnValue, other._asnValue)
					   && EqualsMonitorSets(other, false)
					   && EqualsApplicationTypeVersionsConfig(other)
				;

			return ret;
		}
		#endregion

		/// <summary>
		/// Clears this instance.
		/// </summary>
		public void Clear()
		{
			_asnValue = null;
			_bgpServerUrl = null;
			_captureServerUrl = null;
			_dataCenterCaptureServerUrl = null;
			_dictionaryApplicationTypeVersionsConfig = null;
			_coresPerMachine = 0;
			_createDateUtc = DateTime.MinValue;
			// The city, country and ISP are reset to empty strings, not null. A cleared instance
			// therefore differs from a new one under string.Equals.
			_cityName = string.Empty;
			_countryName = string.Empty;
			_continentId = 0;
			_indexLogServerUrlOverride = 0;
			_indexScheduleServerUrlOverride = 0;
			_ispName = string.Empty;
			_latitude = default(float?);
			_logServerUrl = null;
			_longitude = default(float?);
			_listApplicationVersions = null;
			// The version and base-class state are left untouched, so a cleared instance still
			// serializes with its previous version.
			MachineName = null;
			_monitorSets = null;
			_monitorTypeBitFlags = 0;
			_scheduleServerUrl = null;
			_serverTimestampUtc = DateTime.MinValue;
			_spanNodeToServerOffset = TimeSpan.Zero;
			_syntheticLocationBitFlags = 0;
			_syntheticLocationId = 0;
			_syntheticLocationName = null;
			_syntheticNetworkType = 0;
			_isEnabledBrowserChrome = false;
			_isEnabledBrowserIE = false;
		}

		/// <summary>
		/// Determines [is enabled for monitor type].
		/// </summary>
		/// <param name="monitorType">Type of the monitor.</param>
		/// <returns></returns>
		public bool HasMonitorTypeBitFlag(AvailableMonitorType monitorType)
		{
			// A zero flag value means the node runs every monitor type, so any type is reported as
			// enabled.
			return _monitorTypeBitFlags == 0 || SyntheticUtility.HasMonitorType(_monitorTypeBitFlags, monitorType);
		}

		/// <summary>
		/// Determines [is enabled for targeted monitor type].
		/// </summary>
		/// <param name="monitorTypeBitFlagsTargeted">The monitor type bit flags for the targeted account(s).</param>
		/// <returns></returns>
		public bool HasMonitorTypeBitFlags(long monitorTypeBitFlagsTargeted)
		{
			// Same zero rule as HasMonitorTypeBitFlag: an unset flag value matches every target.
			return _monitorTypeBitFlags == 0 || SyntheticUtility.AreAnyMonitorTypeBitFlagsTargeted(monitorTypeBitFlagsTargeted, _monitorTypeBitFlags);
		}

		/// <summary>
		/// Finds the application type versions configuration.
		/// </summary>
		/// <param name="applicationType">Type of the application.</param>
		/// <returns></returns>
		public SyntheticNodeConfigurationApplicationTypeVersionsData FindApplicationTypeVersionsConfig(AvailableApplicationType applicationType)
		{
			SyntheticNodeConfigurationApplicationTypeVersionsData ret = null;
			// A null dictionary or a missing key both return null.
			_dictionaryApplicationTypeVersionsConfig?.TryGetValue(applicationType, out ret);
			return ret;
		}

		/// <summary>
		/// Updates the non serialized members.
		/// </summary>
		private void UpdateNonSerializedMembers()
		{
			_isEnabledBrowserChrome = false;
			_isEnabledBrowserIE = false;
			// When monitor sets exist, only the first heavy set decides. Its flags are narrowed by
			// the node flags when those are non-zero. With sets but no heavy set, both browser
			// flags stay false, even if the node flags would enable browsers.
			if (_monitorSets != null)
			{
				foreach (var item in _monitorSets)
				{
					if (item.IsHeavy)
					{
						long flags = item.MonitorTypeBitFlags;
						// A zero node flag value means all types are enabled, so it must not mask
						// the set's flags to nothing.
						if (0 < _monitorTypeBitFlags)
							flags &= _monitorTypeBitFlags;
						_isEnabledBrowserChrome = SyntheticUtility.AreAnyMonitorTypeBitFlagsTargeted(flags, SyntheticUtility.MonitorTypeBitFlagsAnySyntheticBrowserChromeOrStreaming);
						_isEnabledBrowserIE = SyntheticUtility.AreAnyMonitorTypeBitFlagsTargeted(flags, SyntheticUtility.MonitorTypeBitFlagsAnySyntheticBrowserIE);
						break;
					}
				}
			}
			else
			{
				// Without monitor sets, the node flags alone decide. A zero value enables both
				// browsers, through the zero rule in HasMonitorTypeBitFlags.
				_isEnabledBrowserChrome = HasMonitorTypeBitFlags(SyntheticUtility.MonitorTypeBitFlagsAnySyntheticBrowserChromeOrStreaming);
				_isEnabledBrowserIE = HasMonitorTypeBitFlags(SyntheticUtility.MonitorTypeBitFlagsAnySyntheticBrowserIE);
			}
		}
	}}
