/*
 * Save options: a CancelEventArgs that starts uncancelled, a copy flag and a menu-open flag.
 */
using System.ComponentModel;

namespace SpectanoAnalyzerSuite.Common.Helper
{
	public class SaveBehavior
	{
		public CancelEventArgs CancelEventArgs { get; set; } = new CancelEventArgs { Cancel = false };
		public bool SaveCopy { get; set; }
		public bool IsMenuOpen { get; set; }
	}
}
