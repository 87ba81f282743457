/*
 * Carries the result of one BGP synthetic-node test: the shared test-result fields from the base
 * class plus a BgpData payload and its own BGP version byte. Many base properties, such as name,
 * host, error code, failure flags and item count, are answered from BgpData. For that reason every
 * constructor and the Bgp setter keep _bgpData non-null. The binary form is the base data, then
 * the BGP version byte, then BgpData, and Read follows Write's order. Alerting uses the same
 * payload: page failure comes from BgpData's error state, and ASN alerts ask each BgpDataItem in
 * turn.
 */
#region Using

using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Runtime.Serialization;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.FileSystem;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Server.Monitor;
using MivoRia.Common.Shared;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
#endregion
namespace MivoRia.Hawk.Common.BackEndDataObjects.Bgp
{
    [DataContract]
    [System.Serializable]
    public class SyntheticNodeBgpTestResultsData : DebugOnErrorBaseSyntheticNodeTestResultsData, System.IEquatable<SyntheticNodeBgpTestResultsData>
    {
        #region Constants
        /// <summary>
        /// BGP-level version, kept apart from the base class's version. Write stores it after the
        /// base data, and ValidateVersion checks it.
        /// </summary>
        public const byte CurrentVersionValueBgp = 1;
        public const string ClassName = "SyntheticNodeBgpTestResultsData";
        private static readonly RandomizeParameter RandomizeVersionBgp = new RandomizeParameter(RandomizeVersionBgpKey, CurrentVersionValueBgp);
        public const string RandomizeVersionBgpKey = "SyntheticNodeBgpTestResultsData.Version";
        #endregion

        #region Variables
        private BgpData _bgpData = null;
        /// <summary>
        /// Starts at the current version, so a new object writes 1 unless the value is changed.
        /// </summary>
        private byte _versionBgp = CurrentVersionValueBgp;

        #endregion

        #region Constructors

        public SyntheticNodeBgpTestResultsData()
        {
            _bgpData = new BgpData();
        }

        public SyntheticNodeBgpTestResultsData(bool applySyntheticNodeMachineName)
            : base(applySyntheticNodeMachineName)
        {
            _bgpData = new BgpData();
        }

        /// <summary>
        /// Builds a new BgpData from copyFrom's payload instead of sharing the reference, and
        /// carries over the BGP version byte.
        /// </summary>
        public SyntheticNodeBgpTestResultsData(SyntheticNodeBgpTestResultsData copyFrom)
            : base(copyFrom)
        {
            _versionBgp = copyFrom._versionBgp;
            _bgpData = new BgpData(copyFrom._bgpData, true);
        }

        /// <summary>
        /// Takes the base fields from copyFrom and the given payload, or an empty one when it is
        /// null. _versionBgp keeps its field default.
        /// </summary>
        public SyntheticNodeBgpTestResultsData(DebugOnErrorBaseSyntheticNodeTestResultsData copyFrom, BgpData BgpData)
            : base(copyFrom, true, false)
        {
            _bgpData = BgpData ?? new BgpData();
        }

        public SyntheticNodeBgpTestResultsData(BgpData bgp)
        {
            _bgpData = bgp ?? new BgpData();
        }
        #endregion

        #region Properties

        /// <summary>
        /// The setter ignores null, so assigning null leaves the old payload in place. This keeps
        /// the properties that read _bgpData working.
        /// </summary>
        [DataMember]
        public BgpData Bgp
        {
            get { return _bgpData; }
            set
            {
                if (value != null)
                {
                    _bgpData = value;
                }
            }
        }

        public byte VersionBgp
        {
            get { return _versionBgp; }
            // Assignments go through ValidateVersionForReading against version 1. In this class,
            // only Randomize uses this setter.
            private set { _versionBgp = BaseVersionedData.ValidateVersionForReading(value, CurrentVersionValueBgp); }
        }

        /// <summary>
        /// Reads and writes the field directly, without the validation that VersionBgp applies.
        /// </summary>
        public byte VersionBgpForUnitTest
        {
            get { return _versionBgp; }
            set { _versionBgp = value; }
        }

        public override IPAddress Address
        {
            get { return null; }
        }

        /// <summary>
        /// A null ByteLengthPage reads as 0.
        /// </summary>
        public override long ByteLengthTotalPageWithoutLoadCheck
        {
            get { return ByteLengthPage.GetValueOrDefault(); }
        }

        public override int CountItems
        {
            get { return _bgpData.CountItems; }
        }

        public override int ErrorCode
        {
            get { return (int)_bgpData.ErrorCode; }
        }

        public override bool HasConnectionFailure
        {
            get { return _bgpData.HasConnectionFailure; }
        }

        public override bool HasDnsFailure
        {
            get { return _bgpData.HasDnsFailure; }
        }

        public override bool HasError
        {
            get { return _bgpData.HasError; }
        }

        public override string Host
        {
            get { return Name; }
        }

        public override string Name
        {
            // The name is BgpData's query prefix, and Host returns the same value.
            get { return _bgpData.QueryPrefix; }
        }
        #endregion

        #region Methods

        #region Overrides

        /// <summary>
        /// Gets the base class's parameters for its version 2 first, then applies this class's BGP
        /// version and key to that result.
        /// </summary>
        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            IDictionary<string, RandomizeParameter> retorno = DebugOnErrorBaseSyntheticNodeTestResultsData.GetVersionParameters(2, parameters);
            return RandomizeUtility.GetVersionParameters(version, retorno, CurrentVersionValueBgp, RandomizeVersionBgpKey);
        }

        public override void Clear()
        {
            base.Clear();
            _bgpData.Clear();
        }

        public override object Clone()
        {
            return new SyntheticNodeBgpTestResultsData(this);
        }

        public override BaseSyntheticNodeRawData CreateRawData()
        {
            return new SyntheticNodeBgpRawData();
        }

        /// <summary>
        /// Order: base fields, then the BGP version through the validating setter, then the
        /// payload. After that, the content hash is cleared and ActualRuntime is set to
        /// ReportWindowTime.
        /// </summary>
        public override void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            base.Randomize(parameters);
            VersionBgp = RandomizeUtility.RandomByte(parameters, RandomizeVersionBgp);
            _bgpData.Randomize(parameters);
            ContentHashCodeDJB2 = 0;
            ActualRuntime = ReportWindowTime;
        }

        /// <summary>
        /// Order must match Write: base, version byte, BgpData. The version byte is stored straight
        /// into the field; ValidateVersion checks it, not this method.
        /// </summary>
        public override void Read(BinaryReader reader)
        {
            base.Read(reader);
            _versionBgp = reader.ReadByte();
            _bgpData.Read(reader);
        }

        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);
            // The field is passed by ref, and the value returned by ValidateVersionForWriting is
            // what gets written.
            writer.Write(ValidateVersionForWriting(ref _versionBgp, CurrentVersionValueBgp));
            _bgpData.Write(writer);
        }

        /// <summary>
        /// Zero maps to Ok. A non-zero code is tested for DNS before connection, and any other
        /// non-zero code maps to Protocol.
        /// </summary>
        public override AvailableSyntheticErrorType GetErrorType(int errorCode)
        {
            AvailableSyntheticErrorType retorno = AvailableSyntheticErrorType.Ok;
            if (0 != errorCode)
            {
                if (BgpData.IsErrorDns(errorCode))
                {
                    retorno = AvailableSyntheticErrorType.Dns;
                }
                else if (BgpData.IsErrorConnection(errorCode))
                {
                    retorno = AvailableSyntheticErrorType.Connection;
                }
                else
                {
                    retorno = AvailableSyntheticErrorType.Protocol;
                }
            }

            return retorno;
        }

        /// <summary>
        /// Checks the base versions, then VersionBgp against 1, then the payload when present.
        /// </summary>
        public override void ValidateVersion()
        {
            base.ValidateVersion();
            BinaryFileUtility.ValidateVersion(this, "VersionBgp", VersionBgp, CurrentVersionValueBgp);
            _bgpData?.ValidateVersion();
        }

        /// <summary>
        /// Returns false when other is null or a different result type; otherwise the typed Equals
        /// decides.
        /// </summary>
        public override bool Equals(PrimaryBaseSyntheticNodeTestResultsData other)
        {
            SyntheticNodeBgpTestResultsData obj = other as SyntheticNodeBgpTestResultsData;
            return obj != null && Equals(obj);
        }

        /// <summary>
        /// Returns false on error or when there are no items. Otherwise every item is checked, not
        /// only up to the first hit. Example: with three items of which two match, countTriggers
        /// rises by 2 and the result is true.
        /// </summary>
        public override bool GetAlertAsn(FeederAlertGroupItem alertGroupItem, ref uint countTriggers)
        {
            if (HasError)
            {
                return false;
            }

            List<BgpDataItem> listItems = _bgpData.ListItems;
            int countItems = listItems?.Count ?? 0;
            if (0 == countItems)
            {
                return false;
            }

            bool retorno = false;
            for (int i = 0; i < countItems; i++)
            {
                if (listItems[i].GetAlertAsn(alertGroupItem))
                {
                    retorno = true;
                    countTriggers++;
                }
            }

            return retorno;
        }

        /// <summary>
        /// Base fields, the BGP version byte and the payload must all be equal.
        /// </summary>
        public bool Equals(SyntheticNodeBgpTestResultsData other)
        {
            return
                base.Equals(other) &&
                _versionBgp.Equals(other._versionBgp) &&
                _bgpData.Equals(other._bgpData);
        }

        /// <summary>
        /// Reports a failure only when BgpData has an error that IsErrorIgnorable does not excuse
        /// for this alert group. Only errorCode is set, narrowed to ushort; the other ref arguments
        /// stay as passed.
        /// </summary>
        protected override bool CheckAlertPageFailure(FeederAlertGroupItem alertGroupItem, ref ushort errorCode, ref string errorValue, ref byte transactionStepIndex, ref string transactionStepName)
        {
            bool retorno = _bgpData.HasError && !IsErrorIgnorable(alertGroupItem);
            if (retorno)
            {
                errorCode = (ushort)_bgpData.ErrorCode;
            }

            return retorno;
        }

        /// <summary>
        /// The format is fixed to Portal. Base rows come first, then one "BGP" row holding
        /// BgpData's header, content and footer.
        /// </summary>
        protected override void GetMonitorContent(HtmlWriter writer)
        {
            MonitorFormat format = MonitorFormat.Portal;
            base.GetMonitorContent(writer);
            writer.TableKeyValueRecord("BGP", MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, _bgpData));
        }

        /// <summary>
        /// Replaces CustomDataElements only when there are metrics or more than one dimension.
        /// Example: 0 metrics and 1 dimension return with nothing changed. 2 metrics and 0
        /// dimensions give a new container holding just the metric list.
        /// </summary>
        private void CopyInsight(DebugOnErrorBaseSyntheticNodeTestResultsData copyFrom)
        {
            SyntheticNodeCustomTestDataElementContainer customDataElements = copyFrom.CustomDataElements;
            if (customDataElements == null)
            {
                return;
            }

            bool hasMetricValues = (0 < customDataElements.CountMetrics);
            bool hasDimensions = (1 < customDataElements.CountDimensions);
            if (!(hasMetricValues || hasDimensions))
            {
                return;
            }

            SyntheticNodeCustomTestDataElementContainer insightContainer = new SyntheticNodeCustomTestDataElementContainer();
            if (hasMetricValues)
            {
                insightContainer.ListMetrics = customDataElements.ListMetrics;
            }

            if (hasDimensions)
            {
                // Dimensions are added one at a time through Add, not by assigning the list.
                foreach (SyntheticNodeCustomTestDataElementDimension dimension in customDataElements.ListDimensions)
                {
                    insightContainer.Add(dimension);
                }
            }

            CustomDataElements = insightContainer;
        }

        #endregion
        #endregion
    }
}
