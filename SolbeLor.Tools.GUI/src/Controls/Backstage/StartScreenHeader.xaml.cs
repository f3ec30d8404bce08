/*
 * Splits the assembly title at its first space and shows the first word on the top line and the
 * rest plus the major and minor version on the bottom line.
 */
using System.Linq;
using SolbeLor.Tools.Common.Helper;

namespace SolbeLor.Tools.GUI.Controls.Backstage;

public partial class StartScreenHeader
{
    public StartScreenHeader()
    {
        InitializeComponent();
        var version = CommonExtensions.GetAssemblyVersion();
        var headerParts = CommonExtensions.GetAssemblyTitle().Split([' '], 2);
        textTop.Text = headerParts.First();
        // With title "Alpha Beta Gamma" and version 3.4, the bottom line reads "Beta Gamma 3.04".
        // A title without a space shows the whole title on both lines.
        textBottom.Text = string.Format("{0} {1}.{2:00}", headerParts.Last(), version.Major, version.Minor);
    }
}
