/*
 * Builds, once per process, a JSON dictionary describing every type declared with
 * CPDataContractAttribute in four assemblies. It also covers every CPContract type and enum
 * reachable through their members, and serves the result as formatted text via the monitor query
 * registry. Init creates the single instance under a lock, generates the schema, then registers
 * it; GetMonitorResults only returns the cached result. Generation takes each top-level type's
 * serialization manager, stores its definition under the type name and recurses through member,
 * sub-type, key and value managers. A visited set stops cycles, and the dictionary's keys keep a
 * type from being walked twice.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.IO.Serializers;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Common
{
    /// <summary>
    /// HTTP monitor for the JSON schema of CPMember classes and enums
    /// </summary>
    public class CpMemberSchema : IMonitorQuery
    {
        #region Private Members

        /// <summary>
        /// Each assembly is located through a type it contains.
        /// </summary>
        static readonly Assembly[] Assemblies = new Assembly[]
        {
            Assembly.GetAssembly(typeof(IBinaryReader)), // Interfaces
            Assembly.GetAssembly(typeof(BaseVersionedData)), // Core
            Assembly.GetAssembly(typeof(AvailableMonitorType)), // Hawk Interfaces
            Assembly.GetAssembly(typeof(SyntheticNodeTest)), // BackEndDataObjects
        };

        /// <summary>
        /// Stays null until GenerateSchemas finishes, in which case GetMonitorResults returns null.
        /// </summary>
        JsonObject _fullSchema;

        #endregion

        #region Public Properties for IMonitorQuery

        public string MonitorName => @"cp-member-schema";

        public string MonitorDescription => @"Gets the full schema of CPMember classes and enums";

        #endregion

        #region Private Members

        /// <summary>
        /// Nested type names contain '+', so "A.B+C" becomes "A.B_C".
        /// </summary>
        string GetTypeName(Type type) => type.FullName.Replace('+', '_'); // '+' interpreted as POST on some browsers and plugins

        void GenerateSchemas()
        {
            var jsonTypeSchema = new Dictionary<string, JsonObject>();
            int assemblyLength = Assemblies.Length;
            Type cpContract = typeof(CPDataContractAttribute);

            SerializationManager.Clear(); // clear before we generate in case we have generated prior

            for (int assmIndex = 0; assmIndex < assemblyLength; assmIndex++)
            {
                var assm = Assemblies[assmIndex];

                foreach (Type type in assm.GetTypes())
                {
                    // Inherit is false, so only types declaring the attribute themselves become
                    // top-level entries.
                    if (null != type.GetCustomAttribute(cpContract, false))
                        GenerateSchemaDefinition(type, jsonTypeSchema);
                }
            }

            // Assigned once, after every assembly has been scanned.
            _fullSchema = new
                JsonObject(jsonTypeSchema);
        }

        void GenerateSchemaDefinition(Type type, Dictionary<string, JsonObject> dictionaryJsonDefinitions)
        {
            if (null == dictionaryJsonDefinitions) dictionaryJsonDefinitions = new Dictionary<string, JsonObject>();
            // Enums and contract types need different managers; both give a definition through
            // GetDataDefinition.
            var serializationManager = type.IsEnum ? SerializationManager.CreateFromEnum(type) :
                SerializationManager.CreateFromCPContractType(type);
            var first = serializationManager.GetDataDefinition();

            // A type with no definition adds nothing and its members are not walked; the indexer
            // replaces any entry already added under the same name during member recursion.
            if (null != first)
            {
                dictionaryJsonDefinitions[GetTypeName(type)] = first;
                AddDataDefinitionOfMembers(serializationManager, dictionaryJsonDefinitions);
            }
        }

        void AddDataDefinitionOfMembers(SerializationManager serializationManager,
             Dictionary<string, JsonObject> dictionaryJsonDefinitions)
        {
            // A fresh visited set for each member walk; already-defined types are instead skipped
            // through the dictionary check in AddDataDefinition.
            var loopBuster = new HashSet<SerializationManager>();
            var members = serializationManager.ListMemberManagers;

            if (null != members)
            {
                foreach (var member in members)
                    AddDataDefinition(member, dictionaryJsonDefinitions, loopBuster);
            }
        }

        void AddDataDefinition(SerializationManager serializationManager,
            Dictionary<string, JsonObject> dictionaryJsonDefinitions,
            HashSet<SerializationManager> hashSetLoopBuster)
        {
            if (!hashSetLoopBuster.Add(serializationManager)) return; // will add only if it wasn't in the set, breaks recursive loop

            // Toplevel adds CPContract and enums

            var type = serializationManager.NonNullableType;

            // Only contract types and enums get their own entry; other managers contribute only
            // through the sub-managers followed below.
            if ((serializationManager.Serializer is JsonSerializerCPContract || type.IsEnum) &&
                !dictionaryJsonDefinitions.ContainsKey(GetTypeName(type)))
            {
                var first = serializationManager.GetDataDefinition();

                if (null != first)
                {
                    dictionaryJsonDefinitions[GetTypeName(type)] = first;
                    if (serializationManager.Serializer is JsonSerializerCPContract) // we don't have to do this for enums
                        AddDataDefinitionOfMembers(serializationManager, dictionaryJsonDefinitions);
                }
            }

            // Recursion for the rest...

            var mgr = serializationManager.SubTypeManager;

            // The sub-type, key and value managers share the same visited set, so a contract type
            // reached only through them still gets an entry.
            if (null != mgr)
                AddDataDefinition(mgr, dictionaryJsonDefinitions, hashSetLoopBuster);

            mgr = serializationManager.SubTypeKeyManager;

            if (null != mgr)
                AddDataDefinition(mgr, dictionaryJsonDefinitions, hashSetLoopBuster);

            mgr = serializationManager.SubTypeValueManager;

            if (null != mgr)
                AddDataDefinition(mgr, dictionaryJsonDefinitions, hashSetLoopBuster);
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// The lock makes concurrent first calls generate and register exactly once; later calls
        /// find _instance set and do nothing.
        /// </summary>
        public static void Init()
        {
            lock (_lockObject)
            {
                if (null == _instance)
                {
                    _instance = new CpMemberSchema();
                    _instance.GenerateSchemas(); // will put definitions into serialization manager memory

                    MonitorQuerySingleton.Instance.Add(_instance);
                }
            }
        }

        /// <summary>
        /// Guards the creation of _instance in Init.
        /// </summary>
        static object _lockObject = new object();
        static CpMemberSchema _instance;

        #endregion

        #region IMonitorQuery Methods

        /// <summary>
        /// Sets a plain-text content type only when a response context is given; the parameters are
        /// not consulted.
        /// </summary>
        public string GetMonitorResults(IDictionary<string, string> parameters,
            IMonitorQueryResponseContext responseContext = null)
        {
            if (null != responseContext)
                responseContext.SetContentType("text/plain", "utf-8");

            return _fullSchema?.ToStringFormatted();
        }

        #endregion
    }
}
