/*
 * Carries the data-binding paths a UI uses for a settings property's explanatory text. It holds
 * either an info text path and its visibility path, with optional warning text and visibility
 * paths, or a single tooltip path. TestCellBase reads these attributes by reflection into
 * TestCellParameterDescriptions.
 */
using System;

namespace SpectanoAnalyzerSuite.TestCells.Common
{
    [AttributeUsage(AttributeTargets.Property, Inherited = true, AllowMultiple = false)]
    public class DescriptionAttribute : Attribute
    {
        public string InfoTextBindingPath { get; private set; }
        public string InfoVisibilityBindingPath { get; private set; }
        public string WarningTextBindingPath { get; private set; }
        public string WarningVisibilityBindingPath { get; private set; }
        public bool IsToolTip { get; private set; }
        public string ToolTipBindingPath { get; private set; }

        /// <summary>
        /// In info mode IsToolTip is false and ToolTipBindingPath stays null, and the warning paths
        /// stay null when omitted; the tooltip constructor leaves all four info and warning paths
        /// null.
        /// </summary>
        public DescriptionAttribute(string infoTextBindingPath, string infoVisibilityBindingPath, string warningTextBindingPath = null, string warningVisibilityBindingPath = null)
        {
            IsToolTip = false;
            InfoTextBindingPath = infoTextBindingPath;
            InfoVisibilityBindingPath = infoVisibilityBindingPath;
            WarningTextBindingPath = warningTextBindingPath;
            WarningVisibilityBindingPath = warningVisibilityBindingPath;
        }

        public DescriptionAttribute(string toolTipBindingPath)
        {
            IsToolTip = true;
            ToolTipBindingPath = toolTipBindingPath;
        }
    }
}
