namespace SolbeLor.SpectanoEngine.Engine.Messages
{
    /// <summary>
    /// Marks a fixed-layout wire structure of a device message.
    /// </summary>
    internal interface IMessageStructure
    {
    }
}
