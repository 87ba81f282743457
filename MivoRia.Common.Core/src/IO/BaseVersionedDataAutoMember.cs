/*
 * Extends the versioned base with member-driven clearing, cloning, monitoring and randomizing,
 * each handed to a utility class that works on this instance. Binary Write and Read keep the base
 * format of a single version byte unless SerializeUsingProtobuf is overridden to return true. In
 * that case the record is the version byte, then a length-prefixed protobuf body, then an
 * end-of-record marker. ReadProtoBuf calls Clear before reading, so no earlier field values carry
 * into the merged result.
 */
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Interfaces.Core;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;

namespace MivoRia.Common.Core.IO
{
    [Serializable]
    [DataContract]
    public abstract class BaseVersionedDataAutoMember : BaseVersionedData, ICloneable, IMonitorHeaderContentFooter, IMonitorHeaderContentFooterPivoted, IRandomize
    {
        /// <summary>
        /// Returns false here, so Write and Read fall back to the base version-byte format.
        /// </summary>
        public virtual bool SerializeUsingProtobuf
        {
            get
            {
                return false;
            }
        }

        protected BaseVersionedDataAutoMember()
        {
        }
        protected BaseVersionedDataAutoMember(byte version)
            : base(version)
        {
        }
        protected BaseVersionedDataAutoMember(BaseVersionedDataAutoMember copyFrom)
            : base(copyFrom)
        {
            // The base constructor has already copied the version; CopyTo then copies the members
            // onto the new instance.
            copyFrom.CopyTo(this);
        }

        public static IDictionary<string, RandomizeParameter> GetVersionParameters<T>(byte version, IDictionary<string, RandomizeParameter> parameters)
            where T : BaseVersionedData, new()
        {
            // The instance is built only to read the CurrentVersion of T, which the random
            // parameters are limited by.
            var defaultValuesT = new T();
            var verStr = typeof(T).GetCSharpTypeName(true) + ".Version";
            return RandomizeUtility.GetVersionParameters(version, parameters, defaultValuesT.CurrentVersion, verStr);
        }

        public virtual void Clear()
        {
            AutoClearUtility.Clear(this);
        }

        public virtual object Clone()
        {
            var type = GetType();
            // Activator.CreateInstance(Type) needs a public parameterless constructor on the
            // runtime type, or Clone throws.
            var copy = Activator.CreateInstance(type);
            this.CopyTo(copy);
            return copy;
        }

        protected virtual object CopyTo(object copyTo)
        {
            return this.AutoMemberClone(copyTo, true);
        }

        public override string GetMonitorContent(MonitorFormat format)
        {
            return AutoMonitorUtility.GetMonitorContent(this, format);
        }

        public virtual string GetMonitorHeaderPivoted(MonitorFormat format)
        {
            return AutoMonitorUtility.GetMonitorHeaderPivoted(this, format, true, true);
        }

        public virtual string GetMonitorContentPivoted(MonitorFormat format)
        {
            return AutoMonitorUtility.GetMonitorContentPivoted(this, format, true, true);
        }

        public virtual void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            AutoRandomizeUtility.Randomize(this, parameters);
        }

        public override void Write(BinaryWriter writer)
        {
            if (!SerializeUsingProtobuf)
            {
                base.Write(writer);
            }
            else
            {
                WriteProtoBuf(writer, true, true);
            }
        }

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

        public void WriteProtoBuf(BinaryWriter writer, bool writeVersion, bool writeEndOfRecord)
        {
            if (writeVersion)
            {
                base.Write(writer);
            }
            // The length prefix marks where this object's body ends within a stream that holds
            // further data. The flags given here must match those passed to ReadProtoBuf, or the
            // reader goes out of step.
            ProtoBufSerializer.SerializeWithLengthPrefix(writer.BaseStream, this, ProtoBufSerializer.PrefixStyleBase128, false);
            if (writeEndOfRecord)
            {
                BinaryFileUtility.WriteEndOfRecord(writer);
            }
        }

        public void ReadProtoBuf(BinaryReader reader, bool readVersion, bool readEndOfRecord)
        {
            Clear();
            if (readVersion)
            {
                base.Read(reader);
            }
            // The merge adds to the cleared instance and takes the runtime type, so fields
            // declared on derived classes are read as well.
            ProtoBufSerializer.MergeWithLengthPrefix(reader.BaseStream, this, this.GetType(), ProtoBufSerializer.PrefixStyleBase128);
            if (readEndOfRecord)
            {
                BinaryFileUtility.ReadEndOfRecord(reader);
            }
        }
    }
}
