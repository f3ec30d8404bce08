using System;
using System.Runtime.InteropServices;

namespace SolbeLor.Tools.Common.Helper
{
    /// <summary>
    /// Power requests of Windows (PowerCreateRequest/PowerSetRequest) that keep the computer from
    /// sleeping while, for instance, a measurement runs; the reason is shown to the user by
    /// <c>powercfg /requests</c>. Other systems have no such requests, there nothing is done.
    /// </summary>
    public class NativePowerRequests
    {
        private const int PowerRequestSystemRequired = 1;
        private const int PowerRequestAwayModeRequired = 2;
        private const uint PowerRequestContextVersion = 0;
        private const uint PowerRequestContextSimpleString = 0x1;

        private readonly string reason;
        private readonly object sync = new object();
        private IntPtr request = IntPtr.Zero;

        public NativePowerRequests(string reason)
        {
            this.reason = reason;
        }

        /// <summary>
        /// Keeps the system running (in away mode rather than sleep) until <see cref="ClearRequests"/>.
        /// </summary>
        public void RequestAwayModeRequired()
        {
            if (Environment.OSVersion.Platform != PlatformID.Win32NT)
                return;

            lock (sync)
            {
                if (request != IntPtr.Zero)
                    return;

                var context = new ReasonContext
                {
                    Version = PowerRequestContextVersion,
                    Flags = PowerRequestContextSimpleString,
                    SimpleReasonString = reason ?? string.Empty,
                };
                request = PowerCreateRequest(ref context);
                PowerSetRequest(request, PowerRequestSystemRequired);
                PowerSetRequest(request, PowerRequestAwayModeRequired);
            }
        }

        /// <summary>
        /// Withdraws the requests made, so the system may sleep again.
        /// </summary>
        public void ClearRequests()
        {
            lock (sync)
            {
                if (request == IntPtr.Zero)
                    return;

                PowerClearRequest(request, PowerRequestAwayModeRequired);
                PowerClearRequest(request, PowerRequestSystemRequired);
                CloseHandle(request);
                request = IntPtr.Zero;
            }
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct ReasonContext
        {
            public uint Version;
            public uint Flags;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string SimpleReasonString;
        }

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern IntPtr PowerCreateRequest(ref ReasonContext context);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool PowerSetRequest(IntPtr powerRequest, int requestType);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool PowerClearRequest(IntPtr powerRequest, int requestType);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool CloseHandle(IntPtr handle);
    }
}
