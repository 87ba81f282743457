/*
 * Pairs a label key name with a list of values. The list is exposed as read-only through one
 * interface and as editable through the mutable one, and both views are backed by the same
 * LabelValues property.
 */
namespace MivoRia.Hawk.Agent.Domain.Entities.Hawk.Models
{
    using System.Collections.Generic;

    using Interfaces;

    /// <inheritdoc cref="IFeederLabel" />
    /// <inheritdoc cref="IFeederLabelMutable" />
    /// <seealso cref="IFeederLabel" />
    /// <seealso cref="IFeederLabelMutable" />
    internal class FeederLabel : IFeederLabel, IFeederLabelMutable
    {
    #region Implementation of IFeederLabel

    /// <inheritdoc />
    string IFeederLabel.LabelKeyName => this.LabelKeyName;

    /// <inheritdoc />
    string IFeederLabelMutable.LabelKeyName
        {
            get => this.LabelKeyName;
            set => this.LabelKeyName = value;
        }

        /// <inheritdoc />
        IReadOnlyList<string> IFeederLabel.LabelValues => (IReadOnlyList<string>) this.LabelValues;

        /// <inheritdoc />
        IList<string> IFeederLabelMutable.LabelValues
        {
            get => this.LabelValues;
            set => this.LabelValues = value;
        }
        #endregion Implementation of IFeederLabel

        #region Implementation of IFeederLabel for auto-gen

        public string LabelKeyName { get; set; }

        /// <summary>
        /// The read-only view casts this same list object rather than copying it. The stored list
        /// must therefore also implement IReadOnlyList&lt;string&gt;, as List&lt;string&gt; and
        /// arrays do, or that getter throws InvalidCastException. A null list is returned as null.
        /// </summary>
        public IList<string> LabelValues { get; set; }

        #endregion Implementation of IFeederLabel for auto-gen
        #region Implementation of IFeederLabelMutable for auto-gen
        #endregion Implementation of IFeederLabelMutable for auto-gen
    }
}
