/*
 * Describes one custom test data element: its data type, source type, module data type, bit flags,
 * a format string, an id and a version. It is exposed through a read-only interface and a mutable
 * interface. Every explicit member forwards to the public auto-property of the same name, so
 * writes through the mutable view are what the read-only view returns. No member validates the
 * combination of type, source and format.
 */
using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Agent.Domain.Entities.Hawk.Interfaces;
using System;

namespace MivoRia.Agent.Domain.Entities.Hawk.Models
{
    internal class FeederCustomTestDataElementFlyweight
        : IFeederCustomTestDataElementFlyweight
        , IFeederCustomTestDataElementFlyweightMutable
    {
        /// <summary>
        /// Leaves DataFormat null, Id and Version at 0, and all four enum properties at their zero
        /// values until assigned.
        /// </summary>
        public FeederCustomTestDataElementFlyweight()
        {
        }

        /// <summary>
        /// Stored as one enum value, so several flags combined with a bitwise OR travel together
        /// through both views unchanged.
        /// </summary>
        public AvailableCustomTestDataFlags DataBitFlags { get; set; }
        public string DataFormat { get; set; }
        public AvailableCustomTestDataType DataType { get; set; }
        public int Id { get; set; }
        /// <summary>
        /// Read and written only through this property and its two forwarding members; no other
        /// code in this class depends on its value.
        /// </summary>
        public AvailableInsightModuleDataType InsightModuleDataType { get; set; }
        public AvailableCustomTestDataSourceType SourceType { get; set; }
        public byte Version { get; set; }

        AvailableCustomTestDataFlags IFeederCustomTestDataElementFlyweight.DataBitFlags => DataBitFlags;
        AvailableCustomTestDataFlags IFeederCustomTestDataElementFlyweightMutable.DataBitFlags
        {
            get => DataBitFlags;
            set => DataBitFlags = value;
        }

        string IFeederCustomTestDataElementFlyweight.DataFormat => DataFormat;
        string IFeederCustomTestDataElementFlyweightMutable.DataFormat
        {
            get => DataFormat;
            set => DataFormat = value;
        }

        AvailableCustomTestDataType IFeederCustomTestDataElementFlyweight.DataType => DataType;
        AvailableCustomTestDataType IFeederCustomTestDataElementFlyweightMutable.DataType
        {
            get => DataType;
            set => DataType = value;
        }

        int IFeederCustomTestDataElementFlyweight.Id => Id;
        int IFeederCustomTestDataElementFlyweightMutable.Id
        {
            get => Id;
            set => Id = value;
        }

        AvailableInsightModuleDataType IFeederCustomTestDataElementFlyweight.InsightModuleDataType => InsightModuleDataType;
        AvailableInsightModuleDataType IFeederCustomTestDataElementFlyweightMutable.InsightModuleDataType
        {
            get => InsightModuleDataType;
            set => InsightModuleDataType = value;
        }

        AvailableCustomTestDataSourceType IFeederCustomTestDataElementFlyweight.SourceType => SourceType;
        AvailableCustomTestDataSourceType IFeederCustomTestDataElementFlyweightMutable.SourceType
        {
            get => SourceType;
            set => SourceType = value;
        }

        /// <summary>
        /// Version is a byte, so it holds 0 through 255 through both views.
        /// </summary>
        byte IFeederCustomTestDataElementFlyweight.Version => Version;        
        byte IFeederCustomTestDataElementFlyweightMutable.Version
        {
            get => Version;
            set => Version = value;
        }
    }
}
