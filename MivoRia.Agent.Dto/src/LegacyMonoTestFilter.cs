using MivoRia.Agent.Dto.Interfaces;
using MivoRia.Agent.Domain.Entities.Hawk;
using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Agent.Domain.Entities.Hawk.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MivoRia.Agent.Dto
{
    /// <summary>
    ///     Provides default implementation of <see cref="ILegacyMonoTestFilter"/>.
    /// </summary>
    internal class LegacyMonoTestFilter : ILegacyMonoTestFilter
    {
        #region API

        /// <summary>
        ///     Returns a <see langword="bool" /> indicating whether or not the given test needs to be transitioned to the mono type.
        /// </summary>
        /// <param name="test">The test to be evaluated.</param>
        /// <remarks>
        ///     Please note that the legacy type categories defined within the <see cref="ILegacyMonoTestFilterPolicy.LegacyMonitorsTable"/> may
        ///     often comprise legacy mono tests that would otherwise be deemed as non-actionable.  In other words, the convention being
        ///     employed within this filter, as well as the <see cref="ISyntheticNodeConfigurationDataEntityMapper" /> mapper, is to allow
        ///     the transitioning of any test with a legacy monitor type to the mono type namespace.
        /// </remarks>
        public bool IsLegacyMonoTest(ISyntheticNodeTest test)
        {
            if (test is null) throw new ArgumentNullException(nameof(test));

            // The prioritizer orders the test's monitor type flags; only the first one decides the
            // outcome.
            var monitorTypePriorities = Prioritizer.GetPrioritizedMonitorTypes(test.MonitorTypeBitFlags);
            // An empty prioritized sequence makes First throw InvalidOperationException before the
            // policy is consulted.
            var primaryMonitorType = ConvertToMonitorType(monitorTypePriorities.First());

            // The script type is passed as is, including null, which matches only when the policy
            // set holds a null entry or is empty.
            return CheckForLegacyTestAgainstPolicy(primaryMonitorType, test.ApiTransactionScriptType);
        }

        #endregion API

        #region Attributes
        #endregion Attributes

        #region Constructors
        /// <summary>
        /// Both dependencies are required; null is rejected here rather than on first use.
        /// </summary>
        public LegacyMonoTestFilter(ILegacyMonoTestFilterPolicy policy, ITestMonitorTypePrioritizerBo prioritizer)
        {
            Policy = policy ?? throw new ArgumentNullException(nameof(policy));
            Prioritizer = prioritizer ?? throw new ArgumentNullException(nameof(prioritizer));
        }
        #endregion Constructors

        #region Properties and indexers
        protected ILegacyMonoTestFilterPolicy Policy { get; }
        protected ITestMonitorTypePrioritizerBo Prioritizer { get; }
        #endregion Properties and indexers

        #region Event handlers
        #endregion Event handlers

        #region Methods

        /// <summary>
        ///     Evaluates the test
        /// </summary>
        protected bool CheckForLegacyTestAgainstPolicy(AvailableMonitorType testPrimaryMonitorType, AvailableApiTransactionScriptType? testApiTransactionScriptType)
        {
            /*
             *  STEPS:
             *  
             *        1.  Use the 'testPrimaryMonitorType' to check if it exists within the inner collection.  If it does, then
             *            proceed to Step 2.  If not, this is an immediate fail.
             * 
             *        2.  Now check if testApiTransactionScriptType exists within the inner collection.  If it does, then a pass.  Otherwise, a fail.
             *            However, if the collection is empty then a pass exists.
             */

            return Policy.LegacyMonitorsTable.TryGetValue(testPrimaryMonitorType, out IReadOnlySet<AvailableApiTransactionScriptType?>? set) &&
                   (set.Count is 0 || set.Contains(testApiTransactionScriptType));
            
        }

        /// <summary>
        ///     <see cref="AvailableMonitorType"/> is a subset of <see cref="AvailableMonitorTypeFlags"/>.  Since we're
        ///     receiving an <see cref="IEnumerable{T}"/> of the <see cref="AvailableMonitorTypeFlags"/>, we need to
        ///     transform each item back to its respective <see cref="AvailableMonitorType"/> for a possible comparison next.
        /// </summary>
        /// <param name="availableMonitorTypeFlags">
        ///     The type <see cref="AvailableMonitorTypeFlags"/> to be converted to <see cref="AvailableMonitorType"/>.
        /// </param>
        protected AvailableMonitorType ConvertToMonitorType(AvailableMonitorTypeFlags availableMonitorTypeFlags)
        {
            // Conversion is by name, so the flag needs a same-named member in
            // AvailableMonitorType. A combined or unnamed flag value gives a null name and Parse
            // throws ArgumentNullException. A name with no counterpart makes Parse throw
            // ArgumentException.
            var enumValueName = Enum.GetName(availableMonitorTypeFlags);
            return Enum.Parse<AvailableMonitorType>(enumValueName);
        }

        #endregion Methods
    }


}
