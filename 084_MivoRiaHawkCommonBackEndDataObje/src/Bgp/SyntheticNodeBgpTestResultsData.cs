/*
 * Holds the result of a BGP synthetic test by wrapping a BgpData and mapping the base result
 * members onto it: name, host, error code, failure flags and item count all read from BgpData. The
 * class adds its own version byte. Binary serialization writes the base data, then that byte, then
 * BgpData, and Read consumes them in the same order. Alert checks use the BgpData error state for
 * page failures and ask each BGP item whether it triggers an ASN alert.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.Contracts;
using System.IO;
using System.Net;
using System.Runtime.Serialization;
using MivoRia.Common.Core;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Data;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.DataObjectsEF;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Bgp
{
	[Serializable]
    [DataContract]
    public class SyntheticNodeBgpTestResultsData : SyntheticNode.DebugOnErrorBaseSyntheticNodeTestResultsData, IEquatable<SyntheticNodeBgpTestResultsData>
	{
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

		public SyntheticNodeBgpTestResultsData(SyntheticNodeBgpTestResultsData copyFrom)
			: base(copyFrom)
		{
			_versionBgp = copyFrom._versionBgp;
			// A new BgpData is built from the source's, so the clone does not share the same
			// BgpData instance.
			_bgpData = new BgpData(copyFrom._bgpData, true);
		}

		public SyntheticNodeBgpTestResultsData(SyntheticNode.DebugOnErrorBaseSyntheticNodeTestResultsData copyFrom, BgpData BgpData)
			: base(copyFrom, true, false)
		{
			// A null argument falls back to an empty BgpData, so members that dereference _bgpData
			// keep working.
			_bgpData = BgpData ?? new BgpData();
		}

        public SyntheticNodeBgpTestResultsData(BgpData bgp)
        {
            _bgpData = bgp ?? new BgpData();
        }
        #endregion

        #region Public Members

        public const byte CurrentVersionValueBgp = 1;
		public const string ClassName = "SyntheticNodeBgpTestResultsData";
		public const string RandomizeVersionBgpKey = ClassName + ".Version";

		private BgpData _bgpData;
		[DataMember]
		public BgpData Bgp
		{
			get { return _bgpData; }
			// Null assignments are ignored, which keeps _bgpData non-null for CountItems,
			// ErrorCode and the failure flags.
			set
			{
				if (value != null)
					_bgpData = value;
			}
		}

		public byte VersionBgp
		{
			get { return _versionBgp; }
			// Assignments go through ValidateVersionForReading against CurrentVersionValueBgp;
			// Randomize sets the version through this setter.
			private set { _versionBgp = BaseVersionedData.ValidateVersionForReading(value, CurrentVersionValueBgp); }
		}

		/// <summary>
		/// Unlike VersionBgp, this setter skips validation, so any byte can be stored.
		/// </summary>
		public byte VersionBgpForUnitTest
		{
			get { return _versionBgp; }
			set { _versionBgp = value; }
		}

        /// <summary>
        /// Address is always null; Host and Name both resolve to BgpData.QueryPrefix.
        /// </summary>
        public override IPAddress Address => null;

        public override long ByteLengthTotalPageWithoutLoadCheck
        {
            // A missing ByteLengthPage gives 0.
            get => ByteLengthPage.GetValueOrDefault();
        }

        public override int CountItems
        {
            get => _bgpData.CountItems;
        }

		public override int ErrorCode => (int) _bgpData.ErrorCode;

        public override bool HasConnectionFailure => _bgpData.HasConnectionFailure;

        public override bool HasDnsFailure { get => _bgpData.HasDnsFailure; }

        public override bool HasError { get => _bgpData.HasError; }

        public override string Host => Name;

        public override string Name => _bgpData.QueryPrefix;

        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
		{
			// Base parameters are always built for base version 2, whatever version is requested;
			// the BGP version is then resolved under RandomizeVersionBgpKey.
			IDictionary<string, RandomizeParameter> dictionaryBaseParameters = SyntheticNode.DebugOnErrorBaseSyntheticNodeTestResultsData.GetVersionParameters(2, parameters);
			return RandomizeUtility.GetVersionParameters(version, dictionaryBaseParameters, CurrentVersionValueBgp, RandomizeVersionBgpKey);
		}

        public override void Clear()
		{
			base.Clear();
			// Only the contents are cleared; the BgpData instance stays in place.
			_bgpData.Clear();
		}

		public override object Clone()
		{
			return new SyntheticNodeBgpTestResultsData(this);
		}

        public override SyntheticNode.BaseSyntheticNodeRawData CreateRawData() { return new SyntheticNodeBgpRawData(); }

        public override void Randomize(IDictionary<string, RandomizeParameter> parameters)
		{
			base.Randomize(parameters);
			VersionBgp = RandomizeUtility.RandomByte(parameters, RandomizeVersionBgp);
            _bgpData.Randomize(parameters);
			ContentHashCodeDJB2 = 0;
			ActualRuntime = ReportWindowTime;
		}

		public override void Read(BinaryReader reader)
		{
			base.Read(reader);

			// The byte is read straight into the field, bypassing the validating setter; this
			// order must mirror Write.
			_versionBgp = reader.ReadByte();
            ((BaseVersionedData)_bgpData).Read(reader);
        }

		public override void Write(BinaryWriter writer)
		{
			base.Write(writer);

			// The field is passed by ref, so the validator can adjust _versionBgp before the
			// returned byte is written.
			writer.Write(BaseVersionedData.ValidateVersionForWriting(ref _versionBgp, CurrentVersionValueBgp));
            ((BaseVersionedData)_bgpData).Write(writer);
        }

        /// <summary>
        /// Zero maps to None. DNS is tested before connection, so a code that matches both is
        /// reported as Dns. Any other nonzero code is Other.
        /// </summary>
        public override AvailableSyntheticErrorType GetErrorType(int errorCode)
        {
            AvailableSyntheticErrorType errorType = AvailableSyntheticErrorType.None;
            if (errorCode != 0)
            {
                if (BgpData.IsErrorDns(errorCode))
                    errorType = AvailableSyntheticErrorType.Dns;
                else if (BgpData.IsErrorConnection(errorCode))
                    errorType = AvailableSyntheticErrorType.Connection;
                else
                    errorType = AvailableSyntheticErrorType.Other;
            }
            return errorType;
        }

        public override void ValidateVersion()
		{
			base.ValidateVersion();
            BinaryFileUtility.ValidateVersion(this, nameof(VersionBgp), VersionBgp, CurrentVersionValueBgp);
			_bgpData?.ValidateVersion();
        }

        public override bool Equals(SyntheticNode.PrimaryBaseSyntheticNodeTestResultsData other)
        {
            // Any other subtype, or null, fails the pattern and yields false.
            return other is SyntheticNodeBgpTestResultsData otherBgp ? Equals(otherBgp) : false;
        }

        /// <summary>
        /// Returns false and leaves countTriggers unchanged when there is an error or no items.
        /// Otherwise every item is checked without stopping early; for example, 3 items of which 2
        /// trigger add 2 to countTriggers and return true.
        /// </summary>
        public override bool GetAlertAsn(FeederAlertGroupItem alertGroupItem, ref uint countTriggers)
        {
            if (HasError)
                return false;

            List<BgpDataItem> listItems = _bgpData.ListItems;
            int countItems = listItems?.Count ?? 0;
            if (countItems == 0)
                return false;

            bool wasTriggered = false;
            for (int i = 0; i < countItems; i++)
            {
                if (listItems[i].GetAlertAsn(alertGroupItem))
                {
                    wasTriggered = true;
                    ++countTriggers;
                }
            }

            return wasTriggered;
        }

        public bool Equals(SyntheticNodeBgpTestResultsData other)
		{
			// Equal only when base data, BGP version and BgpData all match.
			var result = base.Equals(other) && _versionBgp.Equals(other._versionBgp) && _bgpData.Equals(other._bgpData);
			return result;
		}

        #endregion

        #region Private Members

        /// <summary>
        /// Triggers only on a BgpData error that IsErrorIgnorable does not exclude; errorCode is
        /// set only when it triggers, and the other ref arguments are left untouched.
        /// </summary>
        protected override bool CheckAlertPageFailure(FeederAlertGroupItem alertGroupItem, ref ushort errorCode, ref string errorValue, ref byte transactionStepIndex, ref string transactionStepName)
        {
            bool wasTriggered = _bgpData.HasError && !IsErrorIgnorable(alertGroupItem);
            if (wasTriggered)
                errorCode = (ushort) _bgpData.ErrorCode;

            return wasTriggered;
        }

        protected override void GetMonitorContent(HtmlWriter writer)
        {
            // The format is fixed to ToDatabase, and the BGP row comes after the base content.
            MonitorFormat format = MonitorFormat.ToDatabase;

            base.GetMonitorContent(writer);

            writer.TableKeyValueRecord("BGP", MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, _bgpData));
        }

        /// <summary>
        /// Replaces CustomDataElements with a new container that holds the source's metrics if
        /// there are any, and its dimensions only when there is more than one. For example, 0
        /// metrics and 1 dimension leave CustomDataElements unchanged.
        /// </summary>
        private void CopyInsight(SyntheticNode.DebugOnErrorBaseSyntheticNodeTestResultsData copyFrom)
        {
            SyntheticNode.SyntheticNodeCustomTestDataElementContainer container = copyFrom.CustomDataElements;
            if (container == null)
                return;

            bool hasMetrics = 0 < container.CountMetrics;
            bool hasValues = 1 < container.CountDimensions;
            if (hasMetrics || hasValues)
            {
                SyntheticNode.SyntheticNodeCustomTestDataElementContainer cleanContainer = new SyntheticNode.SyntheticNodeCustomTestDataElementContainer();

                if (hasMetrics)
                    cleanContainer.ListMetrics = container.ListMetrics;

                if (hasValues)
                {
                    foreach (SyntheticNode.SyntheticNodeCustomTestDataElementDimension element in container.ListDimensions)
                    {
                        // Dimensions are added one at a time through Add, while metrics are
                        // assigned as a whole list.
                        cleanContainer.Add(element);
                    }
                }

                CustomDataElements = cleanContainer;
            }
        }

        #endregion

        #region Data Members

        /// <summary>
        /// Default parameter for the version draw in Randomize, keyed by RandomizeVersionBgpKey.
        /// </summary>
        private static readonly RandomizeParameter RandomizeVersionBgp = new RandomizeParameter(RandomizeVersionBgpKey, CurrentVersionValueBgp);

        /// <summary>
        /// New instances start at the current BGP version.
        /// </summary>
        private byte _versionBgp = CurrentVersionValueBgp;

        #endregion
    }
}
