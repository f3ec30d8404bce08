/*
 * A control with no logic beyond loading its content from XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace SpectanoAnalyzerSuite.GuiComponents.Controls
{
    /// <summary>
    /// Interaction logic for SelectMode.xaml
    /// </summary>
    public partial class SelectMode : UserControl
    {
        public SelectMode()
        {
            InitializeComponent();
        }

    }
}
