/*
 * Turns time spans into localized text built from ControlLabels, and copies frequency lists to the
 * WPF clipboard with one value per line and a Hz suffix.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SpectanoAnalyzerSuite.ResourceLibrary;

namespace SpectanoAnalyzerSuite.Common.Extensions
{
	public static class CommonExtensions
	{
		public static string Format(this TimeSpan timeSpan)
		{
			var days = timeSpan.Days;
			var hours = timeSpan.Hours;
			var minutes = timeSpan.Minutes;
			var seconds = timeSpan.Seconds;

			var stringBuilder = string.Empty;

			// Only non-zero parts appear and milliseconds are ignored. For example, 1 day 0 h 3
			// min 5 s gives the day, minute and second parts only.
			if (days > 0)
			{
				stringBuilder += $"{days} {DaysAsString(days)} ";
			}

			if (hours > 0)
			{
				stringBuilder += $"{hours} {ControlLabels.Hours} ";
			}

			if (minutes > 0)
			{
				stringBuilder += $"{minutes} {ControlLabels.Minutes} ";
			}

			if (seconds > 0)
			{
				stringBuilder += $"{seconds} {ControlLabels.Seconds}";
			}

			// A span that is zero, under one second or negative leaves every part non-positive, so
			// the Undefined label is returned.
			if (string.IsNullOrEmpty(stringBuilder))
			{
				stringBuilder = ControlLabels.Undefined;
			}

			return stringBuilder;
		}

		public static async Task CopyToClipboardAsync(this IEnumerable<double> listToBeCopied, string textWhenEmpty)
		{
			double last;

			using (var stringWriter = new StringWriter())
			{
				// Values are written with a clone of the current thread culture, so the decimal
				// separator follows the user's settings.
				var customCulture = (CultureInfo)Thread.CurrentThread.CurrentCulture.Clone();

				// A double[] is used in the order given; any other sequence is first sorted
				// descending.
				var frequencies = (listToBeCopied is double[] ? (double[])listToBeCopied : null) ?? listToBeCopied.OrderByDescending(f => f).ToArray();
				if (frequencies.Any())
				{
					last = frequencies.Last();
					frequencies.ToList().ForEach(async f =>
					{
						if (f.Equals(last))
						{
							await stringWriter.WriteAsync($"{f.ToString(customCulture)} Hz").ConfigureAwait(false);
						}
						else
						{
							await stringWriter.WriteLineAsync($"{f.ToString(customCulture)} Hz").ConfigureAwait(false);
						}
					});
				}
				else if (!string.IsNullOrEmpty(textWhenEmpty))
				{
					await stringWriter.WriteAsync(ControlLabels.NoFrequenciesAvaiable).ConfigureAwait(false);
				}

				await stringWriter.FlushAsync().ConfigureAwait(false);
				// The clipboard receives an empty string when the list is empty and textWhenEmpty
				// is null or empty.
				System.Windows.Clipboard.SetText(stringWriter.ToString());
			}
		}

		private static string DaysAsString(int day)
		{
			return day == 1 ? ControlLabels.Day : ControlLabels.Days;
		}
	}
}
