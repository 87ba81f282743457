/*
 * Generic base for feeder jobs that read rows of one entity type from the Hawk data context, turn
 * each row into a value keyed by TKey, and hand them to DictionaryDeltaFullFeederJob, which writes
 * a '.dat.gz' file that is then sent on through the feeder machine job. Initialize checks which
 * virtual hooks a subclass overrides and, for the rest, compiles default delegates by reflection
 * over ChangeDate, Id, StatusTypeId and a constructor that takes the data object. A full feed
 * reads the whole table. A delta reads rows whose ChangeDate falls in a buffered window after the
 * last saved maximum, then adds bare items for deleted ids. Both kinds of run store the new
 * maximum and their feed time in config parameters that AddParameters must have registered
 * beforehand.
 */
using MivoRia.Common.Core;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO.Compression;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using MivoRia.Common.Server.Feeder;
using System.Text;
using System.Globalization;
using MivoRia.Hawk.Common.DataObjectsEF;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
    /// <summary>
    /// TValue needs a public parameterless constructor (new()) plus the key, binary and monitor
    /// interfaces, because the base job serializes and displays it. TDataObject is the entity row
    /// read from the data context.
    /// </summary>
    public abstract class FeederGenericJob<TKey, TValue, TDataObject> : DictionaryDeltaFullFeederJob<TKey, TValue>, IFeederGenericJob where TValue : class, IKey, IBinaryReaderWriter, IMonitorHeader, IMonitorContent, IMonitorFooter, new() where TDataObject : class, new()
    {
        /// <summary>
        /// Config parameter names, each built in the constructor from FeederName, so every concrete
        /// feeder keeps its own settings.
        /// </summary>
        private string _maxChangeDatePrevUtcParameter, _lastDeltaFeedParameter, _lastFullFeedParameter, _runFreqSeqDeltaParameter, _runFreqSeqFullParameter;
        /// <summary>
        /// Version byte written into the file header by CreateHeader. It is found in Initialize
        /// from a Version property on TValue, or from BaseVersionedData, or it defaults to 1.
        /// </summary>
        private byte _currentFeederVersion;

        /// <summary>
        /// Set by AddParameters and later indexed by name when a write updates the feed dates, so
        /// AddParameters must run before any write.
        /// </summary>
        protected ConfigParameterContainer _parameters;

        /// <summary>
        /// Bounds of the current delta window. The cached delta where-condition reads these fields
        /// by name through reflection, so renaming them breaks GetDeltaFeederQuery.
        /// </summary>
        private DateTime _maxChangeDatePrevUtcPlusBuffer, _utcQueryEnd;
        /// <summary>
        /// Lookup from key to loaded item, used by DoAssociationQuery. It is cleared rather than
        /// replaced, because cached default where-conditions hold this exact instance as a
        /// constant.
        /// </summary>
        private Dictionary<TKey, TValue> _dictionaryItemsForAssociationQueries;
        /// <summary>
        /// Default key getter and where-condition per association query name, built once by
        /// reflection and reused on later calls.
        /// </summary>
        private Dictionary<string, (object getKey, object addWhereCondition)> _dictionaryAssociationQueryDefaults;

        /// <summary>
        /// Optional StatusTypeId == 0 filter, built in Initialize only when the data object has
        /// that property. Only the full-feed query applies it.
        /// </summary>
        private Expression<Func<TDataObject, bool>> _statusTypeCondition;

        public bool IsFeeder { get; }

        /// <summary>Used as a child of the backend machine -- does nothing unless this is a feeder.</summary>
        protected FeederMachineJob _feederMachineJob;

        /// <summary>
        /// Tells SendFileToServers which applications receive the written file.
        /// </summary>
        public abstract FeederMachineJob.SendToMachineFlags ApplicationToReceiveFeed { get; }

        /// <summary>
        /// Change-log object type used to fetch deleted ids. Initialize throws if it is still None
        /// while AllowDeletedItemFeeds is true.
        /// </summary>
        public AvailableObjectType ObjectType { get; protected set; }

        /// <summary>
        /// Defaults to the data object's type name. It prefixes the config parameter names and
        /// appears in their descriptions.
        /// </summary>
        public virtual String FeederName => ObjectUtility.GetCSharpTypeName(typeof(TDataObject));
        #region ALLOW FEEDS TO BE DISABLED
        /// <summary>
        /// When false, DoWorkWritingQuery returns at once for a delta run, and Initialize does not
        /// require a ChangeDate on the data object.
        /// </summary>
        public bool AllowDeltaItemFeeds { get; protected set; } = true;
        /// <summary>
        /// When false, no deleted ids are fetched, and neither ObjectType nor the default
        /// ConstructDeletedItem delegate is required.
        /// </summary>
        public bool AllowDeletedItemFeeds { get; protected set; } = true;
        #endregion ALLOW FEEDS TO BE DISABLED
        #region CONSTRUCT VALUE USING REFLECTION
        /// <summary>
        /// Compiled in Initialize only when ConstructDeletedItem is not overridden. It creates a
        /// TValue and sets its Id from a long.
        /// </summary>
        private Func<long, TValue> _constructDeletedItem;
        /// <summary>
        /// Compiled in Initialize only when ConstructItem is not overridden. It calls TValue's
        /// constructor that takes a TDataObject.
        /// </summary>
        private Func<TDataObject, TValue> _constructValue;
        #endregion CONSTRUCT VALUE USING REFLECTION
        #region GET CHANGE DATE USING REFLECTION
        /// <summary>
        /// Compiled getter for TValue.ChangeDate, built only when GetChangeDate is not overridden.
        /// </summary>
        private Func<TValue, DateTime> _getChangeDateFromFeeder;
        #endregion GET CHANGE DATE USING REFLECTION
        #region DELTA QUERY WHERE CONDITION
        /// <summary>
        /// Built lazily on the first GetDeltaFeederQuery call and reused afterwards, since it reads
        /// the window from fields rather than from captured values.
        /// </summary>
        private Expression<Func<TDataObject, bool>> _deltaQueryWhereCondition;
        /// <summary>
        /// TDataObject.ChangeDate. When it is null, the default GetDeltaFeederQuery throws.
        /// </summary>
        private PropertyInfo _changeDateFromDataObjectPropertyInfo;
        #endregion DELTA QUERY WHERE CONDITION
        #region MONITOR
        /// <summary>
        /// The single data-context property exposing the TDataObject table, used by the default
        /// GetFeederQuery.
        /// </summary>
        private PropertyInfo _tableProperty;

        private String _monitorName, _monitorDescription;
        public override String MonitorName => _monitorName;
        public override string MonitorDescription => _monitorDescription;
        /// <summary>
        /// A custom delegate is needed because Func cannot declare an out parameter, and the lookup
        /// must return the value through one like Dictionary.TryGetValue.
        /// </summary>
        private delegate bool TryGetValue(Dictionary<TKey, TValue> dictionary, long id, out TValue value);
        /// <summary>
        /// Converts a long id to TKey and calls TryGetValue on the given dictionary. It is built
        /// only when GetMonitorItem is not overridden.
        /// </summary>
        private TryGetValue _lookupFromId;
        #endregion MONITOR

        /// <summary>Constructor</summary>
        protected FeederGenericJob(bool useConnectionWithDictionary = false) : base(FeederGenericJobUtility.IsFeeder, useConnectionWithDictionary, ConvertToLowerCase(ObjectUtility.GetCSharpTypeName(typeof(TValue)), '_') + ".dat.gz")
        {
            // FeederName is virtual and read here in the base constructor, so an override runs
            // before the subclass constructor body and must not depend on state that body sets.
            // Example: FeederName "Item" gives "MaxChangeDatePrevItemUtc" and
            // "RunFreqSecDeltaItem".
            _maxChangeDatePrevUtcParameter = String.Format(CultureInfo.InvariantCulture, "MaxChangeDatePrev{0}Utc", FeederName);
            _runFreqSeqDeltaParameter = String.Format(CultureInfo.InvariantCulture, "RunFreqSecDelta{0}", FeederName);
            _runFreqSeqFullParameter = String.Format(CultureInfo.InvariantCulture, "RunFreqSecFull{0}", FeederName);
            _lastDeltaFeedParameter = String.Format(CultureInfo.InvariantCulture, "LastDeltaFeed{0}Utc", FeederName);
            _lastFullFeedParameter = String.Format(CultureInfo.InvariantCulture, "LastFullFeed{0}Utc", FeederName);
        }

        /// <summary>This method will instantiate the job if using the singleton pattern via a public 'static Instance' property.
        /// Otherwise, the job will be instantiated via a default constructor.</summary>
        public static T Instantiate<T>() where T : FeederGenericJob<TKey, TValue, TDataObject>
        {
            // Looks for a public static Instance property so that singleton subclasses share one
            // object. When it is absent, every call builds a new job.
            PropertyInfo instanceProperty = typeof(T).GetProperty("Instance", BindingFlags.Static | BindingFlags.Public);
            if (null != instanceProperty)
            {
                T instance = instanceProperty.GetValue(null) as T;
                if (null != instance)
                    return instance;
            }
            // Type.GetConstructors() returns only public constructors, so the subclass needs its
            // own public parameterless constructor. The protected base constructor's optional
            // argument does not count, because it still has one parameter.
            ConstructorInfo constructor = typeof(T).GetConstructors().FirstOrDefault(c => c.GetParameters().Length == 0);
            if (null == constructor)
                throw new NotImplementedException("Class " + ObjectUtility.GetCSharpTypeName(typeof(T)) + " must have a parameterless constructor.");
            T result = constructor.Invoke(Type.EmptyTypes) as T;
            // Stores the new object in Instance, so the next call returns it from the branch
            // above. Reset clears it again.
            if (null != instanceProperty)
                instanceProperty.SetValue(null, result);
            return result;
        }

        #region UTILITY
        /// <summary>Used to construct a name based on the value's original name.</summary>
        private static String ConvertToLowerCase(String name, char charAfterUpperCase)
        {
            // Example with '_': "FooBarItem" becomes "foo_bar_item". Each upper-case letter after
            // the first becomes the separator plus its lower-case form, so "IdAB" becomes
            // "id_a_b".
            StringBuilder result = new StringBuilder(name.Length + 4);
            foreach (char c in name)
                if (0 == result.Length)
                    result.Append(Char.ToLower(c)); //First character is always lower case
                else
                    if (Char.IsUpper(c))
                    result.Append(charAfterUpperCase).Append(Char.ToLower(c));
                else
                    result.Append(c);
            // The capacity of length + 4 is only an initial size; the builder grows if there are
            // more capitals.
            return result.ToString();
        }
        /// <summary>Return the Expression to set 'parameter' to 'type' or null if not handled (and an error would occur if you call Expression.Convert)</summary>
        private static Expression GetConvertFromLongExpression(Expression parameter, Type type)
        {
            // The cases compare against C# keyword names. Expression.Convert is unchecked, so a
            // long outside the target range wraps instead of throwing. A long needs no conversion,
            // and any other type returns null, which every caller turns into a
            // NotImplementedException.
            switch (ObjectUtility.GetCSharpTypeName(type))
            {
                case "byte":
                case "sbyte":
                case "short":
                case "ushort":
                case "uint":
                case "int":
                case "ulong":
                    return Expression.Convert(parameter, type);
                case "long":
                    return parameter;
                default:
                    return null;
            }
        }
        #endregion UTILITY

        #region INITIALIZE
        /// <summary>Add any parameters necessary for the job</summary>
        /// <param name="applicationType"></param>
        /// <param name="parameters"></param>
        public virtual void AddParameters(AvailableApplicationType applicationType, ConfigParameterContainer parameters)
        {
            // The connection-related parameters below are registered only when UseConnection is
            // true. Each setter callback pushes the configured value into the matching base-class
            // property.
            _parameters = parameters;
            if (UseConnection)
            {
                _parameters.Add(new IntConfigParameter(_runFreqSeqDeltaParameter, String.Format(CultureInfo.InvariantCulture, "Specifies the most recent time (utc) in which the delta feed ran for the '{0}' job.", FeederName), RunFreqSecDeltaLimits, x => RunFreqSecDelta = x));
                _parameters.Add(new IntConfigParameter(_runFreqSeqFullParameter, String.Format(CultureInfo.InvariantCulture, "Specifies the frequency for running the full feed for the {0}.", FeederName), RunFreqSecFullLimits, x => RunFreqSecFull = x));
                _parameters.Add(new DateTimeConfigParameter(_lastDeltaFeedParameter, String.Format(CultureInfo.InvariantCulture, "Specifies the most recent time (utc) in which the delta feed ran for the '{0}' job.", FeederName), DateTime.MinValue, ConfigParameter.InputTypes.AllowUserModified, x => LastDeltaFeedUtc = x));
                _parameters.Add(new DateTimeConfigParameter(_lastFullFeedParameter, String.Format(CultureInfo.InvariantCulture, "Specifies the most recent time (utc) in which the full feed ran for the '{0}' job.", FeederName), DateTime.MinValue, ConfigParameter.InputTypes.AllowUserModified, x => LastFullFeedUtc = x));
                _parameters.Add(new DateTimeConfigParameter(_maxChangeDatePrevUtcParameter, String.Format(CultureInfo.InvariantCulture, "Specifies the maximum previous change-date (utc) of the data held by the last '{0}' job run, which is used for delta-feeds to resume from the last time processing occurred.", FeederName), DateTime.MinValue, ConfigParameter.InputTypes.AllowUserModified, x => MaxChangeDatePrevUtc = x));
            }
            // Registered for every job, whether it writes from a connection or not.
            _parameters.Add(new IntConfigParameter(String.Format(CultureInfo.InvariantCulture, "MaxCachedFeederMetrics{0}", FeederName), String.Format(CultureInfo.InvariantCulture, "Specifies the max-#-of-cached {0} feeder-metric items.", FeederName), MaxCachedMetricLimits, x => MaxCachedMetrics = x));
        }

        /// <summary>This is called during DoWorking().  It fetches data from either the data-base and updates either the memory-cache (then to the disk), or alternatively reads the data from
        /// the disk and stores either the complete dictionary (or just a single item from a refresh) into a dictionary.</summary>
        protected override bool DoWorkWriting()
        {
            // If we are not a feeder, return false causing the machine job to fetch the data
            if (!MachineJobUtility.ValidateFeederJob(this, _feederMachineJob))
                return false; // This in machine is not a writer
            // The written file is sent only when the base write reports success and a feeder
            // machine job was found in Initialize.
            bool result = base.DoWorkWriting();
            // This groups as (dictionary connection && delta && list not empty) || full. So post
            // work always follows a full feed, but follows a delta only when the dictionary
            // connection is used and the delta produced items.
            if (UseConnectionWithDictionary && CurrentIsDelta && _list?.Count > 0 || !CurrentIsDelta)
                DoPostWork(false);
            if (result && null != _feederMachineJob)
                _feederMachineJob.SendFileToServers(this.DirectoryOutputFileName, ApplicationToReceiveFeed);
            return result;
        }

        /// <summary>Initializes the job</summary>
        protected override void Initialize()
        {
            // Walks up from the concrete type to the closed
            // FeederGenericJob<TKey,TValue,TDataObject>. Each check below compares a virtual
            // method's DeclaringType with it to learn whether a subclass overrode that method.
            base.Initialize();
            Type type = this.GetType();
            String feederName = ObjectUtility.GetCSharpTypeName(this.GetType());
            Type genericParent = type.BaseType;
            for (; genericParent != typeof(Object); genericParent = genericParent.BaseType)
                if (genericParent.IsGenericType && genericParent.GetGenericTypeDefinition() == typeof(FeederGenericJob<,,>))
                    break;
            // ObjectType must therefore be assigned in the subclass constructor, since
            // AllowDeletedItemFeeds starts as true.
            if ((AllowDeletedItemFeeds) && (ObjectType == AvailableObjectType.None))
                throw new InvalidOperationException($"{feederName}: if {nameof(AllowDeletedItemFeeds)} is true, then {nameof(ObjectType)} must be set.");
            _feederMachineJob = FeederMachineJob.Instance;
            #region DOWN CASTS FOR VIRTUAL METHODS
            // GetMethod without binding flags finds this public method. If a subclass overrides
            // it, the DeclaringType differs and no ChangeDate is needed on the data object.
            if (AllowDeltaItemFeeds && type.GetMethod(nameof(GetDeltaFeederQuery)).DeclaringType == genericParent)
            {
                _changeDateFromDataObjectPropertyInfo = typeof(TDataObject).GetProperty("ChangeDate", BindingFlags.Public | BindingFlags.Instance);
                if (null == _changeDateFromDataObjectPropertyInfo)
                {
                    throw new NotImplementedException($"Error initializing {feederName}: The data object does not have a ChangeDate. " +
                        $"Either add ChangeDate, override {nameof(GetDeltaFeederQuery)} or set {nameof(AllowDeltaItemFeeds)} to false.");
                }
            }
            // Default table lookup: exactly one readable property of the context type must yield
            // IQueryable<TDataObject>. Both zero and several matches end in the exception below.
            if (type.GetMethod(nameof(GetFeederQuery), BindingFlags.Instance | BindingFlags.NonPublic).DeclaringType == genericParent)
            {
                PropertyInfo[] properties = GetHawkDataContextTableProperties(out Type tableEnumeratorType);
                if (properties.Length == 1)
                {
                    _tableProperty = properties[0];
                    // StatusTypeId must be of type byte for Expression.Equal to accept the byte
                    // constant it is compared with.
                    PropertyInfo statusTypeProperty = typeof(TDataObject).GetProperty("StatusTypeId", BindingFlags.Public | BindingFlags.Instance);
                    if (null != statusTypeProperty)
                    {
                        ParameterExpression parameter = Expression.Parameter(typeof(TDataObject), "instance");
                        _statusTypeCondition = Expression.Lambda<Func<TDataObject, bool>>(Expression.Equal(Expression.Property(parameter, statusTypeProperty), Expression.Constant((byte)0, typeof(byte))), parameter);
                    }
                }
                else
                {
                    throw new NotImplementedException($"Error initializing {feederName}: Could not find property exposing table {ObjectUtility.GetCSharpTypeName(typeof(TDataObject))} in {nameof(tableEnumeratorType)}. " +
                        $"Either add the property or override {nameof(GetFeederQuery)}.");
                }
            }
            // GetChangeDate
            if (type.GetMethod(nameof(GetChangeDate), BindingFlags.NonPublic | BindingFlags.Instance).DeclaringType == genericParent)
            {
                // Look for ChangeDate and build the delegate with reflection, or throw error
                PropertyInfo changeDateProperty = typeof(TValue).GetProperty("ChangeDate", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
                // ChangeDate may be non-public, but it must be of type DateTime, or the typed
                // lambda below cannot be built.
                if (null == changeDateProperty)
                {
                    throw new NotImplementedException($"Error initializing {feederName}: {ObjectUtility.GetCSharpTypeName(typeof(TValue))} does not have a ChangeDate property. " +
                        $"Either add a ChangeDate property or override {nameof(GetChangeDate)}.");
                }
                ParameterExpression instance = Expression.Parameter(typeof(TValue), "instance");
                // The getter is compiled once here, so GetChangeDate costs a delegate call per
                // item instead of a reflection call.
                _getChangeDateFromFeeder = Expression.Lambda<Func<TValue, DateTime>>(Expression.Property(instance, changeDateProperty), instance).Compile();
            }
            // ConstructItem
            if (type.GetMethod(nameof(ConstructItem), BindingFlags.Instance | BindingFlags.NonPublic).DeclaringType == genericParent)
            {
                // Any visibility is accepted. The first constructor whose only parameter is
                // exactly TDataObject is used.
                ConstructorInfo constructor = typeof(TValue).GetConstructors(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance).FirstOrDefault(c =>
                {
                    ParameterInfo[] parameters = c.GetParameters();
                    return 1 == parameters.Length && parameters[0].ParameterType == typeof(TDataObject);
                });
                if (null == constructor)
                    throw new NotImplementedException($"Error initializing {feederName}: There is no constructor for {ObjectUtility.GetCSharpTypeName(typeof(TValue))} that takes a " +
                        $"single parameter of type {ObjectUtility.GetCSharpTypeName(typeof(TDataObject))}. Either implement the constructor or override {nameof(ConstructItem)}.");
                ParameterExpression param = Expression.Parameter(typeof(TDataObject), "dataObject");
                _constructValue = Expression.Lambda<Func<TDataObject, TValue>>(Expression.New(constructor, param), param).Compile();
            }
            // ConstructDeletedItem
            if (AllowDeletedItemFeeds && type.GetMethod(nameof(ConstructDeletedItem), BindingFlags.Instance | BindingFlags.NonPublic).DeclaringType == genericParent)
            {
                // Needs a public parameterless constructor and an Id property with a setter. Id
                // may be non-public, and Expression.Assign fails on a getter-only property.
                ConstructorInfo constructor = typeof(TValue).GetConstructors(BindingFlags.Public | BindingFlags.Instance).FirstOrDefault(c => c.GetParameters().Length == 0);
                if (null == constructor)
                    throw new NotImplementedException($"Error initializing {feederName}: There is no parameterless constructor for {ObjectUtility.GetCSharpTypeName(typeof(TValue))}. " +
                        $"Either implement the constructor or override {nameof(ConstructDeletedItem)}.");
                PropertyInfo identifier = typeof(TValue).GetProperty("Id", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
                if (null == identifier)
                    throw new NotImplementedException($"Error initializing {feederName}: {ObjectUtility.GetCSharpTypeName(typeof(TValue))} does not have an Id property. " +
                        $"Either implement the property or override {nameof(ConstructDeletedItem)}.");
                // The compiled block is equivalent to: deletedItem = new TValue(); deletedItem.Id
                // = (IdType)id; return deletedItem.
                ParameterExpression param = Expression.Parameter(typeof(long), "id");
                Expression convertFromLongExpression = GetConvertFromLongExpression(param, identifier.PropertyType);
                if (null == convertFromLongExpression)
                    throw new NotImplementedException($"Error initializing {feederName}: {ObjectUtility.GetCSharpTypeName(typeof(TValue))}.Id cannot be converted from a long to {ObjectUtility.GetCSharpTypeName(identifier.PropertyType)}. Either correct the issue or override {nameof(ConstructDeletedItem)}.");
                ParameterExpression deletedItem = Expression.Variable(typeof(TValue), "deletedItem");
                _constructDeletedItem = Expression.Lambda<Func<long, TValue>>(Expression.Block(typeof(TValue),
                    new ParameterExpression[] { deletedItem }, Expression.Assign(deletedItem, Expression.New(constructor)),
                    Expression.Assign(Expression.Property(deletedItem, identifier), convertFromLongExpression), deletedItem), param).Compile();
            }
            // GetMonitorItem
            if (type.GetMethod(nameof(GetMonitorItem), BindingFlags.Instance | BindingFlags.NonPublic).DeclaringType == genericParent)
            {
                // TKey must be an integer type that GetConvertFromLongExpression handles, so a
                // long id from the monitor can be turned into a dictionary key.
                ParameterExpression param = Expression.Parameter(typeof(long), "id");
                Expression convertFromLongExpression = GetConvertFromLongExpression(param, typeof(TKey));
                if (null == convertFromLongExpression)
                {
                    throw new NotImplementedException($"Error initializing {feederName}: {ObjectUtility.GetCSharpTypeName(typeof(TValue))}.Id cannot be converted to a long. " +
                        $"Either correct the issue or override {nameof(GetMonitorItem)}.");
                }
                MethodInfo tryGetValueMethodInfo = typeof(Dictionary<TKey, TValue>).GetMethod("TryGetValue", BindingFlags.Public | BindingFlags.Instance);
                ParameterExpression valueParameter = Expression.Parameter(typeof(TValue).MakeByRefType(), "value"), dictionaryParameter = Expression.Parameter(typeof(Dictionary<TKey, TValue>), "dictionary");
                // The lambda's parameters line up with the TryGetValue delegate: dictionary, long
                // id, and the by-ref value that TryGetValue fills.
                _lookupFromId = Expression.Lambda<TryGetValue>(Expression.Call(dictionaryParameter, tryGetValueMethodInfo, convertFromLongExpression, valueParameter), dictionaryParameter, param, valueParameter).Compile();
            }
            #endregion DOWN CASTS FOR VIRTUAL METHODS

            // Required for header/version stuff:
            TValue v = new TValue();
            // A fresh TValue is inspected. The first readable byte property whose name contains
            // "Version" wins over BaseVersionedData.CurrentVersion, and 1 is the last fallback.
            PropertyInfo p = v.GetType().GetProperties(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).FirstOrDefault(p => p.PropertyType == typeof(byte) && p.Name.Contains("Version") && p.CanRead);
            if (null != p)
                _currentFeederVersion = Convert.ToByte(p.GetValue(v));
            else
                _currentFeederVersion = v is BaseVersionedData BVD ? BVD.CurrentVersion : (byte)1;

            String prettyName = ObjectUtility.GetCSharpTypeName(typeof(TDataObject));
            // Example: "FooBar" gives the monitor name "foo-bar".
            _monitorName = ConvertToLowerCase(prettyName, '-');
            _monitorDescription = String.Format(CultureInfo.InvariantCulture, "Displays either the {0} totals or a specific {0}'s detailed information  via the parameter 'id', provided that the process is not a feeder process.\nAlternatively, you can also search by name via the case-insensitive, regular-expression parameter 'name', provided the class type possesses an 'IName' interface.\nUse the format parameter 'fmt' to return the matched results in another format besides HTML, such as: json, csv, binary, binarygzip", prettyName);
            // _monitorName and _monitorDescription are set just before this, so MonitorName and
            // MonitorDescription already return them when the job is added.
            MonitorQuerySingleton.Instance.Add(this);
            // The stored feed dates are passed through ChangeDateLimits.Validate, after the
            // parameters added in AddParameters may have set them.
            LastDeltaFeedUtc = ChangeDateLimits.Validate(LastDeltaFeedUtc);
            LastFullFeedUtc = ChangeDateLimits.Validate(LastFullFeedUtc);
            MaxChangeDatePrevUtc = ChangeDateLimits.Validate(MaxChangeDatePrevUtc);
        }

        /// <summary>Returns the query corresponding to the full feed</summary>
        public virtual IQueryable<TDataObject> GetFullFeederQuery(IHawkDataContext dataContext) => GetFeederQuery(dataContext, true);
        /// <summary>Returns the query corresponding to the full feed</summary>
        protected virtual IQueryable<TDataObject> GetFeederQuery(IHawkDataContext dataContext, bool addStatusType)
        {
            // Reads the table from the context through the property found in Initialize. This
            // default throws if Initialize found no table.
            IQueryable<TDataObject> retVal = _tableProperty.GetValue(dataContext) as IQueryable<TDataObject>;
            retVal = retVal.Select(t => t);
            // The full feed passes true and the delta passes false, so a delta also returns rows
            // with a non-zero StatusTypeId.
            if ((addStatusType) && (null != _statusTypeCondition))
                retVal = retVal.Where(_statusTypeCondition);
            return retVal;
        }
        /// <summary>Virtual function, which gets data objects for the delta feed that have changed</summary>
        public virtual IQueryable<TDataObject> GetDeltaFeederQuery(IHawkDataContext dataContext, DateTime maxChangeDatePrevUtcPlusBuffer, DateTime utcQueryEnd)
        {
            // The property info is set only when the delta query is allowed and not overridden, so
            // reaching here without it means neither a ChangeDate nor an override exists.
            if (null == _changeDateFromDataObjectPropertyInfo)
                throw new NotImplementedException("This method must be defined by subclasses.");
            IQueryable<TDataObject> retVal = GetFeederQuery(dataContext, false);
            if (null == _deltaQueryWhereCondition)
            {
                // instance => maxChangeDatePrevUtcPlusBuffer <= instance.ChangeDate && instance.ChangeDate < utcQueryEnd
                ParameterExpression parameter = Expression.Parameter(typeof(TDataObject), "instance");
                Type type = typeof(FeederGenericJob<TKey, TValue, TDataObject>);
                // The job is embedded as a constant and its fields are read at query time. Because
                // of this, the one cached lambda always uses the bounds assigned just below.
                ConstantExpression feederGenericJob = Expression.Constant(this, type);
                MemberExpression maxChangeDatePrevUtcPlusBufferField = Expression.Field(feederGenericJob, type.GetField("_maxChangeDatePrevUtcPlusBuffer", BindingFlags.NonPublic | BindingFlags.Instance));
                MemberExpression utcQueryEndField = Expression.Field(feederGenericJob, type.GetField("_utcQueryEnd", BindingFlags.NonPublic | BindingFlags.Instance));
                // The window is half-open: lower <= ChangeDate < upper. A row stamped exactly at
                // the upper bound is left for the next delta.
                _deltaQueryWhereCondition = Expression.Lambda<Func<TDataObject, bool>>(Expression.And(
                    Expression.GreaterThanOrEqual(Expression.Property(parameter, _changeDateFromDataObjectPropertyInfo), maxChangeDatePrevUtcPlusBufferField),
                    Expression.LessThan(Expression.Property(parameter, _changeDateFromDataObjectPropertyInfo), utcQueryEndField)), parameter);
            }
            // These must be set before the returned query is enumerated, because the condition
            // reads them only when the query runs.
            _maxChangeDatePrevUtcPlusBuffer = maxChangeDatePrevUtcPlusBuffer;
            _utcQueryEnd = utcQueryEnd;
            return retVal.Where(_deltaQueryWhereCondition);
        }
        /// <summary>Given an item, returns it's last-change date.
        /// This defaults to reading the .ChangeDate property with reflection (no need to implement if it is a simple property), but should be overridden to whatever algorithm safely returns the date based on the object.</summary>
        protected override DateTime GetChangeDate(TValue item) => _getChangeDateFromFeeder(item);
        /// <summary>This is given a data object retrieved from an edit request, and then converted into a feeder item, which it returns.</summary>
        protected virtual TValue ConstructItem(TDataObject dataObject) => _constructValue(dataObject);
        /// <summary>Given an item's unique id (which was supplied by the GetFeederQuery, this method copies it into the feeder's
        /// item version and returns it.  It is used when processing a delta feed, and an item was deleted.
        ///
        /// This defaults to attempting to call a public Id setter, so if Id is not public you can implement this, or override it to introduce any logic.</summary>
        protected virtual TValue ConstructDeletedItem(long id) => _constructDeletedItem(id);
        #endregion INITIALIZE
        #region WRITE FILE
        /// <summary>Gets an item to display in monitor.  Defaults to converting the long to the id's data type through GetConvertFromLongExpression and looking it up in the dictionary, but you
        /// may override this method to get more specific id behavior.</summary>
        protected override object GetMonitorItem(long id)
        {
            // Looks the id up in the loaded dictionary; an unknown id returns null.
            if (_lookupFromId(_dictionary, id, out TValue value))
                return value;
            return null;
        }
        /// <summary>Create the header using the current feeder version.</summary>
        protected override IBinaryReaderWriter CreateHeader() => new DeltaFullFeederFileHeader(_currentFeederVersion);
        /// <summary>This can be implemented to do lookups of other feeder data and append them to the _list, where the data will already be written by the time this method is hit</summary>
        protected virtual void DoAssociatedQueries() { }
        #endregion WRITE FILE
        #region WRITE FILE QUERY
        /// <summary>This is called during DoWorking().  It fetches data from either the data-base and updates either the memory-cache (then to the disk), or alternatively reads the data from
        /// the disk and stores either the complete dictionary (or just a single item from a refresh) into a dictionary.</summary>
        protected override void DoWorkWritingQuery()
        {
            // The feed kind is read once, so the whole run uses the same delta or full decision.
            bool isDelta = CurrentIsDelta;
            if (isDelta && !AllowDeltaItemFeeds)
                return;
            LoggerTimer logTimer = new LoggerTimer(Log, "(" + (isDelta ? "delta" : "full") + ")");
            IDbConnection conn = Connection;
            // Opens a data context on the job's connection with 300 passed as the timeout
            // argument.
            IHawkDataContext context = FeederUtilityEF.GetHawkDataContextEF(conn, 300);
            // The upper bound reaches DeltaFeedFutureBufferSec past the run start, so rows stamped
            // slightly ahead of this clock are still picked up.
            DateTime utcNow = logTimer.UtcStartTime, utcFuture = utcNow.AddSeconds(DeltaFeedFutureBufferSec);
            DateTime newMaxChangeDatePrevUtc = DateTime.MinValue, maxChangeDatePrevUtcPlusBuffer = MaxChangeDatePrevUtc;
            bool anyChanges = false;
            // Remove the bounds of MaxChangeDatePrevUtc because database save times are asynchronous, i.e. one may think a change date may occur at an earlier time than it actually happens.
            DateTime utcMaxChangeDatePrevUtc = maxChangeDatePrevUtcPlusBuffer == DateTime.MinValue ? DateTime.MinValue : maxChangeDatePrevUtcPlusBuffer.AddSeconds(-DeltaFeedBackwardsBufferSec);

            IQueryable<TDataObject> enumerable;
            #region QUERY FROM DATABASE
            if (isDelta)
                enumerable = GetDeltaFeederQuery(context, utcMaxChangeDatePrevUtc, utcFuture);
            else
                enumerable = GetFullFeederQuery(context);
            // The query runs here. Each row becomes an item, and the largest item ChangeDate is
            // tracked for both feed kinds.
            foreach (TDataObject dataObject in enumerable)
            {
                if (isDelta)
                    anyChanges = true;
                TValue newRecord = ConstructItem(dataObject);
                Add(newRecord);
                DateTime record = GetChangeDate(newRecord);
                if (record > newMaxChangeDatePrevUtc) newMaxChangeDatePrevUtc = record;
            }
            #endregion QUERY FROM DATABASE

            #region BUILD DELTA FILE USING DELETED ROWS
            // The backed-off lower bound and the run start go in. HandleDeletedItemsFeed adds the
            // same future buffer to the run start, so deletions use the same window as the row
            // query.
            if (isDelta)
                HandleDeletedItemsFeed(conn, utcMaxChangeDatePrevUtc, utcNow);
            #endregion BUILD DELTA FILE USING DELETED ROWS

            #region UPDATE PARAMETERS
            // Update parameters:
            if (0 < CountList && !(isDelta && !anyChanges))
            {
                // Cleared on both sides of DoAssociatedQueries, so DoAssociationQuery rebuilds the
                // key lookup from this run's list, and no stale items stay referenced afterwards.
                _dictionaryItemsForAssociationQueries?.Clear();
                DoAssociatedQueries();
                _dictionaryItemsForAssociationQueries?.Clear();
                // Capped at the run start, so rows stamped in the future cannot move the resume
                // point ahead. Example: a row at 10:05 during a run started at 10:00 stores 10:00.
                if (!newMaxChangeDatePrevUtc.Equals(DateTime.MinValue))
                    UpdateMaxChangeDatePrevUtc(DateTimeUtility.Min(utcNow, newMaxChangeDatePrevUtc));
                // These indexers need the names that AddParameters registers under UseConnection.
                if (isDelta)
                    _parameters[_lastDeltaFeedParameter].Value = CurrentFeedTimeUtc;
                else
                    _parameters[_lastFullFeedParameter].Value = CurrentFeedTimeUtc;
                logTimer.Counter = CountList;
            }

            // Runs whether or not any items were found.
            DoPostWork(true);
            #endregion UPDATE PARAMETERS

            logTimer.Stop();
        }
        /// <summary>Handle the delta items feeds</summary>
        protected virtual void HandleDeletedItemsFeed(IDbConnection conn, DateTime maxChangeDatePrevUtcPlusBuffer, DateTime utcNow)
        {
            if (AllowDeletedItemFeeds)
            {
                DateTime mostRecentDeletedItem = DateTime.MinValue;
                // The most recent deletion time comes back by ref but is not used after this call.
                List<long> deletedIds = ChangeLogUtilityEF.GetMostRecentDeletedObjects(maxChangeDatePrevUtcPlusBuffer, utcNow.AddSeconds(DeltaFeedFutureBufferSec), ObjectType, conn, Log, ref mostRecentDeletedItem, true);
                if (null != deletedIds)
                {
                    foreach (long id in deletedIds)
                    {
                        // An override may return null for an id; such ids are skipped rather than
                        // added.
                        TValue deletedItem = ConstructDeletedItem(id);
                        if (null != deletedItem)
                            Add(deletedItem);
                    }
                }
            }
        }
        #endregion WRITE FILE QUERY
        #region READ MEMORY
        /// <summary>At this point the dictionary is filled, and it either came from the disk or from the database.  This method is responsible for performing computational work on the data and storing it.
        /// For most objects this can be left alone; any additional work is done in DoPostWork().</summary>
        protected override bool DoWorkReading()
        {
            // Post work runs after every read, whatever the base reports, so derived links are
            // rebuilt from the loaded dictionary.
            bool haveChanges = base.DoWorkReading();
            DoPostWork(false);
            return haveChanges;
        }
        /// <summary>Sets the dictionary for unit testing, then performs the post work so that data objects can relate themselves with other data objects.</summary>
        public override void SetDictionaryForUnitTest(Dictionary<TKey, TValue> dictionary)
        {
            // Post work runs as it does after a normal read, so tests see the same relations
            // between objects.
            base.SetDictionaryForUnitTest(dictionary);
            DoPostWork(false);
        }
        /// <summary>
        /// Hook for linking items with other feeders' data. The argument is true when called at the
        /// end of DoWorkWritingQuery, and false in the other calls shown here.
        /// </summary>
        protected virtual void DoPostWork(bool didWriting) { }
        #endregion READ MEMORY
        #region UNIT TEST
        /// <summary>Reset the job manually for unit testing. For a default implementation, we essentially just set the singleton 'Instance' to null.</summary>
        public virtual void Reset()
        {
            // Clearing Instance makes the next Instantiate build a new job. Types without an
            // Instance property are left as they are.
            PropertyInfo instanceProperty = this.GetType().GetProperty("Instance", BindingFlags.Static | BindingFlags.Public);
            instanceProperty?.SetValue(null, null);
        }
        #endregion UNIT TEST

        #region ASSOCIATION QUERY DEFAULTS
        /// <summary>Use this method to do associated queries with another table.  It will loop through all objects in this feeder, and query the data context for the associated queries.
        /// If the number of entries for this feeder does not exceed maxItemsToDoFullScan, this method will automatically make
        /// the subquery query more efficient by applying the WHERE condition <code>subquery.keysColumnName.Contains(keys)</code></summary>
        public void DoAssociationQuery<TAssociatedValue>(string name, IHawkDataContext context, IQueryable<TAssociatedValue> query, Action<TValue, TAssociatedValue> addValue,
            Func<IQueryable<TAssociatedValue>, Dictionary<TKey, TValue>, IQueryable<TAssociatedValue>> addWhereCondition = null, Func<TAssociatedValue, TKey> getKey = null,
            int maxItemsToDoFullScan = 500)
        {
            LoggerTimer logTimer = new LoggerTimer(Log);
            // This sets the timeout on the passed context itself, so it also applies to anything
            // else that later uses that context.
            context.CommandTimeout = 60;
            // The count comes from _list, the items of the current write, and decides below
            // whether the query is filtered.
            int count = _list.Count;
            #region SET UP & CLEAR DICTIONARY SUB-CACHE
            // The key lookup is built only when empty. All DoAssociationQuery calls within one
            // DoAssociatedQueries pass therefore share it.
            if ((_dictionaryItemsForAssociationQueries?.Count ?? 0) == 0)
            {
                if (null == _dictionaryItemsForAssociationQueries)
                    _dictionaryItemsForAssociationQueries = new Dictionary<TKey, TValue>(count);
                // Each Key is boxed and cast to TKey, so the IKey key type must match TKey exactly
                // or an InvalidCastException is thrown.
                foreach (TValue value in _list)
                    _dictionaryItemsForAssociationQueries[(TKey)(object)value.Key] = value;
            }
            #endregion SET UP & CLEAR DICTIONARY SUB-CACHE
            #region GET DEFAULTS FOR addWhereCondition and getKey
            Expression<Func<TAssociatedValue, bool>> whereCondition = null;

            // Defaults are looked up only when a delegate is missing. When both are supplied, this
            // block is skipped and whereCondition stays null.
            if (null == getKey || null == addWhereCondition)
            {
                if (null == _dictionaryAssociationQueryDefaults)
                    _dictionaryAssociationQueryDefaults = new Dictionary<string, (object getKey, object addWhereCondition)>();
                // The cache is keyed by name alone. A name reused with a different
                // TAssociatedValue casts its cached entries to null, so each name should keep one
                // associated type.
                if (_dictionaryAssociationQueryDefaults.TryGetValue(name, out (object data1, object data2) cachedDefaults))
                {
                    if (null == getKey)
                        getKey = cachedDefaults.data1 as Func<TAssociatedValue, TKey>;
                    whereCondition = cachedDefaults.data2 as Expression<Func<TAssociatedValue, bool>>;
                }
                else
                {
                    // Determine the defaults:
                    PropertyInfo identifier = typeof(TAssociatedValue).GetProperty(ObjectUtility.GetCSharpTypeName(typeof(TDataObject)) + "Id", BindingFlags.Public | BindingFlags.Instance);
                    if (identifier?.PropertyType != typeof(TKey))
                        throw new NotImplementedException("Unable to find proper defaults for association query. When this happens, addWhereCondition and getKey must be defined.");
                    // Get key:
                    ParameterExpression parameter = Expression.Parameter(typeof(TAssociatedValue), "instance");
                    Func<TAssociatedValue, TKey> defaultGetKey = Expression.Lambda<Func<TAssociatedValue, TKey>>(Expression.Property(parameter, identifier), parameter).Compile();
                    // Add where:
                    ConstantExpression keys = Expression.Constant(_dictionaryItemsForAssociationQueries, typeof(Dictionary<TKey, TValue>));
                    ParameterExpression item = Expression.Parameter(typeof(TAssociatedValue), "item");
                    PropertyInfo keysProperty = typeof(Dictionary<TKey, TValue>).GetProperty("Keys", BindingFlags.Public | BindingFlags.Instance);
                    // Takes the first two-parameter Enumerable.Contains, closed over TKey, so the
                    // condition reads item => lookup.Keys.Contains(item.CustomerId).
                    MethodInfo contains = typeof(Enumerable).GetMethods(BindingFlags.Public | BindingFlags.Static).First(m => m.Name == "Contains" && m.GetParameters().Length == 2).MakeGenericMethod(typeof(TKey));
                    whereCondition = Expression.Lambda<Func<TAssociatedValue, bool>>(Expression.Call(contains, Expression.Property(keys, keysProperty), Expression.Property(item, identifier)), item);
                    #region SET THE DEFAULT
                    // Both defaults are stored, even when the caller supplied one of them, so
                    // later calls with the same name skip the reflection.
                    _dictionaryAssociationQueryDefaults[name] = (defaultGetKey, whereCondition);
                    if (null == getKey)
                        getKey = defaultGetKey;
                    #endregion SET THE DEFAULT
                }
            }
            #endregion GET DEFAULTS FOR addWhereCondition and getKey
            // Example with the default limit of 500: 300 loaded items filter the query by their
            // 300 keys, while 800 items stream the whole query and rely on the lookup below to
            // drop unrelated rows.
            if (count <= maxItemsToDoFullScan)
            {
                if (null != addWhereCondition)
                    query = addWhereCondition(query, _dictionaryItemsForAssociationQueries);
                else
                    query = query.Where(whereCondition);
            }
            foreach (TAssociatedValue value in query)
            {
                TKey key = getKey(value);
                // Rows whose key is not among the loaded items are ignored, and the counter logs
                // only the rows that were attached.
                if (_dictionaryItemsForAssociationQueries.TryGetValue(key, out TValue actualValue))
                {
                    addValue(actualValue, value);
                    logTimer.Counter++;
                }
            }
            logTimer.Suffix = $"name={name}";
            logTimer.Stop();
        }
        #endregion ASSOCIATION QUERY DEFAULTS

        #region UTILITY
        private PropertyInfo[] GetHawkDataContextTableProperties(out Type tableEnumeratorType)
        {
            Type tableType = typeof(IQueryable<TDataObject>);
            // A unit-test context, when set, replaces HawkDataContext as the type searched for
            // table properties.
            tableEnumeratorType = FeederUtilityEF.ContextForUnitTest?.GetType() ?? typeof(HawkDataContext);
            // Matches public readable properties whose type can be assigned to
            // IQueryable<TDataObject>. Initialize then requires exactly one match.
            PropertyInfo[] retVal = tableEnumeratorType.GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(pi => tableType.IsAssignableFrom(pi.PropertyType) && pi.CanRead).ToArray();
            return retVal;
        }
        private void UpdateMaxChangeDatePrevUtc(DateTime value)
        {
            // Updates the in-memory value and the config parameter together, so the next delta
            // starts from the same point that is stored.
            MaxChangeDatePrevUtc = value;
            _parameters[_maxChangeDatePrevUtcParameter].Value = value;
        }
        #endregion UTILITY
    }
}
