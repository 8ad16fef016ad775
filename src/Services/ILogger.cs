using System.Collections.Generic;
using System.Text;

namespace CalroMex.Services
{
    public interface ILogger
    {
        void Debug(string message, StringBuilder log = null);
        void Event(LoggerEventName name, Dictionary<string, string> properties = null, Dictionary<string, double> metrics = null);
    }
}
