/*
 * Converts between raw device bytes and typed values: an MSB-first CRC-16 over byte ranges or
 * marshalled structs, little-endian word readers, and Marshal-based copies between blittable
 * structs and byte arrays. Each fluent Set* extension parses one struct from the front of a buffer
 * and hands back the remaining bytes, so calls can be chained to walk a message field by field.
 * The array and enumeration variants repeat that step until a count is reached or too few bytes
 * remain for another element. CalculateCRC ties the two halves together by checksumming a struct's
 * own marshalled image.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using SolbeLor.SpectanoEngine.Common;
using SolbeLor.SpectanoEngine.Engine.Messages;
using static SolbeLor.SpectanoEngine.Engine.Status;

namespace SolbeLor.SpectanoEngine.Engine
{
    internal static class EngineHelper
    {
        /// <summary>
        /// Generator polynomial x^16 + x^12 + x^5 + 1, applied with a zero start value and no final
        /// XOR.
        /// </summary>
        private static readonly ushort Crc16Polynomial = 0x1021;

        /// <summary>
        /// Calculate the CRC for a given byte array
        /// </summary>
        /// <param name="p">byte array</param>
        /// <param name="startIndex">start calculation index</param>
        /// <param name="stopIndex">stop calculation index</param>
        public static ushort CalculateCRC16(byte[] p, int startIndex, int stopIndex)
        {
            // The CRC starts from zero and stopIndex is exclusive, so equal indices give 0 and the
            // range 2 to 5 covers indexes 2, 3 and 4.
            ushort CRC = 0;
            for (int i = startIndex; i < stopIndex; i++)
            {
                CRC = UpdateCrc16(CRC, p[i], Crc16Polynomial);
            }

            return CRC;
        }

        /// <summary>
        /// Calculate CRC for given data
        /// </summary>
        /// <param name="crc">the given crc start value</param>
        /// <param name="b">data byte</param>
        /// <param name="mask">crc mask</param>
        private static UInt16 UpdateCrc16(ushort crc, ushort b, UInt16 mask)
        {
            // Shifting the byte into the high half lines its top bit up with bit 15 of the CRC, so
            // each of the eight rounds below consumes one data bit, most significant first.
            b = (ushort)(b << 8); //Bytes in Motor führende Stelle setzen    

            for (int i = 0; i < 8; i++)
            {
                // When the outgoing CRC bit differs from the current data bit, the shifted CRC is
                // XORed with the polynomial; otherwise it is only shifted. The ushort casts drop
                // the bit shifted out past bit 15.
                if (((crc ^ b) & 0x8000) != 0)
                    crc = (ushort)((crc << 1) ^ mask);
                else
                    crc = (ushort)(crc << 1);

                b = (ushort)(b << 1);
            }

            return crc;
        }

        public static UInt16 GetUInt16(byte[] dataByte)
        {
            // Little-endian: index 0 is the low byte, so {0x34, 0x12} gives 0x1234, and the array
            // needs at least two elements.
            return (UInt16)(((UInt16)dataByte[1] << 8) + dataByte[0]);
        }

        public static Int16 GetInt16(byte[] dataByte)
        {
            // Uses the same byte order but reinterprets the result as signed, so {0xFF, 0xFF}
            // gives -1 and {0x00, 0x80} gives -32768.
            return (Int16)(((UInt16)dataByte[1] << 8) + dataByte[0]);
        }

        public static UInt32 GetUInt32(byte[] dataByte)
        {
            // Little-endian four-byte read, so {0x04, 0x03, 0x02, 0x01} gives 0x01020304.
            return ((UInt32)dataByte[3] << 24) + ((UInt32)dataByte[2] << 16) + ((UInt32)dataByte[1] << 8) + dataByte[0];
        }

        public static float GetSingle(byte[] dataByte)
        {
            // Copies the first four bytes into unmanaged memory and reads them back as a float, so
            // the bytes are taken in the platform's native order; a shorter array makes
            // Marshal.Copy throw.
            int size = Marshal.SizeOf(typeof(float));
            IntPtr buf = Marshal.AllocHGlobal(size);
            Marshal.Copy(dataByte, 0, buf, size);
            float retVal = (float)Marshal.PtrToStructure(buf, typeof(float));
            Marshal.FreeHGlobal(buf);
            return retVal;
        }

        public static byte[] GetWord(byte[] byteArray, int index)
        {
            return new byte[] { byteArray[index], byteArray[index + 1] };
        }

        public static byte[] GetDoubleWord(byte[] byteArray, int index)
        {
            return new byte[] { byteArray[index], byteArray[index + 1], byteArray[index + 2], byteArray[index + 3] };
        }

        public static byte[] GetStructureBytes(object structure)
        {
            // Marshal.SizeOf gives the unmanaged size set by the struct's StructLayout, including
            // any Pack padding, and that is the byte count returned here.
            int rawsize = Marshal.SizeOf(structure);
            byte[] rawdatas = new byte[rawsize];
            IntPtr buffer = Marshal.AllocHGlobal(rawsize);
            Marshal.StructureToPtr(structure, buffer, true);
            Marshal.Copy(buffer, rawdatas, 0, rawsize);
            Marshal.FreeHGlobal(buffer);
            return rawdatas;
        }

        public static T SetStructureBytes<T>(byte[] data) where T : struct
        {
            return (T)SetStructureBytes(data, typeof(T));
        }

        public static ValueType SetStructureBytes(byte[] data, Type structType)
        {
            int size;
            return SetStructureBytes(data, structType, out size);
        }

        public static ValueType SetStructureBytes(byte[] data, Type structType, out int size)
        {
            // The marshalled size decides how many bytes are read from the front of data and is
            // passed back through size so callers know how far to advance; data must hold at least
            // that many bytes.
            size = Marshal.SizeOf(structType);
            IntPtr buffer = Marshal.AllocHGlobal(size);
            Marshal.Copy(data, 0, buffer, size);
            ValueType retVal = (ValueType)Marshal.PtrToStructure(buffer, structType);
            Marshal.FreeHGlobal(buffer);
            return retVal;
        }

        public static byte[] SetStructureFluent<T>(this byte[] data, out T value) where T : struct
        {
            int size;
            value = (T)SetStructureBytes(data, typeof(T), out size);
            // Returns a new array holding everything after the parsed struct; for example, a
            // 4-byte struct read from 10 bytes leaves 6.
            return data.Skip(size).ToArray();
        }

        public static IEnumerable<byte> SetStructureFluent<T>(this IEnumerable<byte> data, out T value) where T : struct
        {
            int size;
            value = (T)SetStructureBytes(data.ToArray(), typeof(T), out size);
            // The remainder is a deferred Skip over the source, so the source is enumerated again
            // whenever the result is read.
            return data.Skip(size);
        }

        public static IEnumerable<byte> SetArrayFluent<T>(this IEnumerable<byte> data, out T[] array) where T : struct
        {
            return SetArrayFluent<T>(data, 0, out array);
        }

        public static IEnumerable<byte> SetArrayFluent<T>(this IEnumerable<byte> data, int numberOfElements, out T[] array) where T : struct
        {
            // A count of zero or less means no limit: elements are read until fewer bytes remain
            // than one element needs.
            if (numberOfElements <= 0)
            {
                numberOfElements = Int32.MaxValue;
            }

            var tempArray = new List<T>();

            int size = Marshal.SizeOf(typeof(T));
            // Stops early once the remaining bytes cannot fill a whole element; for example, 10
            // bytes of floats yield 2 values, and the 2 trailing bytes are returned unparsed.
            for (int i = 0; i < numberOfElements && (data.Count() >= size); i++)
            {
                T value;
                data = data.SetStructureFluent(out value);

                tempArray.Add(value);
            }

            array = tempArray.ToArray();

            return data;
        }

        public static byte[] SetArrayFluent<T>(this byte[] data, out T[] array) where T : struct
        {
            return SetArrayFluent<T>(data, 0, out array);
        }

        public static byte[] SetArrayFluent<T>(this byte[] data, int numberOfElements, out T[] array) where T : struct
        {
            if (numberOfElements <= 0)
            {
                numberOfElements = Int32.MaxValue;
            }

            var tempArray = new List<T>();

            int size = Marshal.SizeOf(typeof(T));
            // Each round replaces data with the shorter remainder array, so the length check
            // tracks what is still left.
            for (int i = 0; i < numberOfElements && (data.Length >= size); i++)
            {
                T value;
                data = data.SetStructureFluent(out value);

                tempArray.Add(value);
            }

            array = tempArray.ToArray();

            return data;
        }

        public static IEnumerable<T> SetEnumeration<T>(this IEnumerable<byte> data) where T : struct
        {
            return data.SetEnumeration<T>(0);
        }

        public static IEnumerable<T> SetEnumeration<T>(this IEnumerable<byte> data, int numberOfElements) where T : struct
        {
            if (numberOfElements <= 0)
            {
                numberOfElements = Int32.MaxValue;
            }

            int size = Marshal.SizeOf(typeof(T));
            // Runs lazily as an iterator, so nothing is parsed until the caller enumerates;
            // leftover bytes smaller than one element are dropped, since no remainder is returned.
            for (int i = 0; i < numberOfElements && (data.Count() >= size); i++)
            {
                T value;
                data = data.SetStructureFluent(out value);

                yield return value;
            }
        }

        public static ushort CalculateCRC(ValueType structure)
        {
            var byteData = EngineHelper.GetStructureBytes(structure);
            // Checksums the struct's marshalled image except its final two bytes; for a 10-byte
            // image, bytes 0 to 7 are covered.
            return CalculateCRC16(byteData, 0, byteData.Length - 2);
        }
    }
}
