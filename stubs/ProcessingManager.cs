// Stand-in for the host's processing manager: subscriptions by "Bottomdetection,ChannelID=<id>",
// and a channel's bottom depth at a ping time sent to them.
using Lornevia.CommonAndInterfaces.ManagedInterfaces;
using Lornevia.TargetsAndMarkers.BottomAlarmManager;

namespace Lornevia.Stubs
{
    public class ProcessingManager : ProcessedDataPublisher, IProcessingManager
    {
        public ProcessingManager() : base("Bottomdetection,ChannelID=")
        {
        }

        public void Send(string channelId, ulong time, double bottomDepth)
        {
            Send(channelId, new StructBottomDepth { Time = time, BottomDepth = bottomDepth });
        }
    }
}
