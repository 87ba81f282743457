using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using MivoRia.Common.Core;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using MivoRia.Hawk.Common.CaptureServer.Library;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using coreHar = MivoRia.Common.Core.Har;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Har
{
    /// <summary>
    /// <para>
    ///     Common.Mono
    /// </para>
    /// <para>
    ///     Name used to make more sense when "Browser" is read. This is simply a container for ScreenShotHarLog
    /// </para>
    /// </summary>
    [SuppressMessage("Microsoft.Naming", "CA1702")]
    [SuppressMessage("Microsoft.Naming", "CA1704")]
    public class ScreenShotHarLogContainer : IEquatable<ScreenShotHarLogContainer>, IJsonReaderWriter, IRandomize, IDisposable
    {
        #region Constants

        /// <summary>
        /// Randomize key to randomize container count
        /// </summary>
        public const string RandomizeCountKey = "HarScreenShotDataContainer.Count";

        #endregion

        #region Private Variables

        private static readonly RandomizeParameter RandomizeCount = new RandomizeParameter(RandomizeCountKey, new long[] { 1L, 1L, 1L, 1L, 2L, 3L, 4L, 5L });

        private List<ScreenShotHarLog> _list = new List<ScreenShotHarLog>();

        #endregion

        #region Constructors()

        /// <summary>
        /// Initializes a new instance of the <see cref="ScreenShotHarLogContainer"/> class.
        /// </summary>
        public ScreenShotHarLogContainer()
        {
        }

        #endregion

        #region Properties

        private bool HasDisposed
        {
            get { return _list == null; }
        }

        /// <summary>
        /// The count
        /// </summary>
        public int Count { get { return _list.Count; } }

        /// <summary>
        /// The screenshot HAR logs held in this container
        /// </summary>
        public IList<ScreenShotHarLog> Data { get { return _list; } }

        #endregion


        #region Indexers
        /// <summary>
        /// Gets the <see cref="ScreenShotHarLog"/>  by index, this do not check for renege issues, and can throw an out of range exception
        /// </summary>
        /// <param name="index">The index.</param>
        public ScreenShotHarLog this[int index]
        {
            // An index outside 0 to Count - 1 throws ArgumentOutOfRangeException from the list.
            get { return _list[index]; }
        }
        #endregion

        #region Methods
        #region IJsonReaderWriter Implementation
        /// <summary>
        /// Write list to JsonObject
        /// </summary>
        /// <param name="writer">The writer.</param>
        public void Write(out JsonObject writer)
        {
            // The list is written as a JSON array of the logs in their current order; Read below
            // fills _list from that same form.
            writer = JsonObject.ConvertListToJsonObject(_list);
        }

        /// <summary>
        /// Read list to JsonObject
        /// </summary>
        /// <param name="reader">Json Array to write from</param>
        public void Read(JsonObject reader)
        {
            JsonObject.ConvertJsonObjectToList(reader, ref _list);
        }
        #endregion
        #region IEquatable
        /// <summary>
        /// Determines whether the specified <see cref="object" /> is equal to this instance.
        /// </summary>
        /// <param name="other">The <see cref="object" /> to compare with this instance.</param>
        /// <returns>
        ///   <c>true</c> if the specified <see cref="object" /> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public bool Equals(ScreenShotHarLogContainer other)
        {
            if (null == other) { return false; }
            // Two empty containers are equal because the loop is skipped and the count comparison
            // decides the result.
            bool isequatable = Count.Equals(other.Count);
            int count = Count;
            if (isequatable && 0 < count)
            {
                for (int i = 0; i < count; i++)
                {
                    // Logs are compared by position, so two containers holding the same logs in a
                    // different order are not equal.
                    isequatable = _list[i].Equals(other._list[i]);
                    if (!isequatable) { break; }
                }
            }
            return isequatable;
        }
        #endregion
        #region IRandomize
        /// <summary>
        /// Randomizes the specified parameters.
        /// </summary>
        /// <param name="parameters">The parameters.</param>
        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            // Existing logs are disposed first, so a randomized container never keeps earlier
            // data.
            Clear();
            // With no override under RandomizeCountKey the count is drawn from the weighted table,
            // where one step is the most common outcome.
            int count = RandomizeUtility.RandomInt(parameters, RandomizeCount);
            if (0 < count)
            {
                RandomizeUtility.RandomizeList(ref _list, count, true);
            }
        }
        #endregion
        /// <summary>
        /// Clears all the collections and arrays held in this container
        /// </summary>
        public void Clear()
        {
            // Each log is disposed before the list is emptied, so callers must not keep references
            // to logs taken from Data or the indexer.
            _list.ForEach(s_ => s_.Dispose());
            _list.Clear();
        }

        /// <summary>
        /// <para>
        ///     CaptureServer.Mono
        /// </para>
        /// <para>
        /// Creates / gets an instance of Results from Back End Data Objects
        /// In this method, we will CREATE the result, if it does not exist using the GET method
        /// </para>
        /// <para>key = package.CaptureFileID</para>
        /// </summary>
        /// <param name="monitorType">Type of the monitor.</param>
        /// <param name="test">The test.</param>
        /// <param name="dictionaryCaptureFileData">The source.</param>
        /// <param name="log">The log.</param>
        /// <returns>The results built from the first step, with the following steps chained to it</returns>
        [SuppressMessage("Microsoft.Design", "CA1045")]
        public Results CreateResults(AvailableMonitorType monitorType, SyntheticNodeTest test, IDictionary<Byte, CaptureFileData> dictionaryCaptureFileData, MivoRia.Common.Interfaces.Core.ILogger log)
        {
            Results results = null;
            ScreenShotHarLog harLog;
            SyntheticNodeTestResultsData resultsData = null, resultsData2;
            // Steps are addressed by a byte index, so at most 255 logs are turned into results;
            // any log past index 254 is never processed.
            Byte max = (Byte)Math.Min(Byte.MaxValue, Count);

            IDictionary<string, SyntheticNodeWaterfallMetric> cookies = null
                , headers = null;
            IDictionary<string, short> dictionary = null;

            // Feeder monitors get no cookie, header or name dictionaries and pass null to every
            // step; other types share one set of dictionaries across all steps, sized per step
            // count (for example, 3 steps give 303 cookie slots, 153 header slots and 93 name
            // slots).
            if (monitorType != AvailableMonitorType.Feeder)
            {
                //Handle Better Initial Size.
                cookies = new Dictionary<string, SyntheticNodeWaterfallMetric>(Math.Max(101, 101 * max));
                headers = new Dictionary<string, SyntheticNodeWaterfallMetric>(Math.Max(51, 51 * max));
                dictionary = new Dictionary<string, short>(Math.Max(31, 31 * max));
            }
            
            Dictionary<coreHar.HarAlertResult, FeederAlertGroupItem> dictionaryAlertGroup = null;
            for (byte i = 0; i < max; i++)
            {
                harLog = _list[i];
                // The first step creates the Results object and every later step is linked as
                // NextStep of the one before it, so resultsData always points at the tail of the
                // chain.
                if (0 == i)
                {
                    results = harLog.CreateResults(monitorType, test, i, cookies, headers, dictionary, dictionaryCaptureFileData, log);
                    resultsData = results.SyntheticNodeTestResults;
                }
                else
                {
                    resultsData2 = harLog.CreateBrowserResultsData(test, i, resultsData, cookies, headers, dictionary, dictionaryCaptureFileData, log);
                    resultsData.NextStep = resultsData2;
                    resultsData = resultsData2;
                }
                // The alert group dictionary is rebuilt for each step, so only the last step's
                // dictionary reaches RemoveHandledAlerts below.
                dictionaryAlertGroup = harLog.GetHandledAlertGroupItemsDict(test, harLog.AlertResults);
                harLog.FireTriggeredAlerts(dictionaryAlertGroup, resultsData, test, i);
            }
            // This runs once after the loop; when the container is empty the loop never runs, the
            // dictionary stays null and the returned results are null.
            ScreenShotHarLog.RemoveHandledAlerts(test, dictionaryAlertGroup);
            return results;
        }

        /// <summary>
        /// Goes through each daya in the collection looking for data with out a pool assignment
        /// and tries to assign it to a pool item
        /// </summary>
        public void UpdateFromPool()
        {
            int count = Count;
            ScreenShotHarLog harLog;
            for (int i = 0; i < count; i++)
            {
                harLog = _list[i];
                // Pool assignment runs before cookies are taken from headers, matching the order
                // used for every log.
                harLog.UpdateFromPool();
                harLog.AssignCookiesFromHeaders();
            }
        }

        /// <summary>
        /// Takes the result collected set up by SMI server and populates Screenshot dictionary
        /// This method is responsible for populating the container after the dictionary is sent back
        /// in CaptureRecieved in the FileStorage process
        /// </summary>
        /// <param name="json">The json.</param>
        public void AssignScreenshotData(JsonObject json)
        {
            if (null == json || !json.IsDictionary) { return; }
            
            ScreenShotHarLog harLog;
            int count = Count;
            IDictionary<string, JsonObject> dictinary = json.DictionaryObject;
            JsonObject obj;

            for (int i = 0; i < count; i++)
            {
                harLog = _list[i];
#pragma warning disable 612
                // Screenshot data is keyed by the log's position written as a decimal string ("0",
                // "1", ...); logs with no matching key are left unchanged.
                if (dictinary.TryGetValue(i.ToString(), out obj)) { harLog.AssignScreenshotData(obj); }
#pragma warning restore 612
            }
        }

        /// <summary>
        /// Takes the result collected set up by SMI server and populates EntriesResponseContent
        /// This method is responsible for populating the container after the dictionary is sent back
        /// in CaptureRecieved in the FileStorage process
        /// </summary>
        /// <param name="json">The json.</param>
        public void AssignResponseContentData(JsonObject json)
        {
            if (null == json || !json.IsDictionary) { return; }
            int count = Count
                , count1, index, responseContentIndex = 0;
            ScreenShotHarLog harLog;
            IDictionary<string, JsonObject> dictionary = json.DictionaryObject;
            JsonObject jsonTemp;
            coreHar.HarEntryContainer entryContainer;
            coreHar.HarResponseContent response;
            for (index = 0; index < count; index++)
            {
                harLog = _list[index];
                entryContainer = harLog.Entries;
                count1 = entryContainer.Count;
                for (int i = 0; i < count1; i++)
                {
                    if (!dictionary.TryGetValue(responseContentIndex.ToString(), out jsonTemp))
                    {
                        // A missing key still advances the global index so that later entries stay
                        // aligned with their keys.
                        responseContentIndex ++;
                        continue; 
                    }
                    response = entryContainer[i].Response.Content;
                    ((coreHar.HarMimeTypeTextData)response).Text = jsonTemp.StringObject;
                    responseContentIndex ++;
                }
            }
        }

        #region IDisposable
        /// <summary>
        /// Dispose of this instance of the class and the screenshot HAR logs it holds
        /// </summary>
        /// <param name="disposing">true if class is being diposed, otherwise false</param>
        protected virtual void Dispose(bool disposing)
        {
            // HasDisposed is true once _list is null, so a second Dispose call does nothing.
            if (!HasDisposed)
            {
                if (disposing)
                {
                    Clear();
                }
                // After this, Count, Data, the indexer and the other members that use _list will
                // throw NullReferenceException.
                _list = null; // allow GC
            }
        }

        /// <summary>
        /// Dispose of this instance of the class and the screenshot HAR logs it holds
        /// </summary>
        public void Dispose()
        {
            // Do not change this code.  Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
        }
        #endregion
        #endregion
    }
}
