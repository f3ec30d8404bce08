/*
 * Declares a serializable class with no fields, only a public parameterless constructor.
 */
using System;
using SolbeLor.SpectanoEngine.Common;

namespace SolbeLor.SpectanoEngine.Data
{
    [Serializable]
    public class CalibrationData
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public CalibrationData() { }
    }
}
