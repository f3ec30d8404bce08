/*
 * Sets the folder of the virtual device, waits for a device to come online, configures one
 * frequency sweep with its voltage, test cell and sample thickness, runs it, prints one line per
 * frequency point, shuts the device down and turns the outcome into the exit code.
 */
using System;
using System.IO;
using SolbeLor.MaterialAnalyzer.AutomationInterface;
using SolbeLor.MaterialAnalyzer.AutomationInterface.Enumerations;
using SolbeLor.SpectanoEngine.Engine;

namespace AutomationInterfaceExample
{
    /// <summary>
    /// Runs an FDS sweep through the automation interface on the virtual device found in the
    /// folder given as first argument, and prints capacitance and tan delta per frequency.
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            // A relative path given as argument is resolved against the current directory.
            DiranaDeviceManager.VirtualDiranaDevicePath = Path.GetFullPath(args.Length > 0 ? args[0] : AppDomain.CurrentDomain.BaseDirectory);

            using (var spectano = new Spectano100())
            {
                // Leaving here still disposes the device through the using block.
                if (!spectano.IsOnlineDelayed(10000))
                {
                    Console.Error.WriteLine("No device is online.");
                    return 1;
                }
                Console.WriteLine("Connected to " + spectano.SerialNumber);

                var sweep = spectano.Sweep.CreateFrequencySweepMeasurement();
                sweep.FrequencySweepSettings.ConfigureFdsFrequencyRange(1000, 1, 2);
                sweep.MeasurementSettings.FdsOutputVoltage = 200;
                sweep.TestCell.ConfigureDiskElectrodeWithoutGuardRingTestCell(0.05);
                sweep.TestCellSample.SampleThickness = 0.001;

                ExecutionState state = sweep.ExecuteMeasurement();
                // Results are printed whatever the state is.
                Console.WriteLine("Sweep: " + state);

                var results = sweep.Results;
                for (int i = 0; i < results.FrequencyPoints.Length; i++)
                {
                    // Frequency with four significant digits right-aligned in ten characters;
                    // capacitance (real part) and tan delta in exponent form with four decimals.
                    Console.WriteLine("{0,10:G4} Hz   C = {1:E4} F   tan delta = {2:E4}",
                        results.FrequencyPoints[i], results.ComplexCapacitance[i].Real, results.TangentDelta[i]);
                }

                spectano.ShutDown(false);
                // Exit code 0 only for Ok, 2 for any other state, and 1 when no device came
                // online.
                return state == ExecutionState.Ok ? 0 : 2;
            }
        }
    }
}
