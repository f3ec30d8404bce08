using System;

namespace SolbeLor.SpectanoEngine.Engine
{
    /// <summary>
    /// Exception class for exceptions triggered in Dirana Engine
    /// </summary>
    public class DiranaEngineException : Exception
    {
        private EngineError engineError;
        private string errorMessage;

        /// <summary>
        /// Creates an new instance of this exception class with
        /// specified engine error and inner exception.
        /// </summary>
        /// <param name="error">The engine error.</param>
        /// <param name="innerException">The inner exception.</param>
        public DiranaEngineException(EngineError error, Exception innerException) : base(GetErrorMessage(error), innerException)
        {
            engineError = error;
            UpdateErrorMessage();
        }

        /// <summary>
        /// Creates an new instance of this exception class with
        /// specified engine error.
        /// </summary>
        /// <param name="error">The engine error.</param>
        public DiranaEngineException(EngineError error) : base(GetErrorMessage(error))
        {
            engineError = error;
            UpdateErrorMessage();
        }

        /// <summary>
        /// Gets or sets the Engine error.
        /// </summary>
        public EngineError EngineError
        {
            get { return engineError; }
            // Setting the error refreshes ErrorMessage, while the base Message keeps the text
            // chosen in the constructor.
            set { engineError = value; UpdateErrorMessage(); }
        }

        /// <summary>
        /// Gets the detailed error message.
        /// </summary>
        public string ErrorMessage
        {
            get { return errorMessage; }
        }

        private void UpdateErrorMessage()
        {
            errorMessage = GetErrorMessage(engineError);
        }

        private static string GetErrorMessage(EngineError error)
        {
            switch (error) // Gets the error from the EngineError enum
            {
                case EngineError.NotConnected:
                    return Properties.EningeErrorMessages.NotConnected;
                case EngineError.Write:
                    return Properties.EningeErrorMessages.Write;
                case EngineError.Read:
                    return Properties.EningeErrorMessages.Read;
                case EngineError.CRC:
                    return Properties.EningeErrorMessages.CRC;
                case EngineError.WrongMessageLength:
                    return Properties.EningeErrorMessages.WrongMessageLength;
                case EngineError.WrongFrame:
                    return Properties.EningeErrorMessages.WrongFrame;
                case EngineError.WrongDevice:
                    return Properties.EningeErrorMessages.WrongDevice;
                case EngineError.LoggingNotSupported:
                    return Properties.EningeErrorMessages.LoggingNotSupported;
                // Errors not listed here, such as FTDI_Driver, give an empty message.
                default:
                    return String.Empty;
            }
        }
    }
}
