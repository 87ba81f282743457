/*
 * Base settings object that a formatter consults to decide which properties of a record to write
 * and in what order. Subclasses expose the properties by index, giving both name and the property
 * object that GetPropertyValue accepts. The base stores the sort flag, the selection dictionary
 * and the include flag, and derives from the dictionary whether any filtering applies.
 */
using System;
using System.Collections.Generic;

namespace MivoRia.Common.Data
{
    /// <summary>
    /// A container class to hold parameters used by the extending class in deriving a formatter's output.
    /// </summary>
    abstract public class BaseDataFormatterParameters
    {
        public abstract int CountProperties { get; }

        /// <summary>
        /// True only when a selection dictionary exists and has at least one entry. An empty or
        /// null dictionary turns filtering off.
        /// </summary>
        public bool FilterProperties { get { return (null != _hashSelectedProperties) && (0 < _hashSelectedProperties.Count); } }

        public int MaxPropertyNameLength { get { return _maxPropertyNameLength; } protected set { _maxPropertyNameLength = value; } }

        public bool IncludeSelectedProperties { get { return _includeSelectedProperties; } set { _includeSelectedProperties = value; } }

        public Dictionary<string, bool> SelectedProperties { get { return _hashSelectedProperties; } set { _hashSelectedProperties = value; } }

        public bool SortProperties { get { return _sortProperties; } set { _sortProperties = value; } }

        public abstract string GetNameByIndex(int index);

        public abstract object GetPropertyByIndex(int index);

        /// <summary>
        /// Defaults to unsorted output, no selection dictionary (so FilterProperties is false), and
        /// includeSelectedProperties set to true.
        /// </summary>
        protected BaseDataFormatterParameters() : this(false, null, true)
        {

        }

        protected BaseDataFormatterParameters(bool sortProperties) : this(sortProperties, null, true)
        {

        }

        protected BaseDataFormatterParameters(bool sortProperties, 
            Dictionary<string, bool> hashSelectedProperties, 
            bool includeSelectedProperties)
        {
            _sortProperties = sortProperties;
            _hashSelectedProperties = hashSelectedProperties;
            _includeSelectedProperties = includeSelectedProperties;
        }

        private bool _includeSelectedProperties = true;
        private bool _sortProperties = false;
        /// <summary>
        /// Stays 0 until a subclass sets it through the protected setter.
        /// </summary>
        private int _maxPropertyNameLength = 0;
        private Dictionary<string, bool> _hashSelectedProperties = null;
    }
}
