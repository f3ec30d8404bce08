/*
 * Marks a settings property as a read-only entry in the BottomInfo category. It carries optional
 * SubscriptionStrings, HyperLinkPlaceHolder, NavigationUri and NavigationUriShortText values, all
 * stored exactly as passed. The two constructors differ in where labels are looked up and how the
 * short name is bracketed.
 */
using System;

namespace SpectanoAnalyzerSuite.TestCells.Common
{
    [AttributeUsage(AttributeTargets.Property, Inherited = true, AllowMultiple = false)]
    public class TestCellSettingBottomInformationAttribute : TestCellSettingParameterBaseAttribute
    {
        public string SubscriptionStrings { get; }
        
        public string HyperLinkPlaceHolder { get; }

        public string NavigationUri { get; }

        public string NavigationUriShortText { get; }

        /// <summary>
        /// Looks labels up on the given resource type and shows the short name without brackets,
        /// since the enclosure is None.
        /// </summary>
        public TestCellSettingBottomInformationAttribute(Type resourceLocation, string nameKey, string shortNameKey, uint displayPosition, string subscriptionStrings = null, string hyperLinkPlaceHolder = null, string navigationUri = null, string navigationUriShortText = null)
            : base(resourceLocation, nameKey, shortNameKey, displayPosition, true, DisplayCategories.BottomInfo, Enumerations.Enclosures.None)
        {
            SubscriptionStrings = subscriptionStrings;
            HyperLinkPlaceHolder = hyperLinkPlaceHolder;
            NavigationUri = navigationUri;
            NavigationUriShortText = navigationUriShortText;
        }

        /// <summary>
        /// Looks labels up on ControlLabels through the base constructor and encloses the short
        /// name in round brackets.
        /// </summary>
        public TestCellSettingBottomInformationAttribute(string nameKey, string shortNameKey, uint displayPosition, string subscriptionStrings = null, string hyperLinkPlaceHolder = null, string navigationUri = null, string navigationUriShortText = null)
            : base(nameKey, shortNameKey, displayPosition, true, DisplayCategories.BottomInfo, Enumerations.Enclosures.RoundBrackets)
        {
            SubscriptionStrings = subscriptionStrings;
            HyperLinkPlaceHolder = hyperLinkPlaceHolder;
            NavigationUri = navigationUri;
            NavigationUriShortText = navigationUriShortText;
        }
    }
}
