/*
 * Holds a serial number as text for binding and property grids. PropertyChanged is raised only
 * when the text actually changes. The class converts the text to and from the six-byte wire form
 * in SerialNumberStruct.
 */
using System;
using System.ComponentModel;
using System.Text;
using SolbeLor.SpectanoEngine.Engine.Messages;

namespace SolbeLor.SpectanoEngine.Engine
{
    /// <summary>
    /// Serial number of the device or one of its boards: six characters, e.g. "VD000T".
    /// </summary>
    [Serializable]
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class SerialNumber : INotifyPropertyChanged
    {
        private string serialNumberString = string.Empty;

        [Description("Serial number.")]
        public string SerialNumberString
        {
            get { return serialNumberString; }
            set
            {
                // Null is stored as the empty string, so ToString, Equals and GetStruct never see
                // a null text.
                string newValue = value ?? string.Empty;
                if (newValue != serialNumberString)
                {
                    serialNumberString = newValue;
                    NotifyPropertyChanged("SerialNumberString");
                }
            }
        }

        public bool Equals(SerialNumber other)
        {
            return other != null && other.serialNumberString == serialNumberString;
        }

        public override string ToString()
        {
            return serialNumberString;
        }

        /// <summary>
        /// The wire form: the text as ASCII, cut or padded with zeros to six characters.
        /// </summary>
        internal SerialNumberStruct GetStruct()
        {
            var result = new SerialNumberStruct { Characters = new byte[SerialNumberStruct.Length] };
            byte[] text = Encoding.ASCII.GetBytes(serialNumberString);
            // At most six bytes are copied, so a longer text is cut. A shorter text leaves zeros:
            // "AB" becomes A, B, 0, 0, 0, 0. Characters outside ASCII are encoded as '?'.
            Array.Copy(text, result.Characters, Math.Min(text.Length, SerialNumberStruct.Length));
            return result;
        }

        internal void SetFromStruct(SerialNumberStruct serialNumberStruct)
        {
            // Trailing zero bytes are trimmed, so a padded struct gives back the short text.
            // Setting the value through the property raises PropertyChanged when it differs.
            SerialNumberString = serialNumberStruct.Characters == null
                ? string.Empty
                : Encoding.ASCII.GetString(serialNumberStruct.Characters).TrimEnd('\0');
        }

        /// <summary>
        /// The event is kept out of binary serialization, so its subscribers are not serialized
        /// along with the number.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
