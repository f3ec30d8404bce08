/*
 * Adds a bindable FormattedText attached property for WPF TextBlocks, because TextBlock.Inlines is
 * not a dependency property. Setting it replaces the target's inlines with the given Inline.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace SpectanoAnalyzerSuite.GuiComponents.Helper
{
    public class TextBlock : DependencyObject
    {
        public static readonly DependencyProperty FormattedTextProperty = DependencyProperty.RegisterAttached(
            "FormattedText",
            typeof(Inline),
            typeof(TextBlock),
            new PropertyMetadata(null, OnFormattedTextChanged));

        public static Inline GetFormattedText(DependencyObject obj)
        {
            return (Inline)obj.GetValue(FormattedTextProperty);
        }

        public static void SetFormattedText(DependencyObject obj, Inline value)
        {
            obj.SetValue(FormattedTextProperty, value);
        }

        /// <summary>
        /// Ignores targets that are not WPF TextBlocks. A null or non-Inline value only clears the
        /// existing inlines; otherwise the new Inline becomes the only content.
        /// </summary>
        private static void OnFormattedTextChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (!(sender is System.Windows.Controls.TextBlock textBlock))
            {
                return;
            }

            if (!(e.NewValue is Inline formattedText))
            {
                textBlock.Inlines.Clear();
            }
            else
            {
                textBlock.Inlines.Clear();
                textBlock.Inlines.Add(formattedText);
            }
        }
    }
}
