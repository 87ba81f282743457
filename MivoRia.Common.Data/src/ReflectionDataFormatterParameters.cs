#region Using

using System;
using System.Collections.Generic;
using System.Reflection;

#endregion

namespace MivoRia.Common.Data
{
  /// <summary>
  /// Provides the write parameters used when acting as a data formatter
  /// on a reflection object.
  /// </summary>
  public class ReflectionDataFormatterParameters
    : BaseDataFormatterParameters
  {
    #region Constructors

    /// <summary>
    /// Initializes a new instance of ReflectionDataFormatterParameters.
    /// </summary>
    /// <param name="type">Object type</param>
    public ReflectionDataFormatterParameters(Type type)
      : this(type, DefaultPropertyBindingFlags, false, null, true)
    {
      // Nop
    }

    /// <summary>
    /// Initializes a new instance of ReflectionDataFormatterParameters.
    /// </summary>
    /// <param name="type">Object type</param>
    /// <param name="sortProperties">If true sort properties</param>
    public ReflectionDataFormatterParameters(Type type, Boolean sortProperties)
      : this(type, DefaultPropertyBindingFlags, sortProperties, null, true)
    {
      // Nop
    }

    /// <summary>
    /// Initializes a new instance of ReflectionDataFormatterParameters.
    /// </summary>
    /// <param name="type">Object type</param>
    /// <param name="propertyBindings">Which properties to search</param>
    public ReflectionDataFormatterParameters(
      Type type
    , BindingFlags propertyBindings
    )
      : this(type, propertyBindings, false, null, true)
    {
      // Nop
    }

    /// <summary>
    /// Initializes a new instance of ReflectionDataFormatterParameters.
    /// </summary>
    /// <param name="type">Object type</param>
    /// <param name="propertyBindings">Which properties to search</param>
    /// <param name="sortProperties">If true sort properties</param>
    public ReflectionDataFormatterParameters(
      Type type
    , BindingFlags propertyBindings
    , Boolean sortProperties
    )
      : this(type, propertyBindings, sortProperties, null, true)
    {
      // Nop
    }

    /// <summary>
    /// Initializes a new instance of ReflectionDataFormatterParameters.
    /// </summary>
    /// <param name="type">Class type stored in this data object</param>
    /// <param name="propertyBindings">Property bind flags</param>
    /// <param name="sortProperties">If 'true' sort properties</param>
    /// <param name="hashSelectedProperties">Hash of selected properties</param>
    /// <param name="includeSelectedProperties">
    /// If 'true' include selected properties
    /// </param>
    public ReflectionDataFormatterParameters(
      Type type
    , BindingFlags propertyBindings
    , Boolean sortProperties
    , Dictionary<String, Boolean> hashSelectedProperties
    , Boolean includeSelectedProperties
    )
      : base(
        sortProperties, hashSelectedProperties, includeSelectedProperties
    )
    {
      // The type and binding flags must be stored before SetMembers runs, because it reads both to
      // build the property list.
      _type = type;
      _propertyBindingFlags = propertyBindings;
      SetMembers();
    }

    #endregion

    #region Member Methods

    /// <summary>
    /// Compare PropertyInfo objects
    /// </summary>
    /// <param name="value1">Value 1</param>
    /// <param name="value2">Value 2</param>
    /// <returns>See CompareTo of String</returns>
    private static int CompareProperties(PropertyInfo value1, PropertyInfo value2)
    {
      // Ordinal-insensitive culture compare of names as String.CompareTo does; equal names keep no
      // guaranteed order since List.Sort is not stable.
      return value1.Name.CompareTo(value2.Name);
    }

    /// <summary>
    /// Get name by index
    /// </summary>
    /// <param name="index">Index of item</param>
    /// <returns>Name by item index</returns>
    public override String GetNameByIndex(int index)
    {
      // The index refers to the filtered and optionally sorted array, not to the order returned by
      // GetProperties.
      return _properties[index].Name;
    }

    /// <summary>
    /// Get property by index
    /// </summary>
    /// <param name="index">Index of item</param>
    /// <returns>User visible object by item index</returns>
    public override Object GetPropertyByIndex(int index)
    {
      return _properties[index];
    }

    /// <summary>
    /// Set member values based upon the type
    /// </summary>
    private void SetMembers()
    {
      // Filtering options come from the base parameters, which are already set by the base
      // constructor before this runs.
      Boolean filterProperties = this.FilterProperties;
      Boolean includeSelectedProperties = this.IncludeSelectedProperties;
      Dictionary<String, Boolean> hashSelectedProperties = this.SelectedProperties;
      int iMaxPropertyNameLength = 0;
      List<PropertyInfo> listProperties = null;

      // Get properties according to flags.
      _properties = _type.GetProperties(_propertyBindingFlags);

      // Sorting happens before filtering so the filtered array keeps the sorted order.
      if (SortProperties)
      {
        // Sort properties by name
        listProperties = new List<PropertyInfo>(_properties);
        listProperties.Sort(CompareProperties);
        _properties = listProperties.ToArray();
      } // End if

      // Get properties used to read/write record, get max member name.
      if (null == listProperties)
      {
        // The list is reused when sorting created it, otherwise a new one collects the filtered
        // properties.
        listProperties = new List<PropertyInfo>();
      }
      else
      {
        listProperties.Clear();
      } // End if
      String propertyString;
      foreach (PropertyInfo pi in _properties)
      {
        propertyString = pi.ToString();
        // A property whose text form ends in ']' is skipped; for an indexer such as "String Item
        // [Int32]" this is the last character, so indexers are never formatted.
        if (!propertyString[propertyString.Length - 1].Equals(']'))
        {
          if (filterProperties)
          {
            // With include set, only names present in the selected hash pass; with include
            // cleared, only names absent from it pass. Example: include=true and hash {"Id"} keeps
            // only Id.
            if (includeSelectedProperties == hashSelectedProperties.ContainsKey(pi.Name))
            {
              listProperties.Add(pi);
              // The longest kept name sets the padding width used to align values when printing,
              // e.g. names Id and Name give a width of 4.
              if (pi.Name.Length > iMaxPropertyNameLength)
              {
                iMaxPropertyNameLength = pi.Name.Length;
              } // End if
            } // End if
          }
          else
          {
            listProperties.Add(pi);
            if (pi.Name.Length > iMaxPropertyNameLength)
            {
              iMaxPropertyNameLength = pi.Name.Length;
            } // End if
          } // End if
        } // End if
      } // End foreach

      // Set maximum property name length
      MaxPropertyNameLength = iMaxPropertyNameLength;

      // Convert members filtered back to array
      _properties = listProperties.ToArray();
    }

    #endregion

    #region Member Variables

    /// <summary>
    /// Default property bindings
    /// </summary>
    internal const BindingFlags DefaultPropertyBindingFlags
      = BindingFlags.Instance | BindingFlags.Public | BindingFlags.GetProperty;

    /// <summary>
    /// Object type
    /// </summary>
    private Type _type;

    /// <summary>
    /// Filtered properties
    /// </summary>
    private PropertyInfo[] _properties;

    /// <summary>
    /// Reflection flags used to bind members
    /// </summary>
    private BindingFlags _propertyBindingFlags
      = DefaultPropertyBindingFlags;

    #endregion

    #region Properties

    /// <summary>
    /// Get count of property
    /// </summary>
    public override int CountProperties
    {
      get
      {
        // Throws if called before SetMembers; every constructor runs it, so the array is set.
        return _properties.Length;
      } // End get
    } // End CountProperties

    /// <summary>
    /// Gets the filtered properties
    /// </summary>
    public PropertyInfo[] Properties
    {
      get
      {
        return _properties;
      } // End get
    } // End Properties

    /// <summary>
    /// Binding flag for properties
    /// </summary>
    public BindingFlags PropertyBindings
    {
      get
      {
        return _propertyBindingFlags;
      } // End get
    } // End PropertyBindings

    /// <summary>
    /// Object type to edit
    /// </summary>
    public Type TypeObject
    {
      get
      {
        return _type;
      } // End get
    } // End TypeObject

    #endregion
  } // End ReflectionDataFormatterParameters
}
