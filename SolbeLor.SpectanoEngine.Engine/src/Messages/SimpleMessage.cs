namespace SolbeLor.SpectanoEngine.Engine.Messages
{
    /// <summary>
    /// A command or request without data, e.g. start ('S'), abort ('A') or a request for the
    /// version ('V').
    /// </summary>
    internal class SimpleMessage : MessageBase<SimpleMessageStructure>
    {
        public SimpleMessage(char messageID)
            : base(messageID)
        {
        }
    }
}
