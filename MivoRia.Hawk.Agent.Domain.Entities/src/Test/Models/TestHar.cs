/*
 * Stores an error code, a list of entries and a link to a following ITestHar. It exposes a
 * read-only view and a mutable view over the same backing list.
 */
#region Usings

using System.Collections.Generic;
using System.Linq;
using MivoRia.Hawk.Agent.Domain.Entities.Test.Interfaces;

#endregion

namespace MivoRia.Hawk.Agent.Domain.Entities.Test.Models
{
    internal class TestHar : ITestHarMutable
    {
        /// <summary>
        /// Null until Entries is first set; after that, both getters return this one list.
        /// </summary>
        protected List<ITestHarEntry> EntriesMutable { get; private set; }

        #region ITestHarMutable Members

        int ITestHarMutable.ErrorCode
        {
            get => ErrorCode;
            set => ErrorCode = value;
        }

        IList<ITestHarEntry> ITestHarMutable.Entries
        {
            get => EntriesMutable;
            // Copies the passed list through the public setter, so later changes to the caller's
            // list are not seen here; a null value throws from ToList.
            set => Entries = value.ToList();
        }

        ITestHar ITestHarMutable.NextStep
        {
            get => NextStep;
            set => NextStep = value;
        }

        public int ErrorCode { get; set; }

        public IReadOnlyList<ITestHarEntry> Entries
        {
            get => EntriesMutable;
            set => EntriesMutable = value.ToList();
        }

        public ITestHar NextStep { get; set; }

        #endregion
    }
}
