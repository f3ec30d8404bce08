/*
 * Holds a measurement's three device log byte streams (FDS, PC, DPC) and can move them between
 * memory and gzip-compressed files in a per-instance temp folder. Each stream lives in a
 * LargeByteCollection keyed by LoggingDataType. The indexer is the main entry point, and it
 * reloads offloaded data from disk before reading or writing. RemoveFromMemory writes the streams
 * out and drops the dictionary, and the next indexer access or RestoreFromDisk reads them back.
 * For DataContract serialization the streams travel as Base64 strings, and after deserialization
 * UpdateTempFiles moves the instance onto a fresh folder. Information built from the FDS and PC
 * bytes is cached lazily and cleared when a stream changes, and all data access is serialized on
 * one lock shared by every instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using SolbeLor.SpectanoEngine.Engine;
using SolbeLor.SpectanoEngine.Common.Data;
using System.IO;
using System.IO.Compression;

namespace SolbeLor.SpectanoEngine.Data
{
    /// <summary>
    /// Under DataContract serialization only the DataMember items are written: the measurement and
    /// the three Base64 string properties. The dictionary, folder path and guid are not carried
    /// over.
    /// </summary>
    [Serializable]
    [DataContract]
    public sealed class DeviceLogData : IDisposable
    {
        /// <summary>
        /// Runs once when the type is first used and removes this process's temp folder, left by an
        /// earlier run with the same process id. Other instances keep their own folders.
        /// </summary>
        static DeviceLogData()
        {
            // Cleanup old files
            if (System.IO.Directory.Exists(basePath))
                System.IO.Directory.Delete(basePath,true);
        }

        [DataMember(Name = "Measurement", Order = 1)]
        private Measurement measurement;

        /// <summary>
        /// Null whenever nothing is held in memory, because the setter nulls it once the last entry
        /// goes and RemoveFromMemory drops it after writing the files. So null does not mean the
        /// log is empty.
        /// </summary>
        [NonSerialized]
        private Dictionary<LoggingDataType, LargeByteCollection> data;

        /// <summary>
        /// Resolves to the temp folder plus DiranaDeviceLog plus the process id, and each instance
        /// adds its own guid-named subfolder beneath it. As a static initializer it is set before
        /// the static constructor reads it.
        /// </summary>
        private static string basePath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "DiranaDeviceLog", System.Diagnostics.Process.GetCurrentProcess().Id.ToString());

        private LoggingInformationFds fdsInformationCached = null;
        private LoggingInformationPdc pdcInformationCached = null;

        /// <summary>
        /// Names this instance's subfolder under basePath, and UpdateTempFiles replaces it when it
        /// is Guid.Empty.
        /// </summary>
        [NonSerialized]
        private Guid guid = Guid.NewGuid();
        [NonSerialized]
        private string tempFilePath = null;
        [NonSerialized]
        private bool keepInMemory = false;
        /// <summary>
        /// True only while ReadFiles runs, so the setter calls it makes do not trigger another
        /// RestoreFromDisk, and WriteFiles does nothing meanwhile.
        /// </summary>
        private bool readingFromDisk = false;
        [NonSerialized]
        private bool disposed = false;

        /// <summary>
        /// Static, so one lock is shared by every instance. It is re-entrant per thread, which lets
        /// the indexer call RestoreFromDisk and ReadFiles call back into the setter while the lock
        /// is held.
        /// </summary>
        private static object lockObject = new object();

        internal DeviceLogData(Measurement measurement)
        {
            this.measurement = measurement;
            // Reading OnDisk creates the instance folder through TempFilePath, and with a fresh
            // guid that folder starts empty, so nothing is loaded.
            if (this.OnDisk)
            {
                this.RestoreFromDisk();
            }
        }

        internal DeviceLogData(Measurement measurement,IDiranaDevice device):
            this(measurement)
        {
            // TakeWhile stops at the first empty LoggingData block, so blocks after it are
            // ignored, and the DataBytes of the blocks before it are joined in order. An empty
            // result removes the entry through the setter.
            this[LoggingDataType.FDS] = device.LoggingData_FDS.TakeWhile(l => !l.IsEmpty).SelectMany(l => l.DataBytes).ToArray();
            this[LoggingDataType.PC] = device.LoggingData_Pol.TakeWhile(l => !l.IsEmpty).SelectMany(l => l.DataBytes).ToArray();
            this[LoggingDataType.DPC] = device.LoggingData_Depol.TakeWhile(l => !l.IsEmpty).SelectMany(l => l.DataBytes).ToArray();
        }

        internal DeviceLogData(Measurement measurement,byte[] fdsData,byte[] pcData,byte[] dpcData):
            this(measurement)
        {
            this[LoggingDataType.FDS] = fdsData;
            this[LoggingDataType.PC] = pcData;
            this[LoggingDataType.DPC] = dpcData;
        }

        internal DeviceLogData(Measurement measurement, LogData oldLogData) :
            this(measurement)
        {
            if(oldLogData[LoggingDataType.FDS] != null)
                this[LoggingDataType.FDS] = oldLogData[LoggingDataType.FDS].SelectMany(u => BitConverter.GetBytes(u)).ToArray();
            if (oldLogData[LoggingDataType.PC] != null)
                this[LoggingDataType.PC] = oldLogData[LoggingDataType.PC].SelectMany(u => BitConverter.GetBytes(u)).ToArray();
            if (oldLogData[LoggingDataType.DPC] != null)
                this[LoggingDataType.DPC] = oldLogData[LoggingDataType.DPC].SelectMany(u => BitConverter.GetBytes(u)).ToArray();
        }

        /// <summary>
        /// Goes through the public Dispose, so an undisposed instance still disposes its
        /// collections and deletes its temp folder when finalized.
        /// </summary>
        ~DeviceLogData()
        {
            this.Dispose();
        }

        public byte[] this[LoggingDataType type]
        {
            get
            {
                lock(lockObject)
                {
                    // If RemoveFromMemory offloaded the data, it is read back from the gzip files
                    // first, so callers need not know where it lives.
                    if(!this.InMemory && this.OnDisk )
                    {
                        this.RestoreFromDisk();
                    }
                    // Never returns null: a missing type, or any exception from GetArray, yields
                    // an empty array.
                    if(data != null && data.ContainsKey(type))
                    {
                        try
                        {
                            return data[type].GetArray();
                        }
                        catch
                        {
                            return new byte[0];
                        }
                    }
                    else
                        return new byte[0];
                }
            }
            set
            {
                lock(lockObject)
                {
                    // Without this, a write after RemoveFromMemory would build a dictionary
                    // holding only this type. InMemory would then be true, so the other streams
                    // left on disk would never be reloaded.
                    if (!this.InMemory && this.OnDisk)
                    {
                        this.RestoreFromDisk();
                    }
                    if (this.data == null)
                        {
                            data =
                                new Dictionary<LoggingDataType, LargeByteCollection>();
                        }
                    // Null or empty means remove. The file named by the lower-cased type (FDS
                    // becomes fds, as WriteFiles names it) is also deleted, so RestoreFromDisk
                    // cannot bring it back.
                    if (value == null || value.Length == 0)
                    {
                        data.Remove(type);
                        if (this.tempFilePath != null && System.IO.File.Exists(System.IO.Path.Combine(this.tempFilePath, type.ToString().ToLowerInvariant())))
                            System.IO.File.Delete(System.IO.Path.Combine(this.tempFilePath, type.ToString().ToLowerInvariant()));
                    }
                    else if(data.ContainsKey(type))
                            data[type].SetArray(value);
                        else
                            data.Add(type, new LargeByteCollection(value));

                    // Keeps data null rather than an empty dictionary, so InMemory and the null
                    // checks elsewhere agree.
                    if (data.Count == 0)
                        data = null;

                    // FDS clears the FDS cache; any other type, PC or DPC, clears the PC cache.
                    if (type == LoggingDataType.FDS)
                        this.fdsInformationCached = null;
                    else
                        this.pdcInformationCached = null;
                }
            }
        }

        public void Set(LoggingDataType type, LoggingData[] loggingData)
        {
            // Null or empty input leaves the existing data untouched, unlike assigning null
            // through the indexer.
            if (loggingData != null && loggingData.Length > 0 )
            {
                try
                {
                    // Clearing first makes the first Append go through the setter and start a new
                    // collection instead of extending old data.
                    this[type] = null;

                    // As in the device constructor, blocks after the first empty one are skipped.
                    foreach (var l in loggingData.TakeWhile(l => !l.IsEmpty))
                    {
                        Append(type,l.DataBytes);
                    }
                }
                catch
                {
                    // On any failure the type is cleared rather than left half-filled.
                    this[type] = null;
                }
            }
            
        }

        public void Append(LoggingDataType type, IEnumerable<byte> data)
        {
            // An existing collection is extended in place and its cache invalidated. Otherwise the
            // setter creates the entry, reloading offloaded data first.
            if(this.data != null && this.data.ContainsKey(type))
            {
                this.data[type].AddRange(data);
                if (type == LoggingDataType.FDS)
                    this.fdsInformationCached = null;
                else
                    this.pdcInformationCached = null;
            }
            else
                this[type] = data.ToArray();
        }

        public int MeasurementSequenceId => this.measurement.MeasurementSequenceId;

        /// <summary>
        /// The ?? keeps only a non-null result, so when there is no FDS data
        /// GetLoggingInformationFds runs again on every access.
        /// </summary>
        public LoggingInformationFds LogInformationFDS => this.fdsInformationCached ?? (this.fdsInformationCached = GetLoggingInformationFds());

        /// <summary>
        /// Built from the PC stream only, yet the cache is also cleared when DPC changes.
        /// </summary>
        public LoggingInformationPdc LogInformationPC => this.pdcInformationCached ?? (this.pdcInformationCached = GetloggingInformationPdc());


        // DataContract properties

        [DataMember(Name = "LogDataFDS", Order = 2)]
        private string LogDataFds
        {
            get
            {
                // Serializing reloads offloaded data, because GetSerializedString calls
                // RestoreFromDisk.
                return GetSerializedString(LoggingDataType.FDS);
            }
            set
            {
                // Runs during deserialization. Invalid Base64 is dropped silently and the type
                // stays unset.
                SetFromString(LoggingDataType.FDS, value);
            }
        }

        [DataMember(Name = "LogDataPC", Order = 3)]
        private string LogDataPc
        {
            get
            {
                return GetSerializedString(LoggingDataType.PC);
            }
            set
            {
                SetFromString(LoggingDataType.PC,value);
            }
        }

        [DataMember(Name = "LogDataDPC", Order = 4)]
        private string LogDataDpc
        {
            get
            {
                return GetSerializedString(LoggingDataType.DPC);
            }
            set
            {
                SetFromString(LoggingDataType.DPC, value);
            }
        }

        public bool KeepInMemory
        {
            get
            {
                return this.keepInMemory;
            }
            set
            {
                this.keepInMemory = value;
                
            }
        }

        /// <summary>
        /// Data offloaded by RemoveFromMemory counts as not in memory.
        /// </summary>
        public bool InMemory { get { return data != null && data.Count > 0; }}

        /// <summary>
        /// True if any of the three files exists. Going through TempFilePath creates the folder
        /// when it is missing.
        /// </summary>
        public bool OnDisk { get { return System.IO.File.Exists(System.IO.Path.Combine(this.TempFilePath, "fds")) ||
                                          System.IO.File.Exists(System.IO.Path.Combine(this.TempFilePath, "pc")) ||
                                          System.IO.File.Exists(System.IO.Path.Combine(this.TempFilePath, "dpc")); } }

        public bool IsEmpty
        {
            get
            {
                // Looks at memory only, so an instance whose data sits on disk reports empty until
                // something reloads it.
                if(data != null && data.Count > 0)
                    return data.All(d => d.Value == null || d.Value.Count == 0);
                return true;
            }
        }

        public void RemoveFromMemory()
        {
            lock (lockObject)
            {
                // Nothing is written when data is already null, so a second call leaves the first
                // files in place.
                if (this.InMemory)
                {
                    // Write file to disk
                    this.WriteFiles();
                    // Dropping the dictionary lets the collections be reclaimed, and GC.Collect
                    // forces a collection right away.
                    data = null;
                    GC.Collect();
                }
            }

        }

        public void RestoreFromDisk()
        {
            lock(lockObject)
            {
                // readingFromDisk blocks re-entry from the setters that ReadFiles calls, and the
                // InMemory check stops a reload from overwriting data already in memory.
                if (!this.InMemory && !this.readingFromDisk && this.OnDisk)
                {
                    this.ReadFiles();
                }
            }
        }

        internal void UpdateTempFiles()
        {
            // If the guid is Guid.Empty or the cached path no longer matches it, offloaded data is
            // pulled into memory and the old folder removed. A new guid and path are then
            // assigned, so instances with an empty guid stop sharing one folder.
            if (System.IO.Path.Combine(basePath, this.guid.ToString("N")) != this.tempFilePath || this.guid == Guid.Empty)
            {
                try
                {
                    // RestoreFromDisk runs first so the data survives the folder delete. Errors,
                    // including a null tempFilePath, are ignored.
                    this.RestoreFromDisk();
                    // Remove folder with device files
                    System.IO.Directory.Delete(this.tempFilePath, true);
                }
                catch
                {
                    // Ignore
                }

                if (this.guid == Guid.Empty)
                    this.guid = Guid.NewGuid();
                // Reset so that TempFilePath rebuilds the path and recreates the folder from the
                // new guid on next use.
                this.tempFilePath = null;
            }
        }

        internal string TempFilePath
        {
            get
            {
                // The path is computed once and cached. The folder is recreated on any access if
                // it was deleted, so callers can assume it exists.
                if (this.tempFilePath == null)
                {
                    this.tempFilePath = System.IO.Path.Combine(basePath, this.guid.ToString("N"));
                }

                if (!System.IO.Directory.Exists(this.tempFilePath))
                    System.IO.Directory.CreateDirectory(this.tempFilePath);

                return this.tempFilePath;
            }
        }

        internal LoggingInformationFds GetLoggingInformationFds()
        {
            lock (lockObject)
            {
                this.RestoreFromDisk();
                LargeByteCollection data = null;
                // Built from the in-memory FDS bytes after any reload. Returns null when FDS is
                // absent or empty.
                if (this.data != null && this.data.TryGetValue(LoggingDataType.FDS, out data) && data != null && data.Count > 0)
                    return new LoggingInformationFds(data.GetArray());
                else
                    return null;
            }
        }

        internal LoggingInformationPdc GetloggingInformationPdc()
        {
            lock (lockObject)
            {
                this.RestoreFromDisk();
                LargeByteCollection data = null;
                if (this.data != null && this.data.TryGetValue(LoggingDataType.PC, out data) && data != null && data.Count > 0)
                    return new LoggingInformationPdc(data.GetArray());
                else
                    return null;
            }
        }

        private string GetSerializedString(LoggingDataType type)
        {
            this.RestoreFromDisk();
            if (this.data != null && this.data.ContainsKey(type))
            {
                try
                {
                    // InsertLineBreaks breaks the text every 76 characters, and every 3 bytes
                    // become 4 characters, so 300 bytes give 400 characters over 6 lines. Running
                    // out of memory yields null, and the type is then not restored on
                    // deserialization.
                    return Convert.ToBase64String(this.data[type].GetArray(), Base64FormattingOptions.InsertLineBreaks);
                }
                catch(OutOfMemoryException)
                {
                    return null;
                }
            }
            else
                return null;
        }

        private bool SetFromString(LoggingDataType type,String serializedData)
        {
            if(serializedData != null)
            {
                try
                {
                    // FromBase64String skips the line breaks GetSerializedString inserted.
                    // Malformed text throws, which is caught and reported as false.
                    this[type] = System.Convert.FromBase64String(serializedData);
                    return true;
                }
                catch
                {
                    // Ignore
                    return false;
                }
            }
            else
                return false;
        }

        private void WriteFiles()
        {
            // Skipped while ReadFiles is loading, and a type with no bytes gets no file.
            if (!this.readingFromDisk)
            {
                if (this[LoggingDataType.FDS] != null && this[LoggingDataType.FDS].Length > 0)
                    this.WriteDataToFile(Path.Combine(this.TempFilePath, "fds"), this[LoggingDataType.FDS]);
                if (this[LoggingDataType.PC] != null && this[LoggingDataType.PC].Length > 0)
                    this.WriteDataToFile(Path.Combine(this.TempFilePath, "pc"), this[LoggingDataType.PC]);
                if (this[LoggingDataType.DPC] != null && this[LoggingDataType.DPC].Length > 0)
                    this.WriteDataToFile(Path.Combine(this.TempFilePath, "dpc"), this[LoggingDataType.DPC]);
            }
        }

        private void ReadFiles()
        {
            try
            {
                // Cleared in finally, so a failed read does not block later reloads.
                this.readingFromDisk = true;
                if (System.IO.File.Exists(Path.Combine(this.TempFilePath, "fds")))
                    this[LoggingDataType.FDS] = this.ReadDataFromFile(Path.Combine(this.TempFilePath, "fds"));
                if (System.IO.File.Exists(Path.Combine(this.TempFilePath, "pc")))
                    this[LoggingDataType.PC] = this.ReadDataFromFile(Path.Combine(this.TempFilePath, "pc"));
                if (System.IO.File.Exists(Path.Combine(this.TempFilePath, "dpc")))
                    this[LoggingDataType.DPC] = this.ReadDataFromFile(Path.Combine(this.TempFilePath, "dpc"));
            }
            finally
            {
                this.readingFromDisk = false;
            }
        }

        private void WriteDataToFile(string fileName, byte[] data)
        {
            // FileMode.Create overwrites any earlier file, so a second offload replaces the old
            // contents.
            using (var fs = new FileStream(fileName, FileMode.Create))
            {
                // The inner using disposes the GZipStream before the file stream closes, so the
                // compressed tail reaches the file.
                using (var gs = new GZipStream(fs, CompressionMode.Compress))
                {
                    gs.Write(data, 0, data.Length);
                    gs.Flush();
                }
                fs.Close();
            }
        }

        private byte[] ReadDataFromFile(string fileName)
        {
            var buffer = new byte[1024];
            var byteList = new List<byte>();
            using (var fs = new FileStream(fileName, FileMode.Open))
            {
                using (var gs = new GZipStream(fs, CompressionMode.Decompress))
                {
                    int cnt;
                    // Reads 1024-byte chunks until Read returns 0, and Take(cnt) copies only the
                    // filled bytes. For example, 2500 bytes arrive as 1024, 1024 and 452.
                    while ((cnt = gs.Read(buffer, 0, 1024)) > 0)
                    {
                        byteList.AddRange(buffer.Take(cnt));
                    }
                }
                fs.Close();
            }

            return byteList.ToArray();
        }

        #region IDisposable Members

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                // Dispose() always passes true, so the collections are disposed, references
                // cleared and the folder removed.
                if (disposing)
                {
                    if (this.data != null)
                    {
                        foreach (var d in data)
                        {
                            d.Value.Dispose();
                        }
                    }
                    measurement = null;
                    data = null;
                    try
                    {
                        // The folder is removed only if TempFilePath was ever resolved. Failures
                        // such as a locked file are ignored.
                        if (this.tempFilePath != null && System.IO.Directory.Exists(this.tempFilePath))
                            System.IO.Directory.Delete(this.tempFilePath, true);
                    }
                    catch
                    {
                        // Ignore
                    }
                }
            }
            // Once set, any later Dispose call does nothing.
            this.disposed = true;

        }

        #endregion

        

        /// <summary>
        /// Runs after every DataMember setter. Those setters already went through TempFilePath, so
        /// UpdateTempFiles moves the instance onto its own fresh folder.
        /// </summary>
        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            this.UpdateTempFiles();
        }
    }
}
