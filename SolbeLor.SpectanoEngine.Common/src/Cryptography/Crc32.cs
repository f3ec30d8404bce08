/*
 * Computes a 32-bit CRC over bytes from a base64 string, a byte array or a stream, using a
 * 256-entry table built in the constructor from a right-shifting (reflected) polynomial. Every
 * input path ends in GetCrcAndCopy, which reads the stream in 8192-byte chunks and folds each byte
 * into the register. It can also write each chunk to a second stream, and it leaves the total byte
 * count in a field. The static helpers build a new default-polynomial instance on every call.
 */
using System;
using System.IO;

namespace SolbeLor.SpectanoEngine.Common.Cryptography
{
    public class Crc32
    {
        const int BUFFER_SIZE = 8192;

        /// <summary>
        /// Entry n holds byte value n run through eight shift steps, so the byte loop handles eight
        /// bits in one lookup.
        /// </summary>
        private uint[] crcTable;

        /// <summary>
        /// Number of bytes read by latest call to GetCrcAndCopy.
        /// </summary>
        private int bytesRead;

        private uint polynomial = 0xEDB88320;

        public Crc32()
        {
            Init();
        }

        public Crc32(uint polynomial)
        {
            this.polynomial = polynomial;
            // The table depends on the polynomial, so Init must run after this assignment.
            Init();
        }

        private void Init()
        {
            crcTable = new uint[256];

            for (uint n = 0; n < 256; n++)
            {
                uint c = n;
                for (uint k = 8; k > 0; k--)
                {
                    if ((c & 1) == 1)
                    {
                        c = (c >> 1) ^ (polynomial);
                    }
                    else
                    {
                        c = c >> 1;
                    }
                }
                crcTable[n] = c;
            }
        }

        public uint GetCrc(string base64String)
        {
            return this.GetCrc(Convert.FromBase64String(base64String));
        }

        public uint GetCrc(byte[] data)
        {
            using (MemoryStream dataStream = new MemoryStream(data))
                return this.GetCrc(dataStream);
        }

        public uint GetCrc(Stream input)
        {
            return this.GetCrcAndCopy(input, null);
        }

        public uint GetCrcAndCopy(Stream input, Stream output)
        {
            // Starting from all ones and inverting at the end is the usual CRC-32 conditioning; an
            // empty stream skips the loop and returns ~0xffffffff, which is 0.
            uint c = 0xffffffff;

            byte[] buffer = new byte[BUFFER_SIZE];

            int readSize = BUFFER_SIZE;

            this.bytesRead = 0;

            int bytesRead = input.Read(buffer, 0, readSize);

            if (output != null) output.Write(buffer, 0, bytesRead);
            this.bytesRead += bytesRead;

            while (bytesRead > 0)
            {
                for (int i = 0; i < bytesRead; i++)
                {
                    // The register's low byte XOR the input byte picks a table entry, which is
                    // XORed into the register shifted right by eight.
                    c = (c >> 8) ^ crcTable[buffer[i] ^ (c & 0xff)];
                }
                bytesRead = input.Read(buffer, 0, readSize);

                if (output != null) output.Write(buffer, 0, bytesRead);
                this.bytesRead += bytesRead;

            }
            return ~c;
        }

        public static uint GetCrcFromString(string base64String)
        {
            return new Crc32().GetCrc(base64String);
        }

        public static uint GetCrcFromByteArray(byte[] data)
        {
            return new Crc32().GetCrc(data);
        }

        public static uint GetCrcFromStream(Stream input)
        {
            return new Crc32().GetCrc(input);
        }

        public static uint GetCrcAndCopyFromStream(Stream input, Stream output)
        {
            return new Crc32().GetCrcAndCopy(input, output);
        }
    }
}
