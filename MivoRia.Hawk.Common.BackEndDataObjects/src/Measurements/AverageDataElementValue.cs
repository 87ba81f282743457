/*
 * Wraps an optional AverageData as a data element value. It adds versioned binary and JSON
 * serialization, randomization, monitor output and untyped GetValue/SetValue access. A missing
 * wrapped value and one whose Counter is zero both report true from IsNull. Both serializers write
 * this object's version, then hand the nested AverageData, null or not, to BinaryFileUtility or
 * JsonObject helpers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Diagnostics.CodeAnalysis;

using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Measurements
 {
[Serializable]
[DataContract]
public class AverageDataElementValue : BaseDataElementValue, IEquatable<AverageDataElementValue>
 {
public const byte CurrentVersionValue = 1;

public const string ClassName = "AverageDataElementValue";

public const string RandomizeVersionKey = "AverageDataElementValue.Version";
public const string RandomizeIsNullKey = "AverageDataElementValue.IsNull";

/// <summary>
/// The JSON array is [version, nested AverageData].
/// </summary>
private const int JsonSizeV1 = 2;

private AverageData _value;

[DataMember]
public AverageData ValueAverage
   {
   get
      {
      return _value;
      }
   set
      {
      _value = value;
      }
   }

public override byte CurrentVersion
   {
   get { return AverageDataElementValue.CurrentVersionValue; }
   }

/// <summary>
/// True when there is no AverageData or when it has counted nothing. The first branch of the
/// conditional always yields true.
/// </summary>
public override bool IsNull
   {
   get { return (null == _value ? 0L == 0L : _value.Counter == 0L); }
   }

private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, CurrentVersionValue);
private static readonly RandomizeParameter RandomizeIsNull = new BooleanRandomizeParameter(RandomizeIsNullKey);

public AverageDataElementValue()
   {
   }

/// <summary>
/// The constructor calls the overridable SetValue, so an override in a derived class runs before
/// that class's own constructor body.
/// </summary>
[SuppressMessage("Microsoft.Usage", "CA2214")]  // do not call overridable methods
public AverageDataElementValue(object value)
   {
   SetValue(value);
   }

/// <summary>
/// Stores the given instance itself, not a copy, so changes made through either reference are seen
/// by both.
/// </summary>
public AverageDataElementValue(AverageData value)
   {
   _value = value;
   }

/// <summary>
/// Deep-copies the nested AverageData through its copy constructor. A null source value leaves this
/// one null.
/// </summary>
public AverageDataElementValue(AverageDataElementValue copyFrom) : base(copyFrom)
   {
   if(null != copyFrom._value)
      {
      _value = new AverageData(copyFrom._value);
      }
   }

public static new IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
   {
   return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
   }

public override object Clone()
   {
   AverageDataElementValue data = new AverageDataElementValue(this);
   return data;
   }

public override void Write(BinaryWriter writer)
   {
   base.Write(writer);
   BinaryFileUtility.WriteObject(writer, _value);
   BinaryFileUtility.WriteEndOfRecord(writer);
   }

public override void Write(out JsonObject writer)
   {
   List<JsonObject> list = new List<JsonObject>(JsonSizeV1);
   byte version = Version;
   list.Add(new JsonObject((long) version));
   list.Add(JsonObject.ConvertObjectToJsonObject<AverageData>(_value));
   writer = new JsonObject(list);
   }

public override void Read(BinaryReader reader)
   {
   base.Read(reader);
   // The nested object is read into _value in the same position Write emits it, just before the
   // end-of-record marker.
   BinaryFileUtility.ReadObject<AverageData>(reader, ref _value);
   BinaryFileUtility.ReadEndOfRecord(reader);
   }

public override void Read(JsonObject reader)
   {
   reader.ValidateArray(JsonSizeV1);
   IList<JsonObject> jsonObjects = reader.ArrayObject;

   int index = 0;
   Version = (byte) jsonObjects[index++].IntegerObject;

   JsonObject.ConvertJsonObjectToObject<AverageData>(jsonObjects[index++], ref _value);
   }

public bool Equals(AverageDataElementValue other)
   {
   bool equals = (base.Equals(other) &&
                  ObjectUtility.Equals<AverageData>(_value, other._value)
                  );
   return equals;
   }

/// <summary>
/// _value is reset first, so a true draw for IsNull leaves it null instead of keeping an earlier
/// instance.
/// </summary>
public override void Randomize(IDictionary<string, RandomizeParameter> parameters)
   {
   Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
   _value = null;
   bool isNull = RandomizeUtility.RandomBoolean(parameters, RandomizeIsNull);
   if(!isNull)
      {
      _value = RandomizeUtility.RandomizeObject<AverageData>(parameters);
      }
   }

/// <summary>
/// Emits one table cell: the nested object's monitor content, or a non-breaking space so the cell
/// is never empty.
/// </summary>
public override string GetMonitorContent(MonitorFormat format)
   {
   HtmlWriter html = new HtmlWriter();

   if(null != _value)
      {
      html.Td(MonitorQuerySingleton.GetMonitorHeaderContentFooter<AverageData>(format, _value));
      }
   else
      {
      html.Td("&nbsp;");
      }

   return html.ToString();
   }

public override object GetValue()
   {
   return _value;
   }

/// <summary>
/// Because of the as cast, anything other than an AverageData, including null, clears the wrapped
/// value.
/// </summary>
public override void SetValue(object value)
   {
   _value = value as AverageData;
   }
}
}
