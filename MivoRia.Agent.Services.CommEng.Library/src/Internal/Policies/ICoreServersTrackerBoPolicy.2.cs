using MivoRia.Agent.Domain.ValueTypes.Time;

namespace MivoRia.Agent.Services.CommEng.Library.Internal.Policies
{
    /// <summary>
    /// Provides policy settings for an <see cref="ICoreServersTracker"/> object.
    /// </summary>
    internal interface ICoreServersTrackerBoPolicy
    {
        /// <summary>
        /// Gets the maximum failures allowed during <see cref="FailureTimeThreshold"/> before the tracker will consider core servers to be 'down'/'unavailable.'
        /// </summary>
        int FailureCountThreshold { get; }

        /// <summary>
        /// Gets the duration in seconds that the tracker will wait after receiving the '<see cref="FailureCountThreshold"/> + 1' failures before it considers core servers to be 'down'/'unavailable.'
        /// </summary>
        Seconds FailureTimeThreshold { get; }

        /// <summary>
        /// Gets the minimum or greater amount of successful requests required during <see cref="SuccessTimeThreshold"/> before the tracker will consider a core server to be 'up'/'available' (even though there was a likely indication that current failures are still occurring).
        /// </summary>
        int SuccessCountThreshold { get; }

        /// <summary>
        /// Gets the duration in seconds that the tracker will wait before it will consider core servers to be 'up'/'available.' The tracker will fire a 'Available' event before this threshold is met, if <see cref="SuccessCountThreshold"/> amount of successful requests has been met even though failures may still be occurring.
        /// </summary>
        Seconds SuccessTimeThreshold { get; }
    }
}
