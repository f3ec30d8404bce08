/*
 * Converts between an IOConfiguration object and its three-word wire block. The configuration
 * constructor packs booleans into bit flags and ranges into bytes. ToIOConfiguration unpacks a
 * stored block the same way, with GetFlags and SetFlags as the matching pair for each input.
 */
namespace SolbeLor.SpectanoEngine.Engine.Messages
{
    /// <summary>
    /// The IO configuration: sent to the device as 'O', read back from it as 'D'.
    /// </summary>
    internal class IOConfigurationMessage : MessageBase<IOConfigurationMessageStructure>
    {
        /// <summary>
        /// Does not pass the 'O' ID to the base, unlike the constructor below.
        /// </summary>
        public IOConfigurationMessage()
        {
        }

        public IOConfigurationMessage(IOConfiguration configuration)
            : base(EngineCommonDefs.IOConfigurationID)
        {
            // Bit 0 is high voltage and bit 1 is source impedance: high voltage on with source
            // impedance off gives 1.
            structure.IOConfiguration.Output = (ushort)((configuration.OutputHighVoltage ? 1 : 0) | (configuration.OutputSourceImpedance ? 2 : 0));
            structure.IOConfiguration.Input1Flags = GetFlags(configuration.Input1);
            structure.IOConfiguration.Input1Ranging = (byte)configuration.Input1.RangingFDS;
            structure.IOConfiguration.Input2Flags = GetFlags(configuration.Input2);
            structure.IOConfiguration.Input2Ranging = (byte)configuration.Input2.RangingFDS;
        }

        public IOConfiguration ToIOConfiguration()
        {
            var block = structure.IOConfiguration;
            var configuration = new IOConfiguration
            {
                OutputHighVoltage = (block.Output & 1) != 0,
                OutputSourceImpedance = (block.Output & 2) != 0
            };
            // SetFlags writes into the input objects the new configuration already holds rather
            // than replacing them.
            SetFlags(configuration.Input1, block.Input1Flags, block.Input1Ranging);
            SetFlags(configuration.Input2, block.Input2Flags, block.Input2Ranging);
            return configuration;
        }

        private static byte GetFlags(IOConfiguration.InputConfiguration input)
        {
            // Active and automatic FDS ranging together give 3; neither gives 0.
            return (byte)((input.Activate ? 1 : 0) | (input.AutoFDSRanging ? 2 : 0));
        }

        private static void SetFlags(IOConfiguration.InputConfiguration input, byte flags, byte ranging)
        {
            input.Activate = (flags & 1) != 0;
            input.AutoFDSRanging = (flags & 2) != 0;
            input.RangingFDS = (IOConfiguration.RangingFDS)ranging;
        }
    }
}
