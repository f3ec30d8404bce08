// ReSharper disable once CheckNamespace
// ReSharper disable once InconsistentNaming
internal class ProcessedByFody
{
    /// <summary>
    /// Version markers for the build-time weaving tools; the code shown never reads them.
    /// </summary>
    internal const string FodyVersion = "2.1.2";
    internal const string PropertyChanged = "2.1.3";
}
