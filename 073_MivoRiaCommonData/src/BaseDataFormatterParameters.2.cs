using System.Collections.Generic;

namespace MivoRia.Common.Data
{
/// <summary>
/// Used to specify the formatting of BaseDataProperties.
/// </summary>
public abstract class BaseDataFormatterParameters
{
    #region Member Variables
    private bool                     _sortProperties;
    /// <summary>
    /// Only subclasses can set this, so it stays 0 until one does.
    /// </summary>
    private int                      _maxPropertyNameLength;
    /// <summary>
    /// Keyed by property name. A null or empty dictionary turns filtering off, because
    /// FilterProperties only checks that entries exist.
    /// </summary>
    private Dictionary<string, bool> _hashSelectedProperties;
    #endregion
    #region Constructors
    /// <summary>
    /// Default: keep property order, select nothing, use include mode.
    /// </summary>
    protected BaseDataFormatterParameters() : this(false, null, true) { }

    protected BaseDataFormatterParameters(bool sortProperties) : this(sortProperties, null, true) { }

    protected BaseDataFormatterParameters(bool sortProperties, Dictionary<string, bool> hashSelectedProperties, bool includeSelectedProperties)
    {
        _sortProperties =              sortProperties;
        _hashSelectedProperties  =     hashSelectedProperties;
        // Every constructor chains to this one, so this assignment always overrides the field
        // initializer of true.
        _includeSelectedProperties =   includeSelectedProperties;
    }
    #endregion
    #region Properties
    /// <summary> CountProperties as BaseDataFormatterParameters. </summary>
    public abstract int CountProperties { get; }
    /// <summary> FilterProperties as BaseDataFormatterParameters. </summary>
    public bool FilterProperties => (null != _hashSelectedProperties && 0 < _hashSelectedProperties.Count);
    /// <summary> MaxPropertyNameLength as BaseDataFormatterParameters. </summary>
    public int  MaxPropertyNameLength { get => _maxPropertyNameLength; protected set => _maxPropertyNameLength = value; }
    /// <summary> IncludeSelectedProperties as BaseDataFormatterParameters. </summary>
    public bool IncludeSelectedProperties { get => _includeSelectedProperties; set => _includeSelectedProperties = value; }
    /// <summary> SelectedProperties as BaseDataFormatterParameters. </summary>
    public Dictionary<string, bool> SelectedProperties { get => _hashSelectedProperties; set => _hashSelectedProperties = value; }
    /// <summary> SortProperties as BaseDataFormatterParameters. </summary>
    public bool SortProperties { get => _sortProperties; set => _sortProperties = value; }
    #endregion
    #region Member Functions
    /// <summary> Get the property name by index. </summary>
    public abstract string GetNameByIndex(int index);
    /// <summary> Get the property value by index. </summary>
    public abstract object GetPropertyByIndex(int index);
    #endregion
    #region Private Variables
    /// <summary>
    /// The initializer runs before the constructor body, so the constructor argument always
    /// replaces this value.
    /// </summary>
    private bool _includeSelectedProperties = true;
    #endregion
}
}
