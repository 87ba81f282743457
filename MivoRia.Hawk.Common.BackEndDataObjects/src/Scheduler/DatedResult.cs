/*
 * Pairs a UTC date with a three-state result, compares by both values, and serializes as the date
 * followed by one byte for the state. It also fills itself with random values from fixed
 * parameters for testing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Scheduler
{
  public class DatedResult : IEquatable<DatedResult>, IBinaryWriter, IBinaryReader, IRandomize
  {
    /// <summary>
    /// Values start at 1, so a default-constructed instance holds 0, which is no named state.
    /// </summary>
    public enum ResultState { AwaitingResponse = 1, Success = 2, Failed = 3 }

    #region Properties

    public const string ClassName = "DatedResult";

    public const string RandomizeDateUtcKey = ClassName + ".DateUtc";
    private static RandomizeParameter RandomizeDateUtc = new RandomizeParameter(RandomizeDateUtcKey, 0, 200);

    public const string RandomizeResultKey = ClassName + ".Result";
    /// <summary>
    /// The range 1 to 3 matches the enum values, so the random int cast in Randomize always lands
    /// on a named state.
    /// </summary>
    private static RandomizeParameter RandomizeResult = new RandomizeParameter(RandomizeResultKey, 1, 3);


    private DateTime _dateUtc;
    private DatedResult.ResultState _result;
    public DateTime DateUtc
    {
      get { return _dateUtc; }
      set { _dateUtc = value; }
    }

    public DatedResult.ResultState Result
    {
      get { return _result; }
      set { _result = value; }
    }

    #region IRandomize

    public void Randomize(IDictionary<string, RandomizeParameter> parameters)
    {
      DateUtc = RandomizeUtility.RandomDateTime(RandomizeDateUtc);
      Result = (DatedResult.ResultState)RandomizeUtility.RandomInt(RandomizeResult);
    }

    #endregion

    #endregion
    #region Constructor

    public DatedResult()
    {
    }

    public DatedResult(DateTime dateUtc, DatedResult.ResultState result = ResultState.AwaitingResponse)
    {
      _dateUtc = dateUtc;
      _result = result;
    }

    #endregion

    #region IEquatable 

    /// <summary>
    /// Two instances are equal only when both the date and the result match; null is never equal.
    /// </summary>
    public bool Equals(DatedResult other)
    {
      return null != other && DateUtc.Equals(other.DateUtc) && Result.Equals(other.Result);
    }
    #endregion

    #region Methods

    public override string ToString()
    {
      return DateTimeUtility.GetString(DateUtc) + " - " + Result.ToString();
    }

    #region IBinaryWriter and IBinaryReader

    public void Write(BinaryWriter writer)
    {
      BinaryFileUtility.WriteDateTime(writer, DateUtc);
      // Read must consume in the same order, date then one state byte, and it casts that byte back
      // unchecked.
      writer.Write((byte)Result);
    }

    public void Read(BinaryReader reader)
    {
      DateUtc = BinaryFileUtility.ReadDateTime(reader);
      Result = (DatedResult.ResultState)reader.ReadByte();
    }

    #endregion

    #endregion
  }
}
