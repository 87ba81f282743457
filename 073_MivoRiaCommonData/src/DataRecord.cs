/*
 * Holds one row of typed values, as an ordered list of BaseData objects, and passes each read,
 * write or clone request to every value in list order. SetupData (or repeated Add calls) must
 * build the slots first. Both Read overloads only refill values that already exist and never add
 * any, so on an empty record they read nothing. Binary and text input must therefore list the
 * fields in the same count and order as the record.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Common.Data
{
    [Serializable]
    public class DataRecord : IBinaryReaderWriter, ITextReaderWriter, ICloneable
    {
        #region Fields

        /// <summary>
        /// Position is the only link between a value and its field, so the order fixed by SetupData
        /// must match the order in the stream or file.
        /// </summary>
        List<BaseData> _listData;

        #endregion

        #region Properties

        public int Count
        {
            get { return _listData.Count; }
        }

        #endregion

        #region Constructor
        public DataRecord()
        {
            _listData = new List<BaseData>();
        }

        public DataRecord(int capacity)
        {
            _listData = new List<BaseData>(capacity);
        }
        #endregion

        #region Public Methods
        public BaseData this[int index] => _listData[index];

        /// <summary>
        /// Makes a deep copy: each element is cloned through its own Clone, and the new list is
        /// sized to the same count up front.
        /// </summary>
        public object Clone()
        {
            DataRecord item = new DataRecord(_listData.Count);
            int len = _listData.Count;
            int counter = 0;
            BaseData data;
            while (counter < len)
            {
                data = _listData[counter++];
                item.Add((BaseData)data.Clone());
            }
            return item;
        }

        public void Read(BinaryReader reader)
        {
            int len = _listData.Count;
            int counter = 0;
            BaseData data;
            while (counter < len)
            {
                data = _listData[counter++];
                data.ReadBinary(reader);
            }
        }

        /// <summary>
        /// Passes the field's zero-based index and the total count to ReadNextField; the counter is
        /// advanced only after that call.
        /// </summary>
        public void Read(TextFile reader)
        {
            int len = _listData.Count;
            int counter = 0;
            BaseData data;
            while (counter < len)
            {
                data = _listData[counter];
                data.ReadText(reader.ReadNextField(counter++, len));
            }
        }

        public void Write(BinaryWriter writer)
        {
            int len = _listData.Count;
            int counter = 0;
            BaseData data;
            while (counter < len)
            {
                data = _listData[counter++];
                data.WriteBinary(writer);
            }
        }

        public void Write(TextFile writer)
        {
            int len = _listData.Count;
            int counter = 0;
            BaseData data;
            while (counter < len)
            {
                data = _listData[counter];
                // The pre-increment makes the flag true only for the last field: with three fields
                // it is false, false, then true. The third argument is true only for StringData
                // values.
                writer.WriteNextField(data.ToString(), ++counter == len, data is StringData);
	        }
        }

        public void Add(BaseData data)
        {
            _listData.Add(data);
        }

        /// <summary>
        /// Clears any existing values, then adds one cloned data object per field in the
        /// collection's order; the collection itself is not changed.
        /// </summary>
        public void SetupData(DataFieldCollection fields)
        {
            int len = fields.Count;
            int counter = 0;
            DataField field;
            _listData.Clear();
            while (counter < len)
            {
                field = fields[counter++];
                _listData.Add(field.CloneData());
            }
        }

        public void Clear()
        {
            _listData.Clear();
        }
        #endregion
    }
}
