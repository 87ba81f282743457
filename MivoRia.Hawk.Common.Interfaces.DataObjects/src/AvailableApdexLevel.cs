using System;

namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    /// <summary>
    /// Representing percentages relating to the related level of satisfactory-ness of the result of an Apdex request.
    /// </summary>
    public enum AvailableApdexLevel : int
    {
        /// <summary>
        /// This apdex request was classified as resulting in satisfactory behavior.
        /// </summary>
        Satisfied = 0,

        /// <summary>
        /// This apdex request was classified as resulting in tolerable behavior.
        /// </summary>
        Tolerating,

        /// <summary>
        /// This apdex request was classified as resulting in frustrating behavior.
        /// </summary>
        Frustrated,
    }

    /// <summary>
    /// Representing the flags relating to the available levels of satisfactory-ness of the result of an Apdex request.
    /// </summary>
    [Flags]
    public enum AvailableApdexLevelFlags : int
    {
        /// <summary>
        /// This apdex request was not classified in any way.
        /// </summary>
        None = 0,

        /// <summary>
        /// This apdex request was classified as resulting in satisfactory behavior.
        /// </summary>
        Satisfied = 1 << (int)AvailableApdexLevel.Satisfied,

        /// <summary>
        /// This apdex request was classified as resulting in tolerable behavior.
        /// </summary>
        Tolerating = 1 << (int)AvailableApdexLevel.Tolerating,

        /// <summary>
        /// This apdex request was classified as resulting in frustrating behavior.
        /// </summary>
        Frustrated = 1 << (int)AvailableApdexLevel.Frustrated,
    }
}
