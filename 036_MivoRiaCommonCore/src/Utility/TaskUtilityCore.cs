/*
 * Lets a caller stop awaiting a task once a cancellation token fires, by racing the task against a
 * task that the token's callback cancels.
 */
namespace MivoRia.Common.Core.Utility
{
	using System;
	using System.Threading.Tasks;

	public static class TaskUtilityCore
	{
		#region Used internally

		public static Task WhenCancelledAsync(System.Threading.CancellationToken cancellationToken)
		{
			TaskCompletionSource<object> tcs = new TaskCompletionSource<object>();
			cancellationToken.Register(() => tcs.TrySetCanceled(), useSynchronizationContext: false);
			return tcs.Task;
		}

		/// <summary>
		/// Chaining mechanism: tasks can run either to completion or until cancellation is requested.
		/// recurrent applies: task.RunOrCanelAsync(token).ContinueWith() or task.RunOrCanelAsync(token).RunOrCanelAsync(token)
		/// </summary>
		public static async Task<T> RunOrCancelAsync<T>(this Task<T> task, System.Threading.CancellationToken token)
		{
			if (token.IsCancellationRequested)
				throw new OperationCanceledException();
			TaskCompletionSource<object> tcs = new TaskCompletionSource<object>();
			using (token.Register(() => tcs.TrySetCanceled(), useSynchronizationContext: false))
			{
				Task cancelTask = tcs.Task;
				// WhenAny races the two tasks; if the token wins, the caller gets
				// OperationCanceledException while the original task keeps running.
				Task firstTask = await Task.WhenAny(task, cancelTask);
				if (firstTask == cancelTask)
					throw new OperationCanceledException();
			}
			// The task has already completed here, so Result does not block; a faulted task
			// surfaces as an AggregateException.
			return task.Result;
		}

		#endregion
	}
}
