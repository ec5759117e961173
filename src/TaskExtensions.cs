namespace Solrarel
{
	using System.Threading.Tasks;

	/// <summary> Extensions to ease the verbosity of interacting with Tasks. </summary>
	public static class TaskExtensions
	{
		/// <summary> Equivalent to `Task.IsCompletedSuccessfully` in .NETCore 3.0+. </summary>
		public static bool GetIsCompletedSuccessfully(this Task t)
		{
			// True only for RanToCompletion; a faulted or cancelled task is also IsCompleted,
			// which is why both are excluded.
			return t.IsCompleted && !t.IsFaulted && !t.IsCanceled;
		}
	}
}
