/*
 * Holds the settings a formatter uses to choose and order the properties it writes: an optional
 * selection dictionary, whether that selection includes or excludes, and whether to sort.
 * Subclasses supply the property count, the property names and the property objects by index, and
 * they may set MaxPropertyNameLength.
 */
using System.Collections.Generic;

namespace MivoRia.Common.Data
{
    public abstract class BaseDataFormatterParameters
    {
        private bool _includeSelectedProperties = true;
        private bool _sortProperties;
        private int _maxPropertyNameLength;
        private Dictionary<string, bool> _hashSelectedProperties;

        public abstract int CountProperties { get; }

        public bool FilterProperties
        {
            // True only when a selection dictionary exists and holds at least one entry. Both
            // shorter constructors pass null, so filtering starts off.
            get { return null != _hashSelectedProperties && 0 < _hashSelectedProperties.Count; }
        }

        /// <summary>
        /// Starts at 0. Only a subclass can set it.
        /// </summary>
        public int MaxPropertyNameLength { get => _maxPropertyNameLength; protected set => _maxPropertyNameLength = value; }

        public bool IncludeSelectedProperties
        {
            get { return _includeSelectedProperties; }
            set { _includeSelectedProperties = value; }
        }

        public Dictionary<string, bool> SelectedProperties
        {
            get { return _hashSelectedProperties; }
            set { _hashSelectedProperties = value; }
        }

        public bool SortProperties
        {
            get { return _sortProperties; }
            set { _sortProperties = value; }
        }

        #region Constructors/Destructors

        /// <summary>
        /// Defaults are no sorting, no selection dictionary, and IncludeSelectedProperties set to
        /// true.
        /// </summary>
        protected BaseDataFormatterParameters() : this(false, null, true)
        {
        }

        protected BaseDataFormatterParameters(bool sortProperties) : this(sortProperties, null, true)
        {
        }

        /// <summary>
        /// The dictionary is stored as given, not copied, so later changes to it by the caller are
        /// seen here.
        /// </summary>
        protected BaseDataFormatterParameters(bool sortProperties, Dictionary<string, bool> hashSelectedProperties, bool includeSelectedProperties)
        {
            _sortProperties = sortProperties;
            _hashSelectedProperties = hashSelectedProperties;
            _includeSelectedProperties = includeSelectedProperties;
        }

        #endregion Constructors/Destructors

        #region Public Methods

        public abstract string GetNameByIndex(int index);

        public abstract object GetPropertyByIndex(int index);

        #endregion Public Methods
    }
}
