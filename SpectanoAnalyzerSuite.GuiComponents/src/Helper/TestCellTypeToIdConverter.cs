/*
 * Converts between a test cell id (Guid) and the matching plugin key registered in the global
 * TestCellsManager. It can be used directly in XAML because ProvideValue returns the converter
 * itself.
 */
using System;
using System.Linq;
using System.Windows.Data;
using System.Windows.Markup;
using SolbeLor.Tools.PluginManagement.Interfaces;
using SpectanoAnalyzerSuite.Common;
using SpectanoAnalyzerSuite.Common.Plugins.Interfaces;

namespace SpectanoAnalyzerSuite.GuiComponents.Helper
{
    public class TestCellTypeToIdConverter : MarkupExtension, IValueConverter
    {
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }

        #region IValueConverter Members

        /// <summary>
        /// A null or non-Guid value matches no key, and a missing id also yields null.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var cellId = value as Guid?;
            var toSelect = SpectanoApp.Current.GlobalDataManager.Get<Common.DataManagement.TestCellsManager>(true).TestCells.Keys.FirstOrDefault(c => c.Id.Equals(cellId));
            return toSelect;
        }

        /// <summary>
        /// A value that is not an IPlugin, such as a cleared selection, converts back to an empty
        /// Guid.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            IPlugin plugin = value as IPlugin;
            return plugin?.Id ?? default(Guid);
        }
        #endregion
    }
}
