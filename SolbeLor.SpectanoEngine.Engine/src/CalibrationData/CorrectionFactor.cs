/*
 * Holds one frequency and correction factor pair as a serializable, COM-visible object that a
 * property grid can expand in place; ToString gives a one-line summary.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Xml.Serialization;

namespace SolbeLor.SpectanoEngine.Engine.CalibrationData
{
    /// <summary>
    /// Describes a DCCT correction factor. The UI is by default the PropertyGrid.
    /// </summary>
    [Serializable]
    [TypeConverter(typeof(ExpandableObjectConverter))]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ComVisible(true)]
    [GuidAttribute("0733F02F-5C86-49ad-B882-072B0F284B9C")]
    [ProgIdAttribute("Velteto.Dirana.Engine.CalibrationData.CorrectionFactor")]
    public class CorrectionFactor
    {
        #region Properties and Indexer

        public float Frequency { get; set; }

        public float Factor { get; set; }

        #endregion

        #region Public methods

        public override string ToString()
        {
            // Formats with the current culture, so Frequency 50 and Factor 1.5 read
            // "CorrectionFactor (Freq.= 50, Factor= 1.5)"; a subclass shows its own type name.
            return string.Format("{0} (Freq.= {1}, Factor= {2})", GetType().Name, Frequency, Factor);
        }

        #endregion
    }
}
