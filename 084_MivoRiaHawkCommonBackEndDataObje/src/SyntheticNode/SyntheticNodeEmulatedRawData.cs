using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using MivoRia.Common.Core.Constants;
using MivoRia.Common.Core.FileSystem;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.BackEndDataObjects.Measurements;
using MivoRia.Hawk.Common.BackEndDataObjects.PageSpeed;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{
	/// <summary>
	/// Summary description for SyntheticNodeEmulatedData
	/// </summary>
	public class SyntheticNodeEmulatedRawData : SyntheticNodeSingleObjectRawData,
 IEquatable<SyntheticNodeEmulatedRawData>, ISyntheticTestRawStepData
	{

		#region New in V2

		#region Constants

		/// <summary>
		/// The class name.
		/// </summary>
		public const string ClassName = "SyntheticNodeEmulatedRawData";

		public const string RandomizeVersionSNEKey = "SyntheticNodeEmulatedRawData.Version";
		public const string RandomizeContentBytesTotalKey = "SyntheticNodeEmulatedRawData.ContentBytesTotal";
		public const string RandomizeContentBytesTotalActualKey = "SyntheticNodeEmulatedRawData.ContentBytesTotalActual";
		public const string RandomizeCountStackMapServicesKey = "SyntheticNodeEmulatedRawData.CountStackMapServices";
		public const string RandomizeHasNextStepKey = "SyntheticNodeEmulatedRawData.HasNextStep";
		public const string RandomizeHasStepNameKey = "SyntheticNodeEmulatedRawData.HasStepName";
		public const string RandomizeHeaderBytesTotalKey = "SyntheticNodeEmulatedRawData.HeaderBytesTotal";
		public const string RandomizePageSpeedScoreKey = "SyntheticNodeEmulatedRawData.PageSpeedScore";
		public const string RandomizeStepNameKey = "SyntheticNodeEmulatedRawData.StepName";
		public const string RandomizeStepNameIndexKey = "SyntheticNodeEmulatedRawData.StepNameIndex";
		public const string RandomizeTransactionCommandFailureKey = "SyntheticNodeEmulatedRawData.TransactionCommandFailure";

		protected const string JsonKeyScores = "Score";
		private const string JsonSubKeyContentBytesTotal = "TotalContent";
		private const string JsonSubKeyHeaderBytesTotal = "TotalHeaders";
		private const string JsonSubKeyPageSpeedScore = "PageSpeed";
		private const string JsonSubKeyTransactionCommandFailure = "TransactionCommandFailure";
		internal const string JsonKeyNextStep = "NextStep";
		#endregion Constants

		#region Randomize

        /// <summary>
        /// The <see cref="VersionSNE"/>
        /// </summary>
        private static readonly RandomizeParameter RandomizeVersionSNE = new RandomizeParameter(RandomizeVersionSNEKey, CurrentVersionValueSNE);

		/// <summary>
		/// The <see cref="ContentBytesTotal"/>
		/// </summary>
		private static readonly RandomizeParameter RandomizeContentBytesTotal = new RandomizeParameter(RandomizeContentBytesTotalKey, 100, 10000000);

		/// <summary>
		/// The <see cref="ContentBytesTotalActual"/>
		/// </summary>
		private static readonly RandomizeParameter RandomizeContentBytesTotalActual = new RandomizeParameter(RandomizeContentBytesTotalActualKey, 100, 10000000);

        /// <summary>
        /// The count of <see cref="StackMapDataCollection"/>
        /// </summary>
        private static readonly RandomizeParameter RandomizeCountStackMapServices = new RandomizeParameter(RandomizeCountStackMapServicesKey, 1, 5);

		/// <summary>
		/// The <see cref="NextStepRawData"/>
		/// </summary>
		private static readonly RandomizeParameter RandomizeHasNextStep = new RandomizeParameter(RandomizeHasNextStepKey, 0, 0, 0, 0, 1);

		/// <summary>
		/// The <see cref="StepName"/>
		/// </summary>
		private static readonly RandomizeParameter RandomizeHasStepName = new RandomizeParameter(RandomizeHasStepNameKey, 0, 0, 0, 1);

		/// <summary>
		/// The <see cref="HeaderBytesTotal"/>
		/// </summary>
		private static readonly RandomizeParameter RandomizeHeaderBytesTotal = new RandomizeParameter(RandomizeHeaderBytesTotalKey, 2000, 10000);

		/// <summary>
		/// The <see cref="PageSpeedScore"/>
		/// </summary>
		private static readonly RandomizeParameter RandomizePageSpeedScore = new RandomizeParameter(RandomizePageSpeedScoreKey, 0, 0, 10, 20, 30, 40, 50, 60, 70, 80, 90, 100);

		/// <summary>
		/// The <see cref="StepName"/>
		/// </summary>
		private static readonly RandomizeParameter RandomizeStepName = new EnglishStringRandomizeParameter(RandomizeStepNameKey, 8, 16);

		/// <summary>
		/// The <see cref="StepNameIndex"/>
		/// </summary>
		private static readonly RandomizeParameter RandomizeStepNameIndex = new RandomizeParameter(RandomizeStepNameIndexKey, 0, 0, 0, 1, 2, 3);

		private static readonly RandomizeParameter RandomizeTransactionCommandFailure = new EnglishStringRandomizeParameter(RandomizeTransactionCommandFailureKey, RandomizeStringCase.OnlyFirstCharIsCapitalized, 16, 64);

		/// <summary>
		/// Fills the <see cref="SyntheticNodeEmulatedRawData"/> with random values based on the <paramref name="parameters"/>.
		/// </summary>
		/// <param name="parameters"></param>
		public override void Randomize(IDictionary<string, RandomizeParameter> parameters)
		{
			// Randomize the parent
			base.Randomize(parameters);

			// Clears the cached stack map service set so it is rebuilt from the randomized data.
			SetStackMapServicesUsed = null;
			VersionSNE = RandomizeUtility.RandomByte(parameters, RandomizeVersionSNE);

			// Byte totals and a chained next step are generated only for records without a load
			// error.
			if (!HasErrorLoad)
			{
				_headerBytesTotal = RandomizeUtility.RandomInt(parameters, RandomizeHeaderBytesTotal);
				_contentBytesTotal = RandomizeUtility.RandomInt(parameters, RandomizeContentBytesTotal);

				if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasNextStep))
				{
					_nextStepRawData = CreateNextStepRawData();
					_nextStepRawData.Randomize(parameters);
				}
			}

			if (_versionSNE > 2)
			{
				_pageSpeedScore = RandomizeUtility.RandomByte(parameters, RandomizePageSpeedScore);
				// A zero score is stored as null, so randomized data never carries an explicit
				// zero page speed score.
				if (_pageSpeedScore.Value == 0)
					_pageSpeedScore = null;

				if (_versionSNE >= 4 && _versionSNE <= 5)
				{
					// Zones and hosts are generated only when none exist yet, so a base class that
					// already filled them is kept.
					var hasContentZones = ContentZoneDictionary == null && RandomizeUtility.RandomBoolean(parameters, RandomizeHasContentZones);
					if (hasContentZones)
						ContentZoneDictionary = RandomizeUtility.RandomizeObject<SyntheticNodeContentZoneDictionary>(parameters);

					var hasHostCollections = HostCollectionDictionary == null && RandomizeUtility.RandomBoolean(parameters, RandomizeHasHostCollections);
					if (hasHostCollections)
						HostCollectionDictionary = RandomizeUtility.RandomizeObject<SyntheticNodeHostCollectionDictionary>(parameters);

					if (_versionSNE == 5)
					{
						if (hasContentZones && !CountContentZones.HasValue)
							CountContentZones = RandomizeUtility.RandomShort(parameters, RandomizeCountContentZones);
						if (hasHostCollections && !CountHostCollections.HasValue)
							CountHostCollections = RandomizeUtility.RandomShort(parameters, RandomizeCountHostCollections);
					}
				}

				if (_versionSNE > 6)
				{
					_requestStatsData = RandomizeUtility.RandomizeObject<HttpRequestStatsData>(parameters);
					// Randomized request stats that come out empty are dropped, matching how the
					// Json and Xml readers treat empty stats.
					if (!HasRequestStatsData)
						_requestStatsData = null;

					if (_versionSNE > 7)
					{
						if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasStepName))
						{
							_stepNameIndex = RandomizeUtility.RandomUShort(parameters, RandomizeStepNameIndex);
							// Index zero is stored as null because the index is one-based; with
							// choices 0,0,0,1,2,3 half the named steps have no index.
							if (_stepNameIndex.Value == 0)
								_stepNameIndex = null;

							if (_versionSNE > 8)
							{
								StepName = RandomizeUtility.RandomString(parameters, RandomizeStepName);

								if (_versionSNE > 9)
								{
									// Capped at the content total, so the actual bytes never
									// exceed the total; with a null total the cap is 0.
									_contentBytesTotalActual = Math.Min(RandomizeUtility.RandomInt(parameters, RandomizeContentBytesTotalActual), _contentBytesTotal.GetValueOrDefault());

									if (_versionSNE > 11)
									{
										TransactionCommandFailure = RandomizeUtility.RandomString(parameters, RandomizeTransactionCommandFailure);

										if (_versionSNE > 12)
										{
											var setInternetServicesUsed = SetInternetServicesUsed;
											if (setInternetServicesUsed != null)
											{
												_dictionaryErrorTypeToInternetServices = new Dictionary<AvailableSyntheticErrorType, HashSet<Int16>>();
												// Only the record's own error type is mapped, to the
												// services currently in use.
												_dictionaryErrorTypeToInternetServices[ErrorType] = setInternetServicesUsed;
											}
										}

										if (_versionSNE > 13)
										{
											if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasStackMapServices))
											{
												StackMapDataCollection = Enumerable.Range(0, RandomizeUtility.RandomByte(parameters, RandomizeCountStackMapServices))
													.Select(i => RandomizeUtility.RandomizeObject<StackMapServiceData>(parameters))
													.ToArray();
											}
										}
									}
								}
							}
						}
					}
				}
			}

			// Reset so AllowChildRequestData depends only on CountItems for generated data.
			CountRedirects = 0;
		}
        #endregion Randomize

        #region Version

        /// <summary>
        /// The current version for the <see cref="SyntheticNodeEmulatedRawData"/> to serialize/deserialize records.
        /// </summary>
        public const byte CurrentVersionValueSNE = 14;

        /// <summary>
        /// The <see cref="VersionSNE"/>. Default is <see cref="CurrentVersionValueSNE"/>.
        /// </summary>
        private byte _versionSNE = CurrentVersionValueSNE;

        /// <summary>
        /// Gets the <see cref="CurrentVersionValueSNE"/>.
        /// </summary>
        public byte VersionSNE
        {
            get { return _versionSNE; }
            private set {	_versionSNE = ValidateVersionForReading(value, CurrentVersionValueSNE); }
        }

        /// <summary>
        /// Writes the <see cref="SyntheticNodeEmulatedRawData"/> structure fields across <see cref="_versionSNE"/> where version == <see cref="CurrentVersionValueSNE"/> from <see cref="SyntheticNodeSingleObjectRawData.CurrentVersionValue"/>.
        /// </summary>
        /// <param name="writer"></param>
        public override void WriteNoEndOfRecord(BinaryWriter writer)
		{
			// Write the parent data
			base.WriteNoEndOfRecord(writer);

			// Write the version
			writer.Write(ValidateVersionForWriting(ref _versionSNE, CurrentVersionValueSNE));

			// Write the byte totals
			BinaryFileUtility.WriteNullable(writer, _headerBytesTotal);
			BinaryFileUtility.WriteNullable(writer, _contentBytesTotal);

			// Write the extra
			if (_versionSNE == 1)
			{
				// Get rid of this field
				writer.Write(false);
			}
			else if (_versionSNE > 2)
			{
				BinaryFileUtility.WriteNullable(writer, _pageSpeedScore);
				if (_versionSNE > 6)
				{
					BinaryFileUtility.WriteObject(writer, _requestStatsData);
					if (_versionSNE > 7)
					{
						BinaryFileUtility.WriteNullable(writer, _stepNameIndex);
						if (_versionSNE > 8)
						{
							BinaryFileUtility.WriteNullable(writer, _hashDJB2StepName);
							if (_versionSNE > 9)
							{
								BinaryFileUtility.WriteNullable(writer, _contentBytesTotalActual);
								if (_versionSNE > 10)
								{
									// Only one of hash or name identifies the step: the name is
									// written only when the hash is absent, so readers depend on
									// this exact condition.
									if (!_hashDJB2StepName.HasValue)
										BinaryFileUtility.WriteVarString1(writer, _stepName);
									if (_versionSNE > 11)
									{
										BinaryFileUtility.WriteVarString1(writer, _transactionCommandFailure);
										if (_versionSNE > 12)
										{
											// Get the count, with null check
											var bCount = (byte)_dictionaryErrorTypeToInternetServices.SafeCount();
											writer.Write(bCount);

											if (bCount > 0)
											{
												foreach (var kvp in _dictionaryErrorTypeToInternetServices)
												{
													writer.Write((byte)kvp.Key);
													BinaryFileUtility.WriteShortCollection2(writer, kvp.Value);
												}
											}

											if (_versionSNE > 13)
											{
												BinaryFileUtility.WriteCollection1(writer, StackMapDataCollection);
											}
										}
									}
								}
							}
						}
					}
				}
 			}

			// Version 5 is the only version that writes these counts, and they follow the
			// versioned block.
			if (_versionSNE == 5)
			{
                BinaryFileUtility.WriteNullable(writer, CountContentZones);
				BinaryFileUtility.WriteNullable(writer, CountHostCollections);
			}

			// Write the first step data if exists
			BinaryFileUtility.WriteObject(writer, _nextStepRawData);
        }

        /// <summary>
        /// Reads the <see cref="SyntheticNodeEmulatedRawData"/> structure fields across versions <see cref="_versionSNE"/>.
        /// </summary>
        /// <param name="reader"></param>
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "<Pending>")]
        public override void ReadNoEndOfRecord(BinaryReader reader)
		{
			// Read the parent structure
			base.ReadNoEndOfRecord(reader);

			// Variables
			// Read the version
			VersionSNE = reader.ReadByte();

			// Read the byte totals
			BinaryFileUtility.ReadNullable(reader, out _headerBytesTotal);
			BinaryFileUtility.ReadNullable(reader, out _contentBytesTotal);

			// Read the extra
			_pageSpeedScore = null;
            _requestStatsData = null;
            _stepNameIndex = null;
            _hashDJB2StepName = null;
            _contentBytesTotalActual = null;
            if (_versionSNE == 1)
			{
				// Get rid of this field
                reader.ReadBoolean();
			}
			else if (_versionSNE > 2)
			{
				BinaryFileUtility.ReadNullable(reader, out _pageSpeedScore);
                if (_versionSNE > 6)
                {
                    BinaryFileUtility.ReadObject(reader, ref _requestStatsData);
                    if (_versionSNE > 7)
                    {
                        BinaryFileUtility.ReadNullable(reader, out _stepNameIndex);
                        if (_versionSNE > 8)
                        {
                            BinaryFileUtility.ReadNullable(reader, out _hashDJB2StepName);
                            if (_versionSNE > 9)
                            {
                                BinaryFileUtility.ReadNullable(reader, out _contentBytesTotalActual);
                                if (_versionSNE > 10)
                                {
                                    // The step name is present in the stream only when no hash was
                                    // written, matching the writer; a record with a hash leaves
                                    // the name unset.
                                    if (!_hashDJB2StepName.HasValue)
                                        BinaryFileUtility.ReadVarString1(reader, ref _stepName);
									if (_versionSNE > 11)
									{
										string commandFailure = String.Empty;
										BinaryFileUtility.ReadVarString1(reader, ref commandFailure);
										TransactionCommandFailure = commandFailure;
                                        if (_versionSNE > 12)
                                        {
                                            // Read the count
                                            var bCount = reader.ReadByte();
                                            // A zero count leaves the existing dictionary in place
                                            // rather than clearing it.
                                            if (bCount > 0)
                                            {
                                                var dictionary = new Dictionary<AvailableSyntheticErrorType, HashSet<Int16>>(bCount);

                                                for (int i = 0; i < bCount; i++)
                                                {
                                                    var key = reader.ReadByte();
                                                    var list = BinaryFileUtility.ReadShortHashSet2(reader);
                                                    
                                                    // A null set read from the stream skips its key, so
                                                    // the rebuilt dictionary can have fewer entries than
                                                    // the count.
                                                    if (list != null)
                                                        dictionary[(AvailableSyntheticErrorType)key] = new HashSet<Int16>(list);
                                                }

                                                _dictionaryErrorTypeToInternetServices = dictionary;
                                            }

                                            if (_versionSNE > 13)
                                            {
                                                StackMapServiceData[] stackMapServicesCollection = null;
                                                BinaryFileUtility.ReadArray1(reader, ref stackMapServicesCollection);
                                                StackMapDataCollection = stackMapServicesCollection;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
 			}

			// Version 5 appends the two zone and host counts after the versioned block; this must
			// mirror the position used in WriteNoEndOfRecord.
			if (_versionSNE == 5)
			{
				// Get the data
                BinaryFileUtility.ReadNullable(reader, out Int16? ccz);
                CountContentZones = ccz;
                BinaryFileUtility.ReadNullable(reader, out Int16? chc);
				CountHostCollections = chc;
			}

			// Read the first step data if exists
			ReadNextStepRawData(reader);
		}

        /// <summary>
        /// Writes the <see cref="SyntheticNodeEmulatedRawData"/> structure fields as Json formatted properties within the parent [JsonDictionaryKeySyntheticNodeTestResults][JsonDictionaryKeySyntheticNodeTestResults2]. 
        /// Test results version 2 writes 'compossed' properties since SyntheticNodeEmulatedTransactionSummaryData shares cyclical dependency.
        /// </summary>
        /// <param name="dictionary"></param>
        public override void Write(IDictionary<string, JsonObject> dictionary)
		{
            // write the parent
            base.Write(dictionary);

			JsonObject jsonObject;

			// Write the byte counters
			if (_contentBytesTotal.HasValue || _headerBytesTotal.HasValue)
			{
				var crossPlatformDictionary = JsonObject.GetJsonDictionaryForWriting(dictionary, JsonKeyByteCounters);
				var byteCounterDictionary = JsonObject.GetJsonDictionaryForWriting(crossPlatformDictionary, JsonKeyByteCountersResponse);
				if (_contentBytesTotal.HasValue)
					byteCounterDictionary[JsonSubKeyContentBytesTotal] = new JsonObject(_contentBytesTotal.Value);
				if (_headerBytesTotal.HasValue)
					byteCounterDictionary[JsonSubKeyHeaderBytesTotal] = new JsonObject(_headerBytesTotal.Value);
			}

			// Write the page speed score
			if (_pageSpeedScore.HasValue)
			{
				var scoreDictionary = JsonObject.GetJsonDictionaryForWriting(dictionary, JsonKeyScores);
				scoreDictionary[JsonSubKeyPageSpeedScore] = new JsonObject(_pageSpeedScore.Value);
			}

            // Write the html / css stats
            if (_requestStatsData != null)
                _requestStatsData.Write(dictionary);

            // Write the cmd-failure if exists
            if (!String.IsNullOrEmpty(_transactionCommandFailure))
				dictionary[JsonSubKeyTransactionCommandFailure] = new JsonObject(_transactionCommandFailure);

			// Write the first step data if exists
			if (_nextStepRawData != null)
			{
				_nextStepRawData.Write(out jsonObject);
				dictionary[JsonKeyNextStep] = jsonObject;
			}
		}

        /// <summary>
        /// Reads the <see cref="SyntheticNodeEmulatedRawData"/> structure fields as Json formatted properties within the parent [JsonDictionaryKeySyntheticNodeTestResults][JsonDictionaryKeySyntheticNodeTestResults2].
        /// Test results version 2 reads 'compossed' properties since SyntheticNodeEmulatedTransactionSummaryData shares cyclical dependency.
        /// </summary>
        /// <param name="dictionary"></param>
        public override void Read(IDictionary<string, JsonObject> dictionary)
		{
			// Read the parent
			base.Read(dictionary);

			// The JsonObject reference
			JsonObject jsonObject;

			// Read the byte counters
			var crossPlatformDictionary = JsonObject.GetJsonDictionaryForReading(dictionary, JsonKeyByteCounters);
			if (crossPlatformDictionary != null)
			{
				var byteCounterDictionary = JsonObject.GetJsonDictionaryForReading(crossPlatformDictionary, JsonKeyByteCountersResponse);
				if (byteCounterDictionary != null)
				{
					if (byteCounterDictionary.TryGetValue(JsonSubKeyContentBytesTotal, out jsonObject))
						if (jsonObject.IsInteger)
							_contentBytesTotal = MathUtility.ValidateInt(jsonObject.IntegerObject);
					if (byteCounterDictionary.TryGetValue(JsonSubKeyHeaderBytesTotal, out jsonObject))
						if (jsonObject.IsInteger)
							_headerBytesTotal = MathUtility.ValidateInt(jsonObject.IntegerObject);
				}
			}

			// Read the page speed score
			var scoreDictionary = JsonObject.GetJsonDictionaryForReading(dictionary, JsonKeyScores);
			if (scoreDictionary != null)
			{
				if (scoreDictionary.TryGetValue(JsonSubKeyPageSpeedScore, out jsonObject))
					if (jsonObject.IsInteger)
						_pageSpeedScore = MathUtility.ValidateByte(jsonObject.IntegerObject);
			}

            // Read the html/css stats
            _requestStatsData = new HttpRequestStatsData();
            _requestStatsData.Read(dictionary);
            if (_requestStatsData.IsEmpty)
                _requestStatsData = null;

            if (dictionary.TryGetValue(JsonSubKeyTransactionCommandFailure, out jsonObject) && jsonObject.IsString)
				TransactionCommandFailure = jsonObject.StringObject;

			if (dictionary.TryGetValue(JsonKeyNextStep, out jsonObject))
			{
				_nextStepRawData = CreateNextStepRawData();
				_nextStepRawData.Read(jsonObject);
			}
		}

        /// <summary>
        /// Writes the <see cref="SyntheticNodeEmulatedRawData"/> structure fields as Xml formatted properties within the parent [XmlNodeNameSyntheticNodeTestResults][XmlNodeNameSyntheticNodeTestResults2].
        /// Test results version 2 writes 'compossed' properties since SyntheticNodeEmulatedTransactionSummaryData shares cyclical dependency.
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="document"></param>
        public override void Write(XmlNode parent, XmlDocument document)
		{
            // Write the parent
            base.Write(parent, document);

			// Write the byte counters
			if (_contentBytesTotal.HasValue || _headerBytesTotal.HasValue)
			{
				var nodeCrossPlatform = XmlUtility.GetXmlNodeForWriting(parent, document, JsonKeyByteCounters);
				var nodeByteCounter = XmlUtility.GetXmlNodeForWriting(nodeCrossPlatform, document, JsonKeyByteCountersResponse);
				if (_contentBytesTotal.HasValue)
					XmlUtility.GetXmlNodeForWritingValue(nodeByteCounter, document, JsonSubKeyContentBytesTotal, _contentBytesTotal.Value);
				if (_headerBytesTotal.HasValue)
					XmlUtility.GetXmlNodeForWritingValue(nodeByteCounter, document, JsonSubKeyHeaderBytesTotal, _headerBytesTotal.Value);
			}

			// Write the scores
			if (_pageSpeedScore.HasValue)
			{
				var scoreNode = XmlUtility.GetXmlNodeForWriting(parent, document, JsonKeyScores);
				XmlUtility.GetXmlNodeForWritingValue(scoreNode, document, JsonSubKeyPageSpeedScore, _pageSpeedScore.Value);
			}

            // Write the cmd-failure
            if (!String.IsNullOrEmpty(_transactionCommandFailure))
				XmlUtility.GetXmlNodeForWritingValue(parent, document, JsonSubKeyTransactionCommandFailure, _transactionCommandFailure);

            // Write the html/css stats
            if (_requestStatsData != null)
                _requestStatsData.Write(parent, document);

            if (_nextStepRawData != null)
			{
				var writeNode = XmlUtility.GetXmlNodeForWriting(parent, document, JsonKeyNextStep);
				_nextStepRawData.Write(writeNode, document);
			}
		}

        /// <summary>
        /// Reads the <see cref="SyntheticNodeEmulatedRawData"/> structure fields as Xml formatted properties within the parent [XmlNodeNameSyntheticNodeTestResults][XmlNodeNameSyntheticNodeTestResults2].
        /// Test results version 2 reads 'compossed' properties since SyntheticNodeEmulatedTransactionSummaryData shares cyclical dependency.
        /// </summary>
        /// <param name="parent"></param>
        public override void Read(XmlNode parent)
		{
            // Read the parent
            base.Read(parent);

			// The node reference
			XmlNode node;

			// Read the byte counters
			var nodeCrossPlatform = XmlUtility.GetXmlNodeForReading(parent, JsonKeyByteCounters);
			if (nodeCrossPlatform != null)
			{
				var nodeByteCounter = XmlUtility.GetXmlNodeForReading(nodeCrossPlatform, JsonKeyByteCountersResponse);
				if (nodeByteCounter != null)
				{
					node = XmlUtility.GetXmlNodeForReading(nodeByteCounter, JsonSubKeyContentBytesTotal);
					if (node != null)
						_contentBytesTotal = XmlUtility.GetXmlNodeInt(node);
					node = XmlUtility.GetXmlNodeForReading(nodeByteCounter, JsonSubKeyHeaderBytesTotal);
					if (node != null)
						_headerBytesTotal = XmlUtility.GetXmlNodeInt(node);
				}
			}

			// Read the page speed score
			var pageSpeedNode = XmlUtility.GetXmlNodeForReading(parent, JsonKeyScores);
			if (pageSpeedNode != null)
			{
				node = XmlUtility.GetXmlNodeForReading(pageSpeedNode, JsonSubKeyPageSpeedScore);
				if (node != null)
					_pageSpeedScore = XmlUtility.GetXmlNodeByte(node);
			}

            // Read the html/css stats
            _requestStatsData = new HttpRequestStatsData();
            _requestStatsData.Read(parent);
            if (_requestStatsData.IsEmpty)
                _requestStatsData = null;

            node = XmlUtility.GetXmlNodeForReading(parent, JsonSubKeyTransactionCommandFailure);
            if (node != null)
                TransactionCommandFailure = XmlUtility.GetXmlNodeString(node);
            
            var nodeTransaction = XmlUtility.GetXmlNodeForReading(parent, JsonKeyNextStep);
			if (nodeTransaction != null)
			{
				_nextStepRawData = CreateNextStepRawData();
				_nextStepRawData.Read(nodeTransaction);
			}
		}
        
        /// <summary>
        /// Is <see cref="Object.Equals(Object)"/> override. Calls the <see cref="Equals(SyntheticNodeEmulatedRawData)"/> if <paramref name="other"/> is a <see cref="SyntheticNodeEmulatedRawData"/>.
        /// </summary>
        /// <param name="other"></param>
        /// <returns><c>true</c> if the <see cref="object"/> is <see cref="SyntheticNodeEmulatedRawData"/> and <b>Equals</b> to parameter <see cref="SyntheticNodeEmulatedRawData"/>, otherwise <c>false</c>.</returns>
        public override bool Equals(BaseSyntheticNodeRawData other)
		{
            return other is SyntheticNodeEmulatedRawData value && this.Equals(value);
		}
        
        /// <summary>
        /// Checks for equality to <paramref name="other"/> <see cref="SyntheticNodeEmulatedRawData"/>.
        /// </summary>
        /// <param name="other"></param>
        /// <returns>Returns <c>true</c> if the values of properties to the <paramref name="other"/> <see cref="SyntheticNodeEmulatedRawData"/> are equal, otherwise <c>false</c>.</returns>
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "<Pending>")]
		public bool Equals(SyntheticNodeEmulatedRawData other)
		{
			// If either side came from binary, fields that only the binary form carries (version,
			// step index, hash, actual bytes, error map, stack map) take part in the comparison;
			// otherwise they are skipped because Json and Xml do not round-trip them.
			var readFromBinary = IsReadFromBinary || other.IsReadFromBinary;

            return base.Equals(other) &&
                    (!readFromBinary || _versionSNE.Equals(other._versionSNE)) &&
					_headerBytesTotal.ObjectEquals(other._headerBytesTotal) &&
					_contentBytesTotal.ObjectEquals(other._contentBytesTotal) &&
					_pageSpeedScore.ObjectEquals(other._pageSpeedScore) &&
					_nextStepRawData.ObjectEquals(other._nextStepRawData) &&
                    _requestStatsData.ObjectEquals(other._requestStatsData) &&
                    String.Equals(_transactionCommandFailure, other._transactionCommandFailure) &&
                    (!readFromBinary || 
					_stepNameIndex.ObjectEquals(other._stepNameIndex) &&
					_hashDJB2StepName.ObjectEquals(other._hashDJB2StepName) &&
					_contentBytesTotalActual.ObjectEquals(other._contentBytesTotalActual) &&
					(readFromBinary && _hashDJB2StepName == null && _versionSNE > 9 ? String.Equals(_stepName, other._stepName) : true) &&
                    (!readFromBinary || AreErrorTypeDictionariesEqual(_dictionaryErrorTypeToInternetServices, other._dictionaryErrorTypeToInternetServices))
                    && (!readFromBinary ||
                    StackMapDataCollection.SafeSequenceEqual(other.StackMapDataCollection))
					);
		}
		#endregion

        #endregion New in V2

        #region Properties
        #region Bytes

        /// <summary>
        /// The <see cref="ContentBytesTotal"/>.
        /// </summary>
        private int? _contentBytesTotal;

        /// <summary>
        /// The <see cref="int"/> value of the non-cached url content bytes.
        /// </summary>
        public override int? ContentBytesTotal
        {
            get { return _contentBytesTotal; }
            set { _contentBytesTotal = value; }
        }

        /// <summary>
        /// The <see cref="ContentBytesTotalActual"/>
        /// </summary>
		private int? _contentBytesTotalActual;
        
		public override int? ContentBytesTotalActual
		{
			get { return _contentBytesTotalActual; }
			set { _contentBytesTotalActual = value; }
		}

		/// <summary>
		/// The <see cref="int"/> value of the total <see cref="HeaderBytesTotal"/> plus <see cref="BaseSyntheticNodeRawData.ContentBytesTotal"/>.
		/// </summary>
		public int? CountBytesTotal
        {
            // Null when either part is null, per the summing helper's name; e.g. 2,000 header
            // bytes plus 50,000 content bytes gives 52,000.
            get { return GetSummedValueWithNullCheck(_headerBytesTotal, _contentBytesTotal); }
        }

        /// <summary>
        /// The <see cref="int"/> value of the total <see cref="HeaderBytesTotal"/> plus <see cref="BaseSyntheticNodeRawData.ContentBytesTotalActual"/>.
		/// </summary>
		public int? CountBytesTotalActual
		{
			// Before version 10 no actual content count existed, so the plain content total stands
			// in.
			get { return GetSummedValueWithNullCheck(_headerBytesTotal, _versionSNE < 10 ? _contentBytesTotal : _contentBytesTotalActual); }
		}

		/// <summary>
		/// Run-time only. NOT serialized to [*]TestResults[2] for Monitor or Xml
		/// </summary>
		private Dictionary<AvailableSyntheticErrorType, HashSet<short>> _dictionaryErrorTypeToInternetServices;

        public Dictionary<AvailableSyntheticErrorType, HashSet<short>> DictionaryErrorTypeToInternetServices
        {
            get { return _dictionaryErrorTypeToInternetServices; }
            set { _dictionaryErrorTypeToInternetServices = value; }
        }   
        
        /// <summary>
        /// The <see cref="HeaderBytesTotal"/>.
        /// </summary>
        private int? _headerBytesTotal;

        /// <summary>
        /// The <see cref="int"/> value of the non-cached url header bytes.
        /// </summary>
        public override int? HeaderBytesTotal
        {
            get { return _headerBytesTotal; }
            set { _headerBytesTotal = value; }
        }

 		/// <summary>
        /// Indicates if a page was loaded without error
		/// </summary>
        public override bool IsPageAvailable
		{
			get { return IsPageAvailableStatic(ErrorCode, HasErrorLoad, HasErrorSsl, HasErrorObjectContentSystem, HasErrorTimeout, HasErrorPageContent, HasErrorOther, HasErrorTransaction); }
		}

		/// <summary>
		/// Seek to end of <see cref="NextStepRawData"/> null reference
		/// </summary>
		public SyntheticNodeEmulatedRawData LastStepRawData
		{
			get 
			{ 
				// Follows the chain to the last step; a cycle in NextStepRawData would make this
				// loop forever.
				for (var result = this; ; result = result._nextStepRawData)
                    if (result._nextStepRawData == null)
                        return result;
			}
		}

		/// <summary>
		/// The throughput calculated from <see cref="CountBytesTotal"/> and the total time.
		/// </summary>
		public override double? TotalThroughput
		{
			// A null byte count is treated as 0 for the throughput calculation.
			get { return SyntheticUtility.CalculateThroughput(CountBytesTotal.GetValueOrDefault(), TotalTimeMSec); }
		}
		#endregion Bytes

		#region Next Step

		/// <summary>
		/// The <see cref="SyntheticNodeEmulatedRawData"/> for the next URL step or null if none.
		/// </summary>
		protected SyntheticNodeEmulatedRawData _nextStepRawData;

		/// <summary>
		/// The <see cref="SyntheticNodeEmulatedRawData"/> for the next URL step or null if none.
		/// </summary>
		public SyntheticNodeEmulatedRawData NextStepRawData
        {
            get { return _nextStepRawData; }
            set { _nextStepRawData = value; }
        }
        #endregion Next Step

        #region Page Speed

        /// <summary>
        /// Member for <see cref="PageSpeedScore"/>
        /// </summary>
        private byte? _pageSpeedScore;

        /// <summary>
        /// The <see cref="byte"/> value of the <see cref="PageSpeedOutput"/>.Score or null if none.
        /// </summary>
        public byte? PageSpeedScore
        {
            get { return _pageSpeedScore; }
            set { _pageSpeedScore = value; }
        }

        /// <summary>
		/// The count of <see cref="PageSpeedScore"/> used for the page speed calculation.
		/// </summary>
        private int _pageSpeedCountScores;
  
		/// <summary>
		/// The sum totals of <see cref="PageSpeedScore"/> used for the average calculation
		/// </summary>
		private int _pageSpeedScoreSummaryTotal;
		#endregion Page Speed

		#region Request Stats

		/// <summary>
		/// The <see cref="HtmlCssStatsData"/> or null if none.
		/// </summary>
        private HttpRequestStatsData _requestStatsData;

		/// <summary>
		/// The <see cref="HtmlCssStatsData"/> or null if none.
		/// </summary>
		public HttpRequestStatsData RequestStatsData
        {
            get { return _requestStatsData; }
            set { _requestStatsData = value; }
        }

        /// <summary>
        /// Indicates if the <see cref="SyntheticNodeEmulatedRawData.RequestStatsData"/> is not null and not empty
        /// </summary>
        public bool HasRequestStatsData
        {
            get { return _requestStatsData != null && !_requestStatsData.IsEmpty; }
        }
        #endregion Request Stats

        #region Stack Map

        /// <summary>
        /// The stack map services aggregated during <see cref="Update"/>, keyed by service id.
        /// </summary>
        private Dictionary<int, StackMapServiceData> _dictionaryStackMapData;

        /// <summary>
        /// The stack map services or null if none.
        /// </summary>
        public StackMapServiceData[] StackMapDataCollection { get; set; }
        #endregion Stack Map

        #region Step Name

        /// <summary>
        /// Member for <see cref="StepName"/>
        /// </summary>
        private string _stepName;

        /// <summary>
        /// The <see cref="string"/> value of the <see cref="TransactionStepData"/>.StepName
        /// </summary>
        public string StepName
        {
            get { return _stepName; }
            set
            {
                _stepName = value;

                // Empty or null names clear the hash, so the binary writer falls back to writing
                // the name.
                if (!String.IsNullOrEmpty(_stepName))
                {
                    // Make sure it is clean
                    _stepName = ValidatePathOrStepName(_stepName);

                    // max length is 64
                    if (_stepName.Length > 64) _stepName = _stepName.Substring(0, 64);

                    _hashDJB2StepName = HashUtility.DJB2_64(_stepName);
                    // A hash of zero is treated as no hash so the name itself is serialized.
                    if (_hashDJB2StepName.Value == 0)
                        _hashDJB2StepName = null;
                }
                else
                {
                    _hashDJB2StepName = null;
                }
            }
        }

        /// <summary>
        /// Member for <see cref="StepNameIndex"/>
        /// </summary>
        private UInt16? _stepNameIndex;

        /// <summary>
        /// The <see cref="ushort"/> value of <see cref="TransactionStepData"/>.StepOrdinal, offset by one, so test first step equals integer 1, second step equals 2, etc.
        /// </summary>
        public override UInt16? StepNameIndex
        {
            get { return _stepNameIndex; }
        }
        /// <summary>
        /// Member for <see cref="HashDJB2StepName"/>
        /// </summary>
        private UInt64? _hashDJB2StepName;

        /// <summary>
        /// The <see cref="ulong"/> value of the hashed <see cref="StepName"/> or null if <see cref="StepName"/> is null
        /// </summary>
        public override UInt64? HashDJB2StepName
        {
            get { return _hashDJB2StepName; }
        }

        /// <summary>
		/// Member for <see cref="TransactionCommandFailure"/>
		/// </summary>
		private string _transactionCommandFailure;

        /// <summary>
        /// The <see cref="string"/> value of the XPath failure
        /// </summary>
        public string TransactionCommandFailure
		{
            get { return _transactionCommandFailure; }
            // Interned because the same failure text recurs across many records; null is stored as
            // is.
            set { _transactionCommandFailure = value != null ? String.Intern(value) : value; }
        }
        #endregion Step Name

        #region Other

		/// <summary>
        /// The object version used for proper serialization of <see cref="BaseSyntheticNodeRawData"/> to and from Json;
        /// necesary because of inadvertant shared cyclical dependency. Dynamic, not affected by <see cref="JsonKeyTestResults"/>,
		/// based on <see cref="_versionSNE"/> (not very important).
		/// </summary>
		public override byte JsonVersion
		{
            // Versions 4 and above report Json version 2; versions up to 3 report 1.
            get { return (byte)(_versionSNE > 3 ? 2 : 1); }
		}

        /// <summary>
        /// Indicates based on available record count if <see cref="BaseSyntheticNodeRawData.CountItems"/> have child requests like <see cref="HarUrlV2.Responses"/>.
        /// </summary>
        public override bool AllowChildRequestData
        {
            get 
            {
                var countItems = CountItems;
                // True only when there are more items than redirects plus one; e.g. 5 items with 3
                // redirects gives true, with 4 redirects false.
                bool result = 1 < countItems && CountRedirects < countItems - 1;
                return result; 
            }
        }

        /// <summary>
        /// Indicates if <see cref="NextStepRawData"/> is null and <see cref="BaseSyntheticNodeRawData.StepNameIndex"/> has value.
        /// </summary>
        public override bool IsLastRecord
        {
            get { return _stepNameIndex.HasValue && _nextStepRawData == null; }
        }

        /// <summary>
        /// Indicates if <see cref="BaseSyntheticNodeRawData.StepNameIndex"/> has value and the page of <see cref="LastStepRawData"/> is available.
        /// </summary>
        public override bool IsLastRecordReachable
        {
            get { return _stepNameIndex.HasValue && LastStepRawData.IsPageAvailable; }
        }
        

        /// <summary>
        /// Gets or sets the <see cref="SyntheticNodeEmulatedRawData"/> element for the next URL step or null if none.
        /// </summary>
        public ISyntheticTestRawStepData NextStepData
		{
			get { return _nextStepRawData; }
			// Throws an invalid cast if given a step type that is not a
			// SyntheticNodeEmulatedRawData.
			set { _nextStepRawData = (SyntheticNodeEmulatedRawData)value; }
		}

        /// <summary>
		/// The <see cref="BaseSyntheticNodeRawData"/> value of the <see cref="NextStepRawData"/>.
		/// </summary>
		public override BaseSyntheticNodeRawData NextStepObject
		{
			get { return _nextStepRawData; }
		}

        /// <summary>
        /// Returns the <see cref="List{T}"/> of those custom report <see cref="AvailableLightCustomReportNonDateKey"/> enumerations
        /// that pervain to this implementation which includes base class <see cref="SyntheticNodeSingleObjectRawData"/>.
        /// </summary>
		public override List<AvailableLightCustomReportNonDateKey> RegisteredDimensions
		{
			get
			{
				var result = new List<AvailableLightCustomReportNonDateKey>();
				result.Add(AvailableLightCustomReportNonDateKey.TransactionStepDomain);
				result.Add(AvailableLightCustomReportNonDateKey.ResponseContentType);
				result.Add(AvailableLightCustomReportNonDateKey.TransactionCommandFailure);
				result.Add(AvailableLightCustomReportNonDateKey.TransactionStepOrdinal);
				result.Add(AvailableLightCustomReportNonDateKey.TransactionStepName);
				result.Add(AvailableLightCustomReportNonDateKey.TransactionStepNameWithIndex);
				result.AddRange(base.RegisteredDimensions);

				return result;
			}
		}

		/// <summary>
		/// Returns the <see cref="List{T}"/> of those custom report <see cref="AvailablePartitionTestReportMetricType"/> enumerations
		/// that pervain to this implementation which includes base class <see cref="BaseSyntheticTestRawData"/>.
  		/// </summary>
		public override List<AvailablePartitionTestReportMetricType> RegisteredMetrics
		{
			get
			{
				var result = new List<AvailablePartitionTestReportMetricType>();
				result.Add(AvailablePartitionTestReportMetricType.HtmlBytesCss);
				result.Add(AvailablePartitionTestReportMetricType.HtmlBytesFlash);
				result.Add(AvailablePartitionTestReportMetricType.HtmlBytesFont);
				result.Add(AvailablePartitionTestReportMetricType.HtmlBytesHtml);
				result.Add(AvailablePartitionTestReportMetricType.HtmlBytesImage);
				result.Add(AvailablePartitionTestReportMetricType.HtmlBytesMedia);
				result.Add(AvailablePartitionTestReportMetricType.HtmlBytesOther);
				result.Add(AvailablePartitionTestReportMetricType.HtmlBytesScript);
				result.Add(AvailablePartitionTestReportMetricType.HtmlBytesXml);
				result.Add(AvailablePartitionTestReportMetricType.HtmlTimingCssMSec);
				result.Add(AvailablePartitionTestReportMetricType.HtmlTimingFlashMSec);
				result.Add(AvailablePartitionTestReportMetricType.HtmlTimingFontMSec);
				result.Add(AvailablePartitionTestReportMetricType.HtmlTimingHtmlMSec);
				result.Add(AvailablePartitionTestReportMetricType.HtmlTimingImageMSec);
				result.Add(AvailablePartitionTestReportMetricType.HtmlTimingMediaMSec);
				result.Add(AvailablePartitionTestReportMetricType.HtmlTimingOtherMSec);
				result.Add(AvailablePartitionTestReportMetricType.HtmlTimingScriptMSec);
				result.Add(AvailablePartitionTestReportMetricType.HtmlTimingXmlMSec);
				result.Add(AvailablePartitionTestReportMetricType.HtmlObjectContentTypeCss);
				result.Add(AvailablePartitionTestReportMetricType.HtmlObjectContentTypeFlash);
				result.Add(AvailablePartitionTestReportMetricType.HtmlObjectContentTypeFont);
				result.Add(AvailablePartitionTestReportMetricType.HtmlObjectContentTypeHtml);
				result.Add(AvailablePartitionTestReportMetricType.HtmlObjectContentTypeImage);
				result.Add(AvailablePartitionTestReportMetricType.HtmlObjectContentTypeMedia);
				result.Add(AvailablePartitionTestReportMetricType.HtmlObjectContentTypeOther);
				result.Add(AvailablePartitionTestReportMetricType.HtmlObjectContentTypeScript);
				result.Add(AvailablePartitionTestReportMetricType.HtmlObjectContentTypeXml);
				result.Add(AvailablePartitionTestReportMetricType.ScorePageSpeed);
				result.Add(AvailablePartitionTestReportMetricType.CountObjectErrors);
				result.Add(AvailablePartitionTestReportMetricType.HtmlRedirections);
				result.Add(AvailablePartitionTestReportMetricType.BytesTotal);
				result.Add(AvailablePartitionTestReportMetricType.BytesTotalActual);
				result.AddRange(base.RegisteredMetrics);
				return result;
			}
		}

        /// <summary>
        /// Overrides type <see cref="SyntheticNodeWaterfallMetric"/>.<see cref="SyntheticNodeWaterfallMetric.SetInternetServicesUsed"/> property.
        /// Overridden to utilize <see cref="_dictionaryErrorTypeToInternetServices"/> first before base implementation.
        /// </summary>
		public override HashSet<Int16> SetInternetServicesUsed
		{
            get 
            {
                // The run-time error-type map takes precedence; the base set is used only when the
                // map is null or empty.
                if (_dictionaryErrorTypeToInternetServices.SafeCount() > 0)
                    return GetInternetServicesUsedDimensionValue(_dictionaryErrorTypeToInternetServices);

                return base.SetInternetServicesUsed;
            }
			// Assignments are ignored because the value is always derived in the getter.
			set { /* noop */ }
		}
        #endregion Other

        #endregion Properties

        #region Operations

        /// <summary>
        ///  Creates a new <see cref="SyntheticNodeEmulatedRawData"/> from empty.
        /// </summary>
        public SyntheticNodeEmulatedRawData() { }

        /// <summary>
        /// Creates a new <see cref="SyntheticNodeEmulatedRawData"/> form a <see cref="SyntheticNodeEmulatedRawData"/>.
        /// Calls base class constructors (<see cref="SyntheticNodeSingleObjectRawData(SyntheticNodeSingleObjectRawData)"/>).
        /// </summary>
        /// <param name="copyFrom"><see cref="SyntheticNodeEmulatedRawData"/> parameter to copy.</param>
        public SyntheticNodeEmulatedRawData(SyntheticNodeEmulatedRawData copyFrom)
			: base(copyFrom)
		{
            _versionSNE = copyFrom._versionSNE;
            _contentBytesTotal = copyFrom._contentBytesTotal;
            _contentBytesTotalActual = copyFrom._contentBytesTotalActual;
            // The map is shared by reference with the source, not copied.
            _dictionaryErrorTypeToInternetServices = copyFrom._dictionaryErrorTypeToInternetServices; // run-time only not dependents
            _headerBytesTotal = copyFrom._headerBytesTotal;
            _pageSpeedScore = copyFrom._pageSpeedScore;
            TransactionCommandFailure = copyFrom._transactionCommandFailure;
            if (copyFrom._requestStatsData != null)
                _requestStatsData = new HttpRequestStatsData(copyFrom._requestStatsData);
            if (copyFrom._nextStepRawData != null)
                _nextStepRawData = (SyntheticNodeEmulatedRawData)copyFrom._nextStepRawData.Clone();
            // Name and hash are copied directly, bypassing the StepName setter so the hash is not
            // recomputed.
            _stepName = copyFrom._stepName;
            _stepNameIndex = copyFrom._stepNameIndex;
            _hashDJB2StepName = copyFrom._hashDJB2StepName;
            var count = copyFrom.StackMapDataCollection?.Length ?? 0;
            if (count > 0)
            {
                StackMapDataCollection = new StackMapServiceData[count]; // array length can never be 0
                Array.Copy(copyFrom.StackMapDataCollection, StackMapDataCollection, count);
            }
         }

        #endregion Operations

        #region Support

        /// <summary>
        /// Gets version parameters.
        /// </summary>
        /// <param name="version"></param>
        /// <param name="parameters"></param>
        /// <returns>Returns the version parameters.</returns>
        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
		{
			// The base parameters are always taken at its version 11, whatever version is
			// requested here.
			var dictionary = SyntheticNodeSingleObjectRawData.GetVersionParameters(11, parameters);
			return RandomizeUtility.GetVersionParameters(version, dictionary, CurrentVersionValueSNE, RandomizeVersionSNEKey);

		}

		/// <summary>
		/// Updates the first dictionary with values from the second dictionary <see cref="SyntheticNodeEmulatedTestResultsData"/>.
		/// </summary>
		/// <param name="dictionaryErrorTypeToInternetServices"></param>
		/// <param name="sneData"></param>
		public static void UpdateErrorTypeToServiceDictionary(ref Dictionary<AvailableSyntheticErrorType, HashSet<Int16>> dictionaryErrorTypeToInternetServices, SyntheticNodeEmulatedTestResultsData sneData)
		{
			SyntheticNodeWaterfallMetric pageMetric = sneData.PageMetric;

			// trace path for page
			if (null != pageMetric)
				UpdateErrorTypeToServiceDictionaryForPageMetric(ref dictionaryErrorTypeToInternetServices, pageMetric);

			var dictionaryWaterfalls = sneData.DictionaryDomainWaterfalls;
			if (dictionaryWaterfalls != null)
			{
                foreach (var kvp in dictionaryWaterfalls)
				{
					// waterfall
					var waterfall = kvp.Value;
					if (waterfall != null)
					{
						// trace path for URL
						foreach (var item in waterfall.ListWaterfallItems)
						{
							var waterfallMetric = item.BaseWaterfallMetric as SyntheticNodeWaterfallMetric;
							if (null != waterfallMetric)
							{
								UpdateErrorTypeToServiceDictionaryForPageMetric(ref dictionaryErrorTypeToInternetServices, waterfallMetric);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Updates the first dictionary with values from the second dictionary <see cref="SyntheticNodeWaterfallMetric"/>.
		/// </summary>
		/// <param name="dictionaryErrorTypeToInternetServices"></param>
		/// <param name="pageMetric"></param>
		public static void UpdateErrorTypeToServiceDictionaryForPageMetric(ref Dictionary<AvailableSyntheticErrorType, HashSet<Int16>> dictionaryErrorTypeToInternetServices, SyntheticNodeWaterfallMetric pageMetric)
		{
			while (null != pageMetric)
			{
                var setInternetServicesUsed = pageMetric.SetInternetServicesUsed;
                // Stops the whole redirect walk, not just this metric, at the first metric with no
                // services.
                if ((setInternetServicesUsed?.Count ?? 0) == 0)
					return;

				// Cancelled errors and ignorable response codes are recorded under None; an
				// unexpected browser error takes the agent's error type when one is found.
				var errorType = !pageMetric.IsCancelledError ? pageMetric.ErrorType : AvailableSyntheticErrorType.None;
				if (SyntheticNodeSingleObjectRawData.IsResponseErrorStatusCodeIgnorable(pageMetric.ErrorCode, pageMetric.ReturnCode, false))
				{
					errorType = AvailableSyntheticErrorType.None;
				}
				else if (pageMetric.IsUnexpectedBrowserError)
				{
					FeederAgentMonitorError agentError = pageMetric.GetAgentBrowserError(true);
                    if (agentError != null)
                    {
                        errorType = agentError.ErrorType;
                    }
				}

				// loop each service
				HashSet<Int16> hashset = null;
                bool first = true;
                foreach (var svr in setInternetServicesUsed)
                {
					if (first)
					{
						// The target set is looked up or created only once, on the first service,
						// and the dictionary is created on demand; that is why it is passed by
						// reference.
						if (dictionaryErrorTypeToInternetServices?.TryGetValue(errorType, out hashset) != true)
						{
							if (null == dictionaryErrorTypeToInternetServices)
								dictionaryErrorTypeToInternetServices = new Dictionary<AvailableSyntheticErrorType, HashSet<Int16>>();

							hashset = new HashSet<Int16>();
							dictionaryErrorTypeToInternetServices[errorType] = hashset;
						}
						first = false;
					}

					// Each error type keeps at most 32 services; further services are dropped.
					if (hashset.Count >= 32)
					{
						break;
					}

					hashset.Add(svr);
                }

                // Continues through the redirect chain so every hop contributes its services.
                pageMetric = pageMetric.MetricRedirect;                             // Next Redirect
			}
		}

		/// <summary>
		/// Creates memory copy <see cref="SyntheticNodeEmulatedRawData"/>.
		/// </summary>
		/// <returns>Returns the memory copy.</returns>
		public override object Clone()
		{
			return new SyntheticNodeEmulatedRawData(this);
		}

		/// <summary>
		/// Runs standard page available checks based on parameters
		/// </summary>
		/// <param name="errorCode"></param>
		/// <param name="hasErrorLoad"></param>
		/// <param name="hasErrorSsl"></param>
		/// <param name="hasErrorObjectContentSystem"></param>
		/// <param name="hasErrorTimeout"></param>
		/// <param name="hasErrorPageContent"></param>
		/// <param name="hasErrorOther"></param>
		/// <param name="hasErrorTransaction"></param>
		/// <returns>Returns <c>true</c> if sucess, <c>false</c> otherwise.</returns>
		public static bool IsPageAvailableStatic(int errorCode, bool hasErrorLoad, bool hasErrorSsl, bool hasErrorObjectContentSystem, bool hasErrorTimeout, bool hasErrorPageContent, bool hasErrorOther, bool hasErrorTransaction)
		{
			bool result = true;

			// ErrorCode logic built into primary value
			if (0 < errorCode)
				result = SyntheticNodeSingleObjectRawData.IsPageAvailableStatic(errorCode, hasErrorLoad, hasErrorSsl, hasErrorObjectContentSystem, hasErrorTimeout, hasErrorPageContent, hasErrorOther) && !hasErrorTransaction && !SyntheticNodeWaterfallMetric.IsErrorTransaction((UInt16)errorCode) && !SyntheticNodeWaterfallMetric.IsErrorOther((UInt16)errorCode);
			return result;
		}

		/// <summary>
		/// Clears <see cref="SyntheticNodeEmulatedRawData"/> including base class (<see cref="SyntheticNodeSingleObjectRawData.Clear()"/>).
		/// </summary>
		public override void Clear()
		{
			// clear the base
			base.Clear();

			_contentBytesTotal = null;
            _contentBytesTotalActual = null;
			StackMapDataCollection = null;
			_dictionaryErrorTypeToInternetServices = null;
			_hashDJB2StepName = null;
			_headerBytesTotal = null;
			_nextStepRawData = null;
			_pageSpeedScore = null;
			_requestStatsData = null;
			_stepName = null;
			_stepNameIndex = null;
			_transactionCommandFailure = null;
		}

		/// <summary>
		/// Calculates and updates <see cref="SyntheticNodeEmulatedRawData"/> with parameter <see cref="SyntheticNodeEmulatedTestResultsData"/>.
		/// </summary>
		/// <param name="data"></param>
		/// <param name="useTransactionValue"></param>
		public override void Update(PrimaryBaseSyntheticNodeTestResultsData data, bool useTransactionValue)
		{
			// By page this update is called multiple times, but relies on the outcome from the first page per target script
            // Merge the submitted SyntheticScriptEmulatedData object into this one
            if (!(data is SyntheticNodeEmulatedTestResultsData sneData))
                return;

            // Captured before the base update so the recursion decision uses the incoming
            // transaction flag.
            bool hasNextStep = useTransactionValue && sneData.NextStep != null;

			// Roll up the base class values
			base.Update(data, useTransactionValue);

			// Get final page metric
			SyntheticNodeWaterfallMetric pageMetric = sneData.PageMetric;
			// Called without a null check, so PageMetric must be set on the incoming data.
			SyntheticNodeWaterfallMetric pageMetricFinal = pageMetric.GetFinalMetric();													

			#region Step Name

			// Transaction command failure
            TransactionCommandFailure = !useTransactionValue ?
                        sneData.TransactionCommandFailureOverride ?? sneData.TransactionCommandFailure :
                        sneData.TransactionCommandFailureAny;
			#endregion Step Name
			
			#region ErrorCode
            // Version 13 has EcResolve countered correctly in first step loop

			if (HasErrorLoad)
			{
				// Within a multi-step transaction a load error on an intermediate step is cleared.
				if (hasNextStep)
				{
                    // load errors in steps do not necessarily indicate a transaction failure

					HasErrorLoad = false;
				}
				else if (sneData.HasWaterfallData)
				{
					var errorType = pageMetric.ErrorType;
					// Without a next step, the load error is cleared unless its type is one of
					// those listed to keep.
					if (!SyntheticNodeEmulatedTestResultsData.ErrorTypesToIgnoreIfHasNextStep.Contains(errorType))
					{
						HasErrorLoad = false;
					}
				}
			}

            if (pageMetric.IsTransactionError)                                  // the step failed
            {
                HasErrorTransaction = true;                                     // could be warning or error I believe
            }

            #endregion ErrorCode

            #region StepName

            if (!useTransactionValue)
            {
                StepName = sneData.StepName;
            }
            else
            {
                // Assigned to the fields directly so the setter does not compute a hash for a
                // transaction record.
                _stepName = null;                                               // Clear and use TransactionCommandFailure
                _hashDJB2StepName = null;
            }

            SetStackMapServicesUsed = null;

            #endregion StepName

            // aggregate bytes for all waterfall objects, because ServedFromCache isn't aggregated
            var dictionaryDomainWaterfalls = sneData.DictionaryDomainWaterfalls;
            // Bytes, hosts, errors, page speed and request stats are rolled up only for loggable
            // data.
            if (sneData.IsLogable)
			{
                // flags
                var hasCookieCollections = HasCookieCollections;
                var hasCapturedHeaders = HasCapturedHeaders;
                var hasCapturedResponseContent = HasCapturedResponseContent;

                if (null != dictionaryDomainWaterfalls)
                {
                    // Header bytes are new start at 0
                    if (!_headerBytesTotal.HasValue)
                        _headerBytesTotal = 0;

                    // Content bytes are default to 0
                    if (!_contentBytesTotal.HasValue)
                    {
                        // Actual bytes are reset only together with the content total, so an
                        // existing total with a null actual count keeps the actual count null.
                        _contentBytesTotal = 0;
                        _contentBytesTotalActual = 0;
                    }

				    // Check all domain for External hosts
				    foreach (var domain in dictionaryDomainWaterfalls)
				    {
                        // Add this domain
					    _externalHostData.Add(domain.Key.FullUrl);
					    // Check all waterfall items for External hosts && Calculate all total counters

                        // waterfall list
                        var listWaterfallItems = domain.Value.ListWaterfallItems;
					    if (listWaterfallItems == null)
						    continue;

					    foreach (var item in listWaterfallItems)
					    {
						    var waterfallMetric = item.WaterfallMetric as SyntheticNodeWaterfallMetric;
						    if (waterfallMetric == null)
							    continue;

                            #region User Data Capture

                            // Local flags avoid repeatedly setting the same properties once a
                            // capture is found.
                            if (!hasCookieCollections && waterfallMetric.HasCookieCollections)
                            {
                                HasCookieCollections = true;
                                hasCookieCollections = true;
                            }
                            if (!hasCapturedHeaders && waterfallMetric.HasCapturedHeadersAny)
                            {
                                HasCapturedHeaders = true;
                                hasCapturedHeaders = true;
                            }
                            if (!hasCapturedResponseContent && waterfallMetric.HasCapturedResponseContentAny)
                            {
                                HasCapturedResponseContent = true;
                                hasCapturedResponseContent = true;
                            }

                            #endregion User Data Capture

                            #region Total Url Counters

                            CountItems += (UInt16)waterfallMetric.GetTotalItems();
						    // Cached objects add to the item count but not to byte totals.
						    if (!waterfallMetric.IsCached)
						    {
                                _headerBytesTotal += waterfallMetric.GetHeaderBytes();
                                _contentBytesTotal += waterfallMetric.GetContentBytes();
                                _contentBytesTotalActual += waterfallMetric.GetContentBytesActual();
						    }
						    #endregion Total Url Counters

						    #region External Hosts

						    // Add the waterfall metric redirect
						    SyntheticNodeWaterfallMetric waterfallMetricRedirect = waterfallMetric.MetricRedirect;

                            if (waterfallMetricRedirect != null)
                                _externalHostData.Add(waterfallMetricRedirect);

                            #endregion External Hosts

                            #region Error Counters

                            // When error count > 0
                            if (SyntheticNodeWaterfallMetric.IsErrorNonCancelledAny(waterfallMetric))
						    {
							    // Add to count of errors
                                CountItemErrors++;

							    HasErrorLoadObjects = true;

							    #region Specific Load Error Flags

							    // Specific Load Error Flags
							    UInt16 errorCode = waterfallMetric.ErrorCodeAny;
							    // The checks are ordered; a code matching several categories sets
							    // only the first matching flag.
							    if (SyntheticNodeWaterfallMetric.IsErrorResponse(errorCode))	// Found nothing to help
								    HasErrorLoadObjectsResponse = true;
							    else if (SyntheticNodeWaterfallMetric.IsErrorDns(errorCode))	// Found 20400, 21500
								    HasErrorLoadObjectsDns = true;
							    else if (SyntheticNodeWaterfallMetric.IsErrorConnection(errorCode))	// Found 20000, 20300, 21000, 21300, 21700
								    HasErrorLoadObjectsConnection = true;
							    else if (SyntheticNodeWaterfallMetric.IsErrorSsl(errorCode))	// Found nothing to help -> included in Load-All
								    HasErrorLoadObjectsSsl = true;
							    else if (SyntheticNodeWaterfallMetric.IsErrorNoResponse(errorCode))	// Found 41200
								    HasErrorLoadObjectsNoResponse = true;
							    else if (SyntheticNodeWaterfallMetric.IsErrorObjectContentSystemRequest(errorCode))	// Found void zipped bigger than 10MB
								    HasErrorLoadObjectsSystemLimit = true;
							    else if (SyntheticNodeWaterfallMetric.IsErrorTimeoutRequest(errorCode))		// Found 40700
								    HasErrorLoadObjectsTimeout = true;
							    else
								    HasErrorLoadObjectsOther = true;
							    #endregion Specific Load Error Flags

						    }
						    #endregion Error Counters
					    }
				    }
                }
				
				// Update hosts roll-up
				CountHosts = (UInt16)Math.Min(UInt16.MaxValue, _externalHostData.CountHosts);

                // Update BasicErrorOnly
                if (0 < CountItemErrors)
                    HasErrorAny = true;
                
				// PageSpeed total
				var pageSpeedOutput = sneData.PageSpeed;
                if (pageSpeedOutput != null)
                {
                    _pageSpeedScoreSummaryTotal += pageSpeedOutput.TotalScore.GetValueOrDefault();
                    // Running average across calls; scores 80 then 91 give a sum of 171 over 2,
                    // rounded to 86.
                    _pageSpeedScore = (byte)Math.Round(_pageSpeedScoreSummaryTotal / (double)++_pageSpeedCountScores);
                }

				// aggregate HTML Css stats for page
				HttpRequestStatsData srd = sneData.RequestStatsData;
				if (null != srd)
				{
                    if (_requestStatsData == null)
                        _requestStatsData = new HttpRequestStatsData(srd);
                    else
                        _requestStatsData.Apply(srd);
				}

                // Stack map data is counted from the first step only, unless the transaction flag
                // is off.
                StackMapServiceData.AggregateFromWaterfalls(ref _dictionaryStackMapData, sneData, this, !useTransactionValue || (object)sneData == (object)sneData.FirstStep);
            }

            // NEXT STEP
			// pick-up the next-step-data, if any (must be apart of next-step-waterfall)
			if (hasNextStep)
				Update(sneData.NextStep, true);	// Recursion

            SetStackMapServicesUsed = null;
            if (null != _dictionaryStackMapData && _dictionaryStackMapData.Count > 0)
            {
                // At most 32 services are kept, those with the most records, and the work
                // dictionary is released.
                if (_dictionaryStackMapData.Count <= 32)
                    StackMapDataCollection = _dictionaryStackMapData.Values.ToArray();
                else
                    StackMapDataCollection = _dictionaryStackMapData.Values.OrderByDescending(c => c.CountRecords).Take(32).ToArray();

                // We don't need it anymore
                _dictionaryStackMapData = null;
            }

            // Always reset
            _stepNameIndex = useTransactionValue && sneData.NextStep != null ? null : (UInt16?)(sneData.FirstStep.CountTransactionSteps - sneData.CountTransactionSteps + 1);

            // update the run-time error type dictionary
            UpdateErrorTypeToServiceDictionary(ref _dictionaryErrorTypeToInternetServices, sneData);

            // Force recalculation
            _setInternetServicesUsed = null;
        }
        
        /// <summary>
        /// Returns the calculated value of this instance for the parameter <paramref name="metricType"/> or null if not available.
        /// <para>IMPORTANT: must be a mirror function of since <see cref="AggregateMeasurement"/>.</para>
        /// </summary>
        /// <param name="metricType"></param>
        /// <param name="helperData"></param>
        /// <returns>Returns the metric value.</returns>
        public override double? GetMetricValue(AvailablePartitionTestReportMetricType metricType, ReportAggregationHelperData helperData)
		{
			double? result = null;

			switch (metricType)
			{
				// Available in all versions
				case AvailablePartitionTestReportMetricType.HtmlBytesCss:
					if (_requestStatsData != null)
						result = _requestStatsData.CountBytesCss;
					break;
				case AvailablePartitionTestReportMetricType.HtmlBytesFlash:
					if (_requestStatsData != null)
						result = _requestStatsData.CountBytesFlash;
					break;
				case AvailablePartitionTestReportMetricType.HtmlBytesFont:
					if (_requestStatsData != null)
						result = _requestStatsData.CountBytesFont;
					break;
				case AvailablePartitionTestReportMetricType.HtmlBytesHtml:
					if (_requestStatsData != null)
						result = _requestStatsData.CountBytesHtml;
					break;
				case AvailablePartitionTestReportMetricType.HtmlBytesImage:
					if (_requestStatsData != null)
						result = _requestStatsData.CountBytesImage;
					break;
				case AvailablePartitionTestReportMetricType.HtmlBytesMedia:
					if (_requestStatsData != null)
						result = _requestStatsData.CountBytesMedia;
					break;
				case AvailablePartitionTestReportMetricType.HtmlBytesOther:
					if (_requestStatsData != null)
						result = _requestStatsData.CountBytesOther;
					break;
				case AvailablePartitionTestReportMetricType.HtmlBytesScript:
					if (_requestStatsData != null)
						result = _requestStatsData.CountBytesScript;
					break;
				case AvailablePartitionTestReportMetricType.HtmlBytesXml:
					if (_requestStatsData != null)
						result = _requestStatsData.CountBytesXml;
					break;

				// Available in version >= 4
				case AvailablePartitionTestReportMetricType.HtmlTimingCssMSec:
					if (_requestStatsData != null)
						result = _requestStatsData.TimingCssMSec;
					break;
				case AvailablePartitionTestReportMetricType.HtmlTimingFlashMSec:
					if (_requestStatsData != null)
						result = _requestStatsData.TimingFlashMSec;
					break;
				case AvailablePartitionTestReportMetricType.HtmlTimingFontMSec:
					if (_requestStatsData != null)
						result = _requestStatsData.TimingFontMSec;
					break;
				case AvailablePartitionTestReportMetricType.HtmlTimingHtmlMSec:
					if (_requestStatsData != null)
						result = _requestStatsData.TimingHtmlMSec;
					break;
				case AvailablePartitionTestReportMetricType.HtmlTimingImageMSec:
					if (_requestStatsData != null)
						result = _requestStatsData.TimingImageMSec;
					break;
				case AvailablePartitionTestReportMetricType.HtmlTimingMediaMSec:
					if (_requestStatsData != null)
						result = _requestStatsData.TimingMediaMSec;
					break;
				case AvailablePartitionTestReportMetricType.HtmlTimingOtherMSec:
					if (_requestStatsData != null)
						result = _requestStatsData.TimingOtherMSec;
					break;
				case AvailablePartitionTestReportMetricType.HtmlTimingScriptMSec:
					if (_requestStatsData != null)
						result = _requestStatsData.TimingScriptMSec;
					break;
				case AvailablePartitionTestReportMetricType.HtmlTimingXmlMSec:
					if (_requestStatsData != null)
						result = _requestStatsData.TimingXmlMSec;
					break;

				case AvailablePartitionTestReportMetricType.HtmlObjectContentTypeCss:
					if (_requestStatsData != null)
						result = _requestStatsData.CountContentTypeCss;
					break;
				case AvailablePartitionTestReportMetricType.HtmlObjectContentTypeFlash:
					if (_requestStatsData != null)
						result = _requestStatsData.CountContentTypeFlash;
					break;
				case AvailablePartitionTestReportMetricType.HtmlObjectContentTypeFont:
					if (_requestStatsData != null)
						result = _requestStatsData.CountContentTypeFont;
					break;
				case AvailablePartitionTestReportMetricType.HtmlObjectContentTypeHtml:
					if (_requestStatsData != null)
						result = _requestStatsData.CountContentTypeHtml;
					break;
				case AvailablePartitionTestReportMetricType.HtmlObjectContentTypeImage:
					if (_requestStatsData != null)
						result = _requestStatsData.CountContentTypeImage;
					break;
				case AvailablePartitionTestReportMetricType.HtmlObjectContentTypeMedia:
					if (_requestStatsData != null)
						result = _requestStatsData.CountContentTypeMedia;
					break;
				case AvailablePartitionTestReportMetricType.HtmlObjectContentTypeOther:
					if (_requestStatsData != null)
						result = _requestStatsData.CountContentTypeOther;
					break;
				case AvailablePartitionTestReportMetricType.HtmlObjectContentTypeScript:
					if (_requestStatsData != null)
						result = _requestStatsData.CountContentTypeScript;
					break;
				case AvailablePartitionTestReportMetricType.HtmlObjectContentTypeXml:
					if (_requestStatsData != null)
						result = _requestStatsData.CountContentTypeXml;
					break;


				case AvailablePartitionTestReportMetricType.ScorePageSpeed:
					if (_pageSpeedScore.HasValue)
						result = _pageSpeedScore.Value;
					break;
				case AvailablePartitionTestReportMetricType.CountObjectErrors:
                    // Reported as 0 or 1 rather than the item error count.
                    result = HasErrorLoadObjects ? 1 : 0;                        // Due to error counts in Agent Redirect responses
					break;
				case AvailablePartitionTestReportMetricType.HtmlRedirections:
					if (_requestStatsData != null)
						result = _requestStatsData.CountRedirections;
					break;
				case AvailablePartitionTestReportMetricType.BytesTotal:
					result = CountBytesTotal;
					break;
				case AvailablePartitionTestReportMetricType.BytesTotalActual:
					result = CountBytesTotalActual;
					break;

				default:
					result = base.GetMetricValue(metricType, helperData);
					break;
			}
			return result;
		}

        /// <summary>
        /// Aggregates this instance against the parameter <paramref name="measurement"/> for the metric <paramref name="metricType"/> or returns <c>false</c> if <paramref name="metricType"/> not available.
        /// <para>IMPORTANT: must be a mirror function of <see cref="GetMetricValue"/>.</para>
        /// </summary>
        /// <param name="measurement"></param>
        /// <param name="metricType"></param>
        /// <param name="helperData"></param>
        /// <returns>Returns <c>true</c> if success, <c>false</c> otherwise.</returns>
        public override bool AggregateMeasurement(IMeasurement measurement, AvailablePartitionTestReportMetricType metricType, ReportAggregationHelperData helperData)
		{
			bool result = true;

			switch (metricType)
			{
				// Available in all versions
				case AvailablePartitionTestReportMetricType.HtmlBytesCss:
					if (_requestStatsData != null && _requestStatsData.CountBytesCss.HasValue)
						measurement.Aggregate(_requestStatsData.CountBytesCss.Value);
					else
						result = false;
					break;
				case AvailablePartitionTestReportMetricType.HtmlBytesFlash:
					if (_requestStatsData != null && _requestStatsData.CountBytesFlash.HasValue)
						measurement.Aggregate(_requestStatsData.CountBytesFlash.Value);
					else
						result = false;
					break;
				case AvailablePartitionTestReportMetricType.HtmlBytesFont:
					if (_requestStatsData != null && _requestStatsData.CountBytesFont.HasValue)
						measurement.Aggregate(_requestStatsData.CountBytesFont.Value);
					else
						result = false;
					break;
				case AvailablePartitionTestReportMetricType.HtmlBytesHtml:
					if (_requestStatsData != null && _requestStatsData.CountBytesHtml.HasValue)
						measurement.Aggregate(_requestStatsData.CountBytesHtml.Value);
					else
						result = false;
					break;
				case AvailablePartitionTestReportMetricType.HtmlBytesImage:
					if (_requestStatsData != null && _requestStatsData.CountBytesImage.HasValue)
						measurement.Aggregate(_requestStatsData.CountBytesImage.Value);
					else
						result = false;
					break;
				case AvailablePartitionTestReportMetricType.HtmlBytesMedia:
					if (_requestStatsData != null && _requestStatsData.CountBytesMedia.HasValue)
						measurement.Aggregate(_requestStatsData.CountBytesMedia.Value);
					else
						result = false;
					break;
				case AvailablePartitionTestReportMetricType.HtmlBytesOther:
					if (_requestStatsData != null && _requestStatsData.CountBytesOther.HasValue)
						measurement.Aggregate(_requestStatsData.CountBytesOther.Value);
					else
						result = false;
					break;
				case AvailablePartitionTestReportMetricType.HtmlBytesScript:
					if (_requestStatsData != null && _requestStatsData.CountBytesScript.HasValue)
						measurement.Aggregate(_requestStatsData.CountBytesScript.Value);
					else
						result = false;
					break;
				case AvailablePartitionTestReportMetricType.HtmlBytesXml:
					if (_requestStatsData != null && _requestStatsData.CountBytesXml.HasValue)
						measurement.Aggregate(_requestStatsData.CountBytesXml.Value);
					else
						result = false;
					break;

				// Available in version >= 4
				case AvailablePartitionTestReportMetricType.HtmlTimingCssMSec:
					if (_requestStatsData != null && _requestStatsData.TimingCssMSec.HasValue)
						measurement.Aggregate(_requestStatsData.TimingCssMSec.Value);
					else
						result = false;
					break;
				case AvailablePartitionTestReportMetricType.HtmlTimingFlashMSec:
					if (_requestStatsData != null && _requestStatsData.TimingFlashMSec.HasValue)
						measurement.Aggregate(_requestStatsData.TimingFlashMSec.Value);
					else
						result = false;
					break;
				case AvailablePartitionTestReportMetricType.HtmlTimingFontMSec:
					if (_requestStatsData != null && _requestStatsData.TimingFontMSec.HasValue)
						measurement.Aggregate(_requestStatsData.TimingFontMSec.Value);
					else
						result = false;
					break;
				case AvailablePartitionTestReportMetricType.HtmlTimingHtmlMSec:
					if (_requestStatsData != null && _requestStatsData.TimingHtmlMSec.HasValue)
						measurement.Aggregate(_requestStatsData.TimingHtmlMSec.Value);
					else
						result = false;
					break;
				case AvailablePartitionTestReportMetricType.HtmlTimingImageMSec:
					if (_requestStatsData != null && _requestStatsData.TimingImageMSec.HasValue)
						measurement.Aggregate(_requestStatsData.TimingImageMSec.Value);
					else
						result = false;
					break;
				case AvailablePartitionTestReportMetricType.HtmlTimingMediaMSec:
					if (_requestStatsData != null && _requestStatsData.TimingMediaMSec.HasValue)
						measurement.Aggregate(_requestStatsData.TimingMediaMSec.Value);
					else
						result = false;
					break;
				case AvailablePartitionTestReportMetricType.HtmlTimingOtherMSec:
					if (_requestStatsData != null && _requestStatsData.TimingOtherMSec.HasValue)
						measurement.Aggregate(_requestStatsData.TimingOtherMSec.Value);
					else
						result = false;
					break;
				case AvailablePartitionTestReportMetricType.HtmlTimingScriptMSec:
					if (_requestStatsData != null && _requestStatsData.TimingScriptMSec.HasValue)
						measurement.Aggregate(_requestStatsData.TimingScriptMSec.Value);
					else
						result = false;
					break;
				case AvailablePartitionTestReportMetricType.HtmlTimingXmlMSec:
					if (_requestStatsData != null && _requestStatsData.TimingXmlMSec.HasValue)
						measurement.Aggregate(_requestStatsData.TimingXmlMSec.Value);
					else
						result = false;
					break;

				case AvailablePartitionTestReportMetricType.HtmlObjectContentTypeCss:
					if (_requestStatsData != null)
						 measurement.Aggregate(_requestStatsData.CountContentTypeCss);
					else
						result = false;
					break;
				case AvailablePartitionTestReportMetricType.HtmlObjectContentTypeFlash:
					if (_requestStatsData != null)
						measurement.Aggregate(_requestStatsData.CountContentTypeFlash);
					else
						result = false;
					break;
				case AvailablePartitionTestReportMetricType.HtmlObjectContentTypeFont:
					if (_requestStatsData != null)
						measurement.Aggregate(_requestStatsData.CountContentTypeFont);
					else
						result = false;
					break;
				case AvailablePartitionTestReportMetricType.HtmlObjectContentTypeHtml:
					if (_requestStatsData != null)
						measurement.Aggregate(_requestStatsData.CountContentTypeHtml);
					else
						result = false;
					break;
				case AvailablePartitionTestReportMetricType.HtmlObjectContentTypeImage:
					if (_requestStatsData != null)
						measurement.Aggregate(_requestStatsData.CountContentTypeImage);
					else
						result = false;
					break;
				case AvailablePartitionTestReportMetricType.HtmlObjectContentTypeMedia:
					if (_requestStatsData != null)
						measurement.Aggregate(_requestStatsData.CountContentTypeMedia);
					else
						result = false;
					break;
				case AvailablePartitionTestReportMetricType.HtmlObjectContentTypeOther:
					if (_requestStatsData != null)
						measurement.Aggregate(_requestStatsData.CountContentTypeOther);
					else
						result = false;
					break;
				case AvailablePartitionTestReportMetricType.HtmlObjectContentTypeScript:
					if (_requestStatsData != null)
						measurement.Aggregate(_requestStatsData.CountContentTypeScript);
					else
						result = false;
					break;
				case AvailablePartitionTestReportMetricType.HtmlObjectContentTypeXml:
					if (_requestStatsData != null)
						measurement.Aggregate(_requestStatsData.CountContentTypeXml);
					else
						result = false;
					break;

				case AvailablePartitionTestReportMetricType.ScorePageSpeed:
					result = AggregateMeasurement(measurement, _pageSpeedScore);
					break;
				case AvailablePartitionTestReportMetricType.CountObjectErrors:
                    result = IncrementMeasurement(measurement, HasErrorLoadObjects);    // Due to error counts in Agent Redirect responses
					break;
				case AvailablePartitionTestReportMetricType.HtmlRedirections:
					if (_requestStatsData != null)
						measurement.Aggregate(_requestStatsData.CountRedirections);
					else
						result = false;
					break;
				case AvailablePartitionTestReportMetricType.BytesTotal:
					result = AggregateMeasurement(measurement, CountBytesTotal);
					break;
				case AvailablePartitionTestReportMetricType.BytesTotalActual:
					result = AggregateMeasurement(measurement, CountBytesTotalActual);
					break;
				default:
					result = base.AggregateMeasurement(measurement, metricType, helperData);
					break;
			}
			return result;
		}

		/// <summary>
		/// Gets the <b>dimension key value</b> for this instance matching the data parameters <paramref name="filter"/> and <paramref name="delGenerateObject"/>.
		/// </summary>
		/// <param name="filter"></param>
		/// <param name="delGenerateObject"></param>
		/// <returns>Returns the key.</returns>
		public override object GetDimensionKey(FeederAlertGroupItemFilter filter, FeederAlertGroupItemFilter.GenerateObjectDelegate delGenerateObject)
		{
			object result = null;

			switch (filter.FilterType)
			{
				case AvailableLightCustomReportNonDateKey.TransactionCommandFailure:
					result = _transactionCommandFailure;
				break;

				case AvailableLightCustomReportNonDateKey.TransactionStepOrdinal:
					if (!filter.IsFilterTextBased)
                        result = StepNameIndex ?? 1;
					else
					{
						result = delGenerateObject(this, filter) ?? String.Empty;
					}
				break;

				case AvailableLightCustomReportNonDateKey.TransactionStepName:
					// Falls back from the name to the delegate result, then to a default name
					// built from the index, then to an empty string.
					result = _stepName ?? delGenerateObject(this, filter) ?? (!_stepNameIndex.HasValue ? (object)String.Empty : DataViewDimensionHelper.CreateDefaultTransactionStepName(_stepNameIndex.Value));
				break;

				case AvailableLightCustomReportNonDateKey.TransactionStepNameWithIndex:
					var hasStepNameIndex = _stepNameIndex.HasValue;
					if (hasStepNameIndex && !String.IsNullOrEmpty(_stepName))
					{
						result = DataViewDimensionHelper.GetTransactionStepNameWithIndex(_stepNameIndex.Value, _stepName);
					}
					else
					{
						result = delGenerateObject(this, filter) ?? (object)(!hasStepNameIndex ? (object)String.Empty : DataViewDimensionHelper.GetTransactionStepNameWithIndex(_stepNameIndex.Value, null));
					}
				break;

				default:
					result = base.GetDimensionKey(filter, delGenerateObject);
				break;
			}
			return result;
		}

		/// <summary>
		/// Returns a node deep or null if none.
		/// </summary>
		/// <param name="transactionStepIndex"></param>
		/// <param name="prevData"></param>
		/// <returns>Returns the object or null.</returns>
		public override BaseSyntheticNodeRawData GetTransactionStepRawData(UInt16 transactionStepIndex, BaseSyntheticNodeRawData prevData = null)
		{
			SyntheticNodeEmulatedRawData result = this;
			// Index zero returns this record and only adjusts timeout error codes against the next
			// step.
			if (transactionStepIndex == 0)
			{
				AdjustErrorCodeForTimeoutErrorInTransaction(_nextStepRawData);
			}
			else
			{
                if (_nextStepRawData != null)
                {
                    // Walks forward by the index; running past the end yields null.
                    while ((0 < transactionStepIndex) && (result != null))
                    {
                        result = result._nextStepRawData;
                        transactionStepIndex--;
                    }
                }
                else if (1 < transactionStepIndex)
                {
                    result = null;
                }
            }
			return result;
		}

		/// <summary>
		/// Handles the Html content type macros.
		/// </summary>
		/// <param name="keyword"></param>
		/// <param name="parameters"></param>
		/// <param name="result"></param>
		/// <returns>Returns <c>true</c> if the keyword match is found and result is set, <c>false</c> otherwise.</returns>
		[SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "<Pending>")]
		public override bool HandleMacros(string keyword, string[] parameters, out String result)
		{
			result = null;
			// Keywords are matched case-insensitively by lowering them first.
			keyword = keyword.ToLowerInvariant();

			switch (keyword)
			{
				case "byteresponsetotalcontent": 
					result = _contentBytesTotal.HasValue ? _contentBytesTotal.Value.ToString() : String.Empty; 
					break;
				case "byteresponsetotalheaders": 
					result = _headerBytesTotal.HasValue ? _headerBytesTotal.Value.ToString() : String.Empty; 
					break;
				case "scorepagespeed":	
					result = _pageSpeedScore.HasValue ? _pageSpeedScore.Value.ToString() : String.Empty; 
					break;
				case "stepname":		
					result = String.IsNullOrEmpty(_stepName) ? String.Empty : _stepName; 
					break;

				default: 		
				{
					// Unknown keywords try the request stats first, then the base class.
					if (_requestStatsData != null)
						_requestStatsData.HandleMacros(keyword, parameters, out result);

					if (result == null)
                        base.HandleMacros(keyword, parameters, out result);
                }
				break;
			}

			return (result != null);
		}

        /// <summary>
        /// Calls the <see cref="SyntheticNodeSingleObjectRawData.PrepareForCache()"/> and then prepares the <see cref="SyntheticNodeEmulatedRawData"/> for storage in the in-memory cache service applicable fields.
        /// </summary>
		public override void PrepareForCache()
		{
			base.PrepareForCache();

            // already in hashed cache do not waste on lookup
            if (_hashDJB2StepName != null)
                _stepName = null;

			if (null != _nextStepRawData)
				_nextStepRawData.PrepareForCache();
		}

        /// <summary>
        /// Makes sure the serialization of <see cref="_stepName"/> and thus <see cref="PrimaryBaseSyntheticNodeTestResultsData.TransactionCommandFailure"/> always occurs.
        /// <para>
        /// All other serialization follow <see cref="_hashDJB2StepName"/> when using a <see cref="BaseSyntheticNodeRawData"/> instance
        /// in a <see cref="HarUrl"/>'s <see cref="SyntheticNodeWaterfallMetric"/>'s <see cref="SyntheticNodeWaterfallMetric.DataRaw"/> where available,
        /// or the <see cref="BaseSyntheticNodeTestResultsData"/> where <see cref="BaseSyntheticNodeRawData.StepName"/> is inaccessible.
        /// Must be called before <see cref="StepName"/>.
        /// </para>
        /// </summary>
        public void ForceStepNameSerialization()
		{
			// Takes effect only if StepName is not assigned afterwards, since the setter
			// recomputes the hash.
			_hashDJB2StepName = null;
		}

		/// <summary>
		/// Same as parent only more data available.
		/// </summary>
		/// <returns>Returns the pairs.</returns>
		public override IEnumerable<string> GetErrorTypeToInternetServicesPairs()
		{
			if (_dictionaryErrorTypeToInternetServices != null)
			{
				return GetErrorTypeToInternetServicesPairs(_dictionaryErrorTypeToInternetServices); 
			}
			else
			{
				return base.GetErrorTypeToInternetServicesPairs();
			}
		}

        /// <summary>
        /// Gets the stack map services.
        /// </summary>
        /// <returns>Returns the service data</returns>
        public override IEnumerable<StackMapServiceData> GetStackMapServiceData()
        {
            if (StackMapDataCollection != null)
            {
                foreach (var smcd in StackMapDataCollection)
                {
                    // Each service gets back-references to this record, and the additional monitor
                    // data only when that data lists the service.
                    if (AdditionalMonitorRawData?.SetStackMapServicesUsed?.Contains(smcd.StackMapServiceId) == true)
                        smcd.AdditionalMonitorRawData = AdditionalMonitorRawData;
                    smcd.RawData = this;
                }
            }
            return StackMapDataCollection;
        }

        #endregion Support

        #region Sub-Support

        /// <summary>
        /// Creates a new <see cref="SyntheticNodeEmulatedRawData"/> object.
        /// </summary>
        /// <returns>Returns the new object.</returns>
        protected virtual SyntheticNodeEmulatedRawData CreateNextStepRawData()
		{
			return new SyntheticNodeEmulatedRawData();
		}

        /// <summary>
        /// Reading of next step
        /// </summary>
        /// <param name="reader"></param>
        protected virtual void ReadNextStepRawData(BinaryReader reader)
		{
			BinaryFileUtility.ReadObject(reader, ref _nextStepRawData);
		}

        #endregion Sub-Support

        #region Monitor

        /// <summary>
        /// Gets additional test data including objects as HTML formatted column headers.
        /// </summary>
        /// <param name="format"></param>
        /// <returns>Returns the object as HTML.</returns>
        protected override string GetMonitorHeaderAdditional(MonitorFormat format)
		{
			HtmlWriter ret = new HtmlWriter();
			ret.Append(base.GetMonitorHeaderAdditional(format));
			ret.Th("Header<br/>Bytes-Total").Th("Content<br/>Bytes-Total").Th("Page-Speed-Score").Th("Step-Name").Th("Transaction-Command-Failure").Th("Next-Step");
			return ret.ToString();
		}

        /// <summary>
        /// Gets the additional test data including objects as HTML formatted column items.
        /// </summary>
        /// <param name="format">Monitor format</param>
        /// <returns>Returns the object converted to HTML by the writer.</returns>
        protected override string GetMonitorContentAdditional(MonitorFormat format)
		{
			HtmlWriter ret = new HtmlWriter();
			ret.Append(base.GetMonitorContentAdditional(format));
			ret.Td(_headerBytesTotal.HasValue ? _headerBytesTotal.Value.ToString("n0", CultureInfo.InvariantCulture) : "&nbsp;")
				.Td(_contentBytesTotal.HasValue ? _contentBytesTotal.Value.ToString("n0", CultureInfo.InvariantCulture) : "&nbsp;")
				.Td(_pageSpeedScore.HasValue ? _pageSpeedScore.Value.ToString(CultureInfo.InvariantCulture) : "&nbsp;")
				.Td(_stepNameIndex.HasValue ? _stepNameIndex.Value.ToString(CultureInfo.InvariantCulture) : "&nbsp;")
				.Td(_transactionCommandFailure)
				.Td(_nextStepRawData != null ? MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, _nextStepRawData) : "&nbsp;");
			return ret.ToString();
		}
        #endregion Monitor

        /// <summary>
        /// Returns false with a null set when the map is null or lacks the error type.
        /// </summary>
        public bool TryGetInternetServicesForErrorType(AvailableSyntheticErrorType errorType, out HashSet<Int16> internetServices)
        {
            internetServices = null;

            return _dictionaryErrorTypeToInternetServices?.TryGetValue(errorType, out internetServices) == true;
        }
    }
}
