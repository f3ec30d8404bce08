/*
 * Converts a string into a Span of inlines for display, for example through the FormattedText
 * attached property. Words that exactly match one of the pipe-separated subscription strings are
 * rendered by ToSubscriptText. A word equal to the configured placeholder becomes a hyperlink to
 * NavigationUri, and all other words become plain runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Markup;
using SpectanoAnalyzerSuite.Common.Extensions;
using SpectanoAnalyzerSuite.ResourceLibrary;

namespace SpectanoAnalyzerSuite.GuiComponents.Helper
{
    public class TextToRunConverter : MarkupExtension, IValueConverter
    {
        /// <summary>
        /// Splits on '|', so "a|b" gives ["a", "b"]; a null argument fails at the Split call.
        /// </summary>
        public TextToRunConverter(string subscriptionStrings)
        {
            SubscriptionStrings = subscriptionStrings.Split(new[] {'|'});
        }

        public TextToRunConverter(string subscriptionStrings, string hyperLinkPlaceHolder, string navigationUri, string navigationUriShortText) : this(subscriptionStrings)
        {
            HyperLinkPlaceHolder = hyperLinkPlaceHolder;
            NavigationUri = navigationUri;
            NavigationUriShortText = navigationUriShortText;
        }

        public string[] SubscriptionStrings { get; }
        public string HyperLinkPlaceHolder { get; }
        public string NavigationUri { get; }
        public string NavigationUriShortText { get; }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var runs = new List<Inline>();

            // Null and non-string values throw instead of producing an empty span.
            if (!(value is string stringValue))
            {
                throw new ArgumentException($"{nameof(value)} {ErrorMessages.IsNotOfType} {typeof(string)}");           
            }

            // Runs of spaces collapse, so the original spacing is lost. Words are rejoined with
            // single spaces through the prefix below.
            var words = stringValue.Split(new[]{' '}, StringSplitOptions.RemoveEmptyEntries).ToList();

            // The prefix is empty before the first word and one space afterwards. So "x  y" yields
            // the runs "x" and " y".
            var prefix = string.Empty;
            words.ForEach(w =>
            {
                // Placeholder matching only happens when a placeholder is configured. The pending
                // space is emitted as its own run because the hyperlink cannot carry it.
                if (!string.IsNullOrEmpty(HyperLinkPlaceHolder) && w.Trim().Equals(HyperLinkPlaceHolder))
                {
                    if (!string.IsNullOrEmpty(prefix))
                    {
                        runs.Add(new Run{Text = prefix});                    
                    }
                    var hyperlink = StringExtensions.ToHyperLink(NavigationUri, NavigationUriShortText, true);
                    runs.Add(hyperlink);                
                }
                else
                {
                    // The match is exact and case-sensitive. The prefix is passed through so
                    // ToSubscriptText can place the separating space.
                    var workingSubstring = SubscriptionStrings.FirstOrDefault(t => t.Equals(w)); 
                    if (!string.IsNullOrEmpty(workingSubstring))
                    {                            
                        runs.AddRange(workingSubstring.ToSubscriptText(prefix));                        
                    }
                    else
                    {
                        runs.Add(new Run { Text = prefix + w });
                    }
                }

                prefix = " ";
            });

            var span = new Span();

            span.Inlines.AddRange(runs);

            return span;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }
    }
}
