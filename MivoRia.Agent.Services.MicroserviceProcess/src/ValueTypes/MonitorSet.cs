/*
 * Immutable value describing a named set of synthetic monitors, with structural equality over all
 * seven properties. Equality compares the monitor list element by element and the name ordinally.
 * The hash combines the same properties, so equal sets hash alike. The default value serves as
 * Invalid, and ToString prints a marker for it instead of the fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Agent.Domain.ValueTypes.Tests;

namespace MivoRia.Agent.Services.MicroserviceProcess.ValueTypes
{
    public struct MonitorSet
    {
        public static readonly MonitorSet Invalid;

        public override bool Equals (object obj) => (obj is MonitorSet) && ((MonitorSet) obj == this);

        /// <summary>
        /// The list hash folds from 17 as h*31 plus each element's hash, unchecked so overflow
        /// wraps. For two elements with hashes a and b it is (17*31+a)*31+b, which is then XORed
        /// with the other properties' hashes.
        /// </summary>
        public override int GetHashCode () => ChangeDate.GetHashCode() ^ Flags.GetHashCode() ^ IsActive.GetHashCode() ^ JobsPerCore.GetHashCode() ^
                                              ((MonitorsList == null) ? 0 : MonitorsList.Aggregate (17, (h, s) => unchecked (h * 31 + ((s == null) ? 0 : s.GetHashCode())))) ^
                                              ((Name == null) ? 0 : Name.GetHashCode()) ^ SetId.GetHashCode();

        public override string ToString() => ((this != Invalid) ? $"{{ChangeDate={ChangeDate.ToString ("o")}, Flags={Flags}, SetId={SetId}, " +
                                                                  $"IsActive={IsActive}, JobsPerCore={JobsPerCore}, MonitorsList=[{string.Join (",", MonitorsList.ToArray ())}], " +
                                                                  $"Name=\"{Name}\"}}" : InvalidString);

        public static bool operator == (MonitorSet lhs, MonitorSet rhs)
        {
            // Two null lists count as equal, but a null list never equals a non-null one, not even
            // an empty one. So Invalid, whose list is null, never equals a set built by the
            // constructor.
            return ((lhs.ChangeDate == rhs.ChangeDate) && (lhs.Flags == rhs.Flags) && (lhs.IsActive == rhs.IsActive) &&
                    (lhs.JobsPerCore == rhs.JobsPerCore) &&
                    ((lhs.MonitorsList == null && rhs.MonitorsList == null) ||
                     (rhs.MonitorsList != null && lhs.MonitorsList?.SequenceEqual (rhs.MonitorsList) == true)) && string.Equals(lhs.Name, rhs.Name, StringComparison.Ordinal) &&
                    (lhs.SetId == rhs.SetId));
        }

        public static bool operator != (MonitorSet lhs, MonitorSet rhs) => !(lhs == rhs);

        public MonitorSet (DateTime changeDate, AvailableSyntheticMonitorSetFlags flags, bool isActive, sbyte jobsPerCore,
                           IReadOnlyList<string> monitorsList,
                           string name, MonitorSetId setId)
        {
            // Enum.IsDefined accepts only values that are named members, so an OR of flags that
            // has no member of its own is rejected.
            if (!Enum.IsDefined (typeof (AvailableSyntheticMonitorSetFlags), flags))
                throw new ArgumentException ("Must be a valid AvailableSyntheticMonitorSetFlags enum value", nameof (flags));

            // A null list is rejected, but an empty list is accepted; name and jobsPerCore are
            // stored without checks.
            if (monitorsList == null)
                throw new ArgumentNullException (nameof (monitorsList));

            if (setId == MonitorSetId.Invalid)
                throw new ArgumentException ("Must be a valid monitor set id object.", nameof (setId));

            ChangeDate = changeDate;
            Flags      = flags;
            IsActive   = isActive;
            JobsPerCore = jobsPerCore;
            MonitorsList = monitorsList;
            Name       = name;
            SetId      = setId;
        }

        public DateTime ChangeDate { get; }

        public AvailableSyntheticMonitorSetFlags Flags { get; }

        public bool IsActive { get; }

        public sbyte JobsPerCore { get; }

        public IReadOnlyList<string> MonitorsList { get; }

        public string Name { get; }

        public MonitorSetId SetId { get; }

        private static readonly string InvalidString = "<MonitorSet.Invalid>";
    }
}
