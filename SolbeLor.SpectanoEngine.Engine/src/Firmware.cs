/*
 * Turns a firmware image stream into the ordered list of FirmwareMessage chunks to be sent to the
 * device. Bytes 4 to 7 of the image decide whether it is DSP or FPGA firmware. The image's first
 * eight bytes are then replaced by a fixed start block whose last two bytes mark the type, and the
 * rest of the image is cut into chunks of up to MaxFirmwareWords 16-bit words. The type flags set
 * during CreateFirmwareMessages tag every message, and whether that method returns a list or null,
 * it closes the stream first. The static helpers repeat the type test and read a version number
 * from a plain byte buffer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using SolbeLor.SpectanoEngine.Common;
using SolbeLor.SpectanoEngine.Engine.Messages;

namespace SolbeLor.SpectanoEngine.Engine
{
    internal class Firmware
    {
        /// <summary>
        /// Closed by CreateFirmwareMessages on both return paths, so one instance serves one call.
        /// </summary>
        private Stream firmwareStream;
        private bool dspFW;
        private bool fpgaFW;

        /// <summary>
        /// Firmware Klasse
        /// </summary>
        /// <param name="fwStream"> Firmware Stream</param>
        public Firmware(Stream fwStream)
        {
            firmwareStream = fwStream;
            dspFW = false;
            fpgaFW = false;
        }

        /// <summary>
        /// Creates a list of firmware messages
        /// </summary>
        /// <returns>List of firmware messages</returns>
        public List<FirmwareMessage> CreateFirmwareMessages()
        {
            //Create BinaryReader
            BinaryReader binReader;
            try
            {
                // BinaryReader throws ArgumentException for a stream that cannot be read; the
                // exception is logged and rethrown.
                binReader = new BinaryReader(firmwareStream);
            }
            catch (ArgumentException ex)
            {
                EngineLogging.WriteError("CreateFirmwareMessages: " + ex.Message, null);
                throw ex;
            }

            //Create messages
            var firmwareMessages = new List<FirmwareMessage>();
            //Firmware start words load array with max. possible size
            var data = new byte[EngineCommonDefs.MaxFirmwareWords*2];

            //Version check
            var validFWStart = new byte[8];
            // Start block sent in place of the image's first eight bytes; bytes 6 and 7 are filled
            // in below once the firmware type is known.
            validFWStart[0] = 0xAA;
            validFWStart[1] = 0xAA;
            validFWStart[2] = 0x55;
            validFWStart[3] = 0x55;
            validFWStart[4] = 0xA0;
            validFWStart[5] = 0xA0;

            try
            {
                var fwcheck = new byte[8];
                //Read first 8 Byte to decide wether dsp or fpga firmware is trasnmitted
                fwcheck = binReader.ReadBytes(validFWStart.Length);
                // At most one of these two signatures can match; with neither, both flags stay
                // false and no messages are built.
                if (fwcheck[4] == 0x78 && fwcheck[5] == 0x56 && fwcheck[6] == 0x34 && fwcheck[7] == 0x12)
                {
                    EngineLogging.WriteInformation("CreateFirmwareMessages: DSP Firmware...", null);
                    dspFW = true;
                    validFWStart[6] = 0x00;
                    validFWStart[7] = 0x00;
                }
                else if (fwcheck[4] == 0x77 && fwcheck[5] == 0x77 && fwcheck[6] == 0x77 && fwcheck[7] == 0x77)
                {
                    EngineLogging.WriteInformation("CreateFirmwareMessages: FPGA Firmware...", null);
                    fpgaFW = true;
                    validFWStart[6] = 0x01;
                    validFWStart[7] = 0x00;
                }
                // Reads the rest of the first chunk so that header plus data fill at most
                // MaxFirmwareWords*2 = 504 bytes; a shorter image gives a shorter array.
                data = binReader.ReadBytes(EngineCommonDefs.MaxFirmwareWords*2 - validFWStart.Length);
            }
            catch (Exception ex)
            {
                EngineLogging.WriteError("CreateFirmwareMessages: " + ex.Message, null);
                throw ex;
            }

            //Add if FWDownload Flag is set true
            if (dspFW ^ fpgaFW)
            {
                var firstDataMessage = new FirmwareMessage();
                validFWStart.CopyTo(firstDataMessage.Data, 0);
                data.CopyTo(firstDataMessage.Data, 8);
                // Counts the four header words plus the data words, rounded up: a full first read
                // of 496 bytes gives 4 + 248 = 252 words, and 7 trailing bytes would give 4 + 3.5,
                // rounded up to 8.
                firstDataMessage.DataWords = Convert.ToByte(Math.Ceiling(4.0 + data.Length/2.0));

                if (dspFW)
                {firstDataMessage.FWDownload = FWDownload.DSP;}
                else
                {firstDataMessage.FWDownload = FWDownload.FPGA;}

                firmwareMessages.Add(firstDataMessage);
                EngineLogging.WriteVerbose(string.Format("CreateFirmwareMessages: Message {0} created.", firmwareMessages.Count), null);

                // Each further read takes up to 504 bytes; ReadBytes returns fewer at the end of
                // the stream and an empty array once it is exhausted, which ends the loop.
                data = binReader.ReadBytes(EngineCommonDefs.MaxFirmwareWords * 2);
                while (data.Length != 0)
                {
                    var dataMessage = new FirmwareMessage();
                    data.CopyTo(dataMessage.Data, 0);
                    // An odd final chunk is rounded up to whole words, so 101 bytes give 51.
                    dataMessage.DataWords = Convert.ToByte(Math.Ceiling(data.Length/2.0));

                    if (dspFW)
                    {dataMessage.FWDownload = FWDownload.DSP;}
                    else
                    {dataMessage.FWDownload = FWDownload.FPGA;}

                    firmwareMessages.Add(dataMessage);
                    EngineLogging.WriteVerbose(string.Format("CreateFirmwareMessages: Message {0} created.",firmwareMessages.Count), null);

                    data = binReader.ReadBytes(EngineCommonDefs.MaxFirmwareWords * 2);
                }

                //Close Stream
                binReader.Close();
                // The stream is closed here and in the failure branch, so the caller cannot reuse
                // it afterwards.
                firmwareStream.Close();

                return firmwareMessages;
            }
            else
            {
                //Close Stream
                binReader.Close();
                firmwareStream.Close();

                EngineLogging.WriteWarning("CreateFirmwareMessages: Failed to create messages. Wrong firmware file.", null);
                // Null, not an empty list, signals an unrecognised image, so callers must check
                // for it.
                return null;
            }
        }


        public static bool IsDspFirmware(byte[] data)
        {
            // Applies the same signature test as CreateFirmwareMessages, but a buffer shorter than
            // eight bytes returns false instead of throwing.
            return data.Length >= 8 && data[4] == 0x78 && data[5] == 0x56 && data[6] == 0x34 && data[7] == 0x12;
        }

        public static bool IsFpgaFirmware(byte[] data)
        {
            return data.Length >= 8 && data[4] == 0x77 && data[5] == 0x77 && data[6] == 0x77 && data[7] == 0x77;
        }

        public static int GetVersion(byte[] data)
        {
            if (data.Length >= 4)
            {
                // Reads bytes 0 to 3 as an Int32 in the platform's byte order; -1 marks a buffer
                // too short to hold one.
                return BitConverter.ToInt32(data, 0);
            }
            else
            {
                return -1;
            }
        }
    }
}
