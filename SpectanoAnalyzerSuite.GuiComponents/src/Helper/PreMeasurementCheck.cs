namespace SpectanoAnalyzerSuite.GuiComponents.Helper
{
    /// <summary>
    /// One finished pre-measurement check as the pre-measurement window lists it: its name, the
    /// messages of a check that did not succeed, and its result (true passed, false failed, null
    /// neither).
    /// </summary>
    public class PreMeasurementCheck
    {
        public string Name { get; set; }

        public string Info { get; set; }

        public bool? Status { get; set; }
    }
}
