using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Core.Threading;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.Utility;

namespace MivoRia.Common.Data
{
	/// <summary>
	/// Base for files whose records are instances of classes found by name in assemblies loaded at
	/// run time.
	/// </summary>
	public abstract class ReflectionDataFile : BaseDataFile
	{
		#region Constructors (1)

		protected ReflectionDataFile()
		{
		}

		#endregion Constructors

		#region Properties (7)

		/// <summary>
		/// Obtain or set the current version being read or written at the BinaryReader/BinaryWriter.
		/// </summary>
		public byte DataVersion
		{
			get { return _dataVersion; }
			// Values outside the version limits are handled by Validate before they are stored.
			set { _dataVersion = BaseVersionedData.VersionLimits.Validate( value ); }
		}

		/// <summary>
		/// Obtain or set the class name to use when Reflecting data.
		/// </summary>
		public string DataClassName
		{
			get { return _dataClassName; }
			set { ConfigParameter.SetMember( ref _dataClassName, value, 1024, "ReflectionDataFile.DataClassName", ConfigParameter.SetMemberOptions.NonNullAndNonEmpty | ConfigParameter.SetMemberOptions.DebugValidate ); }
		}

		/// <summary>
		/// Obtain or set the class name to use when Reflecting header data.
		/// NULL indicates no header.
		/// </summary>
		public string HeaderClassName
		{
			get { return _headerClassName; }
			set
			{
				if( ( null != value ) && ( 0 < value.Trim().Length ) )
				{
					_headerClassName = value.Trim();
				}
				else
				{
					_headerClassName = null;
				}
			}
		}

		/// <summary>
		/// Gets or sets the assembly used during reflection.
		/// </summary>
		public Assembly LibraryAssembly
		{
			get { return _libraryAssembly; }
			set { _libraryAssembly = value; }
		}

		/// <summary>
		/// Obtain or set the library directory path to obtain library files.
		/// </summary>
		public string LibraryDirectory
		{
			get { return _libraryDirectory; }
			set
			{
				if( ( null != value ) && ( 0 < value.Trim().Length ) )
				{
					string directoryPath = value.Trim();
					DirectoryInfo dir = new DirectoryInfo( directoryPath );
					// A directory that does not exist is stored as null, so assemblies are not
					// loaded from it later.
					if( dir.Exists )
					{
						_libraryDirectory = directoryPath;
					}
					else
					{
						_libraryDirectory = null;
					}
				}
				else
				{
					_libraryDirectory = null;
				}
			}
		}

		/// <summary>
		/// Obtain or set the library filepath to obtain library files.
		/// </summary>
		public string LibraryFilePath
		{
			get { return _libraryFilePath; }
			set
			{
				if( ( null != value ) && ( 0 < value.Trim().Length ) )
				{
					string filePath = value.Trim();
					FileInfo file = new FileInfo( filePath );
					if( file.Exists )
					{
						// The full path is stored, because Assembly.LoadFile needs an absolute
						// path.
						_libraryFilePath = file.FullName;
					}
					else
					{
						_libraryFilePath = null;
					}
				}
				else
				{
					_libraryFilePath = null;
				}
			}
		}

		/// <summary>
		/// Gets or sets the property binding flags.
		/// </summary>
		public BindingFlags PropertyBindingFlags
		{
			get { return _propertyBindingFlags; }
			set { _propertyBindingFlags = value; }
		}

		#endregion Properties

		#region Methods (10)

		/// <summary>
		/// Loads all of the available DLLs into a dictionary, mapped by the assembly name, for
		/// the purposes of allowing library sharing.
		/// </summary>
		/// <param name="dictionaryAssemblies">The dictionary of all the assemblies already loaded into (the key is the shortname).</param>
		/// <param name="listAssemblies">An optional list to append the newly found assemblies being added.</param>
		/// <param name="libraryDirectory">The directory containing the library DLL files.</param>
		/// <param name="log">The optional logger used in this constructor.</param>
		public static void LoadAssemblies( IDictionary< string, Assembly > dictionaryAssemblies, IList< Assembly > listAssemblies, string libraryDirectory, ILogger log )
		{
			// Insert all of the MivoRia. assemblies and the executables in the AppDomain into the assembly list.
			Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
			foreach( Assembly a in assemblies )
			{
				string fullName = a.FullName;
				string moduleName = a.ManifestModule.Name.ToLowerInvariant();
				// Assemblies already loaded are added when their full name starts with "MivoRia."
				// (ignoring case), or when they are executables whose full name does not start
				// with vshost.
				if( ( 0 == fullName.IndexOf( "MivoRia.", StringComparison.InvariantCultureIgnoreCase ) ) ||
					( ( 0 != fullName.IndexOf( "vshost", StringComparison.InvariantCultureIgnoreCase ) ) &&
					  ( moduleName.Length - 4 == moduleName.IndexOf( ".exe", StringComparison.InvariantCultureIgnoreCase ) ) ) )
				{
					AddAssembly( dictionaryAssemblies, a, listAssemblies, log );
				}
			}

			// Load the DLL and executable files of the library directory that are not yet known.
			if( ( null != libraryDirectory ) && Directory.Exists( libraryDirectory ) )
			{
				string[] files = Directory.GetFiles( libraryDirectory, "*.dll" );
				foreach( string filePath in files )
				{
					try
					{
						FileInfo file = new FileInfo( filePath );
						string shortName = file.Name;
						// The ".dll" suffix is cut off, so "X.dll" gives the key "X". Files whose
						// name matches an assembly already known are skipped without loading.
						shortName = shortName.Substring( 0, shortName.Length - 4 );
						if( !dictionaryAssemblies.ContainsKey( shortName ) )
						{
							AddAssembly( dictionaryAssemblies, Assembly.LoadFile( filePath ), listAssemblies, log );
						}
					}
					catch( Exception )
					{
					}
				}

				files = Directory.GetFiles( libraryDirectory, "*.exe" );
				foreach( string filePath in files )
				{
					// A name with ".vshost.exe" anywhere after the first character is skipped.
					if( 0 >= filePath.LastIndexOf( ".vshost.exe", StringComparison.InvariantCultureIgnoreCase ) )
					{
						try
						{
							FileInfo file = new FileInfo( filePath );
							string shortName = file.Name;
							shortName = shortName.Substring( 0, shortName.Length - 4 );
							if( !dictionaryAssemblies.ContainsKey( shortName ) )
							{
								AddAssembly( dictionaryAssemblies, Assembly.LoadFile( filePath ), listAssemblies, log );
							}
						}
						catch( Exception )
						{
						}
					}
				}
			}
		}

		/// <summary>
		/// Adds an assembly to a dictonary and/or list.
		/// </summary>
		/// <param name="dictionaryAssemblies">The dictionary to potentially add to (the key is the shortname).</param>
		/// <param name="assembly">The assembly to add.</param>
		/// <param name="listAssemblies">An optional list to append also, if a dictionary was also specified.</param>
		/// <param name="log">The optional logger used in this constructor.</param>
		public static bool AddAssembly( IDictionary< string, Assembly > dictionaryAssemblies, Assembly assembly, IList< Assembly > listAssemblies, ILogger log )
		{
			bool added = false;

			if( null == assembly ) return added;

			string assemblyName = ProcessUtility.GetNameFromAssembly( assembly );

			// The first assembly seen for a name wins. Later ones with the same name are not added
			// and return false.
			if( !dictionaryAssemblies.ContainsKey( assemblyName ) )
			{
				added = true;

				dictionaryAssemblies.Add( assemblyName, assembly );
				if( null != listAssemblies )
				{
					listAssemblies.Add( assembly );
				}
				if( null != log )
				{
					log.Info( "Using assembly \"{0}\"", assembly.FullName );
				}
			}

			return added;
		}

		/// <summary>
		/// Opens the reader for processing.
		/// </summary>
		public override void OpenRead()
		{
			// Loading is lazy. The first open resolves the classes, and later opens reuse the
			// constructors found then.
			if( null == _constructorData )
			{
				Load();
			}

			// A new data instance is made on every open, replacing the one created during Load.
			Data = _constructorData.Invoke( null );
			DataFormatterParameters = GetDataFormatterParameters( Data, true );

			if( null != _constructorHeader )
			{
				Header = _constructorHeader.Invoke( null );
				HeaderFormatterParameters = GetDataFormatterParameters( Header );
			}

			base.OpenRead();
		}

		public override object CloneRecord()
		{
			object clone = null;
			object dataObj = Data;
			ICloneable cloner = dataObj as ICloneable;
			if( null != cloner )
			{
				clone = cloner.Clone();
			}
			else
			{
				// When the type is not ICloneable, a new instance is made and every formatter
				// property is copied. This is a shallow copy, and only the selected properties are
				// copied.
				clone = _constructorData.Invoke( null );
				BaseDataFormatterParameters parameters = DataFormatterParameters;

				int cCount = parameters.CountProperties;
				int index = 0;
				PropertyInfo property = null;
				while( index < cCount )
				{
					property = ( PropertyInfo )parameters.GetPropertyByIndex( index++ );
					property.SetValue( clone, property.GetValue( dataObj, null ), null );
				}
			}

			return clone;
		}

		public ReflectionDataFormatterParameters GetDataFormatterParameters( object data )
		{
			return GetDataFormatterParameters( data.GetType(), false, BindingFlags.Default );
		}

		public ReflectionDataFormatterParameters GetDataFormatterParameters( object data, bool allowSelectedProperties )
		{
			// Job types bind only their declared properties, so inherited members are left out of
			// the formatting.
			return GetDataFormatterParameters( data.GetType(), allowSelectedProperties, data is Job ? BindingFlags.DeclaredOnly : BindingFlags.Default );
		}

		public ReflectionDataFormatterParameters GetDataFormatterParameters( Type type )
		{
			return GetDataFormatterParameters( type, false, BindingFlags.Default );
		}

		public ReflectionDataFormatterParameters GetDataFormatterParameters( Type type, bool allowSelectedProperties )
		{
			return GetDataFormatterParameters( type, allowSelectedProperties, BindingFlags.Default );
		}

		public ReflectionDataFormatterParameters GetDataFormatterParameters( Type type, bool allowSelectedProperties, BindingFlags additionalPropertyBindingFlags )
		{
			ReflectionDataFormatterParameters parameters = null;
			// The cache is keyed only by type. The first call's flags and selection win, and later
			// calls for the same type get those cached parameters.
			if( !_hashTypeToTypeData.TryGetValue( type, out parameters ) )
			{
				parameters = new ReflectionDataFormatterParameters( type, _propertyBindingFlags | additionalPropertyBindingFlags, SortProperties, allowSelectedProperties ? SelectedProperties : null, IncludeSelectedProperties );
				_hashTypeToTypeData.Add( type, parameters );
			}

			return parameters;
		}

		/// <summary>
		/// Loads all of the classes and used the given specifications.
		/// </summary>
		public void Load()
		{
			try
			{
				// Assemblies are found once per instance. Call Clear to search them again.
				if( 0 == _listAssemblies.Count )
				{
					Dictionary< string, Assembly > dictionaryAssemblies = new Dictionary< string, Assembly >( );
					ILogger log = Log;

					// If the library assembly is provided, use it.
					if( null == _libraryAssembly )
					{
						// Load up everything in the library directory, if the directory is present.
						LoadAssemblies( dictionaryAssemblies, _listAssemblies, _libraryDirectory, log );

						// Finally, apply the library DLL file, if it is there.
						if( null != _libraryFilePath )
						{
							Assembly libraryAssembly = Assembly.LoadFile( _libraryFilePath );
							// The library file becomes the library assembly only if no assembly
							// with the same name was loaded before it.
							if( AddAssembly( dictionaryAssemblies, libraryAssembly, _listAssemblies, log ) )
							{
								_libraryAssembly = libraryAssembly;
							}
						}
					}
					else
					{
						AddAssembly( dictionaryAssemblies, _libraryAssembly, _listAssemblies, log );
					}
				}

				object dataObj, headerObj;
				dataObj = headerObj = null;
				LoadClass( _dataClassName, ref _dataType, ref _constructorData, ref dataObj, ref _propertiesData, ref _methodBinaryReadData );
				Data = dataObj;

				if( null != _headerClassName )
				{
					LoadClass( _headerClassName, ref _headerType, ref _constructorHeader, ref headerObj, ref _propertiesHeader, ref _methodBinaryReadHeader );
					Header = headerObj;
				}
			}
			catch( ReflectionDataFileException )
			{
				// Exceptions of this type are passed through as they are, so that messages are not
				// wrapped twice.
				throw;
			}
			catch( Exception ex )
			{
				// Preserve the exceptions.
				throw new ReflectionDataFileException( string.Format( CultureInfo.InvariantCulture, "Load failure - \"{0}\" (inner-message=\"{1}\")", ex.Message, ( null != ex.InnerException ) ? ex.InnerException.Message : string.Empty ), ex );
			}
		}

		/// <summary>
		/// Clear the libraries loaded, allowing for new libraries to be loaded.
		/// </summary>
		public void Clear()
		{
			_listAssemblies.Clear();
		}

		/// <summary>
		/// Reads the HEADER information from th3e input file. This method allows for different versions
		/// of the file format to be read as appropriate.
		/// </summary>
		/// <param name="reader">The BinaryReader to read from.</param>
		public void BinaryReadHeader( VersionedBinaryReader reader )
		{
			if( null != _methodBinaryReadHeader )
			{
				_readHeaderParameters[ 0 ] = reader;
				_methodBinaryReadHeader.Invoke( Header, _readHeaderParameters );
			}
		}

		/// <summary>
		/// Reads the most recent data input from the input file. This method allows for different versions
		/// of the file format to be read as appropriate.
		/// </summary>
		/// <param name="reader">The BinaryReader to read from.</param>
		public void BinaryReadData( VersionedBinaryReader reader )
		{
			// The reader is stored whenever a different reader is passed in, so each call reads
			// from the reader it was given.
			if( reader != _readDataParameters[ 0 ] )
			{
				_readDataParameters[ 0 ] = reader;
			}
			_methodBinaryReadData.Invoke( Data, _readDataParameters );
		}

		#endregion Methods

		#region Private Methods (2)

		/// <summary>
		/// Locate the type of a class, first in the shared type cache, then by its name and finally by
		/// its name prefixed with the assembly name in each of the loaded assemblies.
		/// </summary>
		/// <param name="className">The name of the class to look for in the assemblies.</param>
		/// <param name="type">The type found.</param>
		private void LoadType( string className, ref Type type )
		{
			// The shared cache is checked first, so a class name resolved before is never looked
			// up in the assemblies again.
			type = ReflectionDataSingleton.GetType( className );
			if( null != type )
			{
				return;
			}

			Assembly assembly;
			int count = _listAssemblies.Count;
			int index = 0;
			while( index < count )
			{
				assembly = _listAssemblies[ index++ ];
				type = assembly.GetType( className, false );
				if( null != type )
				{
					break;
				}
			}

			if( null == type )
			{
				index = 0;
				while( index < count )
				{
					assembly = _listAssemblies[ index++ ];
					// Second pass: the class name is prefixed with the assembly name, for example
					// assembly X with class Y gives "X.Y".
					string qualifiedName = string.Format( CultureInfo.InvariantCulture, "{0}.{1}", ProcessUtility.GetNameFromAssembly( assembly ), className );
					type = assembly.GetType( qualifiedName, false );
					if( null != type )
					{
						break;
					}
				}
			}

			if( null != type )
			{
				ReflectionDataSingleton.Add( className, type );
			}
			else
			{
				throw new ReflectionDataFileException( string.Format( CultureInfo.InvariantCulture, "The class '{0}' could not be dynamically loaded.", className ) );
			}
		}

		/// <summary>
		/// Load the class into memory and perform proper Reflection of it,
		/// and initializes properties and its method.
		/// </summary>
		/// <param name="className">The name of the class to look for in the assemblies.</param>
		/// <param name="type">The type of the class to initialize.</param>
		/// <param name="constructor">The method constructor to initialize.</param>
		/// <param name="obj">The object to reuse.</param>
		/// <param name="properties">The PropertyInfo to initialize.</param>
		/// <param name="method">The MethodInfo to initialize.</param>
		private void LoadClass( string className, ref Type type, ref ConstructorInfo constructor, ref object obj, ref PropertyInfo[] properties, ref MethodInfo method )
		{
			ILogger log = Log;

			// Locate type.
			LoadType( className, ref type );

			// Obtain default constructor.
			constructor = type.GetConstructor( Type.EmptyTypes );
			if( null == constructor )
			{
				throw new ReflectionDataFileException( string.Format( CultureInfo.InvariantCulture, "The class '{0}' does not contain a default constructor.", className ) );
			}

			// Create object using the constructor.
			obj = constructor.Invoke( null );

			// Obtain the properties of the object.
			ReflectionDataFormatterParameters parameters = GetDataFormatterParameters( obj, true );
			properties = parameters.Properties;

			// Obtain the "Read" method for binary reading.
			try
			{
				// Looks for a public instance Read(BinaryReader). If there is none, the method is
				// null rather than an error, so BinaryReadData cannot be used for that class.
				method = type.GetMethod( "Read", BindingFlags.Public | BindingFlags.Instance, null, CallingConventions.HasThis, ReadMethodParameterTypes, null );
				if( null != log )
				{
					log.Info( "Loaded class \"{0}\"", className );
				}
			}
			catch( Exception ex )
			{
				throw new ReflectionDataFileException( string.Format( CultureInfo.InvariantCulture, "The class '{0}' failed to obtain the 'Read' method.", className ), ex );
			}
		}

		#endregion Private Methods

		#region Private Static Fields (1)

		private static readonly Type[] ReadMethodParameterTypes =
			{
        typeof( BinaryReader )
      };

		#endregion Private Static Fields

		#region Fields (14)

		private List< Assembly > _listAssemblies = new List< Assembly >();
		private Assembly _libraryAssembly;
		/// <summary>
		/// Default flags are public instance properties. Flags added per call are OR-ed onto these.
		/// </summary>
		private BindingFlags _propertyBindingFlags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.GetProperty;
		private ConstructorInfo _constructorData;
		private ConstructorInfo _constructorHeader;
		private Dictionary< Type, ReflectionDataFormatterParameters > _hashTypeToTypeData = new Dictionary< Type, ReflectionDataFormatterParameters >();
		private MethodInfo _methodBinaryReadData;
		private MethodInfo _methodBinaryReadHeader;
		/// <summary>
		/// The argument arrays are reused for each invoke so that no array is allocated per record.
		/// </summary>
		private object[] _readDataParameters = new object[ 1 ];
		private object[] _readHeaderParameters = new object[ 1 ];
		private PropertyInfo[] _propertiesData;
		private PropertyInfo[] _propertiesHeader;
		private string _dataClassName;
		private string _libraryDirectory;
		private string _libraryFilePath;
		private string _headerClassName;
		private Type _dataType;
		private Type _headerType;
		private byte _dataVersion = 1;

		#endregion Fields
	}
}
