using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Interfaces.Core;
using ProtoBuf;

namespace MivoRia.Hawk.Common.BackEndDataObjects.WebPageTest
{
    /// <summary>
    /// At least 1 of these per partition:
    /// <para/>By convention, the details for transaction step 1 are stored here in the main record. All other steps are stored in a linked
    /// list of these objects.
    /// </summary>
    [Serializable]
    [DataContract]
    public class WebPageTestRunDetailsStepRecord : WebPageTestRunDetailsRecord, IEquatable<WebPageTestRunDetailsStepRecord>
    {
        #region Dynamic Configuration

        // Randomize Parameter conventions are referenced from here
        private static readonly RandomizeParameter RandomizeVersionWptStep = new RandomizeParameter(RandomizeVersionWptStepKey, 
                                                                         CurrentVersionValueWptStep);

        #endregion // Dynamic Configuration
        #region Data Model

        public const byte CurrentVersionValueWptStep = 1;
        public const string ClassName = "WebPageTestRunDetailsStepRecord";
        public const string RandomizeVersionWptStepKey = "WebPageTestRunDetailsStepRecord.VersionWptTransStep";
        public byte VersionWptStep
        {
            get { return _versionWptStep; }
            // Goes through the same version check as Read, so a value above
            // CurrentVersionValueWptStep is rejected here just as when read from a stream.
            private set { _versionWptStep = ValidateVersionForReading(value, CurrentVersionValueWptStep); }
        }
        private byte _versionWptStep = WebPageTestRunDetailsStepRecord.CurrentVersionValueWptStep;

        #endregion // Data Model
        #region Construction

        /// <summary>
        /// Copy-Constructor provided for convenience and optimization. Avoid using this method. This is a Deep Copy.
        /// </summary>
        /// <param name="copyFrom"></param>
        public WebPageTestRunDetailsStepRecord(WebPageTestRunDetailsStepRecord copyFrom)
            : base(copyFrom)
        {
            // The base copy constructor does not know this field, so it is copied here to keep the
            // clone's version.
            _versionWptStep = copyFrom._versionWptStep;
        }

        /// <summary>
        /// Only for serialization.
        /// </summary>
        public WebPageTestRunDetailsStepRecord ()
        {
        }

        #endregion // Construction
        #region Reading and Writing

        /// <inheritdoc />
        public override object Clone()
        {
            return new WebPageTestRunDetailsStepRecord(this);
        }

        public override void Write(System.IO.BinaryWriter writer)
        {
            base.Write(writer);
            // The step version byte is written after everything the base record writes and before
            // the end marker; Read must consume it in the same position or every later field
            // shifts.
            writer.Write(ValidateVersionForWriting(ref _versionWptStep, CurrentVersionValueWptStep));
            BinaryFileUtility.WriteEndOfRecord(writer);
        }

        public override void Read(System.IO.BinaryReader reader)
        {
            base.Read(reader);
            // Mirrors Write: base fields first, then this version byte, then the end marker.
            _versionWptStep = ValidateVersionForReading(reader.ReadByte(), CurrentVersionValueWptStep);
            BinaryFileUtility.ReadEndOfRecord(reader);
        }

        #endregion // Reading and Writing
        #region Data Operations

        public bool Equals(WebPageTestRunDetailsStepRecord other)
        {
            // Compares members automatically, so any field added to this class takes part in
            // equality without further code.
            return ObjectUtility.AutoMemberEquals(this, other);
        }

        /// <summary>
        /// No step-specific data beyond the version, so only the base members are randomized.
        /// </summary>
        public override void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            // randomize all base class members (drop through to base class, if derived)
            base.Randomize(parameters);
        }

        #endregion // Data Operations
        #region Static Utility

        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            // Passes CurrentVersionValueWptStep as the version and RandomizeVersionWptStepKey
            // as the key.
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValueWptStep,
                                                                        RandomizeVersionWptStepKey);
        }

        #endregion // Static Utility
    }
}
