/*
 * Extends the extractor registry with dimension settings: a default filter type, two sets of flags
 * and an override object. The bool properties and HasFlag read Flags, HasFilterFlag reads
 * FilterFlags, and AssociatedId is simply the base LookupIdSecondary, so setting that one changes
 * what AssociatedId returns. The copy constructor carries the dimension fields over after the base
 * copies its own.
 */
using System;

namespace MivoRia.Common.Interfaces.Orchestra
{
    public class OrchestraDimensionRegistry : OrchestraExtractorRegistry, IOrchestraDimensionRegistry
    {
        public int? AssociatedId
        {
            get { return (LookupIdSecondary); }
        }

        /// <summary>
        /// Each flag property is true when its bit of Flags is set; with Flags = CombineMultiValue
        /// | PageBy, CombineMultiValue and PageBy read true while DisplayAsFullText and
        /// SuppressSummary read false.
        /// </summary>
        public bool CombineMultiValue
        {
            get { return (0 < (Flags & OrchestraDimensionFlags.CombineMultiValue) ); }
        }

        public bool DisplayAsFullText
        {
            get { return (0 < (Flags & OrchestraDimensionFlags.DisplayAsFullText) ); }
        }

        public OrchestraDimensionFilterType DefaultFilterType
        {
            get;
            set;
        }

        public OrchestraDimensionFilterFlags FilterFlags
        {
            get;
            set;
        }

        public OrchestraDimensionFlags Flags
        {
            get;
            set;
        }

        public object FilteredDimensionValueOverride
        {
            get;
            set;
        }

        public bool PageBy
        {
            get { return (0 < (Flags & OrchestraDimensionFlags.PageBy) ); }
        }

        public bool SuppressSummary
        {
            get { return (0 < (Flags & OrchestraDimensionFlags.SuppressSummary) ); }
        }

        /// <summary>
        /// Leaves every property at its type default; only the other constructors default
        /// DefaultFilterType to Numeric.
        /// </summary>
        public OrchestraDimensionRegistry()
        {
        }

        /// <summary>
        /// Name and LookupId come from the enum member through the base constructor.
        /// </summary>
        public OrchestraDimensionRegistry(
            Enum lookup,
            OrchestraDimensionFilterType defaultFilterType = OrchestraDimensionFilterType.Numeric,
            string description = null,
            bool isReserved = false)
            : base(lookup, description, isReserved)
        {
            DefaultFilterType = defaultFilterType;
        }

        public OrchestraDimensionRegistry(
            int lookupId,
            OrchestraDimensionFilterType defaultFilterType = OrchestraDimensionFilterType.Numeric,
            string name = null,
            string description = null,
            bool isReserved = false)
            : base(lookupId, name, description, isReserved)
        {
            DefaultFilterType = defaultFilterType;
        }

        public OrchestraDimensionRegistry(
            string lookupKey,
            OrchestraDimensionFilterType defaultFilterType = OrchestraDimensionFilterType.Numeric,
            string name = null,
            string description = null,
            bool isReserved = false)
            : base(lookupKey, name, description, isReserved)
        {
            DefaultFilterType = defaultFilterType;
        }

        /// <summary>
        /// Copies DefaultFilterType, Flags, FilterFlags and FilteredDimensionValueOverride
        /// beyond the base fields.
        /// </summary>
        public OrchestraDimensionRegistry(OrchestraDimensionRegistry copyFrom)
            : base(copyFrom)
        {
            DefaultFilterType = copyFrom.DefaultFilterType;
            Flags = copyFrom.Flags;
            FilterFlags = copyFrom.FilterFlags;
            // The override is copied by reference, so both registries then refer to the same
            // object.
            FilteredDimensionValueOverride = copyFrom.FilteredDimensionValueOverride;
        }

        /// <summary>
        /// True when any of the passed flags is set, not all of them: HasFlag(PageBy |
        /// SuppressSummary) is true with only PageBy set. HasFilterFlag below works the same way on
        /// FilterFlags.
        /// </summary>
        public bool HasFlag(OrchestraDimensionFlags flagsToCheck)
        {
            return (0 < (Flags & flagsToCheck));
        }

        public bool HasFilterFlag(OrchestraDimensionFilterFlags flagsToCheck)
        {
            return (0 < (FilterFlags & flagsToCheck));
        }
    }
}
