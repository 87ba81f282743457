namespace MivoRia.Common.Data {
	using System;
	using System.Collections.Generic;
	using System.Data.Common;
	using System.Globalization;
	using System.IO;
	using System.Xml.Serialization;
	using MivoRia.Common.Core.IO;
	using MivoRia.Common.Core.Randomize;
	using MivoRia.Common.Core.Web;
	using MivoRia.Common.Interfaces.Core;

	/// <summary>
	/// A bind parameter of a DbBulk's extra-where-clause (e.g. Name "@Shard", DataType "int", Value "3"); this is an 'Optional' XML class-member of DbBulk (version 2).
	/// </summary>
	[XmlRoot("Parameter")]
	public class DbBulkParameter : BaseVersionedData, IEquatable<DbBulkParameter>, IRandomize {
		/// <summary>
		/// Current version = 1.
		/// </summary>
		public const byte CurrentVersionValue = 1;

		private string _name;
		private string _dataTypeName;
		private DataType _dataType;
		private string _value;
		private int _maxLength;

		/// <summary>
		/// The bind-variable name as written in the extra-where-clause, including its prefix ('@' for Sql).
		/// </summary>
		[XmlAttribute]
		public string Name {
			get { return _name; }
			set { _name = string.IsNullOrWhiteSpace(value) ? null : value.Trim(); }
		}

		/// <summary>
		/// The data-type name (see DataType constants of BaseData); the DataType is kept in step.
		/// </summary>
		[XmlAttribute("DataType")]
		public string DataTypeName {
			get { return _dataTypeName; }
			set {
				_dataTypeName = value;
				BaseData.SetDataTypeFromName(ref _dataTypeName, ref _dataType);
			}
		}

		[XmlIgnore]
		public DataType DataTypeValue {
			get { return _dataType; }
			set {
				_dataType = value;
				BaseData.SetDataTypeFromType(ref _dataType, ref _dataTypeName);
			}
		}

		/// <summary>
		/// The value as text (read by the data type's ReadText); null binds DBNull.
		/// </summary>
		[XmlAttribute]
		public string Value {
			get { return _value; }
			set { _value = value; }
		}

		[XmlAttribute]
		public int MaxLength {
			get { return _maxLength; }
			set { _maxLength = value; }
		}

		public override byte CurrentVersion => CurrentVersionValue;

		public DbBulkParameter() {
			Version = CurrentVersionValue;
		}

		public DbBulkParameter(string name, DataType dataType, string value) : this() {
			Name = name;
			DataTypeValue = dataType;
			_value = value;
		}

		/// <summary>
		/// Adds the bind parameter with its value to the command.
		/// </summary>
		public void AddBindParameter(DbCommand cmd) {
			BaseData.AddBindParameter(cmd, _dataType, _name, _maxLength, false, null == _value);
			var parameter = cmd.Parameters[cmd.Parameters.Count - 1];
			if (null == _value) {
				parameter.Value = DBNull.Value;
			} else {
				var data = BaseData.CreateData(_dataType, 0 < _maxLength ? _maxLength : 255, false);
				data.ReadText(_value);
				data.Bind(parameter);
			}
		}

		/// <summary>
		/// Throws a DbBulkException when the name is missing or lacks the bind-variable prefix.
		/// </summary>
		public void Validate(char bindVarPrefix) {
			if (null == _name || 2 > _name.Length || bindVarPrefix != _name[0])
				throw new DbBulkException(string.Format(CultureInfo.InvariantCulture, "The parameter name '{0}' must start with '{1}'.", _name, bindVarPrefix));
		}

		public override void Write(BinaryWriter writer) {
			base.Write(writer);
			writer.WriteVarString1(_name);
			writer.Write((byte)_dataType);
			writer.WriteVarString2(_value);
			writer.Write(_maxLength);
			writer.WriteEndOfRecord();
		}

		public override void Read(BinaryReader reader) {
			base.Read(reader);
			reader.ReadVarString1(ref _name);
			DataTypeValue = (DataType)reader.ReadByte();
			reader.ReadVarString2(ref _value);
			_maxLength = reader.ReadInt32();
			reader.ReadEndOfRecord();
		}

		public override string GetMonitorHeader(MonitorFormat format) {
			var writer = new HtmlWriter();
			writer.Table().Tr();
			writer.Th("Name").Th("Data-Type").Th("Value").Th("Max-Length");
			writer.TrEnd();
			return writer.ToString();
		}

		public override string GetMonitorContent(MonitorFormat format) {
			var writer = new HtmlWriter();
			writer.Tr();
			writer.Td(_name).Td(_dataTypeName).Td(_value ?? "&nbsp;").Td(_maxLength.ToString(CultureInfo.InvariantCulture));
			writer.TrEnd();
			return writer.ToString();
		}

		public bool Equals(DbBulkParameter other) {
			return base.Equals(other) &&
				string.Equals(_name, other._name) &&
				_dataType == other._dataType &&
				string.Equals(_value, other._value) &&
				_maxLength == other._maxLength;
		}

		public void Randomize(IDictionary<string, RandomizeParameter> parameters) {
			_name = "@P" + RandomizeUtility.RandomInt(1, 999, true).ToString(CultureInfo.InvariantCulture);
			DataTypeValue = DataType.Int;
			_value = RandomizeUtility.RandomInt(0, int.MaxValue, false).ToString(CultureInfo.InvariantCulture);
			_maxLength = 0;
		}

		public override string ToString() {
			return _name + "=" + _value;
		}
	}
}
