/*
 * Wraps a string that may end in a numeric counter, such as "Copy (2)", so callers can read, set
 * or raise that trailing number. The counter is recognised only after a space, optionally inside
 * (), {} or [], and setting it on text without one appends " (n)". Equality and hashing follow the
 * wrapped text, and implicit conversions let it stand in for a string.
 */
using System;
using System.Text.RegularExpressions;

namespace SolbeLor.SpectanoEngine.Common.Data
{
    public class StringWithCounter
    {
        /// <summary>
        /// Anchored only at the end, so it rewrites the last digits and their brackets; callers
        /// check pattern first.
        /// </summary>
        private readonly static Regex replacePattern = new Regex(@"([\(\{\[]?)([0-9]+)([\)\}\]]?)$");
        /// <summary>
        /// The space before the digits is required, so "Item2" has no counter.
        /// </summary>
        private readonly static Regex pattern = new Regex(@"^(.*) [\(\{\[]?([0-9]+)[\)\}\]]?$");
        private string data;

        public StringWithCounter(string text)
        {
            this.data = text;
        }

        public int Counter
        {
            get { return GetCounter(data); }
            set { data = SetCounter(data, value); }
        }

        public override string ToString()
        {
            return data;
        }

        public override bool Equals(object obj)
        {
            if (obj == this)
            {
                return true;
            }

            if (obj is StringWithCounter && (obj as StringWithCounter).data == this.data)
            {
                return true;
            }

            if (obj is string && (obj as string) == this.data)
            {
                return true;
            }

            return base.Equals(obj);
        }

        public override int GetHashCode()
        {
            return data == null ? 0 : data.GetHashCode();
        }

        public static implicit operator string(StringWithCounter stringWithCounter)
        {
            return stringWithCounter.data;
        }

        public static implicit operator StringWithCounter(string text)
        {
            return new StringWithCounter(text);
        }

        public static int GetCounter(string text)
        {
            Match match = pattern.Match(text);
            if (match.Success)
            {
                // Convert.ToInt32 throws OverflowException for digit runs beyond int range.
                return Convert.ToInt32(match.Groups[2].Value);
            }
            return 0;
        }

        public static string SetCounter(string text, int counter)
        {
            if (pattern.Match(text).Success)
            {
                return replacePattern.Replace(text, "${1}" + counter.ToString() + "${3}");
            }
            else
            {
                return text + " (" + counter.ToString() + ")";
            }
        }

        public static string IncreaseCounter(string text)
        {
            return IncreaseCounter(text, 1, 1);
        }

        public static string IncreaseCounter(string text, int amount, int minimum)
        {
            // "Report" reads as 0 and becomes "Report (1)"; "Report (4)" becomes "Report (5)".
            return SetCounter(text, Math.Max(minimum, GetCounter(text) + amount));
        }
    }
}
