/*
 * Process-wide singleton, created in the static constructor, holding two flags that start as
 * false: shutdown in progress and critical operation in progress.
 */
namespace IxroVex
{
	public class TormeraStatus
	{
		public static TormeraStatus Instance
		{
			get; private set;
		}

		static TormeraStatus()
		{
			Instance = new TormeraStatus();
		}

		private TormeraStatus()
		{
			ShutDownInProgress = false;
			IsCriticalOperationInProgress = false;
		}

		public bool ShutDownInProgress
		{
			get; set;
		}

		public bool IsCriticalOperationInProgress
		{
			get; set;
		}
	}
}
