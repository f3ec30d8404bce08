using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using Microsoft.ApplicationInsights;
using Microsoft.ApplicationInsights.Extensibility;
using SolbeLor.Tools.Telemetry.ApplicationTelemetries;
using SolbeLor.Tools.Telemetry.OperatingSystemExceptions;
using SolbeLor.Tools.Telemetry.Properties;

namespace SolbeLor.Tools.Telemetry
{
    /// <summary>
    /// Holds the telemetry client of the program. Nothing is sent while no instrumentation key is set
    /// or the user has not consented: <see cref="Client"/> is null then, and every caller uses
    /// <c>Client?.TrackEvent(...)</c>.
    /// </summary>
    public static class TelemetryManager
    {
        private static TelemetryClient client;

        /// <summary>
        /// The client, or null while telemetry is not initialized or consent is withdrawn.
        /// </summary>
        public static TelemetryClient Client => Settings.Default.IsEnabled == true ? client : null;

        /// <summary>
        /// Asks the user for consent, stores the answer and initializes telemetry when it is given.
        /// </summary>
        /// <param name="globalProperties">Properties sent with every event; may be null.</param>
        /// <param name="owner">The window that owns the question.</param>
        /// <returns>The answer.</returns>
        public static bool AskConsent(IDictionary<string, string> globalProperties, Window owner)
        {
            var question = Resources.ConsentQuestion;
            var caption = Resources.ConsentCaption;
            var answer = owner != null
                ? MessageBox.Show(owner, question, caption, MessageBoxButton.YesNo, MessageBoxImage.Question)
                : MessageBox.Show(question, caption, MessageBoxButton.YesNo, MessageBoxImage.Question);

            var consent = answer == MessageBoxResult.Yes;
            Settings.Default.IsEnabled = consent;
            Settings.Default.Save();

            if (consent)
            {
                InitializeAsync(globalProperties);
            }

            return consent;
        }

        /// <summary>
        /// Creates the client when a key is set and consent is given; otherwise leaves it null.
        /// </summary>
        /// <param name="globalProperties">Properties sent with every event; may be null.</param>
        public static Task InitializeAsync(IDictionary<string, string> globalProperties)
        {
            var key = Settings.Default.InstrumentationKey;
            if (client != null || Settings.Default.IsEnabled != true || string.IsNullOrWhiteSpace(key))
            {
                return Task.FromResult(false);
            }

            var configuration = new TelemetryConfiguration { ConnectionString = "InstrumentationKey=" + key };
            var newClient = new TelemetryClient(configuration);
            ApplicationContext.Fill(newClient.Context, globalProperties);
            client = newClient;
            UnhandledExceptionTracker.Attach(() => Client);

            return Task.FromResult(true);
        }
    }
}
