/*
 * Holds an error code, a list of ITestHarEntry items and a link to another ITestHar, so instances
 * form a chain followed through NextStep.
 */
using MivoRia.Agent.Domain.Entities.Test.Interfaces;
using System.Collections.Generic;
using System.Linq;

namespace MivoRia.Agent.Domain.Entities.Test.Models
{
    internal class TestHar : ITestHar, ITestHarMutable
    {
        #region Implementation of ITestHarMutable


        protected List<ITestHarEntry> EntriesMutable { get; private set; }

        public int ErrorCode { get; set; }

        int ITestHarMutable.ErrorCode
        {
            get => ErrorCode;
            set => ErrorCode = value;
        }

        public IReadOnlyList<ITestHarEntry> Entries
        {
            get => EntriesMutable;
            // Copies the incoming list, so the caller's list stays separate; null stays null. This
            // getter and the mutable getter hand out the internal list, so edits through either
            // change this object.
            set => EntriesMutable = value?.ToList();
        }

        IList<ITestHarEntry> ITestHarMutable.Entries
        {
            get => EntriesMutable;
            // The value must also implement IReadOnlyList, as List and arrays do, before the
            // public setter copies it.
            set => Entries = (IReadOnlyList<ITestHarEntry>)value;
        }

        public ITestHar NextStep { get; set; }

        ITestHar ITestHarMutable.NextStep
        {
            get => NextStep;
            set => NextStep = value;
        }
        #endregion
    }
}
