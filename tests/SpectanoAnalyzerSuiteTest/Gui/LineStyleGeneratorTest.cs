using System.Collections.Generic;
using SolbeLor.Tools.CommonGUI.Enumerations;
using SolbeLor.Tools.CommonGUI.Styling;
using Xunit;

namespace SpectanoAnalyzerSuiteTest.Gui
{
    /// <summary>
    /// Each trace gets its style from LineStyleGenerator: a colour of its type's table, and a weight (or point
    /// shape) level once the colours run out.
    /// </summary>
    public class LineStyleGeneratorTest
    {
        [WpfFact]
        public void NumberPicksColourAndLevel()
        {
            var table = LineColorRepository.ColorTable[LineStyleType.Trace];

            var first = LineStyleGenerator.GetStyle<LineStyle>(LineStyleType.Trace, 1);
            var wrapped = LineStyleGenerator.GetStyle<LineStyle>(LineStyleType.Trace, table.Count + 2);
            var shaped = LineStyleGenerator.GetStyle<LineStyle>(LineStyleType.Trace, table.Count + 2, true, true);
            var cursor = LineStyleGenerator.GetStyle<LineStyle>(LineStyleType.Cursor, 1);

            Assert.Equal(table[0], first.Color);
            Assert.Equal(1, first.Weight);
            Assert.Equal(LinePattern.Solid, first.Pattern);
            Assert.Equal(table[1], wrapped.Color);
            Assert.Equal(2, wrapped.Weight);
            Assert.Equal(1, shaped.PointShapeNumber);
            Assert.Equal(LinePattern.Dash, cursor.Pattern);
            Assert.Equal(wrapped.Weight, wrapped.Default.Weight);
        }

        [WpfFact]
        public void ActiveStylesGetTheFirstFreeColourThenTheNextLevel()
        {
            var table = LineColorRepository.ColorTable[LineStyleType.Trace];
            var active = new List<LineStyle> { LineStyleGenerator.GetStyle<LineStyle>(LineStyleType.Trace, 1) };

            var second = LineStyleGenerator.GetStyle<LineStyle>(LineStyleType.Trace, 1, activeLineStyles: active);
            Assert.Equal(table[1], second.Color);

            // A style whose colour was changed still holds its default colour, which stays taken.
            active[0].Color = table[2];
            Assert.Equal(table[1], LineStyleGenerator.GetStyle<LineStyle>(LineStyleType.Trace, 1, activeLineStyles: active).Color);

            for (var number = 2; number <= table.Count; number++)
            {
                active.Add(LineStyleGenerator.GetStyle<LineStyle>(LineStyleType.Trace, number));
            }

            var overflow = LineStyleGenerator.GetStyle<LineStyle>(LineStyleType.Trace, 1, activeLineStyles: active);
            // Every colour is taken at weight 1, so the first colour comes back at weight 2.
            Assert.Equal(2, overflow.Weight);
            Assert.Equal(table[0], overflow.Color);
        }
    }
}
