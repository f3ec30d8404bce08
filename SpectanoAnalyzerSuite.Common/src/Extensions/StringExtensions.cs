using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Documents;
using SpectanoAnalyzerSuite.ResourceLibrary;
using Run = System.Windows.Documents.Run;

namespace SpectanoAnalyzerSuite.Common.Extensions
{
    /// <summary>
    /// String helpers for file cleanup, axis captions, units, shortened names and hyperlinks.
    /// </summary>
    public static class StringExtensions
    {
        /// <summary>
        /// Deletes the matching files directly in the folder, not in subfolders. A null or empty
        /// path counts as success; any exception, such as a missing folder or a locked file,
        /// returns false and may leave some files already deleted.
        /// </summary>
        public static bool ClearFiles(this string path, string extension = "*")
        {
            try
            {
                if (string.IsNullOrEmpty(path))
                    return true;
                DirectoryInfo dInfo = new DirectoryInfo(path);
                dInfo.GetFiles().Where(f => CompareExtension(f.Extension, extension)).ToList()
                    .ForEach(f => { f.Delete(); });
                return true;
            }
            catch
            {
                return false;
            }
        }

        private static bool CompareExtension(string extension, string extensionToBeCompared)
        {
            if (extensionToBeCompared == "*")
                return true;
            // Compared against FileInfo.Extension, which includes the leading dot and is
            // case-sensitive here, so pass ".txt", not "txt".
            return extension == extensionToBeCompared;
        }

        /// <summary>
        /// Adds the "zoom in" and "zoom out" caption to WPF Forms
        /// </summary>
        public static string MarkAsZoomed(this string text)
        {
            return ControlLabels.ChartZoomRewind + " " + text + " " + ControlLabels.ChartZoomFastForward;
        }

        public static string MarkAsLeftAxis(this string text)
        {
            return ControlLabels.LeftAxisMarker + " " + text;
        }

        public static string MarkAsRightAxis(this string text)
        {
            return ControlLabels.RightAxisMarker + " " + text;
        }

        public static string[] MarkAsAxis(this string[] axesText, bool isAxisText)
        {
            List<string> axesTextList = axesText.ToList();
            if (isAxisText)
            {
                // Only the first two entries get axis markers; empty entries stay unmarked so no
                // lone marker is shown.
                if (axesText.Length >= 1 && !string.IsNullOrEmpty(axesText[0]))
                    axesTextList[0] = axesTextList[0].MarkAsLeftAxis();
                if (axesText.Length >= 2 && !string.IsNullOrEmpty(axesText[1]))
                    axesTextList[1] = axesTextList[1].MarkAsRightAxis();
            }

            return axesTextList.ToArray();
        }

        /// <summary>
        /// Converts a string with a digit at the end to WPF runs with the last digit subscripted
        /// </summary>
        /// <returns>e.g. R12 will be returned as the runs "R1" and a subscripted "2"</returns>
        public static Run[] ToSubscriptText(this string text, string textPrefix)
        {
            List<Run> texts = new List<Run>();

            // Text without a trailing digit yields an empty array; an empty string throws because
            // Substring starts at -1.
            if (int.TryParse(text.Substring(text.Length - 1), out int sub))
            {
                string normalText = text.Substring(0, text.Length - 1);
                texts.Add(new Run($"{textPrefix}{normalText}"));
                texts.Add(new Run() { Text = $"{sub}", Typography = { Variants = System.Windows.FontVariants.Subscript } });
            }

            return texts.ToArray();
        }

        /// <summary>
        /// Adds the unit to string in Format: "String [unit]" or returns the string directly if the unit is empty or whitespace
        /// </summary>
        /// <param name="name">The Name to be parsed</param>
        /// <param name="unit">The unit to add at the string</param>
        /// <returns>A description (e.g. name of channel) in the formfat of: "String [unit]" or "String" for empty units</returns>
        public static string AddUnit(this string name, string unit)
        {
            if (string.IsNullOrWhiteSpace(unit))
                return name;
            return $"{name} [{unit}]";
        }

        /// <summary>
        /// Truncates the string showing only the first and the last few 
        /// characters of the string depending on the maxlength
        /// e.g.: "This is meant to be a very very long string".TruncateCentered(30) will return "This is meant... long string"
        /// </summary>
        /// <param name="name">The name to be truncated</param>
        /// <param name="maxLength">The maximum length of the resulting string</param>
        /// <param name="truncString">The truncation indicator- default is: "..." </param>
        /// <returns></returns>
        public static string TruncateCentered(this string name, int maxLength = 20, string truncString = "...")
        {
            // A null name throws here, before the try block.
            name = name.Trim();
            try
            {
                if (string.IsNullOrWhiteSpace(name))
                    return name;
                if (name.Length <= maxLength)
                    return name;
                // With no room for the indicator the text is simply cut, e.g. maxLength 3 with
                // "..." keeps the first 3 characters.
                if (maxLength <= truncString.Length)
                    return name.Substring(0, maxLength);
                string[] parts = name.Split(' ');
                string prevConcatenation = string.Empty;

                // Grows the word count taken from both ends until the joined text would exceed
                // maxLength; e.g. 5 words gives up to 3 rounds.
                for (int i = 1; i <= Convert.ToInt32(parts.Length / 2.0 + 0.5); i++)
                {
                    var leftPart = string.Join(" ", parts.Take(i).ToArray());
                    int takeLast = i;
                    // Keeps the right side one word shorter than the left when a longer right side
                    // would overlap the left.
                    if (takeLast + i > parts.Length)
                        takeLast--;
                    var rightPart = string.Join(" ", parts.AsEnumerable().Reverse().Take(takeLast).Reverse().ToArray());
                    if ((leftPart + " " + rightPart).Length > maxLength)
                        return CutCenteredString(leftPart, rightPart, maxLength, truncString, prevConcatenation);
                    prevConcatenation = leftPart + truncString + rightPart;
                }

                // Reached when no word split overflows, so the string is cut from the right.
                return TruncateRight(name, maxLength, truncString);
            }
            catch
            {
                return TruncateRight(name, maxLength, truncString);
            }
        }

        /// <summary>
        /// maxLength must be at least truncString.Length and at most name.Length plus that length,
        /// otherwise Substring throws.
        /// </summary>
        public static string TruncateRight(this string name, int maxLength = 20, string truncString = "...")
        {
            return name.Substring(0, maxLength - truncString.Length) + truncString;
        }

        private static string CutCenteredString(string leftPart, string rightPart, int maxLength, string truncString,
            string prevConcatenation)
        {
            var complete = leftPart + " " + rightPart;
            // Prefers the last whole-word result when its length is within 20 % of maxLength, e.g.
            // 25 to 34 characters for maxLength 30.
            if (Math.Abs(prevConcatenation.Length - maxLength) < maxLength * 0.2 && prevConcatenation.Length > 0)
                return prevConcatenation;
            int cut = Convert.ToInt32(complete.Length - maxLength);
            if (cut > 0)
            {
                int toCut = cut + truncString.Length - 1;
                // Trims mostly from the left part while always leaving it at least two characters;
                // the rest is trimmed from the start of the right part.
                int cutLeft = Math.Max(0, Math.Min(leftPart.Length - 2, toCut));
                int cutRight = toCut - cutLeft;

                leftPart = leftPart.Substring(0, leftPart.Length - cutLeft);
                rightPart = rightPart.Substring(cutRight);
            }

            return leftPart + truncString + rightPart;
        }

        /// <summary>
        /// Creates a html link
        /// </summary>
        /// <param name="url">Url that is used for uri</param>
        /// <param name="displayText">Text to be displayed instead of the url</param>
        /// <param name="enableNavigation">Enables the link to start</param>
        /// <returns></returns>
        public static Hyperlink ToHyperLink(this string url, string displayText, bool enableNavigation = false)
        {
            // A null display text becomes empty; a null url gives an empty string, which Uri
            // rejects with an exception.
            Hyperlink link = new Hyperlink(new Run
            {
                Text = displayText ?? "" // Text Block Content for clickable url
            })
            {
                NavigateUri = new Uri(url ?? "") // to be added to hyperlink -- link URL,
            };

            // Without navigation the link only shows the address and clicking it does nothing.
            if (enableNavigation)
                // To be added to hyperlink -- To make the Url clickable

                link.RequestNavigate += (o, e) =>
                {
                    // Opens the address with the shell's default handler; Handled stops further
                    // processing of the request.
                    System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(e.Uri.AbsoluteUri));
                    e.Handled = true;
                };

            return link;
        }
    }
}
