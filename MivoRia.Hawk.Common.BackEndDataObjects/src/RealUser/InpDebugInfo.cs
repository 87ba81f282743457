/*
 * Holds the breakdown of one interaction-to-next-paint measurement: the target element's path, the
 * input, processing and presentation delay parts, the start time, the event type, the total value
 * and the page load state. The same members serialize three ways: by protobuf field number, by
 * DataContract, and to a JSON dictionary under the short keys declared below, which Read parses
 * back. Equality compares the auto members through ObjectUtility, and CurrentVersion reports
 * version 1 to the versioned base class.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

using ProtoBuf;

using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Utility;

namespace MivoRia.Hawk.Common.BackEndDataObjects.RealUser
{
    [DataContract]
    [CPDataContract(ProtoContractContext = "Internal", AllowSchemaGeneration = false, AllowByteKeySerialization = false)]
    [ProtoContract]
    public class InpDebugInfo: BaseVersionedDataAutoMember, IEquatable<InpDebugInfo>, IJsonReaderWriter
    {
        private const string ClassName = "InpDebugInfo";

        public const byte CurrentVersionValue = 1;

        /// <summary>
        /// Read and Write both use these keys, so renaming one leaves JSON already written under
        /// the old key unreadable by Read.
        /// </summary>
        public const string ParameterPathToHtmlElement = "t"; //This is an absolute path to element generated in real time from JavaScript.
        public const string ParameterInputDelayTime = "indl"; //number representing the INP value input delay component, in milliseconds
        public const string ParameterProcessingDelayTime = "psdu"; //number representing the INP value processing duration component, in milliseconds
        public const string ParameterPresentationDelayTime = "prdl"; //number representing the INP value presentation delay component, in milliseconds
        public const string ParameterStartTime = "sTi"; //It is a timestamp, in milliseconds, that represents the earliest moment when the INP event was initiated. 
        public const string ParameterEventType = "eTy"; // It is used to access the specific type of the PerformanceEventTiming entry, such as click, keydown, mousedown
        public const string ParameterInteractionToNextPaint = "val"; // A numeric value representing the measurement of the time it takes for a web page to respond to user interactions
        public const string ParameterLoadState = "ls"; // LoadState can use for filtering Page not interactive issue

        /// <summary>
        /// Matches the eight keys Write can emit, so the dictionary built in Write(out) starts
        /// large enough for all of them.
        /// </summary>
        private const int JsonDictionaryInitialSize = 8;

        /// <summary>
        /// Read casts the JSON byte straight to this enum, so the numeric values must stay stable;
        /// a byte outside 0 to 4 still casts and yields an unnamed value.
        /// </summary>
        public enum LoadState
        {
            None = 0,
            Loading = 1,
            Completed = 2,
            DomInteractive = 3,
            DomContentLoaded = 4,
        }

        private string _pathToHtmlElement;
        private string _eventType;

        /// <summary>
        /// The ProtoMember numbers 1 to 8 identify fields in protobuf data, so each must stay
        /// unique and unchanged for stored data to read back correctly.
        /// </summary>
        [AutoMemberAttribute]
        [DataMember]
        [ProtoMember(1)]
        public string PathToHtmlElement
        {
            get
            {
                return _pathToHtmlElement;
            }
            set
            {
                // Assigned through ConfigParameter.SetMember, with 255 and a member name as
                // arguments, rather than by a plain field write; EventType does the same.
                ConfigParameter.SetMember(ref _pathToHtmlElement, value, 255, "InpDebugInfo.PathToHtmlElement");
            }
        }

        /// <summary>
        /// The three delay parts are ushort milliseconds, so each can hold 0 to 65535.
        /// </summary>
        [AutoMemberAttribute]
        [DataMember]
        [ProtoMember(2)]
        public ushort InputDelayTime { get; set; }

        [AutoMemberAttribute]
        [DataMember]
        [ProtoMember(3)]
        public ushort ProcessingDelayTime { get; set; }

        [AutoMemberAttribute]
        [DataMember]
        [ProtoMember(4)]
        public ushort PresentationDelayTime { get; set; }

        /// <summary>
        /// Nullable, unlike the delay parts, so a missing start time stays distinct from 0; like
        /// them, it is limited to 65535.
        /// </summary>
        [AutoMemberAttribute]
        [DataMember]
        [ProtoMember(5)]
        public ushort? StartTime { get; set; }

        [AutoMemberAttribute]
        [DataMember]
        [ProtoMember(6)]
        public string EventType
        {
            get
            {
                return _eventType;
            }
            set
            {
                ConfigParameter.SetMember(ref _eventType, value, 255, "InpDebugInfo.EventType");
            }
        }

        [AutoMemberAttribute]
        [DataMember]
        [ProtoMember(7)]
        public int InteractionToNextPaint {  get; set; }

        [AutoMemberAttribute]
        [DataMember]
        [ProtoMember(8)]
        public LoadState? LoadingState { get; set; }

        public override bool SerializeUsingProtobuf => true;
        public override byte CurrentVersion => CurrentVersionValue;

        public InpDebugInfo()
        {
        }

        /// <summary>
        /// Copying is left entirely to the base constructor; this class adds no member copying of
        /// its own.
        /// </summary>
        public InpDebugInfo(InpDebugInfo copyFrom): base(copyFrom)
        {
        }

        public bool Equals(InpDebugInfo other)
        {
            return ObjectUtility.AutoMemberEquals(this, other);
        }
        /// <summary>
        /// Reads the JsonObject's dictionary form through the overload below.
        /// </summary>
        public void Read(JsonObject reader)
        {
            this.Read(reader.DictionaryObject);
        }

        public override void Read(IDictionary<string, JsonObject> reader)
        {
            // Each key is read through the deserializer and assigned, so every member except
            // LoadingState is overwritten on each call.
            JsonDeserializer deserializer = new JsonDeserializer(reader);

            PathToHtmlElement = deserializer.GetString(InpDebugInfo.ParameterPathToHtmlElement);
            InputDelayTime = deserializer.GetUShort(ParameterInputDelayTime);
            ProcessingDelayTime = deserializer.GetUShort(ParameterProcessingDelayTime);
            PresentationDelayTime = deserializer.GetUShort(ParameterPresentationDelayTime);
            StartTime = deserializer.GetUShortNullable(InpDebugInfo.ParameterStartTime);
            EventType = deserializer.GetString(InpDebugInfo.ParameterEventType);
            InteractionToNextPaint = deserializer.GetInt(InpDebugInfo.ParameterInteractionToNextPaint);

            // LoadingState is set only when the key is present; otherwise it keeps whatever value
            // it had before, for example from an earlier Read.
            byte? loadingState = deserializer.GetByteNullable(InpDebugInfo.ParameterLoadState);
            if (loadingState != null)
            {
                LoadingState = (LoadState)(int)loadingState;
            }
        }

        /// <summary>
        /// Builds a new dictionary, fills it through the overload below and wraps it in the output
        /// JsonObject.
        /// </summary>
        public void Write(out JsonObject writer)
        {
            Dictionary<string, JsonObject> jsonDictionary = new Dictionary<string, JsonObject>(JsonDictionaryInitialSize);
            Write(jsonDictionary);
            writer = new JsonObject(jsonDictionary);
        }

        public override void Write(IDictionary<string, JsonObject> writer)
        {
            // Entries are chained on one builder over the caller's dictionary, and StartTime alone
            // goes through AddEntryForce. LoadingState is written as a nullable byte, the same
            // form Read parses, so a null state stays null.
            JsonSerializationBuilder serializationBuilder = new JsonSerializationBuilder(writer);

            serializationBuilder.AddEntry(InpDebugInfo.ParameterPathToHtmlElement, PathToHtmlElement)
            .AddEntry(ParameterInputDelayTime, InputDelayTime)
            .AddEntry(ParameterProcessingDelayTime, ProcessingDelayTime)
            .AddEntry(ParameterPresentationDelayTime, PresentationDelayTime)
            .AddEntryForce(InpDebugInfo.ParameterStartTime, StartTime)
            .AddEntry(InpDebugInfo.ParameterEventType, EventType)
            .AddEntry(InpDebugInfo.ParameterInteractionToNextPaint, InteractionToNextPaint)
            .AddEntry(ParameterLoadState, (byte?)LoadingState);
        }
    }
}
