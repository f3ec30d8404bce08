/*
 * Counts running instances across processes with a named system-wide semaphore and allows only
 * one. Each registered instance holds one slot of a semaphore whose count starts at int.MaxValue,
 * so int.MaxValue minus the current count is the number running.
 */
using System;
using System.Threading;
using SpectanoAnalyzerSuite.ResourceLibrary;

namespace SolbeLor.Spectano.Common
{
    public static class SpectanoInstanceTracker
    {
        private static readonly int NumberOfAllowedInstances;
        private static Semaphore InstanceCounter { get; }

        public static int NumberOfRunningInstances
        {
            get
            {
                // Release returns the count before it releases, and WaitOne takes the slot back.
                // For example, two holders leave int.MaxValue - 2, which gives 2. If no slot is
                // held, Release exceeds the maximum and throws SemaphoreFullException.
                int result = int.MaxValue - InstanceCounter.Release();
                InstanceCounter.WaitOne();
                return result;
            }
        }

        static SpectanoInstanceTracker()
        {
            NumberOfAllowedInstances = 1;
            // Every account gets full control, so processes of other users and sessions can open
            // the same Global semaphore.
            var semaphoreSecurity = new System.Security.AccessControl.SemaphoreSecurity();
            var semaphoreAccessRule = new System.Security.AccessControl.SemaphoreAccessRule(
                new System.Security.Principal.SecurityIdentifier(
                    System.Security.Principal.WellKnownSidType.WorldSid, null),
                    System.Security.AccessControl.SemaphoreRights.FullControl,
                    System.Security.AccessControl.AccessControlType.Allow);
            semaphoreSecurity.AddAccessRule(semaphoreAccessRule);

            InstanceCounter = new Semaphore(int.MaxValue, int.MaxValue,
                "Global\\SpectanoInstanceTracker", out bool _, semaphoreSecurity);
        }

        public static void RegisterInstance()
        {
            // The slot is taken before counting. A first instance sees 1 and passes, while a
            // second sees 2, returns its slot and throws.
            InstanceCounter.WaitOne();
            if (NumberOfRunningInstances <= NumberOfAllowedInstances)
                return;

            var errorMessage = string.Format(Exceptions.NumberOfInstancesExceedRange, NumberOfAllowedInstances);
            UnregisterInstance();
            throw new ArgumentException(errorMessage);
        }

        public static bool TryRegisterInstance()
        {
            // Any exception from RegisterInstance is reported as false.
            try
            {
                RegisterInstance();
                return true;
            }
            catch
            {
                return false;
            }
        }

        public static void UnregisterInstance()
        {
            InstanceCounter.Release();
        }
    }
}
