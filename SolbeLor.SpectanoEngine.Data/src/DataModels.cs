using System;
using SolbeLor.SpectanoEngine.Data.Properties;

namespace SolbeLor.SpectanoEngine.Data
{
    /// <summary>
    /// Contains general methods for physic calculations and default settings.
    /// </summary>
    public static class DataModels
    {
        /// <summary>
        /// Boltzmann constant
        /// </summary>
        public static readonly double BoltzmannConstant = 8.617343E-5;

        /// <summary>
        /// Vacuum permittivity in F/m.
        /// </summary>
        public static readonly double Epsilon0 = 8.854E-12;

        /// <summary>
        /// Members are stored with ToString and read back with a case-sensitive Enum.Parse, so
        /// renaming one breaks existing settings.
        /// </summary>
        public enum EquivalentCircuit
        {
            parallel, series
        }

        /// <summary>
        /// The default relative permittivity of pressboard and paper insulation.
        /// </summary>
        public static double DefaultPermittivity
        {
            get { return Settings.Default.Permittivity; }
            set
            {
                Settings.Default.Permittivity = value;
                // Every set persists the user settings at once.
                Settings.Default.Save();
            }
        }

        /// <summary>
        /// The default activation energy of pressboard and paper.
        /// </summary>
        public static double ActivationEnergyPressboard
        {
            get { return Settings.Default.ActivationEnergyPressboard; }
            set
            {
                Settings.Default.ActivationEnergyPressboard = value;
                Settings.Default.Save();
            }
        }

        /// <summary>
        /// The default activation energy of insulating oil.
        /// </summary>
        public static double ActivationEnergyOil
        {
            get { return Settings.Default.ActivationEnergyOil; }
            set
            {
                Settings.Default.ActivationEnergyOil = value;
                Settings.Default.Save();
            }
        }

        /// <summary>
        /// Calculates the conductivity of an isulation.
        /// </summary>
        /// <param name="conductivityAtT1">The conductivity value at t1.</param>
        /// <param name="t1">The lower temperature in K</param>
        /// <param name="t2">The higher temperature in K</param>
        /// <returns>The insultion conductivity at temperature t2.</returns>
        public static double CalculateConductivity(double conductivityAtT1, double t1, double t2)
        {
            // This overload always uses the oil activation energy.
            return CalculateConductivity(conductivityAtT1, t1, t2, ActivationEnergyOil);
        }

        /// <summary>
        /// Calculates the conductivity of an isulation.
        /// </summary>
        /// <param name="conductivityAtT1">The conductivity  value at t1.</param>
        /// <param name="t1">The lower temperature in K</param>
        /// <param name="t2">The higher temperature in K</param>
        /// <param name="activationEnergy">The activation energy in eV.</param>
        /// <returns>The insultion conductivity at temperature t2.</returns>
        public static double CalculateConductivity(double conductivityAtT1, double t1, double t2, double activationEnergy)
        {
            // With t2 above t1, r is negative and the conductivity grows. For example, t1 293 and
            // t2 303 give r ≈ −1.13e-4, and with 0.9 eV the factor is exp(1.18) ≈ 3.2. A
            // temperature of 0 makes r infinite.
            double r = 1 / t2 - 1 / t1;

            // BoltzmannConstant is in eV/K, matching an activation energy in eV.
            return conductivityAtT1 * Math.Exp(-r * activationEnergy / BoltzmannConstant);
        }

        /// <summary>
        /// Gets or sets the default equivalent circuit, paralell or series.
        /// </summary>
        public static EquivalentCircuit DefaultEquivalentCircuit
        {
            set
            {
                // Only a real change saves the settings and raises the event.
                if (value != DefaultEquivalentCircuit)
                {
                    Settings.Default.EquivalentCircuit = value.ToString();
                    Settings.Default.Save();
                    RaiseDefaultEquivalentCircuitChanged();
                }
            }
            get
            {
                // Parses the stored string on every read; an unknown value throws
                // ArgumentException.
                return (EquivalentCircuit) Enum.Parse(typeof(EquivalentCircuit), Settings.Default.EquivalentCircuit);
            }
        }

        /// <summary>
        /// Occurs when DefaultEquivalentCircuit is set.
        /// </summary>
        public static event EventHandler DefaultEquivalentCircuitChanged;

        private static void RaiseDefaultEquivalentCircuitChanged()
        {
            if (DefaultEquivalentCircuitChanged != null)
            {
                // The sender is null because the owner is static.
                DefaultEquivalentCircuitChanged(null, EventArgs.Empty);
            }
        }
    }
}
