/*
 * A multi-value converter that reports whether two Guids are equal. It remembers the second Guid
 * so that a reverse conversion can push it back to the first source.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Windows.Data;

namespace SolbeLor.Tools.GUI.Controls.Accordion
{
    [ExcludeFromCodeCoverage]
    public class ExpandedItemConverter : IMultiValueConverter
    {
        private Guid Id { get; set; }

        /// <inheritdoc />
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Stores the second Guid for ConvertBack.
            this.Id = (Guid)values[1];
            // Both values must be Guids or the cast throws.
            return (Guid)values[0] == (Guid)values[1];
        }

        /// <inheritdoc />
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            // The incoming value is ignored. The first source receives the Id stored by the last
            // Convert, and Binding.DoNothing leaves the second source unchanged.
            return new[] { this.Id, Binding.DoNothing };
        }
    }
}
