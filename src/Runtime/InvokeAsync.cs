/*
 * Runs an async delegate on the thread pool without awaiting it, and passes any exception it
 * throws to Log.Exception.
 */
namespace Solrarel.Runtime
{
	using System;
	using System.Threading.Tasks;
	using Solrarel.Diagnostics;

	public static class InvokeAsync
	{
		public static void DiscardWithLog(Func<Task> asyncFn)
		{
			Task.Run(async () =>
			{
				try
				{
					await asyncFn();
				}
				catch (Exception e)
				{
					Log.Exception(e);
				}
			});
		}
	}
}
