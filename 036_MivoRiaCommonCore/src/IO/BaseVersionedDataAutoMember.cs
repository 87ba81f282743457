/*
 * Adds automatic member handling to the versioned base: clearing, cloning, copying, monitor output
 * and randomizing are each handed to a utility that receives this instance. Binary Read and Write
 * pick between the base path, which moves only the version byte, and a protobuf path chosen by the
 * virtual SerializeUsingProtobuf. The protobuf path writes the version byte, then a
 * length-prefixed protobuf payload on the writer's underlying stream, then an end-of-record
 * marker. Reading clears the instance first, reads the version and merges the payload into it, so
 * both sides must agree on the flags and the field number.
 */
using System;
using System.Collections.Generic;
using System.IO;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Common.Core.IO
{
    /// <summary>
    /// BaseVersionedDataAutoMember.
    /// </summary>
    [Serializable]
    [System.Runtime.Serialization.DataContract]
    public abstract class BaseVersionedDataAutoMember : BaseVersionedData, ICloneable, IMonitorHeaderContentFooterPivoted, IRandomize
    {
        /// <summary>
        /// Gets SerializeUsingProtobuf.
        /// </summary>
        public virtual bool SerializeUsingProtobuf => false;

        /// <summary>
        /// Initializes a new instance of the <see cref="BaseVersionedDataAutoMember"/> class.
        /// </summary>
        protected BaseVersionedDataAutoMember()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="BaseVersionedDataAutoMember"/> class.
        /// </summary>
        protected BaseVersionedDataAutoMember(byte version)
            : base(version)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="BaseVersionedDataAutoMember"/> class.
        /// </summary>
        protected BaseVersionedDataAutoMember(BaseVersionedDataAutoMember copyFrom)
            : base(copyFrom)
        {
            // The base constructor has already copied the version, and then CopyTo fills this
            // instance's members from the source.
            copyFrom.CopyTo(this);
        }

        /// <summary>
        /// GetVersionParameters.
        /// </summary>
        public static IDictionary<string, RandomizeParameter> GetVersionParameters<T>(byte version, IDictionary<string, RandomizeParameter> parameters)
            where T : BaseVersionedData, new()
        {
            // CurrentVersion is an instance property, so a throwaway T built through the new()
            // constraint is needed to learn its current version.
            var instance = new T();
            var typeName = ObjectUtility.GetCSharpTypeName(typeof(T), true);

            // The parameter key is the C# type name followed by ".Version", so randomize settings
            // target each type's version on its own.
            return RandomizeUtility.GetVersionParameters(version, parameters, instance.CurrentVersion, typeName + ".Version");
        }

        /// <summary>
        /// Reset this instance.
        /// </summary>
        public virtual void Clear()
        {
            AutoClearUtility.Clear(this);
        }

        /// <summary>
        /// Creates a copy of this object.
        /// </summary>
        /// <returns>
        /// Copy of this object.
        /// </returns>
        public virtual object Clone()
        {
            var type = GetType();
            // Activator.CreateInstance(Type) needs a public parameterless constructor on the
            // runtime type; without one it throws instead of returning a clone.
            var result = Activator.CreateInstance(type);

            CopyTo(result);

            return result;
        }

        /// <summary>
        /// CopyTo.
        /// </summary>
        protected virtual object CopyTo(object copyTo)
        {
            // Derived classes can override this to copy members that the automatic clone does not
            // cover.
            return ObjectUtility.AutoMemberClone(this, copyTo, true);
        }

        #region Monitor

        /// <summary>
        /// GetMonitorContent.
        /// </summary>
        public override string GetMonitorContent(MonitorFormat format)
        {
            return AutoMonitorUtility.GetMonitorContent(this, format);
        }

        /// <summary>
        /// GetMonitorHeaderPivoted.
        /// </summary>
        public virtual string GetMonitorHeaderPivoted(MonitorFormat format)
        {
            return AutoMonitorUtility.GetMonitorHeaderPivoted(this, format, true, true);
        }

        /// <summary>
        /// GetMonitorContentPivoted.
        /// </summary>
        public virtual string GetMonitorContentPivoted(MonitorFormat format)
        {
            return AutoMonitorUtility.GetMonitorContentPivoted(this, format, true, true);
        }

        #endregion

        /// <summary>
        /// Randomize.
        /// </summary>
        public virtual void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            AutoRandomizeUtility.Randomize(this, parameters);
        }

        #region Binary

        /// <summary>
        /// Write.
        /// </summary>
        public override void Write(BinaryWriter writer)
        {
            // Calling base here, and in ReadProtoBuf and WriteProtoBuf, reaches BaseVersionedData
            // rather than these overrides, which would otherwise loop back into the protobuf path.
            if (!SerializeUsingProtobuf)
            {
                base.Write(writer);
            }
            else
            {
                // Both flags are true so that the output matches what Read expects when it calls
                // ReadProtoBuf(reader, true, true).
                WriteProtoBuf(writer, true, true);
            }
        }

        /// <summary>
        /// Read.
        /// </summary>
        public override void Read(BinaryReader reader)
        {
            if (!SerializeUsingProtobuf)
            {
                base.Read(reader);
            }
            else
            {
                ReadProtoBuf(reader, true, true);
            }
        }

        /// <summary>
        /// WriteProtoBuf.
        /// </summary>
        public void WriteProtoBuf(BinaryWriter writer, bool writeVersion, bool writeEndOfRecord)
        {
            if (writeVersion)
            {
                base.Write(writer);
            }

            var stream = writer.BaseStream;

            // The payload goes straight to the underlying stream after the version byte, and its
            // length prefix lets the reader find where it ends.
            ProtoBufSerializer.SerializeWithLengthPrefix(stream, this, 1, false);

            if (writeEndOfRecord)
            {
                BinaryFileUtility.WriteEndOfRecord(writer);
            }
        }

        /// <summary>
        /// ReadProtoBuf.
        /// </summary>
        public void ReadProtoBuf(BinaryReader reader, bool readVersion, bool readEndOfRecord)
        {
            // The merge adds to existing state, so without the reset, members missing from the
            // payload would keep the values they had before the read.
            Clear();

            if (readVersion)
            {
                base.Read(reader);
            }

            var stream = reader.BaseStream;

            // GetType() supplies the runtime type, so the payload is read as the derived type's
            // members and not only this base class's.
            ProtoBufSerializer.MergeWithLengthPrefix(stream, this, GetType(), 1);

            if (readEndOfRecord)
            {
                // Must mirror WriteProtoBuf's writeEndOfRecord flag, or the reader and the stream
                // fall out of step.
                BinaryFileUtility.ReadEndOfRecord(reader);
            }
        }

        #endregion
    }
}
