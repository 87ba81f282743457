using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using System.Xml.Serialization;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;

namespace MivoRia.Common.Data
{
	/// <summary>
	/// A collection of <see cref="DataField"/> objects. This class has interfaces for binary and text serialization.
	/// </summary>
	[XmlRoot("Fields")]
	public class DataFieldCollection : BaseVersionedData, System.Collections.IEnumerable, IEquatable<DataFieldCollection>, Core.Randomize.IRandomize
	{
		#region randomize

		/// <summary>
		/// The current version that is used by this class and <see cref="DataField"/>
		/// </summary>
		public const byte CurrentVersionValue = 1;
		/// <summary>
		/// The randomize version key to store in the prameters lookup
		/// </summary>
		public const string RandomizeVersionKey = "DataFieldCollection.Version";
		/// <summary>
		/// The randomize fields count key to store in the parameters lookup
		/// </summary>
		public const string RandomizeCountFieldsKey = "DataFieldCollection.CountFields";

		/// <summary>
		/// Splits "name|type" text: the name is everything before the first '|' and the type is one
		/// or more non-space characters after it, so "Id|Int32" matches but "Id|" or "Id|Int 32"
		/// does not.
		/// </summary>
		private static readonly MivoRia.Common.Shared.SafeRegex.Regex RegexStringField = new MivoRia.Common.Shared.SafeRegex.Regex( "^([^\\|]+)\\|(\\S+)$", RegexOptions.Compiled );
		/// <summary>
		/// Applied to the type part only: a leading word, digits as the maximum length, then an
		/// optional tail, so "String|50|1" gives type "String", length 50 and tail "|1".
		/// </summary>
		private static readonly MivoRia.Common.Shared.SafeRegex.Regex RegexStringFieldString = new MivoRia.Common.Shared.SafeRegex.Regex( "^([^\\|]+)\\|(\\d+)(.*)$", RegexOptions.Compiled );

		private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter( RandomizeVersionKey, CurrentVersionValue );
		/// <summary>
		/// Randomized collections hold between 1 and 20 fields.
		/// </summary>
		private static readonly RandomizeParameter RandomizeCountFields = new RandomizeParameter( RandomizeCountFieldsKey, 1, 20 );

		/// <summary>
		/// Get the randomize parameters for the correct version data
		/// </summary>
		/// <param name="version"></param>
		/// <param name="parameters"></param>
		/// <returns></returns>
		public static System.Collections.Generic.IDictionary<string, Core.Randomize.RandomizeParameter> GetVersionParameters( byte version, System.Collections.Generic.IDictionary<string, Core.Randomize.RandomizeParameter> parameters )
		{
			// Picks the parameter set that matches the requested data version, keyed by
			// RandomizeVersionKey.
			return RandomizeUtility.GetVersionParameters( version, parameters, CurrentVersionValue, RandomizeVersionKey );
		}

		#endregion

		/// <summary>
		/// Count of fields in collection
		/// </summary>
		public int Count { get { return _listFields.Count; } }

		/// <summary>
		/// For serialization support
		/// </summary>
		[XmlArray]
		public List<DataField> Fields
		{
			get { return _listFields; }
			set
			{
				// Fields are re-added one at a time through Add so the list and the name lookup
				// stay in step; a later field with the same name replaces an earlier one.
				this.Clear();

				List<DataField> fields = value;
				if ( fields != null )
				{
					foreach ( DataField @field in fields )
					{
						this.Add( @field );
					}
				}
			}
		}

		/// <summary>
		/// The current version of this data
		/// </summary>
		public override byte CurrentVersion { get { return CurrentVersionValue; } }

		/// <summary>
		/// The list keeps insertion order for indexing and serialization, and the dictionary gives
		/// lookup by name; every change must update both.
		/// </summary>
		private List<DataField> _listFields = new List<DataField>();
		private Dictionary<string, DataField> _hashFields = new Dictionary<string, DataField>();

		/// <summary>
		/// Basic constructor
		/// </summary>
		public DataFieldCollection() { }
		/// <summary>
		/// Construct with fields list
		/// </summary>
		/// <param name="fields"></param>
		public DataFieldCollection( List<DataField> fields ) { this.Fields = fields; }

		/// <summary>
		/// For serialization support
		/// </summary>
		/// <param name="filePath"></param>
		/// <returns></returns>
		public static DataFieldCollection Deserialize( string filePath )
		{
			return Core.Utility.XmlUtility.Deserialize<DataFieldCollection>( filePath );
		}

		/// <summary>
		/// Add a data field. Use this method instead of <c>this[int]</c>
		/// </summary>
		/// <param name="field"></param>
		public void Add( object field )
		{
			if ( field == null )
				throw new ArgumentNullException( "field" );

			DataField fieldToAdd = field as DataField;
			// The cast to object forces a reference null check in case DataField overloads its
			// equality operators.
			if ( (object)fieldToAdd != null )
			{
				this.Add( fieldToAdd );
				return;
			}

			string fieldString = field as string;
			if ( fieldString != null )
			{
				Match fieldMatch = RegexStringField.Match( fieldString );
				if ( fieldMatch.Success )
				{
					string fieldName = fieldMatch.Groups[1].ToString();
					string fieldType;
					DataType dataType = DataType.None;
					int varCharMax = 0;
					bool stringFixedLength = false;

					Match typeMatch = RegexStringFieldString.Match( fieldMatch.Groups[2].ToString() );
					if ( typeMatch.Success )
					{
						fieldType = typeMatch.Groups[1].ToString();
						// The digits group holds only \d characters, but a value too large for an
						// int still makes Parse throw OverflowException.
						varCharMax = int.Parse( typeMatch.Groups[2].ToString(), CultureInfo.InvariantCulture );

						string fixedLength = typeMatch.Groups[3].ToString();
						// Only a tail of exactly "|1" marks a fixed-length string; any other tail
						// is ignored.
						if ( fixedLength.Equals( "|1" ) )
						{
							stringFixedLength = true;
						}
					}
					else
					{
						fieldType = fieldMatch.Groups[2].ToString();
					}
					// Turns the type name into a DataType; the name is passed by ref so it may
					// come back changed.
					BaseData.SetDataTypeFromName( ref fieldType, ref dataType );

					fieldToAdd = new DataField( fieldName, dataType );
					// Only binary and string types keep a maximum length, and only plain strings
					// keep the fixed-length flag; for other types the parsed length is dropped.
					if ( dataType == DataType.Binary || dataType == DataType.String || dataType == DataType.StringContainer )
					{
						fieldToAdd.MaxLength = varCharMax;
						if ( dataType == DataType.String )
							fieldToAdd.IsStringFixedLength = stringFixedLength;
					}
					this.Add( fieldToAdd );

					return;
				}
				// A string without a '|', or with spaces in the type part, ends up here.
				throw new ArgumentException( "The 'field' parameter string has an invalid format." );
			}

			throw new ArgumentException( "The 'field' parameter must be either a 'DataField' or 'string'." );
		}
		/// <summary>
		/// Get the data field. Use this method instead of casting
		/// </summary>
		/// <param name="index"></param>
		/// <returns></returns>
		public DataField this[int index] { get { return _listFields[index]; } }
		/// <summary>
		/// Get the field by its name
		/// </summary>
		/// <param name="name"></param>
		/// <returns></returns>
		public DataField this[string name]
		{
			get
			{
				DataField field;
				SyncLookup();
				// An unknown name returns null instead of throwing.
				_hashFields.TryGetValue( name, out field );

				return field;
			}
		}
		/// <summary>
		/// Get the enumerator
		/// </summary>
		/// <returns></returns>
		public System.Collections.IEnumerator GetEnumerator()
		{
			return _listFields.GetEnumerator();
		}

		/// <summary>
		/// Write the data to the writer
		/// </summary>
		/// <param name="writer"></param>
		public override void Write( BinaryWriter writer )
		{
			base.Write( writer );
			BinaryFileUtility.WriteCollection1( writer, _listFields );
		}
		/// <summary>
		/// Reads the data from the reader
		/// </summary>
		/// <param name="reader"></param>
		public override void Read( BinaryReader reader )
		{
			base.Read( reader );
			// Reads straight into the list, then rebuilds the name lookup from it.
			BinaryFileUtility.ReadCollection1( reader, _listFields );
			this.Fields = new List<DataField>( _listFields );
		}

		/// <summary>
		/// Check equality
		/// </summary>
		/// <param name="other"></param>
		/// <returns></returns>
		public bool Equals( DataFieldCollection other )
		{
			// Fields are compared in order, so the same fields in a different order are not equal;
			// a null other throws.
			bool eq = this.Version.Equals( other.Version ) &&
				this.Count.Equals( other.Count );

			int count = this.Count, i;
			if ( eq && 0 < count )
			{
				for ( i = 0; i < count; ++i )
				{
					eq = _listFields[i].Equals( other._listFields[i] );
					if ( !eq )
						break;
				}
			}

			return eq;
		}

		/// <summary>
		/// Implementation for IRandomize
		/// </summary>
		/// <param name="parameters"></param>
		public void Randomize( System.Collections.Generic.IDictionary<string, Core.Randomize.RandomizeParameter> parameters )
		{
			this.Version = parameters.RandomByte( RandomizeVersion );
			// Fills the list directly, bypassing the name lookup.
			RandomizeUtility.RandomizeList( ref _listFields, parameters, parameters.RandomInt( RandomizeCountFields ) );
		}

		/// <summary>
		/// Add a data field. Use this method instead of <c>this[int]</c>
		/// </summary>
		/// <param name="field"></param>
		public void Add( DataField field )
		{
			SyncLookup();
			DataField existingField;
			// Adding a name that already exists removes the old field first, so the new field goes
			// to the end of the order instead of taking the old position.
			if ( _hashFields.TryGetValue( field.Name, out existingField ) )
			{
				_listFields.Remove( existingField );
				_hashFields.Remove( field.Name );
			}

			_hashFields.Add( field.Name, field );
			_listFields.Add( field );
		}

		/// <summary>
		/// Clears the fields
		/// </summary>
		public void Clear()
		{
			_listFields.Clear();
			_hashFields.Clear();
		}

		/// <summary>
		/// Rebuilds the name lookup when fields were added to the list directly
		/// </summary>
		private void SyncLookup()
		{
			if ( _hashFields.Count != _listFields.Count )
				this.Fields = new List<DataField>( _listFields );
		}

		/// <summary>
		/// Removes a field by its name
		/// </summary>
		/// <param name="fieldName"></param>
		/// <returns></returns>
		public bool Remove( string fieldName )
		{
			bool result = false;
			DataField field;
			SyncLookup();
			if ( _hashFields.TryGetValue( fieldName, out field ) )
			{
				_listFields.Remove( field );
				_hashFields.Remove( fieldName );

				result = true;
			}

			return result;
		}
	}
}
