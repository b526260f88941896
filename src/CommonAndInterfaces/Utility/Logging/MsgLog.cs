using System;
using Lornevia.CommonAndInterfaces.Interop.StatusMessageManagement;
using Lornevia.CommonAndInterfaces.ManagedInterfaces;

namespace Lornevia.CommonAndInterfaces.Utility.Logging
{
    /// <summary>
    /// Process-wide message log. Maintenance and alarm messages go to the status message logger
    /// of the integrator it was initialized with; debug messages are only written out.
    /// </summary>
    public static class MsgLog
    {
        private static IStatusMessageLogger _logger;

        public static bool IsOk { get; private set; }

        public static void Initialize(IIntegrator integrator)
        {
            _logger = integrator.LocateService(typeof(IStatusMessageLogger)) as IStatusMessageLogger;
            IsOk = true;
        }

        public static void LogDebugMessage(string text)
        {
            Console.Error.WriteLine("Debug: " + text);
        }

        public static void LogMaintenanceMessage(string text)
        {
            if (_logger != null)
                _logger.LogMessage("", text);
        }

        public static void LogOperationalAlarmMessageByID(string messageId, string caption, string text, bool audible, bool popup)
        {
            if (_logger != null)
                _logger.LogMessage(messageId, caption + text);
        }
    }
}
