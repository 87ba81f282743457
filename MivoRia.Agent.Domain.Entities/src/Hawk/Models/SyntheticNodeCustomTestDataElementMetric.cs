/*
 * Holds one custom metric as an int Id paired with a float Value plus a version byte, with the
 * same read-only and writable explicit views as the dimension type.
 */
using MivoRia.Agent.Domain.Entities.Hawk.Interfaces;
using System;

namespace MivoRia.Agent.Domain.Entities.Hawk.Models
{
    internal class SyntheticNodeCustomTestDataElementMetric : ISyntheticNodeCustomTestDataElementMetric, ISyntheticNodeCustomTestDataElementMetricMutable
    {

        #region Default Constructor

        public SyntheticNodeCustomTestDataElementMetric()
        {
        }


        #endregion


        #region ISyntheticNodeCustomTestDataElementMetric

        public int Id { get; set; }

        /// <summary>
        /// Single precision keeps about seven significant digits, so 123456789 is stored as
        /// 123456792; NaN and infinities are accepted since nothing here checks the value.
        /// </summary>
        public float Value { get; set; }

        public byte Version { get; set; }

        int ISyntheticNodeCustomTestDataElementMetric.Id => Id;

        int ISyntheticNodeCustomTestDataElementMetricMutable.Id { get => Id; set => Id = value; }

        float ISyntheticNodeCustomTestDataElementMetric.Value => Value;

        float ISyntheticNodeCustomTestDataElementMetricMutable.Value { get => Value; set => Value = value; }

        byte ISyntheticNodeCustomTestDataElementMetric.Version => Version;

        byte ISyntheticNodeCustomTestDataElementMetricMutable.Version { get => Version; set => Version = value; }

        #endregion

    }
}
