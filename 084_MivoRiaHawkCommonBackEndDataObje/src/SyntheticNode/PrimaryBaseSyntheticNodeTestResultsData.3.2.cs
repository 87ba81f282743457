/*
 * Holds one synthetic node test result and moves it between a version-gated binary format, a
 * short-key JSON dictionary and linked raw-data records. Binary Write and Read walk the same
 * fields in the same order and stop after the last field group the record's Version includes, so
 * the two methods must change together. Read calls Clear first, so fields newer than that version
 * keep their defaults. The JSON pair writes every field under fixed short keys whatever the
 * Version is. The static AggregateNextSteps methods turn multi-step transactional summaries or
 * multi-level DNS traces into chains of raw records linked through NextStepData or
 * NextLevelRawData.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Runtime.Serialization;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode {
	[Serializable, CPDataContract(39), DataContract]
	[KnownType(typeof(BaseSyntheticNodeTestResultsData))]
	[KnownType(typeof(DebugOnErrorBaseSyntheticNodeTestResultsData))]
	[KnownType(typeof(SyntheticNodeDnsTraceTestResultsData))]
	[KnownType(typeof(SyntheticNodePingTestResultsData))]
	[KnownType(typeof(SyntheticNodeTraceRouteTestResultsData))]
	[KnownType(typeof(SyntheticNodeWifiTestResultsData))]
	[ProtoBuf.ProtoInclude ( 79, typeof(SyntheticNodePingTestResultsData) )]
	[ProtoBuf.ProtoInclude ( 80, typeof(SyntheticNodeTraceRouteTestResultsData) )]
	public abstract partial class PrimaryBaseSyntheticNodeTestResultsData : BaseVersionedData, IComparable<PrimaryBaseSyntheticNodeTestResultsData>, IDataValidator, IEquatable<PrimaryBaseSyntheticNodeTestResultsData>, IIsSsl, IKey, IRandomize, ITestResultsGlobalVariableData, IWifiData {
		#region Constants
		/// <summary>
		/// Short key codes shared by the JSON Write and Read. Changing one changes the stored
		/// format, and documents written with the old key no longer read back that field.
		/// </summary>
		private const string JsonKeyActualRuntime = "ART";
		private const string JsonKeyCaptureDataFlags = "CF";
		private const string JsonKeyErrorMessage = "EM";
		private const string JsonKeyExpectedRuntime = "ERT";
		private const string JsonKeyGlobalVariables = "GV";
		private const string JsonKeyGroupNumber = "GN";
		private const string JsonKeyInternetServices = "IS";
		private const string JsonKeyJsonData = "JS";
		private const string JsonKeyMonitorVersion = "MV";
		private const string JsonKeyNodeProcessingTimeMSec = "NT";
		private const string JsonKeyNoSqlProcessingTime = "NSPT";
		private const string JsonKeyRealTimeProcessingTime = "RTPT";
		private const string JsonKeyReportWindowTime = "RWT";
		private const string JsonKeySslCertificateIssuer = "SCI";
		private const string JsonKeySslCertificateValidTo = "SCV";
		private const string JsonKeyStackMapServices = "SMS";
		private const string JsonKeySyntheticLocationDestinationId = "SLDI";
		private const string JsonKeySyntheticLocationId = "SLI";
		private const string JsonKeySyntheticMachineName = "SMN";
		private const string JsonKeyTotalTimeMSec = "TT";
		private const string JsonKeyTracingId = "TI";
		private const string JsonKeyTriggerAlertGroupItems = "TAGI";
		private const string JsonKeyWifiData = "WD";
		#endregion
		#region Fields
		private byte? _groupNumber;
		private DateTime _actualRuntime;
		private DateTime _reportWindowTime;
		private DateTime? _expectedRuntime;
		private DateTime? _noSqlProcessingTime;
		/// <summary>
		/// Triggered alert group items keyed by an int. Clear empties this dictionary in place
		/// rather than setting it to null, and Equals matches its entries by key.
		/// </summary>
		private Dictionary<int, SyntheticNodeTriggeredAlertGroupItemData> _dictionaryTriggeredAlertGroupItems;
		private HashSet<short> _setInternetServicesUsed;
		private int _totalTimeMSec;
		private JsonObject _jsonData;
		/// <summary>
		/// Global variables in order, null when there are none. Equals compares them by position,
		/// so order matters.
		/// </summary>
		private List<GlobalVariableData> _listGlobalVariables;
		private short _syntheticLocationId;
		private string _syntheticMachineName;
		private string _monitorVersion;
		private string _errorMessage;
		private string _sslCertificateIssuer;
		private string _tracingId;
		private WifiData _wifiData;
		private string _jsonDataString;
		#endregion
		#region Properties
		public AvailableSyntheticNodeCaptureDataFlags CaptureDataFlags { get; set; }
		/// <summary>
		/// Cast to byte because the binary format stores this count in one byte, so a list of 256
		/// entries would report 0.
		/// </summary>
		public byte CountGlobalVariables =>
				(byte) (_listGlobalVariables == null ? 0 : _listGlobalVariables.Count);
		public int CountTriggeredAlertGroupItems =>
				_dictionaryTriggeredAlertGroupItems == null ? 0 : _dictionaryTriggeredAlertGroupItems.Count;
		/// <summary>
		/// Like MonitorVersion, SslCertificateIssuer, SyntheticMachineName and TracingId, this
		/// property is stored apart from its underscore field. Binary Write and Read use only the
		/// field, while JSON Read sets both.
		/// </summary>
		public string ErrorMessage { get; set; }
		[SuppressMessage ( "Microsoft.Usage", "CA2227:CollectionPropertiesShouldBeReadOnly" )]
		public short[] InternetServicesUsed { get; set; }
		[SuppressMessage ( "Microsoft.Usage", "CA2227:CollectionPropertiesShouldBeReadOnly" )]
		public int[] StackMapServicesUsed { get; set; }

		public string MonitorVersion { get; set; }
		public int NodeProcessingTimeMSec { get; set; }
		public DateTime? RealTimeProcessingTime { get; set; }
		public HashSet<int> SetStackMapServicesUsed { get; set; }
		public DateTime SslCertificateValidTo { get; set; }
		public string SslCertificateIssuer { get; set; }
		public virtual int SyntheticLocationIdSecondary { get; set; }
		public string SyntheticMachineName { get; set; }
		public string TracingId { get; set; }
		/// <summary>
		/// Keys the record by the secondary synthetic location id, boxed as an object.
		/// </summary>
		public object Key => SyntheticLocationIdSecondary;
		public virtual int TotalTimeMSec { get => _totalTimeMSec; set => _totalTimeMSec = value; }
		#endregion
		#region New Binary Protocol
		public SyntheticNodeMonitorRawData MonitorRawData { get; set; }
		/// <summary>
		/// Evaluated once when the type initializes. Randomized records get the (1, 3) global
		/// variable range only if the network flags enum defines GlobalVariables; otherwise they
		/// get the zero parameter.
		/// </summary>
		protected static readonly RandomizeParameter RandomizeCountGlobalVariables = Enum.IsDefined (
				typeof ( AvailableSyntheticNodeNetworkFlags ), (int) AvailableSyntheticNodeNetworkFlags.GlobalVariables )
				? new RandomizeParameter ( 1, 3 ) : RandomizeParameter.Zero;
		/// <summary>
		/// Routes transactional monitor types to step chaining and the DNS experience type to level
		/// chaining. Any other type leaves rawData unlinked.
		/// </summary>
		private static void AggregateNextSteps ( AvailableMonitorType monitorType, PrimaryBaseSyntheticNodeTestResultsData primarySnData, BaseSyntheticNodeRawData rawData,
				SyntheticNodeMonitorRawData monitorRawData, SyntheticNodeSummaryDataSettings settings ) {
			if ( monitorType.IsSyntheticTransactionalMonitorType () ) {
				AggregateNextSteps ( primarySnData, rawData, monitorRawData, settings );
			} else if ( monitorType == AvailableMonitorType.SyntheticNodeDnsExperience ) {
				AggregateNextStepsDnsExperience ( primarySnData, rawData, settings );
			}
		}
		private static void AggregateNextSteps ( PrimaryBaseSyntheticNodeTestResultsData primarySnData, BaseSyntheticNodeRawData rawData,
				SyntheticNodeMonitorRawData monitorRawData, SyntheticNodeSummaryDataSettings settings ) {
			// Only summaries that carry step data are chained. For any other summary, rawData is
			// left untouched.
			if ( !( primarySnData is ITestResultsStepData summary ) )
				return;
			ISyntheticTestRawStepData rawStep = rawData as ISyntheticTestRawStepData;
			// With at most one transaction step no chain is built, and the single raw step just
			// takes the summary's step name.
			if ( !( 1 < summary.CountTransactionSteps ) ) {
				if ( rawStep != null )
					rawStep.StepName = summary.StepName;
				return;
			}
			// The walk starts at the primary summary itself, so the caller's rawData becomes the
			// head and each summary in the NextStepData chain, the first included, gets its own
			// linked raw record. For example, three chained summaries yield rawData followed by
			// three records. Each step must derive from this class, or the cast below throws
			// InvalidCastException.
			for ( ; summary != null; summary = summary.NextStepData ) {
				PrimaryBaseSyntheticNodeTestResultsData nextSummary = (PrimaryBaseSyntheticNodeTestResultsData) summary;
				rawData = nextSummary.CreateRawData ();
				if ( settings != null )
					rawData.AssignSummaryDataSettings ( settings );
				// Stops the chain as soon as a created raw record lacks step support, and the
				// links built so far stay in place.
				if ( ! ( (object)rawData is ISyntheticTestRawStepData nextRawStep ) ) {
					break;
				}
				// Order matters here: fill the record from its step summary, share the caller's
				// monitor raw data, and finalize it before linking it after the previous raw step.
				rawData.Update ( nextSummary, false );
				rawData.MonitorRawData = monitorRawData;
				rawData.FinalizeRawData ();
				rawStep.NextStepData = nextRawStep;
				rawStep = nextRawStep;
			}
		}
		/// <summary>
		/// Expands a DNS trace and its CNAME follow-up traces into one raw record per resolution
		/// level.
		/// </summary>
		private static void AggregateNextStepsDnsExperience ( PrimaryBaseSyntheticNodeTestResultsData primarySnData, BaseSyntheticNodeRawData rawData,
				SyntheticNodeSummaryDataSettings settings ) {
			if ( ! ( primarySnData is SyntheticNodeDnsTraceTestResultsData dnsTraceSummary ) )
				return;
			// Returns unless the trace is DnsTraceData with either more than one level or a CNAME
			// follow-up trace. A single-level trace without a CNAME needs no chain.
			if ( ! ( dnsTraceSummary.DnsTrace is DnsTraceData dnsTraceData ) || 1 >= dnsTraceData.CountLevels && dnsTraceData.LastLevelCNameDnsTrace == null )
				return;
			// The outer loop follows each CNAME trace in turn. The inner loop makes one raw record
			// per level, all created from the primary summary and linked through NextLevelRawData.
			// For example, two levels plus a CNAME trace of three levels yield five records after
			// rawData, and only the second and fifth receive their trace's data.
			for ( SyntheticNodeDnsTraceRawData rawStep = rawData as SyntheticNodeDnsTraceRawData;
			      dnsTraceData != null;
			      dnsTraceData = dnsTraceData.LastLevelCNameDnsTrace ) {
				List<DnsTraceDataLevel> listLevels = dnsTraceData.ListLevels;
				for ( int countLevels = listLevels.Count, index = 0; index < countLevels; index++ ) {
					DnsTraceDataLevel levelData = listLevels[index];
					rawData = dnsTraceSummary.CreateRawData ();
					if ( settings != null )
						rawData.AssignSummaryDataSettings ( settings );
					// This break leaves only the level loop of the current trace; the outer loop
					// still moves on to the next CNAME trace.
					if ( ! ( (object)rawData is SyntheticNodeDnsTraceRawData nextRawStep ) ) {
						break;
					}
					nextRawStep.Update ( levelData,	index >= countLevels - 1 ? dnsTraceData : null );
					rawStep.NextLevelRawData = nextRawStep;
					rawStep = nextRawStep;
				}
			}
		}
		/// <summary>
		/// Convenience overload that throws away the step index the lookup settles on.
		/// </summary>
		protected static PingData GetPingByTransactionStepIndex ( FeederAlertGroupItem alertGroupItem, List<PingData> listPings, byte count ) {
			byte transactionStepIndex = 0;
			return GetPingByTransactionStepIndex ( alertGroupItem, listPings, count, ref transactionStepIndex );
		}
		/// <summary>
		/// Returns null when count is 0. When the alert item names a step, or the caller forces the
		/// passed index, that index is one-based: step 2 of 3 returns listPings[1], while 0 or
		/// anything above count returns null. Without a step index the last ping is returned and
		/// transactionStepIndex is set to count - 1, a zero-based value; for example, count 3 gives
		/// index 2 and listPings[2]. listPings must hold at least count entries.
		/// </summary>
		protected static PingData GetPingByTransactionStepIndex ( FeederAlertGroupItem alertGroupItem, List<PingData> listPings, byte count,
				ref byte transactionStepIndex, bool useTransactionStepIndex = false ) {
			if ( count == 0 )
				return null;
			PingData ping = null;
			if ( alertGroupItem.TransactionStepIndex.HasValue | useTransactionStepIndex ) {
				if ( ! useTransactionStepIndex )
					transactionStepIndex = alertGroupItem.TransactionStepIndex.GetValueOrDefault ();
				if ( 0 < transactionStepIndex && transactionStepIndex <= count )
					ping = listPings [ transactionStepIndex - 1 ];
			} else {
				transactionStepIndex = (byte) ( count - 1 );
				ping = listPings [ transactionStepIndex ];
			}
			return ping;
		}
		/// <summary>
		/// Clamps the double into float range before narrowing, so 1e40 becomes float.MaxValue
		/// instead of infinity.
		/// </summary>
		private static float ConvertToAlertTriggerValue ( double value ) {
			return (float) Math.Min ( float.MaxValue, Math.Max ( float.MinValue, value ) );
		}
		/// <summary>
		/// Requires a positive location id, a non-empty machine name, and a set report window time
		/// and actual runtime. Expected runtime is checked only for records at V02_ExpectedRuntime
		/// or later. Only an explicit DateTime.MinValue fails that check, because a null nullable
		/// never equals MinValue.
		/// </summary>
		public virtual bool IsDataValid () {
			return 0 < _syntheticLocationId && ! string.IsNullOrEmpty ( _syntheticMachineName )
					&& ! _reportWindowTime.Equals ( DateTime.MinValue )
					&& ! _actualRuntime.Equals ( DateTime.MinValue )
					&& ( Version < (byte) CapturedTestResultsDataVersion.V02_ExpectedRuntime
							|| ! _expectedRuntime.Equals ( DateTime.MinValue ) );
		}
		/// <summary>
		/// Writes the fields every version has, then writes each later group and returns once
		/// Version reaches the version that added it. For example, Version V03_GroupNumber writes
		/// the base fields, expected runtime and group number, then stops. Read must consume
		/// exactly these fields in this order.
		/// </summary>
		public override void Write ( BinaryWriter writer ) {
			base.Write ( writer );
			writer.Write ( _totalTimeMSec );
			writer.Write ( _syntheticLocationId );
			writer.WriteVarString1 ( _syntheticMachineName );
			writer.WriteDateTime ( _reportWindowTime );
			writer.WriteDateTime ( _actualRuntime );
			writer.WriteDictionary1 ( _dictionaryTriggeredAlertGroupItems );
			byte v = base.Version;
			if ( v <= (byte) CapturedTestResultsDataVersion.V01 )
				return;
			writer.WriteNullable ( _expectedRuntime );
			if ( v <= (byte) CapturedTestResultsDataVersion.V02_ExpectedRuntime )
				return;
			writer.WriteNullable ( _groupNumber );
			if ( v <= (byte) CapturedTestResultsDataVersion.V03_GroupNumber )
				return;
			writer.WriteNullable ( _noSqlProcessingTime );
			if ( v <= (byte) CapturedTestResultsDataVersion.V04_NoSqlProcessingTime )
				return;
			writer.WriteObject ( _jsonData );
			if ( v <= (byte) CapturedTestResultsDataVersion.V05_JsonData )
				return;
			// The count goes out as one byte followed by that many entries. The list must stay
			// under 256 entries, or the count the reader gets will not match the entries written.
			byte countGlobalVariables = CountGlobalVariables;
			writer.Write ( countGlobalVariables );
			if ( 0 < countGlobalVariables ) {
				foreach ( GlobalVariableData globalVariable in _listGlobalVariables ) {
					globalVariable.WriteLightNew ( writer, true );
				}
			}
			if ( v <= (byte) CapturedTestResultsDataVersion.V06_GlobalVariables )
				return;
			writer.WriteVarString1 ( _monitorVersion );
			if ( v <= (byte) CapturedTestResultsDataVersion.V07_MonitorVersion )
				return;
			writer.WriteObject ( _wifiData );
			if ( v <= (byte) CapturedTestResultsDataVersion.V08_Wifi )
				return;
			writer.WriteVarString1 ( _errorMessage );
			if ( v <= (byte) CapturedTestResultsDataVersion.V09_ErrorMessage )
				return;
			writer.Write ( SyntheticLocationIdSecondary );
			if ( v <= (byte) CapturedTestResultsDataVersion.V10_SecondarySyntheticLocationId )
				return;
			// The flags are narrowed to a byte, so only flag values that fit in a byte survive the
			// round trip.
			writer.Write ( (byte) CaptureDataFlags );
			writer.WriteDateTime ( SslCertificateValidTo );
			if ( v <= (byte) CapturedTestResultsDataVersion.V11_SslCertificate )
				return;
			writer.WriteVarString1 ( _sslCertificateIssuer );
			if ( v <= (byte) CapturedTestResultsDataVersion.V12_SslCertificateIssuer )
				return;
			writer.Write ( NodeProcessingTimeMSec );
			writer.WriteNullable ( RealTimeProcessingTime );
			if ( v <= (byte) CapturedTestResultsDataVersion.V13_NodeProcessingTime )
				return;
			writer.WriteShortCollection1 ( _setInternetServicesUsed );
			if ( v <= (byte) CapturedTestResultsDataVersion.V14_InternetServices )
				return;
			writer.WriteVarString1 ( _tracingId );
			if ( v <= (byte) CapturedTestResultsDataVersion.V15_TracingId )
				return;
			writer.WriteIntCollection1 ( SetStackMapServicesUsed );
		}
		/// <summary>
		/// Clear runs first, so any field newer than the record's Version keeps its default instead
		/// of a value left from an earlier read. base.Read must come before the version checks
		/// because it supplies the Version they test. Each step mirrors Write.
		/// </summary>
		public override void Read ( BinaryReader reader ) {
			Clear ();
			base.Read ( reader );
			TotalTimeMSec = reader.ReadInt32 ();
			_syntheticLocationId = reader.ReadInt16 ();
			reader.ReadVarString1 ( ref _syntheticMachineName );
			reader.ReadDateTime ( ref _reportWindowTime );
			reader.ReadDateTime ( ref _actualRuntime );
			reader.ReadDictionary1 ( ref _dictionaryTriggeredAlertGroupItems );
			byte v = base.Version;
			if ( v <= (byte) CapturedTestResultsDataVersion.V01 )
				return;
			reader.ReadNullable ( out _expectedRuntime );
			if ( v <= (byte) CapturedTestResultsDataVersion.V02_ExpectedRuntime )
				return;
			reader.ReadNullable ( out _groupNumber );
			if ( v <= (byte) CapturedTestResultsDataVersion.V03_GroupNumber )
				return;
			reader.ReadNullable ( out _noSqlProcessingTime );
			if ( v <= (byte) CapturedTestResultsDataVersion.V04_NoSqlProcessingTime )
				return;
			reader.ReadObject ( ref _jsonData );
			if ( v <= (byte) CapturedTestResultsDataVersion.V05_JsonData )
				return;
			// A zero count leaves _listGlobalVariables null, as Clear set it.
			byte countGlobalVariables = reader.ReadByte ();
			if ( 0 < countGlobalVariables ) {
				_listGlobalVariables = new List<GlobalVariableData> ( countGlobalVariables );
				for ( byte index = 0; index < countGlobalVariables; index++ ) {
					GlobalVariableData globalVariable = new GlobalVariableData ();
					globalVariable.ReadLightNew ( reader, false, true );
					_listGlobalVariables.Add ( globalVariable );
				}
			}
			if ( v <= (byte) CapturedTestResultsDataVersion.V06_GlobalVariables )
				return;
			reader.ReadVarString1 ( ref _monitorVersion );
			if ( v <= (byte) CapturedTestResultsDataVersion.V07_MonitorVersion )
				return;
			reader.ReadObject ( ref _wifiData );
			if ( v <= (byte) CapturedTestResultsDataVersion.V08_Wifi )
				return;
			reader.ReadVarString1 ( ref _errorMessage );
			if ( v <= (byte) CapturedTestResultsDataVersion.V09_ErrorMessage )
				return;
			SyntheticLocationIdSecondary = reader.ReadInt32 ();
			if ( v <= (byte) CapturedTestResultsDataVersion.V10_SecondarySyntheticLocationId )
				return;
			CaptureDataFlags = (AvailableSyntheticNodeCaptureDataFlags) reader.ReadByte ();
			SslCertificateValidTo = reader.ReadDateTime ();
			if ( v <= (byte) CapturedTestResultsDataVersion.V11_SslCertificate )
				return;
			reader.ReadVarString1 ( ref _sslCertificateIssuer );
			if ( v <= (byte) CapturedTestResultsDataVersion.V12_SslCertificateIssuer )
				return;
			NodeProcessingTimeMSec = reader.ReadInt32 ();
			RealTimeProcessingTime = reader.ReadNullableDateTime ();
			if ( v <= (byte) CapturedTestResultsDataVersion.V13_NodeProcessingTime )
				return;
			_setInternetServicesUsed = reader.ReadShortHashSet1 ();
			if ( v <= (byte) CapturedTestResultsDataVersion.V14_InternetServices )
				return;
			reader.ReadVarString1 ( ref _tracingId );
			if ( v <= (byte) CapturedTestResultsDataVersion.V15_TracingId )
				return;
			SetStackMapServicesUsed = reader.ReadIntHashSet1 ();
		}
		#endregion
		#region New JSON Protocol
		/// <summary>
		/// Writes all fields under their short keys regardless of Version. It uses the array
		/// properties for internet and stack map services, where the binary form uses the hash
		/// sets.
		/// </summary>
		public override void Write ( IDictionary<string, JsonObject> writer ) {
			base.Write ( writer );
			new JsonSerializationBuilder ( writer )
					.AddEntry ( JsonKeyTotalTimeMSec, _totalTimeMSec )
					.AddEntry ( JsonKeySyntheticLocationDestinationId, SyntheticLocationIdSecondary )
					.AddEntry ( JsonKeySyntheticLocationId, _syntheticLocationId )
					.AddEntry ( JsonKeySyntheticMachineName, _syntheticMachineName )
					.AddEntry ( JsonKeyReportWindowTime, _reportWindowTime )
					.AddEntry ( JsonKeyActualRuntime, _actualRuntime )
					.AddEntry ( JsonKeyExpectedRuntime, _expectedRuntime )
					.AddEntry ( JsonKeyNodeProcessingTimeMSec, NodeProcessingTimeMSec )
					.AddEntry ( JsonKeyNoSqlProcessingTime, _noSqlProcessingTime )
					.AddEntry ( JsonKeyGroupNumber, _groupNumber )
					.AddEntry ( JsonKeyTriggerAlertGroupItems, _dictionaryTriggeredAlertGroupItems )
					.AddEntry ( JsonKeyJsonData, _jsonData )
					.AddEntry ( JsonKeyGlobalVariables, _listGlobalVariables )
					.AddEntry ( JsonKeyMonitorVersion, _monitorVersion )
					.AddEntry ( JsonKeyWifiData, _wifiData )
					.AddEntry ( JsonKeyErrorMessage, _errorMessage )
					.AddEntry ( JsonKeyCaptureDataFlags, (byte) CaptureDataFlags )
					.AddEntry ( JsonKeySslCertificateValidTo, SslCertificateValidTo )
					.AddEntry ( JsonKeySslCertificateIssuer, _sslCertificateIssuer )
					.AddEntry ( JsonKeyRealTimeProcessingTime, RealTimeProcessingTime )
					.AddEntry ( JsonKeyInternetServices, InternetServicesUsed )
					.AddEntry ( JsonKeyTracingId, _tracingId )
					.AddEntry ( JsonKeyStackMapServices, StackMapServicesUsed );
		}
		/// <summary>
		/// Sets both the underscore field and the matching property for machine name, monitor
		/// version, error message, SSL issuer and tracing id, so either view sees the value. Unlike
		/// binary Read it does not call Clear first, and instead reassigns each field from what the
		/// deserializer returns for its key.
		/// </summary>
		public override void Read ( IDictionary<string, JsonObject> reader ) {
			base.Read ( reader );
			JsonDeserializer deserializer = new JsonDeserializer ( reader );
			_totalTimeMSec = deserializer.GetInt ( JsonKeyTotalTimeMSec );
			_syntheticLocationId = deserializer.GetShort ( JsonKeySyntheticLocationId );
			SyntheticLocationIdSecondary = deserializer.GetInt ( JsonKeySyntheticLocationDestinationId );
			SyntheticMachineName = _syntheticMachineName = deserializer.GetString ( JsonKeySyntheticMachineName );
			_reportWindowTime = deserializer.GetDateTime ( JsonKeyReportWindowTime );
			_actualRuntime = deserializer.GetDateTime ( JsonKeyActualRuntime );
			_expectedRuntime = deserializer.GetDateTimeNullable ( JsonKeyExpectedRuntime );
			NodeProcessingTimeMSec = deserializer.GetInt ( JsonKeyNodeProcessingTimeMSec );
			_noSqlProcessingTime = deserializer.GetDateTimeNullable ( JsonKeyNoSqlProcessingTime );
			_groupNumber = deserializer.GetByteNullable ( JsonKeyGroupNumber );
			deserializer.GetDictionaryWithObjects ( JsonKeyTriggerAlertGroupItems, out _dictionaryTriggeredAlertGroupItems );
			_jsonData = deserializer.GetJsonObject ( JsonKeyJsonData, null );
			deserializer.GetListWithObjects ( JsonKeyGlobalVariables, out _listGlobalVariables );
			MonitorVersion = _monitorVersion = deserializer.GetString ( JsonKeyMonitorVersion );
			_wifiData = deserializer.GetObject<WifiData> ( JsonKeyWifiData );
			ErrorMessage = _errorMessage = deserializer.GetString ( JsonKeyErrorMessage );
			CaptureDataFlags = (AvailableSyntheticNodeCaptureDataFlags) deserializer.GetByte ( JsonKeyCaptureDataFlags );
			SslCertificateValidTo = deserializer.GetDateTime ( JsonKeySslCertificateValidTo );
			SslCertificateIssuer = _sslCertificateIssuer = deserializer.GetString ( JsonKeySslCertificateIssuer );
			RealTimeProcessingTime = deserializer.GetDateTimeNullable ( JsonKeyRealTimeProcessingTime );
			deserializer.GetArray ( JsonKeyInternetServices, out short[] internetServices );
			InternetServicesUsed = internetServices;
			TracingId = _tracingId = deserializer.GetString ( JsonKeyTracingId );
			deserializer.GetArray ( JsonKeyStackMapServices, out int[] stackMapServices );
			StackMapServicesUsed = stackMapServices;
		}
		#endregion
		#region Other Members
		/// <summary>
		/// Resets the underscore fields along with the numeric, date, flag and stack map
		/// properties. The separate string properties such as ErrorMessage, and
		/// InternetServicesUsed, keep their values.
		/// </summary>
		public virtual void Clear () {
			_totalTimeMSec = 0;
			_syntheticLocationId = 0;
			SyntheticLocationIdSecondary = 0;
			_syntheticMachineName = null;
			_reportWindowTime = DateTime.MinValue;
			_actualRuntime = DateTime.MinValue;
			_expectedRuntime = null;
			NodeProcessingTimeMSec = 0;
			_noSqlProcessingTime = null;
			_groupNumber = null;
			_jsonData = null;
			_jsonDataString = null;
			_monitorVersion = null;
			_wifiData = null;
			_errorMessage = null;
			CaptureDataFlags = 0;
			_sslCertificateIssuer = null;
			SslCertificateValidTo = DateTime.MinValue;
			RealTimeProcessingTime = null;
			_dictionaryTriggeredAlertGroupItems?.Clear ();
			_listGlobalVariables = null;
			_setInternetServicesUsed = null;
			_tracingId = null;
			StackMapServicesUsed = null;
			SetStackMapServicesUsed = null;
		}
		/// <summary>
		/// The HtmlWriter overload supplies the rows, and the table is closed with TableEnd before
		/// the markup text is returned.
		/// </summary>
		public override string GetMonitorContent ( MonitorFormat format ) {
			HtmlWriter writer = new HtmlWriter ();
			GetMonitorContent ( writer );
			writer.TableEnd ();
			return writer.ToString ();
		}
		/// <summary>
		/// Orders by report window time only.
		/// </summary>
		public int CompareTo ( PrimaryBaseSyntheticNodeTestResultsData other ) => _reportWindowTime.CompareTo ( other._reportWindowTime );
		/// <summary>
		/// Gives a finer order: actual runtime, then location id, then secondary location id.
		/// </summary>
		public virtual int CompareToBeyondReportWindowTime ( PrimaryBaseSyntheticNodeTestResultsData other ) {
			int result = _actualRuntime.CompareTo ( other._actualRuntime );
			if ( result == 0 ) {
				result = _syntheticLocationId.CompareTo ( other._syntheticLocationId );
				if ( result == 0 )
					result = SyntheticLocationIdSecondary.CompareTo ( other.SyntheticLocationIdSecondary );
			}
			return result;
		}
		/// <summary>
		/// Compares the scalar fields and both collection counts first; only if all of them match
		/// does it check each triggered alert item by key and each global variable by position.
		/// Because the counts already match and keys are unique, finding every key here with an
		/// equal value means the two dictionaries match. Only the underscore string fields are
		/// compared, not their separate properties.
		/// </summary>
		public virtual bool Equals ( PrimaryBaseSyntheticNodeTestResultsData other ) {
			bool equals = base.Equals ( other )
					&& _totalTimeMSec.Equals ( other._totalTimeMSec )
					&& NodeProcessingTimeMSec.Equals ( other.NodeProcessingTimeMSec )
					&& string.Equals ( _syntheticMachineName, other._syntheticMachineName )
					&& _actualRuntime.Equals ( other._actualRuntime )
					&& _reportWindowTime.Equals ( other._reportWindowTime )
					&& ObjectUtility.Equals ( _expectedRuntime, other._expectedRuntime )
					&& CountTriggeredAlertGroupItems.Equals ( other.CountTriggeredAlertGroupItems )
					&& ObjectUtility.Equals ( _groupNumber, other._groupNumber )
					&& ObjectUtility.Equals ( _monitorVersion, other._monitorVersion )
					&& ObjectUtility.Equals ( _wifiData, other._wifiData )
					&& string.Equals ( _errorMessage, other._errorMessage )
					&& _syntheticLocationId.Equals ( other._syntheticLocationId )
					&& SyntheticLocationIdSecondary.Equals ( other.SyntheticLocationIdSecondary )
					&& ObjectUtility.Equals ( _noSqlProcessingTime, other._noSqlProcessingTime )
					&& ObjectUtility.Equals ( _jsonData, other._jsonData )
					&& CaptureDataFlags.Equals ( other.CaptureDataFlags )
					&& string.Equals ( _sslCertificateIssuer, other._sslCertificateIssuer )
					&& SslCertificateValidTo.Equals ( other.SslCertificateValidTo )
					&& CountGlobalVariables.Equals ( other.CountGlobalVariables )
					&& RealTimeProcessingTime.Equals ( other.RealTimeProcessingTime )
					&& ObjectUtility.Equals ( _setInternetServicesUsed, other._setInternetServicesUsed, true )
					&& string.Equals ( _tracingId, other._tracingId )
					&& ObjectUtility.Equals ( SetStackMapServicesUsed, other.SetStackMapServicesUsed, true );
			if ( equals && 0 < CountTriggeredAlertGroupItems ) {
				foreach ( KeyValuePair<int, SyntheticNodeTriggeredAlertGroupItemData> kvp in _dictionaryTriggeredAlertGroupItems ) {
					equals = other._dictionaryTriggeredAlertGroupItems.TryGetValue ( kvp.Key, out SyntheticNodeTriggeredAlertGroupItemData item )
							&& kvp.Value.Equals ( item );
					if ( ! equals )
						break;
				}
			}
			byte countGlobalVariables = CountGlobalVariables;
			if ( equals && 0 < countGlobalVariables ) {
				for ( byte i = 0; i < countGlobalVariables; i++ ) {
					equals = _listGlobalVariables [ i ].Equals ( other._listGlobalVariables [ i ] );
					if ( ! equals )
						break;
				}
			}
			return equals;
		}
		/// <summary>
		/// Draws a count from parameters, falling back to RandomizeCountGlobalVariables, and builds
		/// that many randomized variables. A zero count leaves any existing list untouched.
		/// </summary>
		public void RandomizeGlobalVariables ( IDictionary<string, RandomizeParameter> parameters ) {
			byte count = RandomizeUtility.RandomByte ( parameters, RandomizeCountGlobalVariables );
			if ( 0 < count ) {
				_listGlobalVariables = new List<GlobalVariableData> ( count );
				for ( byte i = 0; i < count; i++ ) {
					GlobalVariableData globalVariable = new GlobalVariableData ();
					globalVariable.RandomizeLight ( parameters );
					_listGlobalVariables.Add ( globalVariable );
				}
			}
		}
		#endregion
	}
}
