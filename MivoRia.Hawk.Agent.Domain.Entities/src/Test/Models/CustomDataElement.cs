/*
 * Describes one custom data element: its id, data type, source type, flag bits, insight module
 * data type and a Regex for its format. Public auto-properties hold the values. Each explicit
 * ICustomDataElementMutable member reads and writes the property of the same name, so assigning
 * through the interface changes what the class reports.
 */
using MivoRia.Hawk.Agent.Domain.Entities.Test.Interfaces;
using MivoRia.Hawk.Agent.Domain.Entities.Hawk.Enumerations;
using System.Text.RegularExpressions;

namespace MivoRia.Hawk.Agent.Domain.Entities.Test.Models
{
    /// <summary>
    /// No constructor sets any value. DataFormat starts as null, and DataBitFlags, DataType,
    /// InsightModuleDataType and SourceType start at their enums' zero values.
    /// </summary>
    internal class CustomDataElement : ICustomDataElement, ICustomDataElementMutable
    {

        /// <summary>
        /// size=0x4
        /// type=int
        /// offset=0x10
        /// </summary>
        #region Public Properties
        public AvailableCustomTestDataFlags DataBitFlags { get; set; }

        /// <summary>
        /// size=0x4
        /// type=int
        /// offset=0x1c
        /// </summary>
        public Regex DataFormat { get; set; }

        /// <summary>
        /// size=0x4
        /// type=int
        /// offset=0x14
        /// </summary>
        public AvailableCustomTestDataType DataType { get; set; }

        /// <summary>
        /// size=0x4
        /// type=int
        /// offset=0x0
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// size=0x4
        /// type=AvailableInsightModuleDataTypeId|int
        /// offset=0x08
        /// </summary>
        public AvailableInsightModuleDataType InsightModuleDataType { get; set; }

        /// <summary>
        /// size=0x4
        /// type=int
        /// offset=0x18
        /// </summary>
        public AvailableCustomTestDataSourceType SourceType { get; set; }

        #endregion Public Properties
        #region Explicit Interface Properties

        /// <summary>
        /// A combination of flags is stored as one enum value, and no bits are checked or masked on
        /// assignment.
        /// </summary>
        AvailableCustomTestDataFlags ICustomDataElementMutable.DataBitFlags
        {
            get { return DataBitFlags; }
            set { DataBitFlags = value; }
        }

        /// <summary>
        /// The property holds a constructed Regex object rather than pattern text. An invalid
        /// pattern therefore throws when the Regex is built, before it can reach this property.
        /// Null is stored as it is.
        /// </summary>
        Regex ICustomDataElementMutable.DataFormat
        {
            get { return DataFormat; }
            set { DataFormat = value; }
        }

        AvailableCustomTestDataType ICustomDataElementMutable.DataType
        {
            get { return DataType; }
            set { DataType = value; }
        }

        int ICustomDataElementMutable.Id
        {
            get { return Id; }
            set { Id = value; }
        }

        /// <summary>
        /// It is enum-typed like its neighbours and keeps the enum's zero value until set.
        /// </summary>
        AvailableInsightModuleDataType ICustomDataElementMutable.InsightModuleDataType
        {
            get { return InsightModuleDataType; }
            set { InsightModuleDataType = value; }
        }

        AvailableCustomTestDataSourceType ICustomDataElementMutable.SourceType
        {
            get { return SourceType; }
            set { SourceType = value; }
        }

        #endregion Explicit Interface Properties
    }
}
