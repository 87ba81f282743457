using System;
using System.Collections.Generic;
using System.IO;

using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;


namespace MivoRia.Hawk.Common.BackEndDataObjects.Common
{
    /// <summary>
    /// An application health check container, which combines a list
    /// of application health check breakdown data records.
    /// </summary>
    public class ApplicationCheckContainer : BaseVersionedData, ICloneable, IEquatable<ApplicationCheckContainer>, IKey,
        IMonitorHeaderContentFooterPivoted, IMonitorHeaderPivoted, IMonitorHeader, IMonitorContentPivoted, IMonitorContent, IMonitorFooter, IRandomize
    {
        #region public fields

        public const byte CurrentVersionValue = 1;

        public const string ClassName = "ApplicationCheckContainer";

        public const string RandomizeVersionKey = "ApplicationCheckContainer.Version";
        public const string RandomizeCheckNameKey = "ApplicationCheckContainer.CheckName";
        public const string RandomizeCountKey = "ApplicationCheckContainer.Count";

        #endregion


        #region Max Breakdowns 

        // To prevent DoS or DDoS attacks, where there could be checks with THOUSANDS of breakdowns, this will make sure that
        // there are no more than 1024 breakdowns per check.  Should be more than enough to let different teams to set up their
        // own checks & alerts

        private const int MaxBreakdowns = 1024;

        #endregion

        #region public properties

        /// <summary>
        /// How many breakdowns we currently have in our mempry
        /// </summary>
        public int Count
        {
            get
            {
                // Count locks the same object as the writers so the size it reports is consistent
                // with a concurrent Add or Cleanup.
                lock (_lockObject)
                {
                    return (_dictionary.Count);
                }
            }
        }

        /// <summary>
        /// Name of this application check
        /// </summary>
        public string CheckName
        {
            get
            {
                return (_checkName);
            }
            private set
            {
                // Limits the name to 255 characters and turns empty or whitespace input into null.
                ConfigParameter.SetMember(ref _checkName, value, 255, RandomizeCheckNameKey, ConfigParameter.SetMemberOptions.TrimEmptyToNull);
            }
        }

        #endregion

        #region public properties: IKey

        /// <summary>
        /// Return the key, which is the CheckName value
        /// </summary>
        public object Key { get { return (_checkName); } }

        #endregion

        #region public methods

        /// <summary>
        /// Default Constructor
        /// </summary>
        public ApplicationCheckContainer()
        {
        }

        /// <summary>
        /// Constructor when you know the check name
        /// </summary>
        public ApplicationCheckContainer(string checkName)
        {
            CheckName = checkName;
        }

        /// <summary>
        /// Copy Constructor
        /// </summary>
        /// <param name="other"></param>
        public ApplicationCheckContainer(ApplicationCheckContainer other)
        {
            _checkName = other._checkName;
            // The new dictionary shares the breakdown objects with the source, so changes made
            // through Add on one container can show in the other. The lock object is not copied;
            // each instance locks on its own.
            _dictionary = new Dictionary<string, ApplicationCheckBreakdown>(other._dictionary);
        }

        /// <summary>
        /// Return the randomize parameters based on the version
        /// </summary>
        /// <param name="version">Version Number</param>
        /// <param name="parameters">Dictionary</param>
        /// <returns></returns>
        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            return (RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey));
        }

        /// <summary>
        /// Create this data structure with a default breakdown
        /// </summary>
        /// <returns></returns>
        internal static ApplicationCheckContainer CreateWithDefaultBreakdown(string name)
        {
            ApplicationCheckContainer container = new ApplicationCheckContainer(name);

            // The empty string serves as the key of the default breakdown; looking up string.Empty
            // finds it.
            container._dictionary[string.Empty] = new ApplicationCheckBreakdown(name, string.Empty);

            return (container);
        }
        #endregion

        #region BaseVersionedData implementation

        public override byte CurrentVersion { get { return (CurrentVersionValue); } }

        #endregion
        
        #region ICloneable implementation

        /// <summary>
        /// Clone this into a new instance of ourselves
        /// </summary>
        /// <returns></returns>
        public object Clone()
        {
            return (new ApplicationCheckContainer(this));
        }

        #endregion

        #region IPersistant implementation

        /// <summary>
        /// Write our data to a binary writer
        /// </summary>
        /// <param name="writer"></param>
        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);

            // The check name is written before the breakdowns because Read needs it to build each
            // breakdown.
            BinaryFileUtility.WriteVarString1(writer, _checkName);

            lock (_lockObject)
            {
                // Values are written under the lock so the collection cannot change between the
                // count being written and the items being enumerated.
                BinaryFileUtility.WriteCollection2<ApplicationCheckBreakdown>(writer, _dictionary.Values);
            }

            BinaryFileUtility.WriteEndOfRecord(writer);
        }

        /// <summary>
        /// Read our data from the binary reader
        /// </summary>
        /// <param name="reader"></param>
        public override void Read(BinaryReader reader)
        {
            base.Read(reader);

            BinaryFileUtility.ReadVarString1(reader, ref _checkName);

            // The count is read as an unsigned 16-bit value, so at most 65535 breakdowns can come
            // back from the stream; MaxBreakdowns is not applied on this path.
            ushort count = reader.ReadUInt16();

            // Capacity is twice the stored count plus one, so filling the dictionary never forces
            // a resize; a count of zero still gives a capacity of one.
            _dictionary = new Dictionary<string, ApplicationCheckBreakdown>(count * 2 + 1);

            for (int i = 0 ; i != count ; i++)
            {
                // The breakdown name is passed as null here because Read fills it from the stream,
                // and only then can it serve as the dictionary key.
                ApplicationCheckBreakdown breakdown = new ApplicationCheckBreakdown(_checkName, null);
                breakdown.Read(reader);

                // The indexer is used rather than Add, so two stored breakdowns with the same name
                // leave the later one in place instead of throwing.
                _dictionary[breakdown.BreakdownName] = breakdown;
            }

            BinaryFileUtility.ReadEndOfRecord(reader);
        }

        #endregion

        #region IEquatable<ApplicationCheckContainer> implementation

        /// <summary>
        /// Test if the other object match us
        /// </summary>
        /// <param name="other">Other object to compare to</param>
        /// <returns>Whether they match or not</returns>
        public bool Equals(ApplicationCheckContainer other)
        {
            // This container's check name may be null, which the setter produces for empty or
            // whitespace input; the static comparison handles that case.
            return (base.Equals(other) && string.Equals(_checkName, other._checkName) && ObjectUtility.Equals(_dictionary, other._dictionary));
        }

        #endregion        

        #region IRandomize Implementation

        /// <summary>
        /// Randomize our data structure based on the randomize parameters
        /// </summary>
        /// <param name="parameters">Dictionary to download the field information about randomization</param>
        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
            _checkName = RandomizeUtility.RandomString(parameters, RandomizeCheckName);

            int numBreakdowns = RandomizeUtility.RandomInt(parameters, RandomizeCount);
            // Same sizing rule as Read; RandomizeCount bounds this between 0 and 10 unless the
            // parameters override it.
            _dictionary = new Dictionary<string, ApplicationCheckBreakdown>(numBreakdowns * 2 + 1);

            for (int i = 0 ; i <numBreakdowns ; i++)
            {
                ApplicationCheckBreakdown breakdown = RandomizeUtility.RandomizeObject<ApplicationCheckBreakdown>(parameters);

                // Random breakdowns that share a name overwrite each other, so Count can end below
                // numBreakdowns.
                _dictionary[breakdown.BreakdownName] = breakdown;
            }
        }
        #endregion

        #region IMonitorHeaderContent implementation

        /// <summary>
        /// Return the monitor Content
        /// </summary>
        /// <param name="format">How to format the monitor content</param>
        public string GetMonitorHeaderPivoted(MonitorFormat format)
        {
            HtmlWriter html = new HtmlWriter();
            // The header opens the table and the pivoted footer closes it, so these two methods
            // must be used as a pair around the content rows.
            html.Table().Tr().Th("Check Name").Th("Count Breakdowns").TrEnd();
            return (html.ToString());
        }

        /// <summary>
        /// Return the monitor Pivoted content
        /// </summary>
        /// <param name="format">How to format the monitor content</param>
        public string GetMonitorContentPivoted(MonitorFormat format)
        {
            HtmlWriter html = new HtmlWriter();

            lock (_lockObject)
            {
                // The check name is URL-encoded for the query string and passed separately as the
                // anchor text.
                html.Tr().Td(MonitorQuerySingleton.GetMonitorAnchor(ApplicationCheckJob.Instance, $"c={UrlUtility.UrlEncodeData(_checkName)}", _checkName)).Td(Count).TrEnd();
            }

            return (html.ToString());
        }

        /// <summary>
        /// Return the monitor Pivoted content
        /// </summary>
        /// <param name="format">How to format the monitor content</param>
        public string GetMonitorFooterPivoted(MonitorFormat format)
        {
            return (HtmlUtility.TableEnd());
        }

        #endregion

        #region IMonitorContentFooter implementation

        /// <summary>
        /// Return the monitor Content
        /// </summary>
        /// <param name="format">How to format the monitor content</param>
        public override string GetMonitorContent(MonitorFormat format)
        {
            HtmlWriter html = new HtmlWriter();

            lock (_lockObject)
            {
                // The lock is reentrant for the same thread, so Count can be read while this lock
                // is already held.
                int n = Count;

                html
                    .TableKeyValueRecord("Name", _checkName)
                    .TableKeyValueRecord("Count", n)
                ;

                html.TableEnd();

                // The breakdown table is added only when there is at least one breakdown; an empty
                // container shows only the name and count rows.
                if (n > 0)
                {
                    html
                        .Hr()
                        .Append(MonitorQuerySingleton.GetMonitorHeaderContentFooterPivoted(format, _dictionary.Values))
                        .TableEnd();
                }
            }

            return (html.ToString());
        }

        /// <summary>
        /// Return the monitor Content
        /// </summary>
        /// <param name="format">How to format the monitor content</param>
        public override string GetMonitorFooter(MonitorFormat format)
        {
            return (string.Empty);
        }

        #endregion

        #region public methods

        /// <summary>
        /// Add a breakdown
        /// </summary>
        /// <param name="breakdown"></param>
        /// <param name="value"></param>
        /// <param name="utcNowOverride"></param>
        public void Add(string breakdown, double value, DateTime? utcNowOverride = null)
        {
            lock (_lockObject)
            {
                ApplicationCheckBreakdown breakdownObject;

                if (!_dictionary.TryGetValue(breakdown, out breakdownObject))
                {
                    // The limit applies only to new breakdown names; values for a name already
                    // present are always accepted, even when the container is full.
                    if (Count >= MaxBreakdowns)
                    {
                        // adding a breakdown would be an error. Don't overload
                        // the system with unwanted values, simply ignore all
                        // new breakdowns

                        return;
                    }
                    // The new breakdown takes the check name current at this moment; renaming is
                    // only possible through the private setter, so breakdowns stay labelled with
                    // this check.
                    breakdownObject = new ApplicationCheckBreakdown(_checkName, breakdown);
                    _dictionary[breakdown] = breakdownObject;
                }
                breakdownObject.Add(value, utcNowOverride);
            }
        }

        /// <summary>
        /// Cleanup the container by going over each of the breakdowns
        /// </summary>
        /// <param name="utcNow">What time is it?</param>
        public void Cleanup(DateTime utcNow)
        {
            lock (_lockObject)
            {
                List<string> removeList = new List<string>();

                // Entries cannot be removed while enumerating a Dictionary without invalidating
                // the enumerator, so names are gathered first and removed in the second loop.
                foreach (var kvp in _dictionary)
                {
                    var breakdown = kvp.Value;

                    // Each breakdown is cleaned before its removal flag is read, so a breakdown
                    // emptied by this cleanup is removed in the same pass.
                    breakdown.Cleanup(utcNow);

                    if (kvp.Value.IsReadyToBeRemoved)
                    {
                        removeList.Add(kvp.Key);
                    }
                }

                int removeCount = removeList.Count;

                for (int i = 0 ; i != removeCount ; i++)
                {
                    _dictionary.Remove(removeList[i]);
                }
            }
        }

        /// <summary>
        /// Check for all of the triggers to see if they have passed
        /// </summary>
        /// <param name="utcNow"></param>
        public bool CheckTriggers(DateTime utcNow)
        {
            bool ret = false;

            lock (_lockObject)
            {
                foreach (ApplicationCheckBreakdown breakdown in _dictionary.Values)
                {
                    // lets call our method with force=false. Since there is a timeout for processing breakdown
                    // triggers

                    bool triggerWasProcessed = breakdown.CheckTriggers(utcNow, false, false);

                    // Every breakdown is checked even after one reports a trigger; a
                    // short-circuiting OR or an early return would skip the rest.
                    ret |= triggerWasProcessed;
                }
            } 

            return (ret);
        }

        /// <summary>
        /// Try to look up a breakdown
        /// </summary>
        /// <param name="breakdownName">Name of the breakdown to look up</param>
        /// <param name="breakdown">Found (or not found) breakdown</param>
        /// <returns></returns>
        public bool TryGetValue(string breakdownName, out ApplicationCheckBreakdown breakdown)
        {
            lock (_lockObject)
            {
                return (_dictionary.TryGetValue(breakdownName, out breakdown));
            }
        }
        #endregion

        #region private fields

        private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, CurrentVersionValue);

        private static readonly RandomizeParameter RandomizeCheckName = new EnglishStringRandomizeParameter(RandomizeCheckNameKey, 1, 10);

        private static readonly RandomizeParameter RandomizeCount = new RandomizeParameter(RandomizeCountKey, 0L, 10L);

        private Dictionary<string, ApplicationCheckBreakdown> _dictionary = new Dictionary<string, ApplicationCheckBreakdown>();

        private string _checkName = null;

        private object _lockObject = new object();

        #endregion
    }
}
