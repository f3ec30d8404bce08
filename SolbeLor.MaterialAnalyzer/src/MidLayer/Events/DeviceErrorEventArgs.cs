using SolbeLor.SpectanoEngine.Engine;
using System;
using System.Linq;

namespace SolbeLor.MaterialAnalyzer.MidLayer.Events
{
    /// <summary>
    /// Implements event arguments for a device error.
    /// </summary>
    public class DeviceErrorEventArgs : EventArgs
    {
        /// <summary>
        /// The error message text.
        /// </summary>
        public readonly string MessageText;

        /// <summary>
        /// The short error message text.
        /// </summary>
        public readonly string MessageShortText;

        /// <summary>
        /// The device status holding the error.
        /// </summary>
        public readonly Status Error;

        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceErrorEventArgs"/> class.
        /// </summary>
        /// <param name="error">The device status.</param>
        /// <param name="fdsAmplitude">The FDS amplitude.</param>
        public DeviceErrorEventArgs(Status error, double fdsAmplitude)
        {
            this.Error = error;
            // Checked in fixed priority order, and the first runtime error that matches sets both
            // texts; a status with several errors reports only one.
            if (error.RuntimeErrors.OverloadError)
            {
                // The overload message is formatted with the FDS amplitude, the only message that
                // takes a value.
                this.MessageText = UpdateMessage(string.Format(EngineErrors.OverloadError, fdsAmplitude));
                this.MessageShortText = EngineErrors.OverloadErrorShort;
                return;
            }
            if (error.RuntimeErrors.PowerFailError)
            {
                this.MessageText = UpdateMessage(EngineErrors.PowerFailError);
                this.MessageShortText = EngineErrors.PowerFailErrorShort;
                return;
            }
            if (error.RuntimeErrors.OverTemperatureError)
            {
                this.MessageText = UpdateMessage(EngineErrors.OverTemperatureError);
                this.MessageShortText = EngineErrors.OverTemperatureShort;
                return;
            }
            if (error.HasCommunicaitonError)
            {
                this.MessageText = UpdateMessage(EngineErrors.CommunicationError);
                this.MessageShortText = EngineErrors.CommunicationErrorShort;
                return;
            }
            if (error.RuntimeErrors.InputOverflowError)
            {
                this.MessageText = UpdateMessage(EngineErrors.InputOverflowError);
                this.MessageShortText = EngineErrors.InputOverflowErrorShort;
                return;
            }
            // Reached when none of the known error flags is set.
            this.MessageText = UpdateMessage(EngineErrors.UnknownError);
            this.MessageShortText = EngineErrors.UnknownErrorShort;
        }

        /// <summary>
        /// Removes the sentences referring to the log from the message.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <returns>The message without log hints.</returns>
        private string UpdateMessage(string message)
        {
            // Splits on every '.', so a decimal point or abbreviation also cuts a sentence; any
            // piece containing "log", case-insensitive, is dropped. Example: "Overload. See log."
            // gives "Overload. " once the empty tail after the last '.' is kept.
            var sentences = message.Split('.');
            return string.Join(".", sentences.Where(m => !m.ToLower().Contains("log")));
        }
    }
}
