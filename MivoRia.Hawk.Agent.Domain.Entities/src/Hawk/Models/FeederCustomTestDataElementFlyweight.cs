/*
 * Describes one element of custom test data, identified by an id: its data type, source type, an
 * insight module data type, bit flags and a format string. Each value sits in a public
 * auto-property. Two interfaces are implemented explicitly over them, one with getters only and
 * one with getters and setters. Because both forward to the same properties, the object holds a
 * single state, and a holder of the read-only view sees any change made through the mutable view
 * or the class.
 */
using MivoRia.Hawk.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Hawk.Agent.Domain.Entities.Hawk.Interfaces;

namespace MivoRia.Hawk.Agent.Domain.Entities.Hawk.Models
{
    internal class FeederCustomTestDataElementFlyweight : IFeederCustomTestDataElementFlyweight, IFeederCustomTestDataElementFlyweightMutable
    {
        AvailableCustomTestDataFlags IFeederCustomTestDataElementFlyweight.DataBitFlags => this.DataBitFlags;
        AvailableCustomTestDataFlags IFeederCustomTestDataElementFlyweightMutable.DataBitFlags { get => this.DataBitFlags; set => this.DataBitFlags = value; }
        /// <summary>
        /// DataFormat is stored as given and may be null or empty; no format is parsed or checked
        /// here.
        /// </summary>
        string IFeederCustomTestDataElementFlyweight.DataFormat => this.DataFormat;
        string IFeederCustomTestDataElementFlyweightMutable.DataFormat { get => this.DataFormat; set => this.DataFormat = value; }
        AvailableCustomTestDataType IFeederCustomTestDataElementFlyweight.DataType => this.DataType;
        AvailableCustomTestDataType IFeederCustomTestDataElementFlyweightMutable.DataType { get => this.DataType; set => this.DataType = value; }
        int IFeederCustomTestDataElementFlyweight.Id => this.Id;
        int IFeederCustomTestDataElementFlyweightMutable.Id { get => this.Id; set => this.Id = value; }
        AvailableInsightModuleDataType IFeederCustomTestDataElementFlyweight.InsightModuleDataType => this.InsightModuleDataType;
        AvailableInsightModuleDataType IFeederCustomTestDataElementFlyweightMutable.InsightModuleDataType { get => this.InsightModuleDataType; set => this.InsightModuleDataType = value; }
        AvailableCustomTestDataSourceType IFeederCustomTestDataElementFlyweight.SourceType => this.SourceType;
        AvailableCustomTestDataSourceType IFeederCustomTestDataElementFlyweightMutable.SourceType { get => this.SourceType; set => this.SourceType = value; }


        /// <summary>
        /// Each enum property holds its zero value until it is set, and DataFormat starts as null.
        /// </summary>
        public AvailableCustomTestDataFlags DataBitFlags { get; set; }
        public string DataFormat { get; set; }
        public AvailableCustomTestDataType DataType { get; set; }
        public int Id { get; set; }
        public AvailableInsightModuleDataType InsightModuleDataType { get; set; }
        public AvailableCustomTestDataSourceType SourceType { get; set; }
    }
}
