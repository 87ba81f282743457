/*
 * Accumulates per-tag-type item and error counts and turns them into published error counters and
 * percentages. Each tag type id below TagUtility.MaxTagTypes owns one slot in three parallel
 * arrays: a raw item count, a raw error count, and a TagFailureDataItem holding the published
 * statistics. Callers record outcomes through IncrementItemErrorCounters, publish them with
 * UpdateFromCounters, then read them through the getters. Clear resets every slot.
 */
namespace MivoRia.Hawk.Common.BackEndDataObjects.Common {
  public class TagFailureData {

    #region Constructors
    public TagFailureData() {
      // Every slot is filled here, so _listData holds no null for ids in range; the null checks in
      // the getters only matter for ids the indexer rejects.
      for(byte tagTypeId = 0; tagTypeId < TagUtility.MaxTagTypes; tagTypeId++) {
        _listData[tagTypeId] = new TagFailureDataItem();
      }
    }

    #endregion Constructors

    #region Private Classes

    private class TagFailureDataItem {
      #region Properties

      public long ErrorCounter {
        get => _errorCounter;
        set => _errorCounter = value;
      }

      public double ErrorPercentage {
        get => _errorPercentage;
        set => _errorPercentage = value;
      }


      #endregion Properties

      #region Methods

      public void Clear() {
        _errorCounter = 0L;
        _errorPercentage = 0d;
      }

      /// <summary>
      /// The percentage is 100 times errors over objects, and zero when either count is zero; for
      /// example, 200 objects and 5 errors give 2.5.
      /// </summary>
      public void SetErrorStats(long objectCounter, long errorCounter) {
        _errorCounter = errorCounter;
        _errorPercentage = 0L < objectCounter && 0L < errorCounter ? 100.0d * errorCounter / objectCounter : 0d;
      }

      #endregion Methods

      #region Fields

      private long _errorCounter;
      private double _errorPercentage;

      #endregion Fields
    }

    #endregion Private Classes

    #region Properties

    public int TotalErrorCounter {
      get => _totalErrorCounter;
      set => _totalErrorCounter = value;
    }


    #endregion Properties

    #region Methods

    public long GetErrorCounter(byte tagTypeId) {
      long count = 0L;

      TagFailureDataItem data = this[tagTypeId];
      if(data != null) count = data.ErrorCounter;

      return count;
    }

    public double GetErrorPercentage(byte tagTypeId) {
      double count = 0d;

      TagFailureDataItem data = this[tagTypeId];
      if(data != null) count = data.ErrorPercentage;

      return count;
    }

    public void Clear() {
      _totalErrorCounter = 0;

      for(byte i = 0; i < TagUtility.MaxTagTypes; i++) {
        _listData[i].Clear();

        _listItemCount[i] = 0;
        _listErrorCount[i] = 0;
      }
    }

    /// <summary>
    /// There is no range check here, so tagTypeId must be below MaxTagTypes or the array access
    /// throws IndexOutOfRangeException.
    /// </summary>
    public void IncrementItemErrorCounters(byte tagTypeId, bool isError) {
      _listItemCount[tagTypeId]++;
      if(isError) _listErrorCount[tagTypeId]++;
    }

    /// <summary>
    /// This recomputes from the running totals without resetting them, so repeated calls publish
    /// cumulative figures until Clear is called.
    /// </summary>
    public void UpdateFromCounters() {
      for(byte tagTypeId = 0; tagTypeId < TagUtility.MaxTagTypes; tagTypeId++) SetErrorStats(tagTypeId,
                                                                                 _listItemCount[tagTypeId],
                                                                                 _listErrorCount[tagTypeId]);
    }

    public void SetErrorStats(byte tagTypeId, long objectCounter, long errorCounter) {
      TagFailureDataItem data = this[tagTypeId];
      if(data != null) data.SetErrorStats(objectCounter, errorCounter);
    }

    #endregion Methods

    #region Indexers

    /// <summary>
    /// Returns null for ids at or above MaxTagTypes, which makes the getters return 0 and
    /// SetErrorStats do nothing.
    /// </summary>
    private TagFailureDataItem this[byte tagTypeId] {
      get {
        TagFailureDataItem data = null;

        if(tagTypeId < TagUtility.MaxTagTypes) data = _listData[tagTypeId];

        return data;
      }
    }

    #endregion Indexers

    #region Fields

    private int _totalErrorCounter = 0;

    private TagFailureDataItem[] _listData = new TagFailureDataItem[TagUtility.MaxTagTypes];
    private int[] _listItemCount = new int[TagUtility.MaxTagTypes];
    private int[] _listErrorCount = new int[TagUtility.MaxTagTypes];

    #endregion Fields
  }
}
