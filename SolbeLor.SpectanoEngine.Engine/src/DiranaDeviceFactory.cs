namespace SolbeLor.SpectanoEngine.Engine
{
    public static class DiranaDeviceFactory
    {
        private static DiranaDevice theDiranaDevice = null;

        /// <summary>
        /// Creates an instance of the DIRANA device.
        /// </summary>
        /// <returns>Returns an instance of the DIRANA device.</returns>
        public static IDiranaDevice GetDiranaDevice()
        {
            // Lazy creation is not guarded by a lock; two threads calling at once can each create
            // a device.
            if (theDiranaDevice == null)
            {
                theDiranaDevice = new DiranaDevice();
            }
            return theDiranaDevice;
        }
    }
}
