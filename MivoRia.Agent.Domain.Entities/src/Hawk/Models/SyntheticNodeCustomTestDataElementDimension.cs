/*
 * Holds one custom dimension as an int Id paired with a string Value plus a version byte, exposed
 * read-only or writable through two explicit interface views over the same properties.
 */
using MivoRia.Agent.Domain.Entities.Hawk.Interfaces;
using System;

namespace MivoRia.Agent.Domain.Entities.Hawk.Models
{
    internal class SyntheticNodeCustomTestDataElementDimension : ISyntheticNodeCustomTestDataElementDimension, ISyntheticNodeCustomTestDataElementDimensionMutable
    {

        #region Default Constructor

        public SyntheticNodeCustomTestDataElementDimension()
        {
        }


        #endregion


        #region ISyntheticNodeCustomTestDataElementDimension

        /// <summary>
        /// No uniqueness is enforced, so two dimensions in one container's list may carry the same
        /// Id.
        /// </summary>
        public int Id { get; set; }

        public string Value { get; set; }

        /// <summary>
        /// A byte, so 0 to 255, and 0 until set.
        /// </summary>
        public byte Version { get; set; }

        int ISyntheticNodeCustomTestDataElementDimension.Id => Id;

        int ISyntheticNodeCustomTestDataElementDimensionMutable.Id { get => Id; set => Id = value; }

        string ISyntheticNodeCustomTestDataElementDimension.Value => Value;

        string ISyntheticNodeCustomTestDataElementDimensionMutable.Value { get => Value; set => Value = value; }

        byte ISyntheticNodeCustomTestDataElementDimension.Version => Version;

        byte ISyntheticNodeCustomTestDataElementDimensionMutable.Version { get => Version; set => Version = value; }

        #endregion

    }
}
