using SolbeLor.SpectanoEngine.Engine;

namespace SolbeLor.MaterialAnalyzer.Engine
{
    /// <summary>
    /// Implements the device manager for all device detection.
    /// </summary>
    /// <seealso cref="SolbeLor.SpectanoEngine.Engine.DiranaDeviceManager" />
    public class SpectanoDeviceManager : DiranaDeviceManager
    {
        /// <summary>
        /// Initializes static members of the <see cref="SpectanoDeviceManager"/> class.
        /// </summary>
        static SpectanoDeviceManager()
        {
            // The default before any instance is created is product id 17 alone.
            DeviceIdDirana = new ushort[] { 17 };
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SpectanoDeviceManager"/> class.
        /// </summary>
        /// <param name="enableAdvancedAccess">if set to <c>true</c>, no advanded access is allowed.</param>
        public SpectanoDeviceManager(bool enableAdvancedAccess)
        {
            // Advanced access widens detection to ids 5, 8, 12 and 17; either way the constructor
            // overwrites the shared DeviceIdDirana, so the last instance created decides for all.
            if (enableAdvancedAccess)
            {
                DeviceIdDirana = new ushort[] { 5, 8, 12, 17 };
            }
            else
            {
                DeviceIdDirana = new ushort[] { 17 };
            }
        }
    }
}
