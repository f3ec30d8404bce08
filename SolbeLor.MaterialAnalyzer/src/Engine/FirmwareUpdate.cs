/*
 * Sends each named firmware file in order to the device's DownloadFirmware and returns true only
 * if no file raised an exception.
 */
using System.IO;
using SolbeLor.SpectanoEngine.Engine;

namespace SolbeLor.MaterialAnalyzer.Engine
{
    internal class FirmwareUpdate
    {
        public static bool PerformFirmwareUpdate(IDiranaDevice device, params string[] fileNames)
        {
            try
            {
                foreach (string fileName in fileNames)
                {
                    FileStream file = new FileStream(fileName, FileMode.Open, FileAccess.Read);
                    device.DownloadFirmware(file);
                    file.Close();
                }
                return true;
            }
            catch
            {
                // Any exception stops the remaining files; files sent before it are not undone
                // here.
                return false;
            }
        }
    }
}
