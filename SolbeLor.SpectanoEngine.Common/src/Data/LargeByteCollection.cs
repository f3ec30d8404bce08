namespace SolbeLor.SpectanoEngine.Common.Data
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.IO.Compression;
    using System.Linq;

    /// <summary>
    /// Byte collection stored in compressed partitions.
    /// </summary>
    public class LargeByteCollection : IDisposable
    {
        /// <summary>
        /// Large inputs are split into 1 MB blocks; for example 2.5 MB becomes blocks of 1 MB, 1 MB
        /// and 0.5 MB.
        /// </summary>
        private const int partitionMaxSize = 1024 * 1024;
        /// <summary>
        /// A last block smaller than this is topped up before any new block is started, which keeps
        /// tiny appends from creating many small blocks.
        /// </summary>
        private const int partitionMinSize = 256;

        private List<CompressedByteArray> data = new List<CompressedByteArray>();

        public LargeByteCollection()
        {
        }

        public LargeByteCollection(IEnumerable<byte> data)
        {
            this.SetArray(data.ToArray());
        }

        /// <summary>
        /// Gets or sets the <see cref="System.Byte"/> with the specified index.
        /// </summary>
        public byte this[long index]
        {
            get
            {
                if(index < this.Count)
                {
                    // Single() needs exactly one block to hold the index; Position values must
                    // stay contiguous for that to hold.
                    var cba = this.FindCompressedByteArrays(index, 1).Single();
                    var arrayIndex = index - cba.Position;
                    return cba[arrayIndex];
                }
                // Negative indices are not rejected here.
                throw new ArgumentOutOfRangeException();
            }
            set
            {
                if(index < this.Count)
                {
                    var cba = this.FindCompressedByteArrays(index, 1).Single();
                    var arrayIndex = index - cba.Position;
                    cba[arrayIndex] = value;
                }
                else
                {
                    throw new ArgumentOutOfRangeException();
                }
            }
        }

        public long Count
        {
            get
            {
                if(this.data.LongCount() != 0)
                {
                    // Recomputed on every access by summing over all blocks.
                    return this.data.Sum(t => t.UncompressedLength);
                }

                return 0;
            }
        }

        public long CompressedSize
        {
            get
            {
                return this.data.Sum(t => t.CompressedData.Length);
            }
        }

        /// <returns>Returns the entire array</returns>
        public byte[] GetArray()
        {
            // CopyToArray places each block at its own Position, so blocks must cover 0..Count-1
            // without gaps.
            var buffer = new byte[this.Count];

            this.data.ForEach(
                cba =>
                {
                    cba.CopyToArray(buffer);
                });

            return buffer;
        }

        /// <summary>
        /// Gets the array.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <param name="length">The length.</param>
        /// <returns>Returns the relevant part from the entire array</returns>
        public byte[] GetArray(long index, int length)
        {
            var buffer = new byte[length];

            // Every block overlapping the range matches, in ascending Position order; a valid
            // range gives a sequence, not null.
            var cbas = this.FindCompressedByteArrays(index, length);

            // Null means the range goes past Count.
            if(cbas == null)
            {
                throw new ArgumentOutOfRangeException();
            }

            long pos = 0;
            foreach(var cba in cbas)
            {
                var offset = Math.Max(0, index - cba.Position);
                var count = Math.Min(cba.UncompressedLength - offset, length - pos);
                Array.Copy(cba.UncompressedData, offset, buffer, pos, count);
                pos += count;
            }
            return buffer;
        }

        private IEnumerable<CompressedByteArray> FindCompressedByteArrays(long index, int length)
        {
            var count = this.Count;
            var endIndex = index + length;

            if(index < count && endIndex <= count)
            {
                // The filter tests overlap with the range.
                return this.data.Where(cba => cba.Position < endIndex && cba.Position + cba.UncompressedLength > index);
            }

            return null;
        }

        /// <summary>
        /// Sets the entire array
        /// 
        /// If the array is large we recommend use of omitSizeChecks
        /// 
        /// Note that by default partition size in memory should be
        /// between 256 bytes (partitionMinSize) and 1 MB (partitionMaxSize)
        /// 
        /// omitSizeChecks - Set this to true if the size of the array is over 1 GB
        /// recommended to kick off a memory collection (causes large pause)
        /// </summary>
        /// <remarks>
        /// These compressed byte arrays deteriorate in performance because if you have a lot of partitions and add another byte,
        /// it needs to go to the last partition - decompress it (unzip) - then add another byte - then compress the array again (zip)
        /// 
        /// Not recommended to use this collection for a spectral image. (with images > 1GB here).
        /// 
        /// This may be something for future improvement - perhaps partition size can be adjusted dynamically  - experimentation needed.
        /// </remarks>
        /// <param name="array">The array.</param>
        public void SetArray(byte[] array)
        {
            this.SetArray(array, false);
        }

        /// <summary>
        /// Sets the array.
        /// </summary>
        /// <param name="array">The array.</param>
        /// <param name="omitSizeChecks">if set to <c>true</c> [omit size checks].</param>
        public void SetArray(byte[] array, bool omitSizeChecks)
        {
            // The old blocks are dropped before the collection runs, so their memory can be
            // reclaimed before the new data is compressed.
            this.data = null;
            GC.Collect();

            this.data = new List<CompressedByteArray>();

            // AddRange(array) uses the size-checked path; omitSizeChecks is not passed through.
            this.AddRange(array);
        }

        public void Clear()
        {
            this.data.Clear();
            GC.Collect();
        }

        /// <summary>
        /// Adds the range
        /// If the "dataToAdd" is large we recommend use of omitSizeChecks
        /// Note that by default partition size in memory should be
        /// between 256 bytes (partitionMinSize) and 1 MB (partitionMaxSize)
        ///
        /// omitSizeChecks - Set this to true if the size of the array is over 1 GB
        /// recommended to kick off a memory collection (causes large pause)
        /// </summary>
        public void AddRange(IEnumerable<byte> dataToAdd)
        {
            AddRange(dataToAdd, false);
        }

        /// <summary>
        /// Adds the range.
        /// </summary>
        /// <param name="dataToAdd">The data to add.</param>
        /// <param name="omitSizeChecks">if set to <c>true</c> [omit size checks].</param>
        /// <remarks>Use omitSizeChecks = true when you know it has to be a new CompressedByteArray</remarks>
        public void AddRange(IEnumerable<byte> dataToAdd, bool omitSizeChecks)
        {
            if(omitSizeChecks)
            {
                // The whole input becomes a single block, with no splitting and no topping up.
                this.data.Add(new CompressedByteArray(dataToAdd.ToArray(), this.Count));
            }
            else
            {
                var length = dataToAdd.LongCount();

                if(length == 0)
                {
                    return;
                }

                if(length <= partitionMaxSize)
                {
                    var last = this.data.LastOrDefault();

                    if((last != null) && (last.UncompressedLength < partitionMinSize))
                    {
                        // For example, if the last block holds 200 bytes and 1000 arrive, 56 go
                        // into it and the other 944 form a new block.
                        var cutsize = (int)Math.Min(length, (partitionMinSize - last.UncompressedLength));
                        last.Append(dataToAdd.Take(cutsize));
                        // dataToAdd is enumerated again by Take, Skip and LongCount, so a lazy or
                        // one-pass source is read several times.
                        this.AddRange(dataToAdd.Skip(cutsize));
                    }
                    else
                    {
                        this.data.Add(new CompressedByteArray(dataToAdd.ToArray(), this.Count));
                    }
                }
                else
                {
                    // Every chunk goes back through AddRange, so the first chunk may top up a
                    // small last block.
                    for(int i = 0; i < length; i += partitionMaxSize)
                    {
                        this.AddRange(dataToAdd.Skip(i).Take(partitionMaxSize));
                    }
                }
            }
        }

        public void Dispose()
        {
            this.data.Clear();
            this.data = null;
        }

        private class CompressedByteArray
        {
            /// <summary>
            /// GetBuffer can return more bytes than were written, so CompressedSize can count
            /// buffer slack.
            /// </summary>
            public byte[] CompressedData;
            public long Position;
            public long UncompressedLength;

            public CompressedByteArray(byte[] uncompressedData, long position)
            {
                this.CompressedData = Compress(uncompressedData);
                this.Position = position;
                this.UncompressedLength = uncompressedData.Length;
            }


            /// <summary>
            /// Each read decompresses the whole block, and each write decompresses and then
            /// recompresses it.
            /// </summary>
            public byte this[long index]
            {
                get
                {
                    return this.UncompressedData[index];
                }
                set
                {
                    var array = this.UncompressedData;
                    array[index] = value;
                    this.CompressedData = Compress(array);
                }
            }

            public void CopyToArray(byte[] buffer)
            {
                this.CopyToArray(buffer, this.Position);
            }

            public void CopyToArray(byte[] buffer, long index)
            {
                this.UncompressedData.CopyTo(buffer, index);
            }

            public void Append(IEnumerable<byte> buffer)
            {
                var array = buffer.ToArray();
                // The new length is old length plus appended count; Position stays unchanged
                // because only the last block is ever appended to.
                var len = this.UncompressedLength + buffer.Count();
                var newBuffer = new byte[len];
                this.UncompressedData.CopyTo(newBuffer, 0);
                array.CopyTo(newBuffer, this.UncompressedLength);
                this.UncompressedLength = len;
                this.CompressedData = Compress(newBuffer);
            }

            public byte[] UncompressedData
            {
                get
                {
                    return Decompress(this.CompressedData, this.UncompressedLength);
                }
            }

            internal static byte[] Compress(byte[] buffer)
            {
                using(var stream = new MemoryStream())
                {
                    // The GZip stream must be disposed before the buffer is read so that its final
                    // data and trailer are written.
                    using(var zipped = new GZipStream(stream, CompressionMode.Compress))
                    {
                        zipped.Write(buffer, 0, buffer.Length);
                        zipped.Flush();
                    }
                    return stream.GetBuffer();
                }
            }

            internal static byte[] Decompress(byte[] compressed, long originalLength)
            {
                var buffer = new byte[originalLength];
                using(var memory = new MemoryStream(compressed))
                {
                    using(var stream = new GZipStream(memory, CompressionMode.Decompress))
                    {
                        // Reads repeat until the block is filled, and the count is cast to int, so a
                        // block is assumed to be at most int.MaxValue bytes.
                        int total = 0;
                        int n;
                        while(total < originalLength && (n = stream.Read(buffer, total, (int)originalLength - total)) > 0)
                        {
                            total += n;
                        }
                        stream.Close();
                    }
                }
                return buffer;
            }
        }
    }
}
