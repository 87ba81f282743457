#region Using

using System;
using System.IO;
using System.Reflection;

using MivoRia.Common.Core.Configuration;

#endregion

namespace MivoRia.Common.Data
{
  /// <summary>
  /// Provides read for a meta data file and data file.
  /// </summary>
  public class ReflectionDataReader
    : BaseDataReader
  {
    #region Constructors

    /// <summary>
    /// Initializes a new instance of ReflectionDataReader.
    /// </summary>
    public ReflectionDataReader()
    {
      // Nop
    } // End ReflectionDataReader

    /// <summary>
    /// Initializes a new instance of ReflectionDataReader.
    /// </summary>
    /// <param name="dataClassName">Name of the data class</param>
    public ReflectionDataReader(
      String dataClassName
    )
      : this(
        dataClassName, null, (String)null, null, (Byte)1
      )
    {
      // Nop
    } // End ReflectionDataReader

    /// <summary>
    /// Initializes a new instance of ReflectionDataReader.
    /// </summary>
    /// <param name="dataClassName">Name of the data class</param>
    /// <param name="headerClassName">Name of the header class</param>
    public ReflectionDataReader(
      String dataClassName
    , String headerClassName
    )
      : this(
        dataClassName, headerClassName, (String)null, null, (Byte)1
      )
    {
      // Nop
    } // End ReflectionDataReader

    /// <summary>
    /// Initializes a new instance of ReflectionDataReader.
    /// </summary>
    /// <param name="dataClassName">Name of the data class</param>
    /// <param name="headerClassName">Name of the header class</param>
    /// <param name="libraryFilePath">Clr library, if not null</param>
    public ReflectionDataReader(
      String dataClassName
    , String headerClassName
    , String libraryFilePath
    )
      : this(
        dataClassName, headerClassName, libraryFilePath,
        null, (Byte)1
      )
    {
      // Nop
    } // End ReflectionDataReader

    /// <summary>
    /// Initializes a new instance of ReflectionDataReader.
    /// </summary>
    /// <param name="dataClassName">Name of the data class</param>
    /// <param name="headerClassName">Name of the header class</param>
    /// <param name="libraryFilePath">Clr library, if not null</param>
    /// <param name="dataVersion">Version of meta data to use</param>
    public ReflectionDataReader(
      String dataClassName
    , String headerClassName
    , String libraryFilePath
    , Byte dataVersion
    )
      : this(
        dataClassName, headerClassName, libraryFilePath, null, dataVersion
      )
    {
      // Nop
    } // End ReflectionDataReader

    /// <summary>
    /// Initializes a new instance of ReflectionDataReader.
    /// </summary>
    /// <param name="dataClassName">Name of the data class</param>
    /// <param name="headerClassName">Name of the header class</param>
    /// <param name="libraryFilePath">Clr library, if not null</param>
    /// <param name="libraryDirectory">Load binary from</param>
    public ReflectionDataReader(
      String dataClassName
    , String headerClassName
    , String libraryFilePath
    , String libraryDirectory
    )
      : this(
        dataClassName, headerClassName, libraryFilePath, libraryDirectory,
        (Byte)1
      )
    {
      // Nop
    } // End ReflectionDataReader

    /// <summary>
    /// Initializes a new instance of ReflectionDataReader.
    /// </summary>
    /// <param name="dataClassName">Name of the data class</param>
    /// <param name="headerClassName">Name of the header class</param>
    /// <param name="libraryFilePath">Clr library, if not null</param>
    /// <param name="libraryDirectory">Load binary from</param>
    /// <param name="dataVersion">Version of meta data to use</param>
    public ReflectionDataReader(
      String dataClassName
    , String headerClassName
    , String libraryFilePath
    , String libraryDirectory
    , Byte dataVersion
    )
      : base()
    {
      // Each assignment goes through the property setter, so class names and paths are trimmed and
      // validated here, and DataClassName throws for null or blank input.
      DataClassName = dataClassName;
      HeaderClassName = headerClassName;
      LibraryFilePath = libraryFilePath;
      LibraryDirectory = libraryDirectory;
      DataVersion = dataVersion;
    } // End ReflectionDataReader

    /// <summary>
    /// Initializes a new instance of ReflectionDataReader.
    /// </summary>
    /// <param name="dataClassName">Name of the data class</param>
    /// <param name="libraryAssembly">Clr library, if not null</param>
    public ReflectionDataReader(
      String dataClassName
    , Assembly libraryAssembly
    )
      : this(
        dataClassName, null, libraryAssembly,
        null, (Byte)1
      )
    {
      // Nop
    } // End ReflectionDataReader

    /// <summary>
    /// Initializes a new instance of ReflectionDataReader.
    /// </summary>
    /// <param name="dataClassName">Name of the data class</param>
    /// <param name="headerClassName">Name of the header class</param>
    /// <param name="libraryAssembly">Clr library, if not null</param>
    public ReflectionDataReader(
      String dataClassName
    , String headerClassName
    , Assembly libraryAssembly
    )
      : this(
        dataClassName, headerClassName, libraryAssembly,
        null, (Byte)1
      )
    {
      // Nop
    } // End ReflectionDataReader

    /// <summary>
    /// Initializes a new instance of ReflectionDataReader.
    /// </summary>
    /// <param name="dataClassName">Name of the data class</param>
    /// <param name="headerClassName">Name of the header class</param>
    /// <param name="libraryAssembly">Clr library, if not null</param>
    /// <param name="dataVersion">Version of meta data to use</param>
    public ReflectionDataReader(
      String dataClassName
    , String headerClassName
    , Assembly libraryAssembly
    , Byte dataVersion
    )
      : this(
        dataClassName, headerClassName, libraryAssembly,
        null, dataVersion
      )
    {
      // Nop
    } // End ReflectionDataReader

    /// <summary>
    /// Initializes a new instance of ReflectionDataReader.
    /// </summary>
    /// <param name="dataClassName">Name of the data class</param>
    /// <param name="headerClassName">Name of the header class</param>
    /// <param name="libraryAssembly">Clr library, if not null</param>
    /// <param name="libraryDirectory">Load binary from</param>
    public ReflectionDataReader(
      String dataClassName
    , String headerClassName
    , Assembly libraryAssembly
    , String libraryDirectory
    )
      : this(
        dataClassName, headerClassName, libraryAssembly,
        libraryDirectory, (Byte)1
      )
    {
      // Nop
    } // End ReflectionDataReader

    /// <summary>
    /// Initializes a new instance of ReflectionDataReader.
    /// </summary>
    /// <param name="dataClassName">Name of the data class</param>
    /// <param name="headerClassName">Name of the header class</param>
    /// <param name="libraryAssembly">Clr library, if not null</param>
    /// <param name="libraryDirectory">Load binary from</param>
    /// <param name="dataVersion">Version of meta data to use</param>
    public ReflectionDataReader(
      String dataClassName
    , String headerClassName
    , Assembly libraryAssembly
    , String libraryDirectory
    , Byte dataVersion
    )
      : base()
    {
      // Same as the path-based constructor, but the assembly is given directly and no library file
      // path is set.
      DataClassName = dataClassName;
      HeaderClassName = headerClassName;
      LibraryAssembly = libraryAssembly;
      LibraryDirectory = libraryDirectory;
      DataVersion = dataVersion;
    } // End ReflectionDataReader

    #endregion

    #region Member Methods

    /// <summary>
    /// Load data file into memory
    /// </summary>
    public override void Load()
    {
      // The format choice decides which file type and which separator settings are used; binary
      // files take no field separator or escaper.
      if (IsBinary)
      {
        BinaryReflectionDataFile fileBinary
          = new BinaryReflectionDataFile();
        fileBinary.RecordSeparator = RecordSeparatorBinary;
        DataFileInput = fileBinary;
      }
      else
      {
        TextReflectionDataFile fileText
          = new TextReflectionDataFile();
        fileText.RecordSeparator = RecordSeparatorText;
        fileText.FieldEscaper = TextFieldEscaper;
        fileText.FieldSeparator = TextFieldSeparator;
        DataFileInput = fileText;
      } // End if

      // Both file types derive from ReflectionDataFile, so this cast is the common view used to
      // copy settings.
      ReflectionDataFile reflectionDataFile
        = DataFileInput as ReflectionDataFile;

      // Copy reflection properties
      reflectionDataFile.DataClassName = _dataClassName;
      // All reader settings must be copied before Load, because the file resolves the type and its
      // properties while loading.
      reflectionDataFile.DataVersion = DataVersion;
      reflectionDataFile.HeaderClassName = _headerClassName;
      reflectionDataFile.IncludeSelectedProperties = IncludeSelectedProperties;
      reflectionDataFile.IsCompressed = IsCompressedInput;
      reflectionDataFile.LibraryAssembly = _libraryAssembly;
      reflectionDataFile.LibraryDirectory = _libraryDirectory;
      reflectionDataFile.LibraryFilePath = _libraryFilePath;
      reflectionDataFile.MemoryStreamInitialCapacity
        = MemoryStreamInitialCapacityInput;
      reflectionDataFile.MemoryStreamObject = MemoryStreamInput;
      reflectionDataFile.PropertyBindingFlags = _propertyBindingFlags;
      reflectionDataFile.SelectedProperties = SelectedProperties;
      reflectionDataFile.SortProperties = SortProperties;
      reflectionDataFile.UseMemoryStream = UseMemoryStreamInput;

      // Call base to actually read file
      reflectionDataFile.Load();
    }

    /// <summary>
    /// Apply current record to current implementation.
    /// </summary>
    public override void ApplyRecordToLogic()
    {
      // Implementation specific.
      _logic.ApplyReflectionData(this.Data);
    } // End ApplyRecordToLogic

    /// <summary>
    /// Get data formatter parameters for the data
    /// </summary>
    /// <param name="data">Data object for which parameters are needed</param>
    /// <returns>Data formatter parameters</returns>
    public ReflectionDataFormatterParameters GetDataFormatterParameters(object data)
    {
      // Valid only after Load, since DataFileInput is created there; before that the cast fails on
      // null.
      return ((ReflectionDataFile)DataFileInput).GetDataFormatterParameters(data);
    }

    #endregion

    #region Member Variables

    /// <summary>
    /// Filter used to get fields of reflection object
    /// </summary>
    private BindingFlags _propertyBindingFlags
      = BindingFlags.Instance | BindingFlags.Public | BindingFlags.GetProperty;

    /// <summary>
    /// Assembly where the data type resides
    /// </summary>
    private Assembly _libraryAssembly = null;

    /// <summary>
    /// Name of the class used to hold data
    /// </summary>
    private String _dataClassName = null;

    /// <summary>
    /// Path where library was saved, if known
    /// </summary>
    private String _libraryDirectory = null;

    /// <summary>
    /// Full path where meta data file was saved
    /// </summary>
    private String _libraryFilePath = null;

    /// <summary>
    /// Name of the class used to hold meta data
    /// </summary>
    private String _headerClassName = null;

    #endregion

    #region Properties

    /// <summary>
    /// Name of the class used to hold data (case sensitive)
    /// </summary>
    /// <exception cref="ArgumentNullException">
    /// value = null
    /// </exception>
    /// <exception cref="ArgumentOutOfRangeException">
    /// When 0 == value.Trim().Length
    /// or
    /// When 1024 &lt; value.Length
    /// </exception>
    public String DataClassName
    {
      get
      {
        return _dataClassName;
      } // End get
      set
      {
        // Rejects null and blank names and names longer than 1024 characters, as listed in the
        // exceptions above.
        ConfigParameter.SetMember(
          ref _dataClassName
        , value
        , 1024
        , "ReflectionDataReader.DataClassName"
        , ConfigParameter.SetMemberOptions.TrimCheckForNullOrEmpty
        );
      } // End set
    } // End DataClassName

    /// <summary>
    /// The name of the class used to hold meta data (case sensitive)
    /// </summary>
    public String HeaderClassName
    {
      get
      {
        return _headerClassName;
      } // End get
      set
      {
        // Blank or whitespace-only names are stored as null so later checks need test only for
        // null.
        if ((null != value) && (0 < value.Trim().Length))
        {
          _headerClassName = value.Trim();
        }
        else
        {
          _headerClassName = null;
        } // End if
      } // End set
    } // End HeaderClassName

    /// <summary>
    /// Assembly where the data type resides
    /// </summary>
    public Assembly LibraryAssembly
    {
      get
      {
        return _libraryAssembly;
      } // End get
      set
      {
        _libraryAssembly = value;
      } // End set
    } // End LibraryAssembly

    /// <summary>
    /// Path where library was saved, if known (case sensitive)
    /// </summary>
    public String LibraryDirectory
    {
      get
      {
        return _libraryDirectory;
      } // End get
      set
      {
        if ((null != value) && (0 < value.Trim().Length))
        {
          // A directory that does not exist is stored as null rather than kept, and an existing
          // one is stored as its full path.
          DirectoryInfo dir = new DirectoryInfo(value.Trim());
          if (dir.Exists)
          {
            _libraryDirectory = dir.FullName;
            return;
          } // End if
        } // End if
        _libraryDirectory = null;
      } // End set
    } // End LibraryDirectory

    /// <summary>
    /// Full path where 'Header' class and 'Data' class are saved
    /// </summary>
    public String LibraryFilePath
    {
      get
      {
        return _libraryFilePath;
      } // End get
      set
      {
        // Whitespace-only paths become null, otherwise the trimmed path is kept.
        if ((null !=value) && (0 < value.Trim().Length))
        {
          _libraryFilePath = value.Trim();
        }
        else
        {
          _libraryFilePath = null;
        } // End if
      } // End set
    } // End LibraryFilePath

    /// <summary>
    /// Filter used to get fields of reflection object
    /// </summary>
    public BindingFlags PropertyBindingFlags
    {
      get
      {
        return _propertyBindingFlags;
      } // End get
      set
      {
        _propertyBindingFlags = value;
      } // End set
    } // End PropertyBindingFlags

    #endregion
  } // End ReflectionDataReader
} // End Namespace
