using MivoRia.Agent.Domain.Entities.Hawk;
using MivoRia.Agent.Domain.Entities.Hawk.Interfaces;

namespace MivoRia.Agent.Domain.Entities.Test.Interfaces;

/// <summary>
///     A type that represents a label key and its values, sourced from <see cref="IFeederLabel" />.
/// </summary>
[SourceEntityMapping(typeof(IFeederLabel))]
public interface ILabel
{
    #region Instance Properties

    /// <summary>
    ///     Gets the label key of the type.
    /// </summary>
    [SourceEntityMapping(typeof(IFeederLabel), PropertyName = nameof(IFeederLabel.LabelKeyName))]
    // ReSharper disable once UnusedMember.Global
    string Name { get; }

    /// <summary>
    /// Flagged ManualImplementation, so the implementing type supplies the conversion of the feed's
    /// Values into this list.
    /// </summary>
    [SourceEntityMapping(typeof(IFeederLabel), PropertyName = nameof(IFeederLabel.Values), ManualImplementation = true)]
    // ReSharper disable once UnusedMember.Global
    IReadOnlyList<String> Values { get; }

    #endregion
}

/// <summary>
/// Writable mirror of ILabel, with no mapping attributes.
/// </summary>
public interface ILabelMutable
{
    /// <summary>
    /// Label key, mapped on the read-only side from LabelKeyName.
    /// </summary>
    string Name { get; set; }
    /// <summary>
    /// Assigning this replaces the whole list, because the type itself is read-only.
    /// </summary>
    IReadOnlyList<String> Values { get; set; }
}
