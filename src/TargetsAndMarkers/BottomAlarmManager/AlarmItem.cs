using Lornevia.CommonAndInterfaces.Interop.StatusMessageManagement;

namespace Lornevia.TargetsAndMarkers.BottomAlarmManager
{
    /// <summary>
    /// Summary description for AlarmItem.
    /// </summary>
    public class AlarmItem
    {
        /// <summary>
        /// Id of the profile causing this item on alarm
        /// </summary>
        public string ProfileId;

        /// <summary>
        /// Ping number when this item was registered 
        /// </summary>
        public ulong PingNo;

        /// <summary>
        /// Range
        /// </summary>
        public string Range;

        /// <summary>
        /// Depth
        /// </summary>
        public string Depth;

        /// <summary>
        /// Profile point index taken from the fifth colon-separated field of the hit entry.
        /// </summary>
        public string ProfilePointCausingAlarm;

        /// <summary>
        /// The raw hit entry for one profile, later split again by LogMessages to build the message
        /// text.
        /// </summary>
        public string AlarmText;

        /// <summary>
        /// Related status message from the StatusMessageLogger
        /// </summary>
        public IStatusMessage RelatedMessage;

    }
}
