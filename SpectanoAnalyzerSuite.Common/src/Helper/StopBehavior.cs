/*
 * Holds one stop option: whether changes should be checked.
 */
namespace SpectanoAnalyzerSuite.Common.Helper
{
	public class StopBehavior
	{
		public bool CheckForChanges { get; set; }

		public StopBehavior()
		{
		}

		public StopBehavior(bool checkForChanges)
		{
			CheckForChanges = checkForChanges;
		}
	}
}
