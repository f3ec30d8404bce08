/*
 * Builds WPF controls for test cell setting parameters that are described by attributes. Each
 * control is bound to a property path on a caller-supplied binding source. The base-attribute
 * BuildUpControls picks the numerical or textual overload by runtime type. Each overload pairs a
 * description TextBlock with either a read-only TextBlock or an editor: a UnitUpDown for numbers,
 * a TextBox for text. Separate helpers use a DescriptionAttribute to decorate a description. When
 * IsToolTip is set they give it an underlined tooltip; otherwise they add info and warning icons
 * to a grid cell of a container panel.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using SolbeLor.Tools.GUI.Controls;
using SolbeLor.Tools.GUI.Helper;
using SpectanoAnalyzerSuite.TestCells.Common;

namespace SpectanoAnalyzerSuite.GuiComponents.Helper
{
    public static class TestCellSettingsParametersExtensions
    {
        /// <summary>
        /// Returns the description as Item1 and the value control as Item2. Item1 is null when the
        /// attribute has no description text, and the whole result is null for attribute types
        /// other than numerical or textual.
        /// </summary>
        public static Tuple<UIElement, UIElement> BuildUpControls(this TestCellSettingParameterBaseAttribute attribute, string bindingName, object bindingSource)
        {
            if (attribute is TestCellSettingNumericalParameterAttribute attributeNumerical)
            {
                return attributeNumerical.BuildUpControls(bindingName, bindingSource);
            }

            if (attribute is TestCellSettingTextualParameterAttribute attributeTextual)
            {
                return attributeTextual.BuildUpControls(bindingName, bindingSource);
            }

            return null;
        }

        /// <summary>
        /// The editable path is chosen only when IsReadOnly is false, so CreateUnitUpDown's own
        /// read-only guard never returns null here.
        /// </summary>
        public static Tuple<UIElement, UIElement> BuildUpControls(this TestCellSettingNumericalParameterAttribute attribute, string bindingName, object bindingSource)
        {
            var desription = attribute.CreateDescription();
            UIElement content;
            if (attribute.IsReadOnly)
            {
                // The static type here is the numerical attribute, so overload resolution picks
                // the numerical CreateReadOnlyControl, which formats the value with unit and
                // format string.
                content = attribute.CreateReadOnlyControl(bindingName, bindingSource);
            }
            else
            {
                content = attribute.CreateUnitUpDown(bindingName, bindingSource);
            }
            return new Tuple<UIElement, UIElement>(desription, content);
        }

        public static Tuple<UIElement, UIElement> BuildUpControls(this TestCellSettingTextualParameterAttribute attribute, string bindingName, object bindingSource)
        {
            var desription = attribute.CreateDescription();
            UIElement content;
            if (attribute.IsReadOnly)
            {
                // The textual attribute only matches the base-typed CreateReadOnlyControl, so the
                // value is shown through a plain binding with no converter.
                content = attribute.CreateReadOnlyControl(bindingName, bindingSource);
            }
            else            
            {
                content = attribute.CreateTextBox(bindingName, bindingSource);
            }

            return new Tuple<UIElement, UIElement>(desription, content);
        }

        /// <summary>
        /// Acts only when the control is a WPF TextBlock and the attribute is marked as a tooltip;
        /// in every other case the control is left unchanged.
        /// </summary>
        public static void BuildUpToolTipFromDescription(this UIElement control, DescriptionAttribute attribute, object bindingSource, Type toolTipType)
        {
            if (!(control is System.Windows.Controls.TextBlock tb))
            {
                return;
            }

            if (!attribute.IsToolTip)
            {
                return;
            }

            // FindResource throws if the brush key is not found. The underline is applied before
            // the toolTipType check, so a null toolTipType still marks the text, just without a
            // tooltip.
            tb.SetUnderlineColor(tb.FindResource(@"Brushes.OmicronBlue") as System.Windows.Media.Brush);
            var tbBinding = new Binding(attribute.ToolTipBindingPath){Source = bindingSource};

            if (toolTipType == null)
            {
                return; 
            }

            Image image = null;
            System.Windows.Controls.TextBlock textblock = null;
            // A string type binds tooltip text and a DrawingImage type binds a 200-wide image. Any
            // other type leaves both null, so the tooltip shows an empty StackPanel.
            if (toolTipType == typeof(string))
            {
                textblock = new System.Windows.Controls.TextBlock();
                textblock.SetBinding(System.Windows.Controls.TextBlock.TextProperty, tbBinding);
            }
            else if(toolTipType == typeof(System.Windows.Media.DrawingImage))
            {
                image = new Image {Width = 200};
                image.SetBinding(Image.SourceProperty, tbBinding);
            }

            var stackPanel = new StackPanel();
            if (textblock != null)
            {
                stackPanel.Children.Add(textblock);
            }

            if (image != null)
            {
                stackPanel.Children.Add(image);
            }

            var toolTip = new ToolTip {Content = stackPanel};
            tb.ToolTip = toolTip;
        }

        /// <summary>
        /// Wraps a 16-wide icon in a right-aligned Border and adds the border, not the image, to
        /// the container. Grid.SetRow and Grid.SetColumn only take effect when the container is a
        /// Grid.
        /// </summary>
        public static void ApplyInformationIcon(this UIElement control, string textBindingPath, string visibilityBindingPath,string iconSource, object bindingSource, Panel container, (int rowIndex, int columnIndex) cell)
        {
            var image = new Image { Width = 16};
            var border = image.ApplyBorder();
            image.ApplyDisabledStyle();

            var tbBinding = new Binding(textBindingPath) { Source = bindingSource };
            // The bound property is turned into a Visibility, so the icon appears or disappears as
            // that source property changes.
            var visibilityBinding = new Binding(visibilityBindingPath) { Source = bindingSource, Converter = new SolbeLor.Tools.GUI.Helper.BooleanToVisibilityConverter()};
            Grid.SetRow(border, cell.rowIndex);
            Grid.SetColumn(border, cell.columnIndex);
            container.Children.Add(border);
            // SetResourceReference looks the icon up as a dynamic resource by key, so it follows
            // later changes to that resource.
            image.SetResourceReference(Image.SourceProperty, iconSource);
            image.SetBinding(FrameworkElement.ToolTipProperty, tbBinding);
            image.SetBinding(UIElement.VisibilityProperty, visibilityBinding);
        }

        /// <summary>
        /// Returns early for tooltip attributes, which BuildUpToolTipFromDescription handles
        /// instead. Info and warning icons are both placed in the same row and column, and their
        /// visibility bindings decide which one shows.
        /// </summary>
        public static void BuildUpInformationFromDescription(this UIElement control, DescriptionAttribute attribute, object bindingSource, Panel container, int rowIndex, int columnIndex)
        {
            if (attribute.IsToolTip)
            {
                return;
            }

            if (attribute.InfoTextBindingPath != null)
            {
                control.ApplyInformationIcon(attribute.InfoTextBindingPath, attribute.InfoVisibilityBindingPath, "Icons.Colored.Info", bindingSource, container, (rowIndex, columnIndex));
            }

            if (attribute.WarningTextBindingPath != null)
            {
                control.ApplyInformationIcon(attribute.WarningTextBindingPath, attribute.WarningVisibilityBindingPath, "Icons.Colored.Warning", bindingSource, container, (rowIndex, columnIndex));
            }
        }

        /// <summary>
        /// Zero padding and right alignment keep the icon against the right edge of its grid cell.
        /// </summary>
        private static Border ApplyBorder(this Image image)
        {
            var border = new Border
            {
                Child = image,
                Padding = new Thickness(0, 0, 0, 0),
                HorizontalAlignment = HorizontalAlignment.Right
            };
            return border;
        }

        /// <summary>
        /// Returns null for a null or empty Description, so callers must allow a missing
        /// description element. Otherwise every Inline of the description is added to a new
        /// TextBlock in order.
        /// </summary>
        private static System.Windows.Controls.TextBlock CreateDescription(this TestCellSettingParameterBaseAttribute attribute)
        {
            if (attribute.Description != null && attribute.Description.Any())
            {
                var tb = new System.Windows.Controls.TextBlock() { Padding = new Thickness(0) };
                attribute.Description.ToList().ForEach(r=>tb.Inlines.Add(r));
                return tb;
            }
            return null;
        }            

        /// <summary>
        /// Each read-only attribute gets null here. A zero minimum would give an adaptive
        /// resolution of zero, so 1E-18 is used instead. For example, Minimum 0 gives
        /// AdaptiveResolution 1E-18 while Minimum stays 0, and Minimum 0.5 gives 0.5 for both.
        /// </summary>
        private static UnitUpDown CreateUnitUpDown(this TestCellSettingNumericalParameterAttribute attribute, string bindingName, object bindingSource)
        {
            if (attribute.IsReadOnly)
            {
                return null;
            }

            var adaptiveMinimum = attribute.MinimumValue;

            if (adaptiveMinimum.Equals(0))
            {
                adaptiveMinimum = 1E-18;
            }

            var unitUpDownControl = new UnitUpDown
            {                
                Minimum = attribute.MinimumValue,
                Maximum = attribute.MaximumValue,
                AdaptiveResolution = adaptiveMinimum,
                FormatString = attribute.FormatString,
                IncrementAdaptively = true,
                DisplayedUnit = attribute.Unit,
                VerticalAlignment = VerticalAlignment.Center,
                MinWidth = attribute.MinDisplayWidth,
                MaxWidth = attribute.MaxDisplayWidth
            };

            // Two-way, but the source is written only when the control loses focus.
            // NotifyOnValidationError raises Validation.Error events for failed updates.
            var valueBinding = new Binding(bindingName)
            {
                Source = bindingSource,                
                UpdateSourceTrigger = UpdateSourceTrigger.LostFocus,
                Mode = BindingMode.TwoWay,
                NotifyOnValidationError = true
            };

            unitUpDownControl.SetBinding(SolbeLor.Tools.GUI.Controls.UnitUpDown.ValueProperty, valueBinding);
            return unitUpDownControl;
        }
        
        /// <summary>
        /// Takes the base attribute, so any parameter attribute can get a text editor sized by its
        /// display widths.
        /// </summary>
        private static TextBox CreateTextBox(this TestCellSettingParameterBaseAttribute attribute, string bindingName, object bindingSource)
        {
            var control = new TextBox
            {
                MinWidth = attribute.MinDisplayWidth,
                MaxWidth = attribute.MaxDisplayWidth
            };
            // Unlike the numeric editor, each keystroke writes to the source, and errors come from
            // the source's INotifyDataErrorInfo.
            var valueBinding = new Binding(bindingName)
            {
                Source = bindingSource,
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
                Mode = BindingMode.TwoWay,
                ValidatesOnNotifyDataErrors = true,
            };

            control.SetBinding(TextBox.TextProperty, valueBinding);
            return control;
        }

        /// <summary>
        /// The binding uses TextBlock.Text's default one-way mode, so the value is displayed but
        /// never written back.
        /// </summary>
        private static System.Windows.Controls.TextBlock CreateReadOnlyControl(this TestCellSettingParameterBaseAttribute attribute, string bindingName, object bindingSource)
        {
            var control = new System.Windows.Controls.TextBlock
            {
                TextAlignment = TextAlignment.Right,
                Padding = new Thickness(0,5,0,5),
                MinWidth = attribute.MinDisplayWidth,
                MaxWidth = attribute.MaxDisplayWidth,
            };

            var valueBinding = new Binding(bindingName)
            {
                Source = bindingSource,
            };

            control.SetBinding(System.Windows.Controls.TextBlock.TextProperty, valueBinding);
            return control;
        }
        
        private static System.Windows.Controls.TextBlock CreateReadOnlyControl(this TestCellSettingNumericalParameterAttribute attribute, string bindingName, object bindingSource)
        {
            var control = new System.Windows.Controls.TextBlock
            {
                TextAlignment = TextAlignment.Right,
                Padding = new Thickness(0, 5, 0, 5),
                MinWidth = attribute.MinDisplayWidth,
                MaxWidth = attribute.MaxDisplayWidth,
            };

            // The converter builds display text from the value using the attribute's unit, format
            // string and exponential-symbol flag.
            var valueBinding = new Binding(bindingName)
            {
                Source = bindingSource,
                Converter = new DoubleWithUnitStringConverter(attribute.Unit, attribute.FormatString, attribute.ShowExponentialSymbols)
            };

            control.SetBinding(System.Windows.Controls.TextBlock.TextProperty, valueBinding);
            return control;
        }
    }
}
