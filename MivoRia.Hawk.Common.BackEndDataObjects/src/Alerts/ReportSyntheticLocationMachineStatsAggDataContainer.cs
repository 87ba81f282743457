#region Using Directives

using System;
using System.Collections.Generic;
using MivoRia.Common.Core.Randomize;
using System.Diagnostics.CodeAnalysis;
using MivoRia.Common.Shared;

#endregion

namespace MivoRia.Hawk.Common.BackEndDataObjects.Alerts
{
    /// <summary>
    /// Class only closes the generic container over ReportSyntheticLocationMachineStatsAggData and
    /// adds typed copy, compare and equality members.
    /// </summary>
    [SuppressMessage("Microsoft.Design", "CA1036")]
    [SuppressMessage("Microsoft.Naming", "CA1704")]
    public class ReportSyntheticLocationMachineStatsAggDataContainer :
        ReportSyntheticLocationMachineStatsAggDataContainer<ReportSyntheticLocationMachineStatsAggData>, IComparable<ReportSyntheticLocationMachineStatsAggDataContainer>, IEquatable<ReportSyntheticLocationMachineStatsAggDataContainer>
    {
        /// <summary>
        /// Parameterless constructor is kept for serializers such as protobuf-net, which create the
        /// object before filling its members.
        /// </summary>
        public ReportSyntheticLocationMachineStatsAggDataContainer()
        {
        }

        [SuppressMessage("Microsoft.Design", "CA1002")]     // CA1002: Do not expose generic lists
        [SuppressMessage("Microsoft.Naming", "CA1704")]
        public ReportSyntheticLocationMachineStatsAggDataContainer(DateTime utcTimestamp,
            DateTime reportDateMaxUtc, DateTime reportDateMinUtc, int countTestsNew, int countTestsModified, int countTestsDeleted, List<ReportSyntheticLocationMachineStatsAggData> listAggData) :
                base(utcTimestamp, reportDateMaxUtc, reportDateMinUtc, countTestsNew, countTestsModified, countTestsDeleted, listAggData)
        {
        }

        public ReportSyntheticLocationMachineStatsAggDataContainer(ReportSyntheticLocationMachineStatsAggDataContainer copyFrom) : base(copyFrom)
        {
        }

        public static new IDictionary<string, RandomizeParameter> GetVersionParameters(byte version,
                IDictionary<string, RandomizeParameter> parameters)
        {
            // Forwards to the generic base so this closed type yields exactly the same randomized
            // parameters for each version; "new" hides the base static, so a call through the
            // generic type name bypasses this one.
            return ReportSyntheticLocationMachineStatsAggDataContainer<ReportSyntheticLocationMachineStatsAggData>.GetVersionParameters(version, parameters);
        }

        #region base class overrides

        /// <summary>Creates a new object that is a copy of the current instance.</summary>
        /// <returns>A new object that is a copy of the current instance.</returns>
        public override object Clone()
        {
            // Uses the copy constructor so the clone keeps this concrete type; cloning through the
            // base would produce the generic container instead.
            return new ReportSyntheticLocationMachineStatsAggDataContainer(this);
        }

        /// <summary>Compares the current object with another object of the same type.</summary>
        /// <returns>A 32-bit signed integer that indicates the relative order of the objects being compared.The return value has the following meanings:
        /// Less than zero  means this instance precedes <paramref name="other" /> in the sort order.
        /// Zero This instance occurs in the same position in the sort order as <paramref name="other" /> .
        /// Greater than zero  This instance follows <paramref name="other" /> in the sort order.
        /// </returns>
        /// <param name="other">An object to compare with this instance.</param>
        public int CompareTo(ReportSyntheticLocationMachineStatsAggDataContainer other)
        {
            // Typed overload only for IComparable of this class; ordering is entirely the base
            // comparison, so changing sort rules belongs in the base.
            return base.CompareTo(other);
        }

        /// <summary>Indicates whether the current object is equal to another object of the same type.</summary>
        /// <returns>true if the current object is equal to the <paramref name="other" /> parameter; otherwise, false.</returns>
        /// <param name="other">An object to compare with this object.</param>
        public bool Equals(ReportSyntheticLocationMachineStatsAggDataContainer other)
        {
            // Typed overload for IEquatable of this class; equality is entirely the base
            // comparison, so two containers are equal exactly when the base says so.
            return base.Equals(other);
        }

        #endregion
    }
}
