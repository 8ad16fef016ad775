using System.Collections.Generic;
using System.Text;
using CalroMex.Services;
using Microsoft.AppCenter.Analytics;

namespace CalroMex.Droid
{
    public class DroidLogger : ILogger
    {
        public void Debug(string message, StringBuilder log = null)
        {
            System.Diagnostics.Debug.WriteLine(message);
            if (log != null)
            {
                // Locking the builder keeps lines from concurrent callers from interleaving.
                lock (log)
                {
                    log.AppendLine(message);
                }
            }
        }

        public void Event(LoggerEventName name, Dictionary<string, string> properties = null, Dictionary<string, double> metrics = null)
        {
            Debug("Event: " + name);
            // Events are sent when the locator is null. Only SendTelemetry set to false stops
            // them.
            if (App.ViewModelLocator?.GeneralSettings.SendTelemetry != false)
            {
                Analytics.TrackEvent(name.ToString(), properties);
            }
        }
    }
}
