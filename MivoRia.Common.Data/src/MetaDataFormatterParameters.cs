/*
 * Builds formatter parameters from a field collection. The constructor stores a new collection
 * built from the given fields, and SetMembers then optionally sorts it by name, filters it against
 * the selected-name dictionary and records the longest kept name. Count, index and name lookups
 * all go to that resulting collection, so an index refers to the sorted and filtered order.
 */
using System.Collections.Generic;

namespace MivoRia.Common.Data
{
	public class MetaDataFormatterParameters : BaseDataFormatterParameters
	{
		#region Constructors (2)

		public MetaDataFormatterParameters( DataFieldCollection fields ) : this( fields, false, null, true )
		{
		}

		public MetaDataFormatterParameters( DataFieldCollection fields, bool sortProperties, Dictionary< string, bool > hashSelectedProperties, bool includeSelectedProperties )
			: base( sortProperties, hashSelectedProperties, includeSelectedProperties )
		{
			_fields = new DataFieldCollection( fields.Fields );
			// SetMembers must run after _fields is assigned, because it sorts and filters that
			// collection and reads the settings the base constructor stored.
			SetMembers();
		}

		#endregion Constructors

		#region Properties (2)

		public override int CountProperties
		{
			get { return _fields.Count; }
		}

		public DataFieldCollection Fields
		{
			get { return _fields; }
		}

		#endregion Properties

		#region Methods (5)

		/// <summary>
		/// Orders fields by name with string.CompareTo, which compares using the current culture.
		/// </summary>
		protected static int CompareFields( DataField value1, DataField field2 )
		{
			return value1.Name.CompareTo( field2.Name );
		}

		public override string GetNameByIndex( int index )
		{
			return _fields[ index ].Name;
		}

		public override object GetPropertyByIndex( int index )
		{
			return _fields[ index ];
		}

		public DataField GetFieldByName( string name )
		{
			return _fields[ name ];
		}

		/// <summary>
		/// Set the internal members of the Formatter.
		/// </summary>
		private void SetMembers()
		{
			bool filterProperties = FilterProperties;
			bool selectionInclusion = IncludeSelectedProperties;
			Dictionary< string, bool > hashSelectedProperties = SelectedProperties;

			int maxNameLen = 0;
			List< DataField > listFieldSelection = null;

			// NOTE: We want to sort BEFORE we select!
			if( SortProperties )
			{
				_fields.Fields.Sort( CompareFields );
			}
			if( filterProperties )
			{
				listFieldSelection = new List< DataField >();
			}
			foreach( DataField f in _fields )
			{
				if( filterProperties )
				{
					// A field is kept when its presence in the dictionary matches the inclusion
					// flag, so with inclusion true only the listed names stay, and with false only
					// the unlisted names stay.
					if( selectionInclusion == hashSelectedProperties.ContainsKey( f.Name ) )
					{
						listFieldSelection.Add( f );

						if( f.Name.Length > maxNameLen )
						{
							maxNameLen = f.Name.Length;
						}
					}
				}
				else
				{
					if( f.Name.Length > maxNameLen )
					{
						maxNameLen = f.Name.Length;
					}
				}
			}

			MaxPropertyNameLength = maxNameLen;

			// If filtering keeps no field, the full (possibly sorted) collection stays in place,
			// while MaxPropertyNameLength remains 0.
			if( ( filterProperties ) && ( 0 < listFieldSelection.Count ) )
			{
				_fields = new DataFieldCollection( listFieldSelection );
			}
		}

		#endregion Methods

		#region Fields (1)

		private DataFieldCollection _fields = new DataFieldCollection();

		#endregion Fields
	}
}
