namespace MivoRia.Common.Core.Utility
{
	using System;
	using System.Threading;
	using System.Threading.Tasks;

	public static class TaskUtility
	{
		/// <summary>
		/// Runs func (given tokenSource's token) on the thread pool and waits up to timeoutMSec for its message.
		/// On timeout the token is cancelled and a timeout message is returned, or TimeoutException thrown when
		/// throwOnTimeout; an exception of func is returned as its message.
		/// </summary>
		public static string TaskWithTimeout(Func<CancellationToken, string> func, int timeoutMSec, CancellationTokenSource tokenSource, bool throwOnTimeout)
		{
			tokenSource = tokenSource ?? new CancellationTokenSource();
			Task<string> task = Task.Run(() => func(tokenSource.Token), tokenSource.Token);
			try
			{
				if (task.Wait(Math.Max(0, timeoutMSec)))
				{
					return task.Result;
				}
			}
			catch (AggregateException e)
			{
				return e.InnerException?.Message ?? e.Message;
			}
			tokenSource.Cancel();
			string message = string.Format("Task did not finish within {0} msec and was cancelled.", timeoutMSec);
			if (throwOnTimeout)
			{
				throw new TimeoutException(message);
			}
			return message;
		}
	}
}
