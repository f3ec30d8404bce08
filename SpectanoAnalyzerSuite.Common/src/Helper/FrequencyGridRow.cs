/*
 * Holds one row of a frequency grid: its point, row index, frequency cell and the collection of
 * rows it belongs to. The constructor sets only the collection and index, so Point and
 * FrequencyCell stay null until assigned.
 */
using System.Collections.Generic;
using SpectanoAnalyzerSuite.Common.Values;

namespace SpectanoAnalyzerSuite.Common.Helper
{
    public class FrequencyGridRow
    {
        public FrequencyPoint Point { get; set; }
        public int RowIndex { get; set; }

        public FrequencyGridCell FrequencyCell { get; set; }

        public ICollection<FrequencyGridRow> Items { get; set; }

        public FrequencyGridRow(ICollection<FrequencyGridRow> items, int rowIndex)
        {
            Items = items;
            RowIndex = rowIndex;
        }
    }
}
