// Stand-in for the host's bottom profile manager: subscriptions by "BottomProfile,FanID=<id>",
// and a fan's profile of a ping sent to them.
using Lornevia.CommonAndInterfaces.ManagedInterfaces;
using Lornevia.TargetsAndMarkers.BottomAlarmManager;

namespace Lornevia.Stubs
{
    public class BottomProfileManager : ProcessedDataPublisher, IBottomProfileManager
    {
        public BottomProfileManager() : base("BottomProfile,FanID=")
        {
        }

        /// <summary>
        /// points holds X, Y and Z of each point in turn.
        /// </summary>
        public void Send(uint pingNumber, string fanId, params double[] points)
        {
            StructBottomProfile profile = new StructBottomProfile
            {
                PingNumber = pingNumber,
                FanID = fanId.PadRight(StructBottomProfile.MaxFanIdLength, '\0').ToCharArray(),
                ValidPoints = points.Length / 3,
                ProfilePoints = new StructBottomProfilePoint[StructBottomProfile.MaxPoints]
            };
            for (int i = 0; i < profile.ValidPoints; i++)
            {
                profile.ProfilePoints[i].RelDistanceX = points[3 * i];
                profile.ProfilePoints[i].RelDistanceY = points[3 * i + 1];
                profile.ProfilePoints[i].RelDistanceZ = points[3 * i + 2];
            }
            Send(fanId, profile);
        }
    }
}
