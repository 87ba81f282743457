/*
 * Declares the contract for report records: binary key reading and writing, comparison, cloning
 * and reset, plus an aggregate variant that folds another record into itself.
 */
using MivoRia.Common.Interfaces.Core;
using System;
using System.IO;

namespace MivoRia.Common.Interfaces.Orchestra
{
    public interface IOrchestraReportData : IBinaryReaderWriter, IComparable, IOrchestraQueryable, ICloneable
    {
        Object KeyObject { get; set; }
        Object KeyObjectForMerging { get; }

        void ReadKey(BinaryReader r);
        void Reset();
        void WriteKey(BinaryWriter w);
    }

    public interface IOrchestraReportDataAggregate : IOrchestraReportData, IOrchestraQueryable
    {
        /// <summary>
        /// Takes the base record type, so any report record can be folded in.
        /// </summary>
        void Aggregate(IOrchestraReportData record);
    }
}
