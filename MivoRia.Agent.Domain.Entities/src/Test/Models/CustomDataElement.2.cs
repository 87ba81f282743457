/*
 * Mutable custom test data element whose public properties hold the state and whose explicit
 * ICustomDataElementMutable members forward to them. CustomTestDataElementCompatibilityModel
 * carries the same six fields as plain values.
 */
using System.Text.RegularExpressions;
using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Agent.Domain.Entities.Test.Interfaces;

namespace MivoRia.Agent.Domain.Entities.Test.Models
{
    internal class CustomDataElement :
        ICustomDataElement
      , ICustomDataElementMutable
    {
        public AvailableCustomTestDataFlags DataBitFlags { get; set; }
        /// <summary>
        /// A Regex object here, while the compatibility model keeps DataFormat as a string; it is
        /// null until assigned.
        /// </summary>
        public Regex DataFormat { get; set; }
        public AvailableCustomTestDataType DataType { get; set; }
        public int Id { get; set; }
        /// <summary>
        /// An enumeration here but an int in the compatibility model, where SourceType and DataType
        /// appear as byte.
        /// </summary>
        public AvailableInsightModuleDataType InsightModuleDataType { get; set; }
        public AvailableCustomTestDataSourceType SourceType { get; set; }

        #region ICustomDataElement Explicit Implementation
        /// <summary>
        /// Forwarding keeps a single stored value per field.
        /// </summary>
        AvailableCustomTestDataFlags ICustomDataElementMutable.DataBitFlags { get => this.DataBitFlags; set => this.DataBitFlags = value; }
        Regex ICustomDataElementMutable.DataFormat { get => this.DataFormat; set => this.DataFormat = value; }
        AvailableCustomTestDataType ICustomDataElementMutable.DataType { get => this.DataType; set => this.DataType = value; }
        int ICustomDataElementMutable.Id { get => this.Id; set => this.Id = value; }
        AvailableInsightModuleDataType ICustomDataElementMutable.InsightModuleDataType { get => this.InsightModuleDataType; set => this.InsightModuleDataType = value; }
        AvailableCustomTestDataSourceType ICustomDataElementMutable.SourceType { get => this.SourceType; set => this.SourceType = value; }
        #endregion ICustomDataElement Explicit Implementation
    }
}
