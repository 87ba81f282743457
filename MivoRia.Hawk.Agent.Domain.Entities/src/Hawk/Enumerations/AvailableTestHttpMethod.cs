namespace MivoRia.Hawk.Agent.Domain.Entities.Hawk.Enumerations
{
    /// <summary>
    /// Values must never repeat in new releases; values which no longer have a purpose must remain unused.
    /// </summary>
    public enum AvailableTestHttpMethod
    {
        /// <summary>
        /// Get is zero, so an unset method means GET.
        /// </summary>
        Get = 0,
        Post = 1,
        Head = 2,
        Delete = 3,
        Options = 4,
        Put = 5,
        Trace = 6
    }
}
