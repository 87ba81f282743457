/*
 * Records one timestamped attempt and its outcome, written to a binary stream as the date followed
 * by one byte for the result. New entries start as AwaitingResponse and are later set to Success
 * or Failed.
 */
using System;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Interfaces.Core;
using System.Collections.Generic;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Scheduler
{
    public class DatedResult : IEquatable<DatedResult>, IBinaryWriter, IBinaryReader, IRandomize
    {
        public const string ClassName = "DatedResult";
        public const string RandomizeDateUtcKey = "DatedResult.DateUtc";
        public const string RandomizeResultKey = "DatedResult.Result";
        private static RandomizeParameter RandomizeDateUtc = new RandomizeParameter(RandomizeDateUtcKey, 0, 200);
        /// <summary>
        /// Uses the enum's numeric values, so the range runs from AwaitingResponse (1) to Failed
        /// (3).
        /// </summary>
        private static RandomizeParameter RandomizeResult = new RandomizeParameter(RandomizeResultKey, (int)ResultState.AwaitingResponse, (int)ResultState.Failed);
        private DateTime _dateUtc;
        private ResultState _result;

        /// <summary>
        /// The values start at 1, so the parameterless constructor leaves _result at 0, which is
        /// not a named member.
        /// </summary>
        public enum ResultState
        {
            AwaitingResponse = 1,

            Success = 2,

            Failed = 3
        }

        public DateTime DateUtc
        {
            get { return _dateUtc; }
            set { _dateUtc = value; }
        }

        public ResultState Result
        {
            get { return _result; }
            set { _result = value; }
        }

        public DatedResult()
          : base()
        { }

        public DatedResult(DateTime dateUtc, ResultState result = ResultState.AwaitingResponse)
        {
            _dateUtc = dateUtc;
            _result = result;
        }
        /// <summary>
        /// Returns false for null and otherwise requires both the date and the result to match.
        /// </summary>
        public bool Equals(DatedResult other)
        {
            return other != null &&
                _dateUtc.Equals(other._dateUtc) &&
                _result.Equals(other._result);
        }
        public override string ToString()
        {
            return string.Concat(DateTimeUtility.GetString(_dateUtc), " - ", _result.ToString());
        }
        /// <summary>
        /// Read must consume fields in the same order: the date first, then the result as a single
        /// byte.
        /// </summary>
        public void Write(System.IO.BinaryWriter writer)
        {
            BinaryFileUtility.WriteDateTime(writer, _dateUtc);
            writer.Write((byte)_result);
        }

        public void Read(System.IO.BinaryReader reader)
        {
            _dateUtc = BinaryFileUtility.ReadDateTime(reader);
            _result = (ResultState)reader.ReadByte();
        }

        /// <summary>
        /// Draws from the class's own static parameters rather than the parameters argument.
        /// </summary>
        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            _dateUtc = RandomizeUtility.RandomDateTime(RandomizeDateUtc);
            _result = (ResultState)RandomizeUtility.RandomInt(RandomizeResult);
        }
    }
}
