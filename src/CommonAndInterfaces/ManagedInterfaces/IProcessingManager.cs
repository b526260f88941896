namespace Lornevia.CommonAndInterfaces.ManagedInterfaces
{
    /// <summary>
    /// Service key of the processing manager, which publishes bottom detections per channel.
    /// </summary>
    public interface IProcessingManager
    {
    }
}
