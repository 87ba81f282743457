namespace MivoRia.Common.Interfaces.Orchestra
{
    using System;

    /// <summary>
    /// The OrchestraExtractor interface.
    /// OrchestraExtractors provide the programming logic necessary to retrieve Dimension and Metric values in an abstracted way,
    /// thus allowing isolation of provider (Script, Constant, etc.) and caller.
    /// This abstraction allows for a more generic implementation of other Orchestra components that need to obtain these values later.
    /// </summary>
    public interface IOrchestraExtractor : IOrchestraExtractorFlyweight
    {
        /// <summary>
        /// Gets or sets action to be called which assists on processing the provided object as intended,
        /// with respect to object type and HelperAction.
        /// </summary>
        Func<IOrchestraExtractor, IOrchestraQueryable, object> HelperAction { get; set; }

        /// <summary>
        /// Gets or sets object to be processed by HelperAction.
        /// </summary>
        object HelperObject { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the extractor is reserved for Orchestra or QueryLanguage use.
        /// </summary>
        bool IsReserved { get; set; }

        /// <summary>
        /// Gets or sets the lookup id.
        /// </summary>
        /// <value>The lookup id.</value>
        int LookupId { get; set; }

        /// <summary>
        /// Gets or sets the lookup id secondary.
        /// </summary>
        /// <value>The lookup id secondary.</value>
        int? LookupIdSecondary { get; set; }

        /// <summary>
        /// Gets or sets the lookup key.
        /// </summary>
        /// <value>The lookup key.</value>
        string LookupKey { get; set; }

        /// <summary>
        /// Gets the unique lookup key.
        /// </summary>
        /// <value>The unique lookup key.</value>
        string UniqueLookupKey { get; }
    }
}
