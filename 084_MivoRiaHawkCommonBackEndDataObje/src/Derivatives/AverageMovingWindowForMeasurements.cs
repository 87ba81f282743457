using MivoRia.Hawk.Common.BackEndDataObjects.Measurements;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Derivatives
{
    /// <summary>
    /// This is used for calculating the average of a moving window of data elements.
    /// </summary>
    /// <typeparam name="T">The type of measurement.</typeparam>
    public class AverageMovingWindowForMeasurements<T> where T : class, IMeasurement, new()
    {
        #region Fields

        private bool _hasData;

        private bool _hasFinished;

        /// <summary>
        /// Represents the index of the last data added before Finish.
        /// </summary>
        private int _indexOfLastData;

        private bool _waitUntilWindowIsFull;

        private bool _windowIsFull;

        /// <summary>
        /// Represents the number of lags.
        /// </summary>
        private int _lags;

        /// <summary>
        /// Represents the number of leads.
        /// </summary>
        private int _leads;

        /// <summary>
        /// Represents the current index in the enumeration.
        /// </summary>
        private int _currentIndex;

        /// <summary>
        /// Represents the current value of the enumeration.
        /// </summary>
        private T _currentValue;

        /// <summary>
        /// Represents the list with observations for the current window.
        /// </summary>
        private T[] _listObservations;

        /// <summary>
        /// Represents the index of the next observation.
        /// </summary>
        private int _indexObservations;

        /// <summary>
        /// Represents the index of the most recently added data.
        /// </summary>
        private int _indexOfData;

        /// <summary>
        /// The aggregated (summed) measurement object.
        /// </summary>
        private T _aggregatedMeasurement;

        #endregion Fields

        #region Accessors
        /// <summary>
        /// Gets the size of the moving window.
        /// </summary>
        public int Size
        {
            get
            {
                return _lags + _leads + 1;
            }
        }

        public int CurrentIndex
        {
            get
            {
                return _currentIndex;
            }
        }

        public T CurrentValue
        {
            get
            {
                return _currentValue;
            }
        }
        #endregion Accessors

        #region Constructors

        /// <summary>
        /// Instantiates an object to calculate the average of a moving window of data elements.
        /// </summary>
        public AverageMovingWindowForMeasurements(int windowSize, bool waitUntilWindowFull) : this((windowSize - 1) / 2 + (windowSize - 1) % 2, (windowSize - 1) / 2, waitUntilWindowFull)
        {
        }

        /// <summary>
        /// Instantiates an object to calculate the average of a moving window of data elements.
        /// </summary>
        public AverageMovingWindowForMeasurements(int lags, int leads, bool waitUntilWindowFull)
        {
            _lags = lags;
            _leads = leads;
            _waitUntilWindowIsFull = waitUntilWindowFull;
            _listObservations = new T[Size];

            _aggregatedMeasurement = new T();
        }
        #endregion Constructors

        #region Methods
        #region Initialization

        /// <summary>
        /// This is used for adding data to clculate based on the moving window.
        /// </summary>
        /// <param name="data">The data (y_axis) value to add to the calculations.</param>
        public void AddToWindow(int index, T data)
        {
            // Circular buffer of size lags + leads + 1. The index argument is only remembered as
            // the position of the latest item.
            _listObservations[_indexObservations++] = data;
            _indexOfData = index;
            _hasData = true;

            if (_indexObservations >= Size)
            {
                _windowIsFull = true;
                _indexObservations = 0;
            }
        }

        /// <summary>
        /// Marks that no more data will be added to the moving window.
        /// </summary>
        public void Finish()
        {
            _hasFinished = true;
            _indexOfLastData = _indexOfData;
        }

        /// <summary>
        /// This is used for clearing the current data in the moving window.
        /// </summary>
        public void Clear()
        {
            _indexOfData = 0;
            _hasData = false;
            _hasFinished = false;
            _windowIsFull = false;
            _indexObservations = 0;

            _currentIndex = 0;
            _currentValue = null;
        }

        #endregion Initialization

        #region Session Handling

        /// <summary>
        /// Advances the enumerator to the next index.
        /// </summary>
        /// <returns><b>true</b> if the enumerator successfully advanced to the next index; <b>false</b> if the enumerator has passed the end of the collection.</returns>
        public bool MoveNext()
        {
            // The reported position trails the newest data by the number of leads, so the value is
            // centred on an earlier point. MoveNext returns false while fewer than leads + 1 items
            // have arrived.
            _currentIndex = _indexOfData - _leads;
            // No value is produced when waiting for a full window that is not yet full, or after
            // Finish in that mode. It also fails when nothing new has been added since the last
            // call and the series has not finished, and after Finish once the last data index
            // has been reported.
            if ((_waitUntilWindowIsFull && (!_windowIsFull || _hasFinished)) || (!_hasData && !_hasFinished) || _currentIndex < 0 || (_hasFinished && _currentIndex >= _indexOfLastData))
            {
                _currentValue = null;
                return false;
            }

            // After Finish, each call pushes a null slot, draining the trailing leads one step at
            // a time. Nulls are skipped when summing.
            if (_hasFinished)
            {
                AddToWindow(_indexOfData + 1, null);
                _currentIndex = _indexOfData - _leads;
            }

            bool isAllObservationsFilled = _windowIsFull;

            int observationCount = isAllObservationsFilled ? _listObservations.Length : _indexObservations;

            // Clearing the flag means a further MoveNext requires new data, unless the series has
            // finished.
            _hasData = false;
            _aggregatedMeasurement.Clear();
            IMeasurement observation;

            for (int i = 0; i < observationCount; i++)
            {
                observation = _listObservations[i];
                if (observation != null)
                    _aggregatedMeasurement.Aggregate(observation);
            }

            // This is the same shared instance on every call. Callers must copy it before the next
            // MoveNext if they need to keep it.
            _currentValue = _aggregatedMeasurement;

            return true;
        }
        #endregion
        #endregion Methods
    }
}
