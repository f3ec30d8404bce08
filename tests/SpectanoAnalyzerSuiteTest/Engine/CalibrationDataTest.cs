/*
 * CopyTo must give the target its own range objects. The copy first shows the source's value, then
 * an edit to the copy must leave the source unchanged, which would fail if the ranges were shared
 * by reference.
 */
using SolbeLor.SpectanoEngine.Engine.CalibrationData;
using Xunit;

namespace SpectanoAnalyzerSuiteTest.Engine
{
    /// <summary>
    /// Calibration data copied into a working copy, whose ranges are then edited.
    /// </summary>
    public class CalibrationDataTest
    {
        [Fact]
        public void EditingACopiedRangeLeavesTheSourceAsItWas()
        {
            var pdc = new PdcCalibrationDataNew();
            pdc.RangeCalibration1_100uA.Gain = 2f;
            var pdcCopy = new PdcCalibrationDataNew();
            Assert.True(pdc.CopyTo(pdcCopy));
            Assert.Equal(2f, pdcCopy.RangeCalibration1_100uA.Gain);
            pdcCopy.RangeCalibration1_100uA.Gain = 3f;
            Assert.Equal(2f, pdc.RangeCalibration1_100uA.Gain);

            // The same check on FDS data, one level deeper: a single calibration frequency inside
            // a range block.
            var fds = new FdsCalibrationData();
            fds.RangeCalibrationBlock2_20uA_28uA.CalibrationFrequency3.Zi_Real = 5f;
            var fdsCopy = new FdsCalibrationData();
            Assert.True(fds.CopyTo(fdsCopy));
            Assert.Equal(5f, fdsCopy.RangeCalibrationBlock2_20uA_28uA.CalibrationFrequency3.Zi_Real);
            fdsCopy.RangeCalibrationBlock2_20uA_28uA.CalibrationFrequency3.Zi_Real = 7f;
            Assert.Equal(5f, fds.RangeCalibrationBlock2_20uA_28uA.CalibrationFrequency3.Zi_Real);
        }
    }
}
