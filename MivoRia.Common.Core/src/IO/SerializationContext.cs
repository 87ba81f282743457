using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.ExceptionServices;

namespace MivoRia.Common.Core.IO
{
    /// <summary>
    /// Context for byte key and JSON serialization and deserialization.
    /// </summary>
    public class SerializationContext
    {
        /// <summary>
        /// Path of keys from the root to the current object; created on first IncrementDepth and
        /// kept in step with JsonDepth.
        /// </summary>
        private List<SerializationTrace> _listSerializationTrace;

        /// <summary>
        /// Once 255 errors are stored, further ones are dropped from the list but fatal ones still
        /// throw.
        /// </summary>
        private const int MaxDeserializationErrors = 255;
        /// <summary>
        /// Nesting deeper than 512 levels throws a JsonTooDeep error.
        /// </summary>
        private const int MaxJsonDepth = 512;
        private const int ListSerializationTraceDefaultSize = 32;

        /// <summary>
        /// Templates only: the Create methods copy their settings, so callers never share or mutate
        /// these instances.
        /// </summary>
        private static readonly SerializationContext DefaultSerializationContext = new SerializationContext();

        private static readonly SerializationContext DecouplingSerializationContext = new SerializationContext
        {
            IsDecoupling = true
        };

        /// <summary>
        /// Do the deserialization errors contain a error or fatal?
        /// </summary>
        /// <value>True, if there are errors.</value>
        public bool HasErrors
        {
            get
            {
                var errors = ListDeserializationErrors;
                if(errors == null)
                {
                    return false;
                }
                // Warnings are ignored here; see HasWarnings.
                return errors.Any(d => d.IsError || d.IsFatal);
            }
        }

        /// <summary>
        /// Do the deserialization errors contain at least one warning?
        /// </summary>
        /// <value>True, if there are warnings.</value>
        public bool HasWarnings
        {
            get
            {
                var errors = ListDeserializationErrors;
                if (errors == null)
                {
                    return false;
                }
                return errors.Any(d => d.IsWarning);
            }
        }

        /// <summary>
        /// Puts the deserializer into a mode that collects all errors as they appear.
        /// </summary>
        public bool IsCollectingDeserializationErrors { get; set; }

        /// <summary>
        /// True, if requests are being serialized, to be decoupled (i.e. later deserialized by a
        /// daemon.)
        /// </summary>
        public bool IsDecoupling { get; set; }

        /// <summary>
        /// Should dictionaries be serialized as lists?
        /// </summary>
        public bool WriteDictionariesAsList { get; set; }

        /// <summary>
        /// Keep track of the serialization depth, so we can protect against DoS attacks with deeply nested JSON
        /// </summary>
        public int JsonDepth { get; set; }

        /// <summary>
        /// The serialization errors caused during the lifetime of this particular deserialization.
        /// </summary>
        public List<DeserializationError> ListDeserializationErrors { get; private set; }

        /// <summary>
        /// Class constructor.
        /// </summary>
        public SerializationContext()
        {
        }

        /// <summary>
        /// Copies settings only; the error list, the trace and JsonDepth start empty, so each new
        /// context tracks its own run.
        /// </summary>
        private SerializationContext(SerializationContext other)
        {
            IsDecoupling = other.IsDecoupling;
            WriteDictionariesAsList = other.WriteDictionariesAsList;
            IsCollectingDeserializationErrors = other.IsCollectingDeserializationErrors;
        }

        /// <summary>
        /// Create a default serialization context.
        /// This is the most common and preferred serialization context.
        /// </summary>
        /// <returns>Context for deserialization.</returns>
        public static SerializationContext CreateDefaultContext()
        {
            return new SerializationContext(DefaultSerializationContext);
        }

        /// <summary>
        /// Create a context for creating a request to decouple.
        /// </summary>
        /// <returns>Context for deserialization.</returns>
        public static SerializationContext CreateDecouplingSerializationContext()
        {
            return new SerializationContext(DecouplingSerializationContext);
        }

        /// <summary>
        /// Add a deserialization error to the collection (either key key-based object type structure)
        /// </summary>
        /// <param name="byteKey">Key used to describe the object in serialized form.</param>
        /// <param name="name">Name of the errored.</param>
        /// <param name="error">Class of deserialization error.</param>
        /// <param name="message">Associated message.</param>
        /// <returns>New deserialization error.</returns>
        public DeserializationError AddError(byte byteKey, string name, 
            DeserializationError.DeserializationErrorType error, string message = null)
        {
            // The key is pushed for the moment so the stored trace ends with the failing member,
            // then popped so depth is unchanged.
            IncrementDepth(byteKey, name);
            // The trace is copied to an array because the live list changes as depth moves.
            var deserializationError = new DeserializationError(_listSerializationTrace.ToArray(), error, message);
            // If this throws, DecrementDepth is skipped, so the context keeps one extra depth
            // level after a thrown error.
            AddError(deserializationError);
            DecrementDepth();
            return deserializationError;
        }

        /// <summary>
        /// Add a deserialization error to the collection (either key-key or JSON structure).
        /// </summary>
        /// <param name="jsonKey">Key used to describe the object in serialized form.</param>
        /// <param name="name">Name of the errored.</param>
        /// <param name="error">Class of deserialization error.</param>
        /// <param name="message">Associated message.</param>
        /// <returns>New deserialization error.</returns>
        public DeserializationError AddError(string jsonKey, string name, 
            DeserializationError.DeserializationErrorType error, string message = null)
        {
            IncrementDepth(jsonKey, name);
            var deserializationError = new DeserializationError(_listSerializationTrace.ToArray(), error, message);
            AddError(deserializationError);
            DecrementDepth();
            return deserializationError;
        }

        /// <summary>
        /// Append a deserialization error at the current JSON(s) depth as a key-key error.
        /// </summary>
        /// <param name="error">Error.</param>
        /// <param name="message">Associated message.</param>
        public DeserializationError AddError(DeserializationError.DeserializationErrorType error, string message = null)
        {
            // Optimization.
            // if we're not collecting errors and the error type is merely a warning, we don't need to create a new deserialization error to see what it is 
            // and then throw it away because it is a nonfatal warning                                                                                               
            if (!IsCollectingDeserializationErrors && DeserializationError.IsWarningForErrorType(error))
            {
                return null;
            }

            // The trace list may still be null when no depth was entered, giving an error with a
            // null trace.
            var deserializationError = new DeserializationError(_listSerializationTrace?.ToArray(), error, message);
            AddError(deserializationError);
            return deserializationError;
        }

        /// <summary>
        /// Append a deserialization error at the current JSON(s) depth as a exception capture.
        /// </summary>
        /// <param name="ex">Exception.</param>
        public DeserializationError AddError(Exception ex)
        {
            // Sometimes an exception can end up here when we're trying to
            // throw a SerializationException
            if (ex is SerializationException)
            {
                ExceptionDispatchInfo.Capture(ex).Throw();
            }

            var deserializationError = new DeserializationError(_listSerializationTrace?.ToArray(), ex);
            AddError(deserializationError);
            return deserializationError;
        }

        /// <summary>
        /// Add a deserialization error to the collection (either key-key or JSON structure).
        /// </summary>
        /// <param name="error">New deserialization error.</param>
        public void AddError(DeserializationError error)
        {
            // Storing happens before the throw check, so a fatal error is in the list when
            // collecting and also thrown.
            if (IsCollectingDeserializationErrors)
            {
                if ((ListDeserializationErrors?.Count ?? 0) < MaxDeserializationErrors)
                {
                    if (ListDeserializationErrors == null)
                    {
                        ListDeserializationErrors = new List<DeserializationError>();
                    }
                    ListDeserializationErrors.Add(error);
                }
            }

            // Fatal always throws; plain errors throw only when not collecting; warnings never
            // throw.
            if (error.IsFatal || (!IsCollectingDeserializationErrors && error.IsError))
            {
                throw new SerializationException(error);
            }
        }

        /// <summary>
        /// Was something wrong during the deserialization that means the
        /// record isn't worth processing?
        /// This may not contain all warnings, although it should contain any errors.
        /// </summary>
        /// <returns>True, if there is some error in the deserialization error collection.</returns>
        public bool IsBadDeserializedRecord()
        {
            return ListDeserializationErrors?.Any(d => d.IsError || d.IsFatal) ?? false;
        }

        /// <summary>
        /// Advance the deserialization depth during deserialization of a nested object using the byte key.
        /// </summary>
        /// <param name="byteKey">Key of the next enqueued child.</param>
        /// <param name="name">Name of the class being de-serialized.</param>
        public void IncrementDepth(ushort byteKey, string name)
        {
            // The trace entry is added before the depth check, so the entry that crossed the limit
            // is part of the reported trace.
            if (_listSerializationTrace == null)
            {
                _listSerializationTrace = new List<SerializationTrace>(ListSerializationTraceDefaultSize);
            }
            _listSerializationTrace.Add(new SerializationTrace(byteKey, name));
            // Example: at depth 512 the next call makes 513 and throws.
            if (++JsonDepth > MaxJsonDepth)
            {
                DeserializationError deserializationError;
                var msg = string.Format("The json exceed the maximum allowed depth of {0}.", MaxJsonDepth);
                // When collecting, the full trace is stored and AddError throws for the fatal
                // type, so the throw below is reached only when not collecting.
                if (IsCollectingDeserializationErrors)
                {
                    deserializationError = new DeserializationError(_listSerializationTrace.ToArray(),
                        DeserializationError.DeserializationErrorType.JsonTooDeep, msg);
                    AddError(deserializationError);
                }
                else
                {
                    // Without collection only the entry that crossed the limit is kept as trace.
                    deserializationError = new DeserializationError(new SerializationTrace(byteKey, name),
                        DeserializationError.DeserializationErrorType.JsonTooDeep, msg);
                }
                throw new SerializationException(deserializationError);
            }
        }

        /// <summary>
        /// Advance the deserialization depth during deserialization of a nested object using the JSON key.
        /// </summary>
        /// <param name="jsonKey">Key of the next enqueued child.</param>
        /// <param name="name">Name of the class being de-serialized.</param>
        public void IncrementDepth(string jsonKey, string name)
        {
            if (_listSerializationTrace == null)
            {
                _listSerializationTrace = new List<SerializationTrace>(ListSerializationTraceDefaultSize);
            }
            _listSerializationTrace.Add(new SerializationTrace(jsonKey, name));
            // Same limit as the byte key form: the 513th nested level throws.
            if (++JsonDepth > MaxJsonDepth)
            {
                DeserializationError deserializationError;
                var msg = string.Format("The json exceed the maximum allowed depth of {0}.", MaxJsonDepth);
                if (IsCollectingDeserializationErrors)
                {
                    deserializationError = new DeserializationError(_listSerializationTrace.ToArray(),
                        DeserializationError.DeserializationErrorType.JsonTooDeep,msg);
                    AddError(deserializationError);
                }
                else
                {
                    deserializationError = new DeserializationError(new SerializationTrace(jsonKey, name),
                        DeserializationError.DeserializationErrorType.JsonTooDeep, msg);
                }
                throw new SerializationException(deserializationError);
            }
        }

        /// <summary>
        /// Set the JSON depth back to the parent of the current object.
        /// </summary>
        public void DecrementDepth()
        {
            // On underflow depth is clamped to 0 and the whole trace is cleared so depth and trace
            // stay in step.
            if (--JsonDepth < 0)
            {
                JsonDepth = 0; // Shouldn't ever happen, but just in case
                if (_listSerializationTrace?.Count > 0)
                {
                    _listSerializationTrace.Clear();
                }
            }
            else
            {
                // Pops the entry pushed by the matching IncrementDepth; calls must be balanced.
                if (_listSerializationTrace?.Count > 0)
                {
                    _listSerializationTrace.RemoveAt(_listSerializationTrace.Count - 1);
                }
            }
        }

        /// <summary>
        /// Serialization trace to determine where problems occurred in the deserialization.
        /// </summary>
        public struct SerializationTrace
        {
            /// <summary>
            /// Only one of ByteKey and StringKey is set, depending on which constructor is used.
            /// </summary>
            public ushort? ByteKey { get; set; }
            public string Name { get; set; }
            public string StringKey { get; set; }

            public SerializationTrace(ushort byteKey, string name)
            {
                ByteKey = byteKey;
                Name = name;
                StringKey = null;
            }

            public SerializationTrace(string stringKey, string name)
            {
                ByteKey = null;
                Name = name;
                StringKey = stringKey;
            }

            public override string ToString()
            {
                // Example: ("x", "Foo") gives "Name: Foo, JsonKey: x".
                return $"Name: {Name}{(ByteKey.HasValue ? ", ByteKey: " + ByteKey.Value : string.Empty)}{(StringKey != null ? ", JsonKey: " + StringKey : string.Empty)}";
            }
        }
    }
}
