/*
 * Exercises the engine's message layer without hardware. ScriptedPort stands in for the USB port:
 * it records every frame DiranaDevice writes and hands back one prepared frame per write, so each
 * test scripts the device's replies in the order the requests will be sent. The answer frames are
 * built with the same message classes the device parses, through GetMessageData. They are read
 * back through ProcessMessage, Start, LoadMeasurementResults, or CreateResponse followed by
 * SetMessageData, and the assertions check both the parsed answer and the bytes written.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using SolbeLor.SpectanoEngine.Engine;
using SolbeLor.SpectanoEngine.Engine.Messages;
using Xunit;

namespace SpectanoAnalyzerSuiteTest.Engine
{
    /// <summary>
    /// What the USB transport rests on: the CRC, the framing of messages and their round trip
    /// through <see cref="DiranaDevice.ProcessMessage"/>, fed by a device that answers with
    /// prepared frames.
    /// </summary>
    public class MessageFramingTest
    {
        [Fact]
        public void Crc16IsTheXmodemChecksum()
        {
            byte[] data = Encoding.ASCII.GetBytes("123456789");

            // The nine ASCII digits are the common check input for CRC-16 variants; a change of
            // polynomial, initial value or bit order would give a different value here.
            Assert.Equal(0x31C3, EngineHelper.CalculateCRC16(data, 0, data.Length));
        }

        [Fact]
        public void StatusRequestGetsTheParsedStatusAnswer()
        {
            // The scripted answer is a complete status frame; its first and fourth constructor
            // values come back as RuntimeStatus and RuntimeError below.
            var port = new ScriptedPort(new StatusInformationMessage(0x0060, 1, 0, 0x0004).GetMessageData());
            var device = new DiranaDevice(port);

            var answer = device.ProcessMessage(new RequestStatusMessage(), 2, 100) as StatusInformationMessage;

            Assert.NotNull(answer);
            Assert.Equal(0x0060, answer.RuntimeStatus);
            Assert.Equal(0x0004, answer.RuntimeError);
            // Single also checks that the request went out exactly once, with no retry.
            byte[] request = port.Written.Single();
            // The request frame is four header bytes followed by their CRC, stored low byte first
            // as BitConverter reads it on a little-endian machine.
            Assert.Equal(new byte[] { (byte)'I', 5, 3, 0 }, request.Take(4));
            Assert.Equal(EngineHelper.CalculateCRC16(request, 0, 4), BitConverter.ToUInt16(request, 4));
        }

        [Fact]
        public void BrokenOrForeignFramesAreRetriedThenGiveNull()
        {
            byte[] corrupted = new StatusInformationMessage(1, 0, 0, 0).GetMessageData();
            // Flipping a byte after the header breaks the CRC check, and changing the second byte
            // of the next frame makes a frame the device does not take as the answer.
            corrupted[5] ^= 0xFF;
            byte[] foreign = new StatusInformationMessage(1, 0, 0, 0).GetMessageData();
            foreign[1] = 9;
            // The empty third answer makes every Read fail, so the last try also gets nothing.
            var port = new ScriptedPort(corrupted, foreign, new byte[0]);
            var device = new DiranaDevice(port);

            Assert.Null(device.ProcessMessage(new RequestStatusMessage(), 2, 100));
            // With 2 as the second argument the request goes out three times, once for each
            // scripted answer, before ProcessMessage gives null.
            Assert.Equal(3, port.Written.Count);
        }

        [Fact]
        public void CommandIsTakenOnlyWithoutCommunicationError()
        {
            // Each Start sends one request and takes one status answer; the second answer carries
            // a nonzero third field, and Start then reports false.
            var device = new DiranaDevice(new ScriptedPort(
                new StatusInformationMessage(0, 0, 0, 0).GetMessageData(),
                new StatusInformationMessage(0, 0, 0x0040, 0).GetMessageData()));

            Assert.True(device.Start());
            Assert.False(device.Start());
        }

        [Fact]
        public void ResultBlocksAreReadUntilTheLastAndReported()
        {
            // The first block announces more results, so the device asks again; the last-results
            // status of the second block ends the reading.
            var port = new ScriptedPort(
                new MeasurementResultsMessage(Measurement.Ch1FDS, MeasurementStatus.MoreMeasurementResultsAvailable,
                    new[] { 1000f, 1.5f, -0.25f }).GetMessageData(),
                new MeasurementResultsMessage(Measurement.Ch1PC, MeasurementStatus.LastMeasurementResults,
                    new[] { 2e-9f, 1e-9f }).GetMessageData());
            var device = new DiranaDevice(port);

            Assert.True(device.LoadMeasurementResults());

            // An FDS block is read as triples of frequency, real and imaginary part, so three
            // values give one point.
            FDSResultPoint point = device.Results.FDS_Ch1.Single();
            Assert.Equal(1000.0, point.Frequency);
            Assert.Equal(1.5, point.Real);
            Assert.Equal(-0.25, point.Imag);
            // The two current values of the PC block become two polarisation points with times 0
            // and 1.
            Assert.Equal(new[] { 0, 1 }, device.Results.I_Pol_Ch1.Select(p => p.Time));
            // Bytes 4 and 5 of each request carry the result type: from the start first, then
            // next.
            Assert.Equal(new[] { (ushort)ResultType.SendFromStart, (ushort)ResultType.SendNext },
                port.Written.Select(w => BitConverter.ToUInt16(w, 4)).ToArray());
        }

        [Fact]
        public void SequenceAndVersionSurviveTheirWireForm()
        {
            // Two points and nondefault times, so the round trip shows that each field reaches its
            // own slot.
            var settings = new MeasurementSettings { FDS_EndFrequency = 1f, PolarizationTime = 120, FDS_PDC_Pause = 3 };
            settings.MeasurementPoints.Add(new MeasurementPoint(1000f, 2));
            settings.MeasurementPoints.Add(new MeasurementPoint(0.1f, 1));
            byte[] sequence = new MeasurementSequenceMessage(settings).GetMessageData();
            var version = new VersionInformation();
            version.DIRANA.SerialNumberString = "AB123C";
            byte[] versionFrame = new VersionInformationMessage(version).GetMessageData();

            // The character picks the message type CreateResponse builds, and the cast fails if it
            // builds another one.
            var sequenceBack = (MeasurementSequenceMessage)DiranaDevice.CreateResponse(null, 'R');
            sequenceBack.SetMessageData(sequence);
            var copy = new MeasurementSettings();
            sequenceBack.CopyTo(copy);
            var versionBack = (VersionInformationMessage)DiranaDevice.CreateResponse(null, 'V');
            versionBack.SetMessageData(versionFrame);
            var versionCopy = new VersionInformation();
            versionCopy.SetVersionInformationFromMessage(versionBack);

            // Each frame is twice its length constant long.
            Assert.Equal(EngineCommonDefs.SequenceMessageLength * 2, sequence.Length);
            Assert.Equal(new[] { 1000f, 0.1f }, copy.MeasurementPoints.Select(p => p.Frequency));
            Assert.Equal(120, copy.PolarizationTime);
            Assert.Equal(3, copy.FDS_PDC_Pause);
            Assert.Equal(EngineCommonDefs.VersionInformationMessageLength * 2, versionFrame.Length);
            Assert.Equal("AB123C", versionCopy.DIRANA.SerialNumberString);
        }

        /// <summary>
        /// A connected port that answers each written message with the next prepared frame.
        /// </summary>
        private sealed class ScriptedPort : IDeviceCommand
        {
            /// <summary>
            /// Answers in script order; each write takes the next one.
            /// </summary>
            private readonly Queue<byte[]> answers;
            /// <summary>
            /// Bytes of the current answer not yet read; it starts empty, so a Read before any
            /// Write gives an empty array.
            /// </summary>
            private byte[] pending = new byte[0];

            public ScriptedPort(params byte[][] answers)
            {
                this.answers = new Queue<byte[]>(answers);
            }

            public List<byte[]> Written { get; } = new List<byte[]>();

            public bool IsConnected => true;

            public IntPtr DeviceHandle => new IntPtr(1);

            public bool Connect(string serialNumber) => true;

            public bool Disconnect() => true;

            public bool Purge() => true;

            public bool CyclePort() => true;

            public bool Write(byte[] data)
            {
                Written.Add(data);
                // A new write drops any unread rest of the previous answer, and once the script
                // runs out the device reads nothing.
                pending = answers.Count > 0 ? answers.Dequeue() : new byte[0];
                return true;
            }

            /// <summary>
            /// Goes through the byte overload, so message writes are recorded and answered the same
            /// way.
            /// </summary>
            public bool Write(IMessage message) => Write(message.GetMessageData());

            public byte[] Read(int numberOfBytes, int rxTimeout)
            {
                // Consumed bytes are dropped even when too few are left, so a short answer is lost
                // as a whole: with 6 bytes pending, Read(4) returns four, and the next Read(4)
                // returns an empty array and leaves nothing pending.
                byte[] read = pending.Take(numberOfBytes).ToArray();
                pending = pending.Skip(numberOfBytes).ToArray();
                return read.Length == numberOfBytes ? read : new byte[0];
            }
        }
    }
}
