/*
 * A named label with a list of string values, readable through ILabel and writable through
 * ILabelMutable.
 */
using MivoRia.Agent.Domain.Entities.Test.Interfaces;
using System.Collections.Generic;

namespace MivoRia.Agent.Domain.Entities.Test.Models
{
    internal class Label : ILabel, ILabelMutable
    {
        public string Name { get; set; }

        /// <summary>
        /// Stores the caller's list reference without copying it.
        /// </summary>
        public IReadOnlyList<string> Values { get; set; }

        #region Implementation of ILabelMutable

        string ILabelMutable.Name
        {
            get => Name;
            set => Name = value;
        }

        IReadOnlyList<string> ILabelMutable.Values
        {
            get => Values;
            set => Values = value;
        }
        #endregion
    }
}
