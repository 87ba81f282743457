using System;

namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    /// <summary>
    /// Ordinal form of the BitWise enum below, where ordinal n maps to bit 1 &lt;&lt; (n - 1);
    /// TreatAsDataView is ordinal 3 and bit 4. The BitWise options from 8 upward have no ordinal
    /// here.
    /// </summary>
    public enum AvailableLightCustomReportRequestFlags
    {
        /// <summary>
        /// No flags.
        /// </summary>
        None=0,
        /// <summary>
        /// Optimization - exclude the day of week to reduce record set.
        /// </summary>
        ExcludeDayOfWeek=1,

        /// <summary>
        /// Optimization - exclude the hour of day to reduce record set.
        /// </summary>
        ExcludeHourOfDay,

        /// <summary>
        /// Resolve as data view.
        /// </summary>
        TreatAsDataView
    }

    /// <summary>
    /// Flags of advanced request options (e.g. performance improvements).
    /// </summary>
    [Flags]
    public enum AvailableLightCustomReportRequestFlagsBitWise
    {
        /// <summary>
        /// No flags.
        /// </summary>
        None=0,

        /// <summary>
        /// Optimization - exclude the day of week to reduce record set.
        /// </summary>
        ExcludeDayOfWeek=1,

        /// <summary>
        /// Optimization - exclude the hour of day to reduce record set.
        /// </summary>
        ExcludeHourOfDay=2,

        /// <summary>
        /// Resolve as data view.
        /// </summary>
        TreatAsDataView=4,

        /// <summary>
        /// Always apply query to all divisions when conditions are provided.
        /// By default, an inclusive flag is not determined at time of request,
        /// as query processing will only query a division when an account level
        /// id to map it to are found. Before we berate, this can also filter
        /// non-account level queries. For example Node to node queries have
        /// no account level id filters, however an inclusive record will exist
        /// and return data.
        /// </summary>
        ApplyToAllDivisions=8,

        /// <summary>
        /// Disables compression of large results. This would include request
        /// key histograms with large numeric status codes.
        /// </summary>
        PreventCompression=16,

        /// <summary>
        /// Prevents executing of .net addendum query data which is covered by .net query.
        /// </summary>
        PreventAddendumQuery=32,
    }
}
