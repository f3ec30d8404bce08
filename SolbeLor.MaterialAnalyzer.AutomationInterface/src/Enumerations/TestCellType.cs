using System;
using System.Runtime.InteropServices;

namespace SolbeLor.MaterialAnalyzer.AutomationInterface.Enumerations
{
	/// <summary>
	/// Contains possible values for different test cell types
	/// </summary>
	[ComVisible(true)]
	[Guid("413C8655-D96D-413E-8947-580F95714B1A")]
	public enum TestCellType
	{
		/// <summary>The test cell is a BDS 5100 disk electrodes with guard ring</summary>
		DiskElectrodesWithGuardRing,
		/// <summary>The test cell is a BDS 5100 Disk electrodes without guard ring</summary>
		DiskElectrodesWithoutGuardRing,
		/// <summary>The test cell is a cylindrical test cell with guard ring</summary>
		CylindricalElectrodesWithGuardRing,
		/// <summary>The test cell is a cylindrical test cell without guard ring</summary>
		CylindricalElectrodesWithoutGuardRing,
		/// <summary>The test cell is another test cell type</summary>
		OtherTestCell
	}
}
