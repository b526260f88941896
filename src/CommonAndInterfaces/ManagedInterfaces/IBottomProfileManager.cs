namespace Lornevia.CommonAndInterfaces.ManagedInterfaces
{
    /// <summary>
    /// Service key of the bottom profile manager, which publishes bottom profiles per fan.
    /// </summary>
    public interface IBottomProfileManager
    {
    }
}
