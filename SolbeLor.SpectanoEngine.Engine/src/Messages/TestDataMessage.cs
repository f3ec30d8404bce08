namespace SolbeLor.SpectanoEngine.Engine.Messages
{
    /// <summary>
    /// The device's test values ('T').
    /// </summary>
    internal class TestDataMessage : MessageBase<TestDataMessageStructure>
    {
    }
}
