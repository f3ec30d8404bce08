/*
 * Concrete tick generator that brackets each batch of tick changes made by the base class with the
 * hosted chart's BeginUpdate and EndUpdate calls.
 */
namespace SolbeLor.Tools.Chart.TicksGeneration {
    public class DefaultLogarithmicTicksGenerator : LogarithmicTicksGeneratorBase {
        public DefaultLogarithmicTicksGenerator(ICustomTicksChart ticksChart, bool scientificNotation)
          : base(ticksChart, scientificNotation) { }

        protected override void BeginChartUpdate() {
            this.Chart.Chart.BeginUpdate();
        }

        protected override void EndChartUpdate() {
            this.Chart.Chart.EndUpdate();
        }
    }
}
