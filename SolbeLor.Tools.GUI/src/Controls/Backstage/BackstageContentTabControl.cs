/*
 * Tab control that always uses a 20/5 margin and looks up its style by resource key.
 */
using System.Windows;
using System.Windows.Controls;

namespace SolbeLor.Tools.GUI.Controls.Backstage;

public class BackstageContentTabControl : TabControl
{
    public BackstageContentTabControl()
    {
        Margin = new Thickness(20, 5, 20, 5);
        SetResourceReference(StyleProperty, "InnerBackstageTabControlStyle");
    }
}
