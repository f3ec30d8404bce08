/*
 * Stamps a telemetry context with the program version, a fresh session Id and the operating system
 * version, then copies any global properties onto it.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Microsoft.ApplicationInsights.DataContracts;

namespace SolbeLor.Tools.Telemetry.ApplicationTelemetries
{
    /// <summary>
    /// Describes the running program (version, session, operating system) on every event.
    /// </summary>
    internal static class ApplicationContext
    {
        internal static void Fill(TelemetryContext context, IDictionary<string, string> globalProperties)
        {
            // Falls back to this library's assembly when GetEntryAssembly returns null.
            var assembly = Assembly.GetEntryAssembly() ?? typeof(ApplicationContext).Assembly;
            context.Component.Version = assembly.GetName().Version?.ToString();
            context.Session.Id = Guid.NewGuid().ToString();
            context.Device.OperatingSystem = Environment.OSVersion.ToString();

            if (globalProperties == null) return;
            foreach (var property in globalProperties)
            {
                // Indexing replaces a value already stored under the key, where Add would throw.
                context.GlobalProperties[property.Key] = property.Value;
            }
        }
    }
}
